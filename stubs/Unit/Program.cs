// Stand-in for the video-over-IP units (gateways and clients). One process plays one or more units,
// each given as NAME MAC ADDRESS. Each answers multicast DNS queries on the loopback interface for
// _workstation._tcp.local with "NAME [MAC]", makes NAME.local resolve to ADDRESS through /etc/hosts,
// and keeps its console, a shell reached by telnet, on ADDRESS port 24.
namespace Unit
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class Unit
    {
        private readonly string name;
        private readonly string mac;
        private readonly Dictionary<string, string> factory;
        private Dictionary<string, string> working = new Dictionary<string, string>();
        private Dictionary<string, string> saved = new Dictionary<string, string>();

        public Unit(string name, string mac)
        {
            this.name = name;
            this.mac = mac;
            string id = name.Substring(name.Length - 4);
            factory = new Dictionary<string, string> { { "s0_baudrate", "115200-8n1" }, { "hostname_id", id }, { "ch_select", id } };
        }

        public string Instance
        {
            get { return name + " [" + mac + "]"; }
        }

        /// <summary>
        /// One console session: the login, then each line echoed, handled and followed by the prompt.
        /// </summary>
        public void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                Write(stream, "\r\n" + name + " login: ");
                bool loggedIn = false;
                string dir = "~";
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Write(stream, line + "\r\n");
                    string output;
                    lock (this)
                    {
                        output = loggedIn ? Handle(line, ref dir) : "";
                    }
                    if (output == null)
                    {
                        break;
                    }
                    loggedIn = loggedIn || line == "root";
                    Write(stream, output + (loggedIn ? dir + " # " : "\r\n" + name + " login: "));
                }
            }
            catch (IOException)
            {
                // The other side went away.
            }
            client.Close();
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// What the shell prints for line; null when the connection closes.
        /// </summary>
        private string Handle(string line, ref string dir)
        {
            string[] words = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            if (command == "" || command == "ast_send_event")
            {
                return "";
            }
            // Any word is taken as the new directory without checking it, where a real shell
            // reports a missing directory and keeps the old one.
            if (command == "cd" && words.Length > 1)
            {
                dir = words[1];
                return "";
            }
            if (command == "astparam" && words.Length == 3 && words[1] == "g")
            {
                return working.ContainsKey(words[2]) ? working[words[2]] : "\"" + words[2] + "\" not defined";
            }
            if (command == "astparam" && words.Length == 4 && words[1] == "s")
            {
                working[words[2]] = words[3];
                return "";
            }
            if (line == "astparam save")
            {
                saved = new Dictionary<string, string>(working);
                return "";
            }
            if (line == "astparam dump ro")
            {
                return string.Concat(factory.Select(setting => setting.Key + "=" + setting.Value + "\r\n"));
            }
            if (command == "ifconfig")
            {
                string[] bytes = mac.Split(':');
                return "eth0:avah Link encap:Ethernet  HWaddr " + mac + "  \r\n          inet addr:169.254."
                    + Convert.ToInt32(bytes[4], 16) + "." + Convert.ToInt32(bytes[5], 16)
                    + "  Bcast:169.254.255.255  Mask:255.255.0.0\r\n";
            }
            // Only this exact line is matched and nothing is piped; a shell would run ps and grep
            // for any spelling of the pipeline.
            if (line == "ps -aux | grep astclient")
            {
                string group = working.ContainsKey("ch_select") ? working["ch_select"] : factory["ch_select"];
                string multicast = working.ContainsKey("multicast_ip") ? working["multicast_ip"]
                    : "225.0." + group.Substring(0, 1) + "." + group.Substring(1);
                return (name.Contains("client") ? "  612 root      2512 S    astclient -m " + multicast + " -d 1\r\n" : "")
                    + "  700 root      1480 S    grep astclient\r\n";
            }
            if (command == "reset_to_default.sh")
            {
                working.Clear();
                return "resetting to default...\r\ndone\r\n";
            }
            if (command == "reboot")
            {
                working = new Dictionary<string, string>(saved);
                return null;
            }
            if (command == "exit")
            {
                return null;
            }
            return "-sh: " + command + ": not found\r\n";
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            List<Unit> units = new List<Unit>();
            for (int i = 0; i + 2 < args.Length; i += 3)
            {
                Unit unit = new Unit(args[i], args[i + 1]);
                AddHost(args[i + 2] + " " + args[i] + ".local");
                TcpListener listener = new TcpListener(IPAddress.Parse(args[i + 2]), 24);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                new Thread(() =>
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => unit.Serve(client)).Start();
                    }
                }).Start();
                units.Add(unit);
            }
            Answer(units);
        }

        /// <summary>
        /// On the units' network multicast DNS resolves NAME.local; here /etc/hosts points it at
        /// the unit's loopback address.
        /// </summary>
        private static void AddHost(string entry)
        {
            string hosts = File.ReadAllText("/etc/hosts");
            if (!hosts.Split('\n').Contains(entry))
            {
                File.AppendAllText("/etc/hosts", (hosts.EndsWith("\n") ? "" : "\n") + entry + "\n");
            }
        }

        /// <summary>
        /// Answers each multicast DNS query whose question is _workstation._tcp.local, type PTR or
        /// any, straight to the port that asked: the ID and the question repeated, then one PTR
        /// record a unit, its names pointing (0xC00C) at the question's.
        /// </summary>
        private static void Answer(List<Unit> units)
        {
            string name = "\u000c_workstation\u0004_tcp\u0005local\0";
            UdpClient socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, 5353));
            socket.JoinMulticastGroup(IPAddress.Parse("224.0.0.251"), IPAddress.Loopback);
            IPEndPoint from = null;
            while (true)
            {
                byte[] query = socket.Receive(ref from);
                int type = 12 + name.Length + 1;
                if (query.Length < type + 3 || (query[2] & 0x80) != 0 || (query[type] != 12 && query[type] != 255)
                    || !string.Equals(Encoding.ASCII.GetString(query, 12, name.Length), name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                List<byte> response = new List<byte> { query[0], query[1], 0x84, 0, 0, 1, 0, (byte)units.Count, 0, 0, 0, 0 };
                response.AddRange(query.Skip(12).Take(name.Length + 4));
                foreach (Unit unit in units)
                {
                    byte[] label = Encoding.UTF8.GetBytes(unit.Instance);
                    response.AddRange(new byte[] { 0xC0, 12, 0, 12, 0, 1, 0, 0, 0, 10, 0, (byte)(label.Length + 3), (byte)label.Length });
                    response.AddRange(label);
                    response.AddRange(new byte[] { 0xC0, 12 });
                }
                socket.Send(response.ToArray(), response.Count, from);
            }
        }
    }
}
