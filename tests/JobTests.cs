/*
 * Checks the form's jobs end to end by clicking its buttons and reading back what they produced:
 * message boxes, information rows, the saved CSV, browser commands and the settings each unit
 * keeps. Most tests begin with Found, which gives the fixture the unit names, searches, then
 * selects those names. Expected rows and values follow from the unit console's answers, so
 * changing that console's output changes these tests. All tests of the class share one Ui instance
 * through IClassFixture.
 */
namespace SettingTool.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// The jobs through Form1's own buttons, on the unit stand-ins.
    /// </summary>
    [TestCaseOrderer("SettingTool.Tests.StartLast", "SettingTool.Tests")]
    public class JobTests : IClassFixture<Ui>
    {
        private const string Gateway = "ast-gateway0101";
        private const string Client = "ast-client0101";
        private const string GatewayRow = "[02:00:00:00:01:01],169.254.1.1  ,ast-gateway0101,115200,0101";
        private const string ClientRow = "[02:00:00:00:01:02],169.254.1.2  ,ast-client0101,115200,0101";
        /// <summary>
        /// Buttons that act on selected units; tests expect all of them enabled after a search and
        /// all disabled after a group change or reboot.
        /// </summary>
        private static readonly string[] Actions = { "btnLinktoDevice", "btnApplyRate", "btnApplyID", "btnUpgradeFW", "btnTVwall", "btnResetDefault", "btnReboot" };
        private readonly Ui ui;

        public JobTests(Ui ui)
        {
            this.ui = ui;
        }

        private void Found(params string[] names)
        {
            ui.Units(names);
            ui.Search();
            ui.Select(names);
        }

        [Fact]
        public void SearchListsEachUnitOnce()
        {
            ui.Units(Gateway, Client);
            ui.Search();
            // Sorted before comparing, as answers may arrive in either order; each row is the
            // instance a unit announces, its name then its MAC in brackets.
            Assert.Equal(new[] { "ast-client0101 [02:00:00:00:01:02]", "ast-gateway0101 [02:00:00:00:01:01]" }, ui.Rows().OrderBy(row => row));
            Assert.All(ui.Enabled(Actions), Assert.True);
            ui.Search();
            // Another round of queries finds the same units again.
            Thread.Sleep(4000);
            // Four seconds span more than one 3 s query period, so repeated answers must not add
            // rows.
            Assert.Equal(2, ui.Rows().Length);
        }

        [Fact]
        public void GetInformationReadsEachSelectedUnit()
        {
            Found(Gateway, Client);
            ui.Select();
            ui.Click("btnLinktoDevice");
            // With nothing selected the click only shows the prompt and yields no information
            // rows.
            Assert.Equal(new[] { "Please select device" }, ui.Shown());
            Assert.Null(ui.Information());
            ui.Select(Gateway, Client);
            ui.Click("btnLinktoDevice");
            Assert.Equal(new[] { GatewayRow, ClientRow }, ui.Information());
        }

        [Fact]
        public void GetInformationListsTheUnitsThatAnswer()
        {
            Found(Gateway, Client);
            ui.Units(Gateway);
            ui.Click("btnLinktoDevice");
            // The client stays selected but is left out of the names given to the fixture; its
            // failure message joins the name and Fail with no space, and only the gateway's row
            // remains.
            Assert.Equal(new[] { "Connect ast-client0101Fail" }, ui.Shown());
            Assert.Equal(new[] { GatewayRow }, ui.Information());
        }

        [Fact]
        public void SaveWritesTheInformationAsCsv()
        {
            Found(Gateway, Client);
            ui.Click("btnLinktoDevice");
            ui.SaveAs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            // Clicks the first menu item of the open information window; the file holds a header
            // line, then the rows exactly as displayed.
            ui.Do(() => Application.OpenForms.OfType<InformationForm>().Single().MainMenuStrip.Items[0].PerformClick());
            Assert.Equal(new[] { "MAC address,IP address,Host Name,Baudrate,Group ID", GatewayRow, ClientRow }, File.ReadAllLines(ui.SaveAs));
            File.Delete(ui.SaveAs);
        }

        [Fact]
        public void ApplyRateSavesTheRate()
        {
            Found(Gateway, Client);
            ui.Do(() => ((ComboBox)ui.Find("cbBaudrate")).SelectedIndex = -1);
            ui.Click("btnApplyRate");
            Assert.Equal(new[] { "Please select baudrate" }, ui.Shown());
            ui.Do(() => ((ComboBox)ui.Find("cbBaudrate")).SelectedItem = "9600");
            ui.Click("btnApplyRate");
            Assert.Equal(new[] { "OK" }, ui.Shown());
            ui.Click("btnLinktoDevice");
            Assert.Equal(new[] { "9600", "9600" }, ui.Information().Select(row => row.Split(',')[3]));
            // The saved value is the chosen rate with the -8n1 suffix, the same form as the
            // factory 115200-8n1, while the information column shows only the rate.
            Assert.Equal("9600-8n1", Ui.Saved(Gateway, "s0_baudrate"));
            Assert.Equal("9600-8n1", Ui.Saved(Client, "s0_baudrate"));
        }

        [Fact]
        public void ApplyGroupIdSetsTheGroupAndReboots()
        {
            Found(Gateway, Client);
            ui.Do(() => ui.Find("txGroupID").Text = "10a1");
            ui.Click("btnApplyID");
            // 10a1 contains a letter, so it is refused and the buttons stay usable.
            Assert.Equal(new[] { "Wrong Group ID Please set again: 0000~1111" }, ui.Shown());
            Assert.All(ui.Enabled(Actions), Assert.True);
            ui.Do(() => ui.Find("txGroupID").Text = "1101");
            ui.Click("btnApplyID");
            Assert.Equal(new[] { "Set OK. Reboot Please wait!!" }, ui.Shown());
            Assert.All(ui.Enabled(Actions), Assert.False);
            Assert.Equal("225.0.1.101", Ui.Saved(Gateway, "multicast_ip"));
            Assert.Equal("1101", Ui.Saved(Gateway, "hostname_id"));
            Assert.Equal("225.0.1.101", Ui.Saved(Client, "multicast_ip"));
            Assert.Equal("1101", Ui.Saved(Client, "ch_select"));
            // The buttons are off after the change, so a fresh search and selection come before
            // reading the information again.
            ui.Search();
            ui.Select(Gateway, Client);
            ui.Click("btnLinktoDevice");
            Assert.Equal(new[] { "1101", "1101" }, ui.Information().Select(row => row.Split(',')[4]));
        }

        [Fact]
        public void ResetDefaultEmptiesTheSavedSettings()
        {
            Found(Gateway, Client);
            Ui.Shell(Gateway, "astparam s s0_baudrate 9600-8n1", "astparam save");
            Ui.Shell(Client, "astparam s s0_baudrate 9600-8n1", "astparam save");
            ui.Click("btnResetDefault");
            Assert.Equal(new[] { "OK" }, ui.Shown());
            // This is what the unit console prints for an undefined key, so no saved rate is left.
            Assert.Equal("\"s0_baudrate\" not defined", Ui.Saved(Gateway, "s0_baudrate"));
            Assert.Equal("\"s0_baudrate\" not defined", Ui.Saved(Client, "s0_baudrate"));
        }

        [Fact]
        public void RebootRestartsTheUnitsAndWaits()
        {
            Found(Gateway, Client);
            // Working settings only: a reboot loses them.
            Ui.Shell(Gateway, "astparam s marker 1");
            Ui.Shell(Client, "astparam s marker 1");
            ui.Click("btnReboot");
            Stopwatch rebooting = Stopwatch.StartNew();
            Assert.All(ui.Enabled(Actions.Concat(new[] { "btnSearchDevice", "btnDisconnect" }).ToArray()), Assert.False);
            // Unit.Handle rebuilds working settings from saved ones on reboot, so the unsaved
            // marker vanishing shows that unit rebooted.
            Assert.True(Ui.WaitUntil(() => Ui.Shell(Gateway, "astparam g marker") == "\"marker\" not defined", 5));
            Assert.True(Ui.WaitUntil(() => Ui.Shell(Client, "astparam g marker") == "\"marker\" not defined", 5));
            Assert.True(Ui.WaitUntil(() => ui.Enabled("btnSearchDevice")[0], 40));
            // The search button must come back between 29 and 40 seconds after the click, while
            // the unit buttons stay off.
            Assert.InRange(rebooting.Elapsed.TotalSeconds, 29, 40);
            Assert.All(ui.Enabled(Actions), Assert.False);
        }

        [Fact]
        public void UpgradeOpensTheBrowserOnOneUnit()
        {
            Found(Gateway, Client);
            ui.Click("btnUpgradeFW");
            Assert.Equal(new[] { "Just can upgrade one device at once time" }, ui.Shown());
            ui.Select(Gateway);
            ui.Click("btnUpgradeFW");
            // The command names the unit's .local host name, which the unit program maps in
            // /etc/hosts.
            Assert.Equal(new[] { "iexplore ast-gateway0101.local" }, ui.Opened());
        }

        [Fact]
        public void TvWallOpensTheBrowserOnAnHve6601()
        {
            Found(Gateway, "HVE-6601-gateway0202");
            ui.Select(Gateway);
            ui.Click("btnTVwall");
            // The ordinary gateway is refused; the HVE-6601 unit opens the /vw path on its host
            // name.
            Assert.Equal(new[] { "This device don't support TV Wall" }, ui.Shown());
            ui.Select("HVE-6601-gateway0202");
            ui.Click("btnTVwall");
            Assert.Equal(new[] { "iexplore HVE-6601-gateway0202.local/vw" }, ui.Opened());
        }

        [Fact]
        public void Start()
        {
            // Closes the form the shared fixture holds, so this test has to run after the class's
            // others; the TestCaseOrderer attribute names the orderer xUnit sorts them with.
            Assert.Equal("Link Utility v.1.0.0", ui.Do(() => ui.Form.Text));
            Assert.Matches(new Regex(@"^169\.254\.\d+\.\d+$"), Assert.Single((string[])ui.Adapter["IPAddress"]));
            Assert.Equal(new[] { "255.255.0.0" }, (string[])ui.Adapter["IPSubnet"]);
            Assert.False((bool)ui.Adapter["DHCPEnabled"]);
            ui.Do(() => ui.Form.Close());
            Assert.Equal(ui.AddressBefore.Take(1), (string[])ui.Adapter["IPAddress"]);
            Assert.Equal(ui.SubnetBefore.Take(1), (string[])ui.Adapter["IPSubnet"]);
            Assert.Equal(ui.DhcpBefore, (bool)ui.Adapter["DHCPEnabled"]);
        }
    }
}
