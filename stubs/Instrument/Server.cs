// Plain stand-in of the instrument (stubs/Instrument), not the device: a TCP SCPI server on
// 127.0.0.1, one port per module (default 5025; e.g. 5025 5125 5225 5325 for modules 0-3);
// -v prints every command and reply to standard error.
// It reads newline-terminated messages, splits them at ';' outside quotes and IEEE blocks, reads
// definite-length blocks (#<n><len><bytes>) by their length, and answers the queries of each
// message on one line, joined by ';'. The answers come from Rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instrument
{
    public sealed class Server : IDisposable
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly List<TcpListener> listeners = new List<TcpListener>();

        public static int Main(string[] args)
        {
            if (args.Contains("-v")) Rules.Trace = TextWriter.Synchronized(Console.Error);
            int[] ports = args.Where(a => a != "-v").Select(int.Parse).DefaultIfEmpty(5025).ToArray();
            using (Start(ports))
            {
                Console.Error.WriteLine("Instrument stand-in (no licences) on 127.0.0.1:" + string.Join(", ", ports));
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>Listens on each port; the port's position in the list is the module index.</summary>
        public static Server Start(params int[] ports)
        {
            var server = new Server();
            for (int i = 0; i < ports.Length; i++)
            {
                var listener = new TcpListener(IPAddress.Loopback, ports[i]);
                listener.Start();
                server.listeners.Add(listener);
                var module = new Rules(i);
                new Thread(() => Accept(listener, module)) { IsBackground = true }.Start();
            }
            return server;
        }

        public void Dispose()
        {
            foreach (var l in listeners) l.Stop();
        }

        private static void Accept(TcpListener listener, Rules module)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, module)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        private static void Serve(TcpClient client, Rules module)
        {
            using (client)
            using (var stream = new BufferedStream(client.GetStream()))
            {
                try
                {
                    var units = new List<KeyValuePair<string, byte[]>>();
                    while (ReadMessage(stream, units))
                    {
                        string reply = module.Execute(units);
                        units.Clear();
                        if (reply == null) continue;
                        byte[] bytes = Latin1.GetBytes(reply + "\n");
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                    }
                }
                catch (Exception e)
                {
                    if (!(e is IOException)) Console.Error.WriteLine("connection closed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Reads one message up to '\n' into units (text, block). Quotes and block bytes are taken
        /// as they are, so ';', '\n' and '#' inside them do not split. False at end of stream.
        /// </summary>
        private static bool ReadMessage(Stream s, List<KeyValuePair<string, byte[]>> units)
        {
            var text = new StringBuilder();
            byte[] block = null;
            char quote = '\0';
            int pending = -1;
            int Next() { int p = pending; pending = -1; return p >= 0 ? p : s.ReadByte(); }
            for (int b; (b = Next()) >= 0;)
            {
                char c = (char)b;
                if (quote != '\0')
                {
                    text.Append(c);
                    if (c == quote) quote = '\0';
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                    text.Append(c);
                }
                else if (c == '#' && block == null)
                {
                    int d = s.ReadByte();
                    if (d >= '1' && d <= '9')
                        block = ReadExactly(s, int.Parse(Latin1.GetString(ReadExactly(s, d - '0'))));
                    else if (d == '0')
                    {
                        block = ReadUntilNewline(s);   // indefinite block: up to the end of the message
                        pending = '\n';
                    }
                    else
                    {
                        text.Append('#');
                        pending = d;
                    }
                }
                else if (c == ';' || c == '\n')
                {
                    units.Add(new KeyValuePair<string, byte[]>(text.ToString().Trim(), block));
                    text.Clear();
                    block = null;
                    if (c == '\n') return true;
                }
                else text.Append(c);
            }
            return false;
        }

        private static byte[] ReadExactly(Stream s, int count)
        {
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = s.Read(data, read, count - read)) <= 0) throw new IOException("connection closed inside a block");
            return data;
        }

        private static byte[] ReadUntilNewline(Stream s)
        {
            var data = new MemoryStream();
            for (int b; (b = s.ReadByte()) >= 0 && b != '\n';) data.WriteByte((byte)b);
            return data.ToArray();
        }
    }
}
