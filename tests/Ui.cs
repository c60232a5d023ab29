namespace SettingTool.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using scottp.Net.Comm;
    using Xunit;
    using Xunit.Abstractions;
    using Xunit.Sdk;

    /// <summary>
    /// The run's one Form1 (a second finds the program's named mutex and ends the process), on a
    /// thread with its own message loop, and the unit stand-ins that it talks to. A timer on that
    /// thread closes each message box, keeping its text, and fills the save dialog with SaveAs.
    /// </summary>
    public class Ui : IDisposable
    {
        // The units of the start command: NAME, then MAC and ADDRESS.
        private static readonly Dictionary<string, string> Known = new Dictionary<string, string>
        {
            { "ast-gateway0101", "02:00:00:00:01:01 127.0.0.2" },
            { "ast-client0101", "02:00:00:00:01:02 127.0.0.3" },
            { "HVE-6601-gateway0202", "02:00:00:00:02:02 127.0.0.4" },
        };

        public readonly string BrowserLog = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
        public readonly ManagementBaseObject Adapter;
        public readonly string[] AddressBefore;
        public readonly string[] SubnetBefore;
        public readonly bool DhcpBefore;
        public Form1 Form;
        public string SaveAs;
        private readonly Thread thread;
        private readonly List<string> shown = new List<string>();
        private Form handled;
        private Process units;
        private string[] running;

        public Ui()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "iexplore.exe")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("IEXPLORE_LOG", BrowserLog);
            Adapter = new ManagementClass("Win32_NetworkAdapterConfiguration").GetInstances().First(a => (bool)a["IPEnabled"]);
            AddressBefore = (string[])Adapter["IPAddress"];
            SubnetBefore = (string[])Adapter["IPSubnet"];
            DhcpBefore = (bool)Adapter["DHCPEnabled"];
            ManualResetEvent loaded = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                Form = new Form1();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += CloseModal;
                timer.Start();
                Form.Load += (sender, e) => loaded.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            loaded.WaitOne();
        }

        private void CloseModal(object sender, EventArgs e)
        {
            foreach (Form modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != handled).ToList())
            {
                handled = modal;
                // Mono draws a message box's text itself and keeps it in this field.
                FieldInfo text = modal.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    shown.Add((string)text.GetValue(modal));
                    modal.Close();
                }
                else
                {
                    // The save dialog: its file name box, then Save.
                    modal.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = SaveAs;
                    modal.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                }
            }
        }

        public T Do<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public void Do(Action act)
        {
            Form.Invoke(act);
        }

        public Control Find(string name)
        {
            return Form.Controls.Find(name, true)[0];
        }

        public void Click(string button)
        {
            Do(() => ((Button)Find(button)).PerformClick());
        }

        public bool[] Enabled(params string[] controls)
        {
            return Do(() => controls.Select(name => Find(name).Enabled).ToArray());
        }

        /// <summary>
        /// The message boxes shown since the last call.
        /// </summary>
        public string[] Shown()
        {
            return Do(() =>
            {
                string[] texts = shown.ToArray();
                shown.Clear();
                return texts;
            });
        }

        /// <summary>
        /// Runs these units in place of those before, with no window or message left from before.
        /// </summary>
        public void Units(params string[] names)
        {
            if (units != null)
            {
                units.Kill();
                units.WaitForExit();
            }
            string arguments = string.Join(" ", names.Select(name => name + " " + Known[name]));
            units = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Unit.Program).Assembly.Location + "\" " + arguments) { UseShellExecute = false });
            running = names;
            foreach (string name in names)
            {
                Assert.True(WaitUntil(() => Listening(name), 10));
            }
            Do(() =>
            {
                foreach (InformationForm information in Application.OpenForms.OfType<InformationForm>().ToList())
                {
                    information.Close();
                }
                shown.Clear();
            });
            File.Delete(BrowserLog);
        }

        private static bool Listening(string name)
        {
            try
            {
                new TcpClient(name + ".local", 24).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Clicks Search Device once it is enabled, and waits until the running units are listed.
        /// </summary>
        public void Search()
        {
            Assert.True(WaitUntil(() => Enabled("btnSearchDevice")[0], 40));
            Click("btnSearchDevice");
            Assert.True(WaitUntil(() => running.All(name => Rows().Any(row => row.StartsWith(name + " "))), 15));
        }

        /// <summary>
        /// The device grid, a row "HOST [MAC]".
        /// </summary>
        public string[] Rows()
        {
            return Do(() => ((DataGridView)Find("DeviceInfo")).Rows.Cast<DataGridViewRow>()
                .Select(row => row.Cells["colHostName"].Value + " " + row.Cells["colMacAddress"].Value).ToArray());
        }

        public void Select(params string[] names)
        {
            Do(() =>
            {
                foreach (DataGridViewRow row in ((DataGridView)Find("DeviceInfo")).Rows)
                {
                    row.Cells["colSelect"].Value = names.Contains(row.Cells["colHostName"].Value);
                }
            });
        }

        /// <summary>
        /// The open information window's rows, their cells joined by commas; null with no window.
        /// </summary>
        public string[] Information()
        {
            return Do(() =>
            {
                InformationForm information = Application.OpenForms.OfType<InformationForm>().SingleOrDefault();
                return information == null ? null : information.GrInformation.Rows.Cast<DataGridViewRow>()
                    .Select(row => string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();
            });
        }

        /// <summary>
        /// What the browser stand-in was asked to open.
        /// </summary>
        public string[] Opened()
        {
            WaitUntil(() => File.Exists(BrowserLog), 10);
            Thread.Sleep(500);
            return File.Exists(BrowserLog) ? File.ReadAllLines(BrowserLog) : new string[0];
        }

        /// <summary>
        /// What the unit's console prints for the last of lines, sent after logging in.
        /// </summary>
        public static string Shell(string host, params string[] lines)
        {
            Telnet console = new Telnet(host + ".local", 24, 5);
            Assert.True(console.Connect());
            console.WaitFor("login:");
            string reply = null;
            foreach (string line in new[] { "root" }.Concat(lines))
            {
                console.SendMessage(line);
                console.WaitFor("~ # ");
                reply = console.FindStringBetween(line + "\r\n" + line + "\r\n", "~ # ", null);
            }
            return reply;
        }

        /// <summary>
        /// The unit's saved value of key: after a reboot the working settings are the saved ones.
        /// </summary>
        public static string Saved(string host, string key)
        {
            Shell(host, "reboot");
            return Shell(host, "astparam g " + key);
        }

        public static bool WaitUntil(Func<bool> condition, int seconds)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            if (units != null)
            {
                units.Kill();
            }
            if (thread.IsAlive)
            {
                Do(() => Form.Close());
            }
            File.Delete(BrowserLog);
        }
    }

    /// <summary>
    /// Runs Start last, since it closes the run's one Form1.
    /// </summary>
    public class StartLast : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name == "Start");
        }
    }
}
