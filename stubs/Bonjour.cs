// Replacement for Bonjour, Apple's DNS-SD library reached through COM, with its Windows service: a
// DNS-SD browse over multicast DNS (RFC 6762, 6763). Queries go out on the loopback interface only,
// from a port of the browser's own, so units answer there directly.
namespace Bonjour
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Empty here, where Bonjour's enumeration defines the flag values; this stub only ever passes
    /// 0.
    /// </summary>
    public enum DNSSDFlags
    {
    }

    public delegate void _IDNSSDEvents_ServiceFoundEventHandler(DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain);

    public class DNSSDEventManager
    {
        /// <summary>
        /// Only this event exists; Bonjour's event manager also has ServiceLost and other events,
        /// and this stub never reports an instance going away.
        /// </summary>
        public event _IDNSSDEvents_ServiceFoundEventHandler ServiceFound;

        internal void OnServiceFound(DNSSDService browser, string serviceName, string regtype, string domain)
        {
            if (ServiceFound != null)
            {
                // Flags and interface index are always 0 here, where Bonjour passes the flags of
                // the result and the index of the interface it was found on.
                ServiceFound(browser, 0, 0, serviceName, regtype, domain);
            }
        }
    }

    public interface DNSSDService
    {
        DNSSDService Browse(DNSSDFlags flags, uint ifIndex, string regtype, string domain, DNSSDEventManager eventManager);

        void Stop();
    }

    public class DNSSDServiceClass : DNSSDService
    {
        private static readonly IPEndPoint MulticastDns = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);
        private UdpClient socket;
        private Timer querying;
        private volatile bool stopped;

        /// <summary>
        /// Asks for "regtype.domain." every 3 s until Stop, and raises ServiceFound once for each
        /// instance, on the thread that called Browse.
        /// </summary>
        public DNSSDService Browse(DNSSDFlags flags, uint ifIndex, string regtype, string domain, DNSSDEventManager eventManager)
        {
            // flags and ifIndex are ignored: Bonjour browses on the interface ifIndex names, or on
            // all of them for 0, while this stub always uses loopback.
            DNSSDServiceClass browser = new DNSSDServiceClass();
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            string name = regtype.TrimEnd('.') + "." + (domain ?? "local").TrimEnd('.');
            browser.socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            browser.socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            byte[] query = Query(name);
            browser.querying = new Timer(state => browser.Send(query), null, 0, 3000);
            Thread receiving = new Thread(() => browser.Receive(name, context, eventManager));
            receiving.IsBackground = true;
            receiving.Start();
            return browser;
        }

        public void Stop()
        {
            stopped = true;
            querying.Dispose();
            socket.Close();
        }

        private void Send(byte[] query)
        {
            try
            {
                socket.Send(query, query.Length, MulticastDns);
            }
            catch (ObjectDisposedException)
            {
                // Stopped meanwhile.
            }
        }

        private void Receive(string name, SynchronizationContext context, DNSSDEventManager eventManager)
        {
            HashSet<string> found = new HashSet<string>();
            string[] parts = name.Split(new[] { '.' }, 2);
            IPEndPoint from = null;
            while (!stopped)
            {
                byte[] message;
                try
                {
                    message = socket.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }
                foreach (string instance in Instances(message, name))
                {
                    if (found.Add(instance))
                    {
                        context.Post(state =>
                        {
                            if (!stopped)
                            {
                                eventManager.OnServiceFound(this, instance, parts[0] + ".", parts[1] + ".");
                            }
                        }, null);
                    }
                }
            }
        }

        private static byte[] Query(string name)
        {
            // Header: ID 0, flags 0, one question; then the name, type PTR (12), class IN (1).
            List<byte> message = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (string label in name.Split('.'))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(label);
                message.Add((byte)bytes.Length);
                message.AddRange(bytes);
            }
            message.AddRange(new byte[] { 0, 0, 12, 0, 1 });
            return message.ToArray();
        }

        /// <summary>
        /// The instance names of the PTR records for name in a response; none from a message that
        /// cannot be read.
        /// </summary>
        private static List<string> Instances(byte[] message, string name)
        {
            List<string> instances = new List<string>();
            try
            {
                if ((message[2] & 0x80) == 0)
                {
                    return instances;
                }
                int pos = 12;
                for (int i = 0; i < Word(message, 4); i++)
                {
                    ReadName(message, ref pos);
                    pos += 4;
                }
                int records = Word(message, 6) + Word(message, 8) + Word(message, 10);
                for (int i = 0; i < records; i++)
                {
                    string owner = string.Join(".", ReadName(message, ref pos));
                    int type = Word(message, pos);
                    int end = pos + 10 + Word(message, pos + 8);
                    pos += 10;
                    if (type == 12 && string.Equals(owner, name, StringComparison.OrdinalIgnoreCase))
                    {
                        List<string> target = ReadName(message, ref pos);
                        if (string.Equals(string.Join(".", target.Skip(1)), name, StringComparison.OrdinalIgnoreCase))
                        {
                            instances.Add(target[0]);
                        }
                    }
                    pos = end;
                }
            }
            catch (Exception)
            {
                instances.Clear();
            }
            return instances;
        }

        private static int Word(byte[] message, int pos)
        {
            return (message[pos] << 8) | message[pos + 1];
        }

        /// <summary>
        /// Reads the labels of the name at pos, following compression pointers, which must point
        /// back, and moves pos past the name.
        /// </summary>
        private static List<string> ReadName(byte[] message, ref int pos)
        {
            List<string> labels = new List<string>();
            int at = pos;
            pos = -1;
            while (message[at] != 0)
            {
                if ((message[at] & 0xC0) == 0xC0)
                {
                    int target = ((message[at] & 0x3F) << 8) | message[at + 1];
                    if (target >= at)
                    {
                        throw new FormatException("A compression pointer that does not point back.");
                    }
                    if (pos < 0)
                    {
                        pos = at + 2;
                    }
                    at = target;
                }
                else
                {
                    labels.Add(Encoding.UTF8.GetString(message, at + 1, message[at]));
                    at += message[at] + 1;
                }
            }
            if (pos < 0)
            {
                pos = at + 1;
            }
            return labels;
        }
    }
}
