// Stand-in for the IP power strip, a device these machines don't have: it plays the strip's side of
// the text dialog that IPSteckerLib.Ipstecker drives and holds the states of its 6 sockets in memory.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace IpsteckerDevice
{
    public class DeviceListener
    {
        protected TcpListener listener;

        // Sockets 1 to 6, all off at the start.
        protected bool[] plugs = new bool[6];

        /// <summary>
        /// Startet den Platzhalter auf 127.0.0.1 und bedient eine Verbindung nach der anderen
        /// </summary>
        /// <param name="port">Port, 0 fuer einen freien Port</param>
        public DeviceListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        // Milliseconds between the lines of a reply; above 0 each line goes out in a write of its own.
        public int LinePause { get; set; }

        public void Stop()
        {
            listener.Stop();
        }

        protected void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            this.Talk(client.GetStream());
                        }
                        catch (IOException)
                        {
                            // The client went away; the next one is served.
                        }
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // Stop() ends the waiting accept, or the next one if it came while a client was served.
            }
        }

        protected void Talk(NetworkStream stream)
        {
            Send(stream, "Welcome to the IP power strip\r\nPassword: ");
            if (ReadLine(stream) == null)
            {
                return;
            }
            Send(stream, "Menu:\r\n switch - switch the sockets\r\n> ");

            for (String line = ReadLine(stream); line != null; line = ReadLine(stream))
            {
                Send(stream, this.Answer(line));
            }
        }

        protected String Answer(String line)
        {
            Match m = Regex.Match(line, "^([1-6])(on|off)$");
            if (m.Success)
            {
                plugs[Convert.ToInt32(m.Groups[1].Value) - 1] = m.Groups[2].Value == "on";
            }
            else if (line != "switch" && line != "getstate")
            {
                return "Error: unknown command " + line + "\r\n> ";
            }

            StringBuilder text = new StringBuilder();
            for (int i = 0; i < plugs.Length; i++)
            {
                text.Append((i + 1) + " - " + (plugs[i] ? "On" : "Off") + "\r\n");
            }
            return text.Append("> ").ToString();
        }

        // Reads up to '\n'; the library ends its lines with "\n\r", so the '\r' leads the next line.
        protected static String ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                {
                    return null;
                }
                line.Append((char)b);
            }
            return line.ToString().Trim('\r');
        }

        // Each reply goes out in one write, or line by line with LinePause between, as in several TCP segments.
        protected void Send(NetworkStream stream, String text)
        {
            foreach (String piece in LinePause > 0 ? Regex.Split(text, "(?<=\n)") : new[] { text })
            {
                Byte[] bytes = Encoding.ASCII.GetBytes(piece);
                stream.Write(bytes, 0, bytes.Length);
                Thread.Sleep(LinePause);
            }
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            // The port comes from the first argument, 23 as on the strip when none is given.
            var device = new DeviceListener(args.Length > 0 ? Convert.ToInt32(args[0]) : 23);
            Console.WriteLine("IP power strip stand-in on 127.0.0.1:{0}", device.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
