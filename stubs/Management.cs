// Stand-in for WMI's Win32_NetworkAdapterConfiguration (System.Management), which mono on Linux does
// not implement. There is one instance for each network interface of this machine that is up and not
// loopback, read from System.Net.NetworkInformation the first time. EnableStatic, EnableDHCP,
// SetGateways and SetDNSServerSearchOrder change this copy for the rest of the process, never the
// machine's real network, and each prints one line to standard error.
namespace System.Management
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
            set { Properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string adapter;

        internal ManagementObject(NetworkInterface nic)
        {
            adapter = nic.Name;
            IPInterfaceProperties ip = nic.GetIPProperties();
            List<UnicastIPAddressInformation> unicast = ip.UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToList();
            bool dhcp = false;
            try
            {
                dhcp = ip.GetIPv4Properties().IsDhcpEnabled;
            }
            catch (Exception)
            {
                // The machine cannot tell.
            }
            this["IPEnabled"] = unicast.Count > 0;
            this["DHCPEnabled"] = dhcp;
            this["IPAddress"] = Strings(unicast.Select(a => a.Address));
            this["IPSubnet"] = Strings(unicast.Select(a => a.IPv4Mask));
            this["DefaultIPGateway"] = Strings(ip.GatewayAddresses.Select(g => g.Address));
            this["DNSServerSearchOrder"] = Strings(ip.DnsAddresses);
        }

        private static string[] Strings(IEnumerable<IPAddress> addresses)
        {
            string[] strings = addresses.Where(a => a != null && a.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.ToString()).ToArray();
            return strings.Length > 0 ? strings : null;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // methodName is ignored and the object starts empty, where WMI returns the method's
            // declared input parameters.
            return new ManagementBaseObject();
        }

        /// <summary>
        /// Returns nothing and ignores options; WMI returns output parameters with a ReturnValue
        /// and fails for a method the class lacks.
        /// </summary>
        public void InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            switch (methodName)
            {
                case "EnableStatic":
                    this["IPAddress"] = inParameters["IPAddress"];
                    this["IPSubnet"] = inParameters["SubnetMask"];
                    this["DHCPEnabled"] = false;
                    break;
                case "EnableDHCP":
                    this["DHCPEnabled"] = true;
                    break;
                case "SetGateways":
                    this["DefaultIPGateway"] = inParameters["DefaultIPGateway"];
                    break;
                case "SetDNSServerSearchOrder":
                    this["DNSServerSearchOrder"] = inParameters["DNSServerSearchOrder"];
                    break;
            }
            Console.Error.WriteLine("Win32_NetworkAdapterConfiguration " + adapter + ": " + methodName + string.Concat(
                inParameters.Properties.Select(p => " " + p.Key + "=" + string.Join(",", (string[])p.Value))));
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementClass
    {
        private static ManagementObjectCollection adapters;

        /// <summary>
        /// path is ignored, where WMI binds to the class the path names.
        /// </summary>
        public ManagementClass(string path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            if (adapters == null)
            {
                adapters = new ManagementObjectCollection();
                adapters.AddRange(NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => new ManagementObject(n)));
            }
            return adapters;
        }
    }
}
