// Replacement for scottp.Net.Comm.Telnet, an outside telnet helper, over a TcpClient. No option
// negotiation: the units' consoles send none. The session text that WaitFor and FindStringBetween read
// is the line last sent, then what the unit sent back since, as a terminal's log shows it.
namespace scottp.Net.Comm
{
    using System;
    using System.Net.Sockets;
    using System.Text;

    public class Telnet
    {
        private readonly string host;
        private readonly int port;
        private readonly int timeout;
        private TcpClient client;
        private StringBuilder session = new StringBuilder();
        private int sentLength;

        public Telnet(string host, int port, int timeoutSeconds)
        {
            this.host = host;
            this.port = port;
            this.timeout = timeoutSeconds * 1000;
        }

        public bool Connect()
        {
            try
            {
                client = new TcpClient();
                IAsyncResult connecting = client.BeginConnect(host, port, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(timeout))
                {
                    client.Close();
                    return false;
                }
                client.EndConnect(connecting);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SendMessage(string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            client.GetStream().Write(data, 0, data.Length);
            session = new StringBuilder(line + "\r\n");
            sentLength = session.Length;
        }

        public bool WaitFor(string text)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            byte[] buffer = new byte[4096];
            while (session.ToString(sentLength, session.Length - sentLength).IndexOf(text) < 0)
            {
                int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
                if (left <= 0 || !client.Client.Poll(left * 1000, SelectMode.SelectRead))
                {
                    return false;
                }
                int count;
                try
                {
                    count = client.Client.Receive(buffer);
                }
                catch (SocketException)
                {
                    count = 0;
                }
                if (count == 0)
                {
                    return false;
                }
                session.Append(Encoding.ASCII.GetString(buffer, 0, count));
            }
            return true;
        }

        public string FindStringBetween(string start, string end, string notFound)
        {
            string text = session.ToString();
            int from = text.IndexOf(start);
            int to = from < 0 ? -1 : text.IndexOf(end, from + start.Length);
            if (to < 0)
            {
                return notFound;
            }
            return text.Substring(from + start.Length, to - from - start.Length);
        }
    }
}
