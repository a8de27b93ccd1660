// Stand-in (stubs/Visa): a VISA message-based session over a plain TCP socket. It carries
// newline-terminated SCPI and IEEE 488.2 definite-length blocks; there is no COM and no VISA library.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Ivi.Visa.Interop
{
    public class MessageSession : IMessage, IEventManager
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public MessageSession(string host, int port, int openTimeout)
        {
            client = new TcpClient();
            if (!client.ConnectAsync(host, port).Wait(openTimeout > 0 ? openTimeout : 2000))
                throw new IOException("VI_ERROR_TMO: cannot connect to " + host + ":" + port);
            client.NoDelay = true;
            stream = client.GetStream();
            Timeout = 2000;
        }

        public int Timeout
        {
            get { return client.ReceiveTimeout; }
            set { client.ReceiveTimeout = value; client.SendTimeout = value; }
        }

        public int WriteString(string buffer)
        {
            if (!buffer.EndsWith("\n")) buffer += "\n";
            return WriteBytes(Latin1.GetBytes(buffer));
        }

        public int WriteBytes(byte[] data)
        {
            try
            {
                stream.Write(data, 0, data.Length);
                return data.Length;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new IOException("VI_ERROR_CONN_LOST: " + e.Message, e);
            }
        }

        /// <summary>Reads up to and including the next newline; returns it with the newline.</summary>
        public string ReadLine()
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = ReadByte();
                sb.Append((char)b);
                if (b == '\n') return sb.ToString();
            }
        }

        /// <summary>Reads "#&lt;n&gt;&lt;len&gt;&lt;bytes&gt;" (skipping anything before the '#' when asked) and the terminator.</summary>
        public byte[] ReadBlock(bool seekToBlock, bool flushToEnd)
        {
            int b = ReadByte();
            while (b != '#')
            {
                if (!seekToBlock && b != ' ' && b != ',')
                {
                    // Drop the rest of the answer, so the next read does not start inside it.
                    while (flushToEnd && b != '\n') b = ReadByte();
                    throw new IOException("VI_ERROR_NSUP_FMT: no IEEE block");
                }
                b = ReadByte();
            }
            int digits = ReadByte() - '0';
            if (digits < 1 || digits > 9) throw new IOException("VI_ERROR_NSUP_FMT: indefinite block");
            var len = new StringBuilder();
            for (int i = 0; i < digits; i++) len.Append((char)ReadByte());
            var data = new byte[int.Parse(len.ToString(), CultureInfo.InvariantCulture)];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)ReadByte();
            if (flushToEnd)
            {
                while (ReadByte() != '\n') { }
            }
            return data;
        }

        private int ReadByte()
        {
            int b;
            try
            {
                b = stream.ReadByte();
            }
            // A receive timeout is TimedOut on .NET Framework and WouldBlock under Mono.
            catch (IOException e) when (e.InnerException is SocketException se
                                        && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
            {
                throw new IOException("VI_ERROR_TMO: timeout expired before operation completed", e);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new IOException("VI_ERROR_CONN_LOST: " + e.Message, e);
            }
            if (b < 0) throw new IOException("VI_ERROR_CONN_LOST: connection closed by peer");
            return b;
        }

        /// <summary>Device clear: drops whatever input is still waiting.</summary>
        public void Clear()
        {
            while (client.Available > 0) stream.ReadByte();
        }

        /// <summary>Serial poll: the status byte from *STB?.</summary>
        public short ReadSTB()
        {
            WriteString("*STB?");
            return short.Parse(ReadLine().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            client.Close();
        }

        // A raw socket carries no service requests: handlers are kept but never called.
        private IEventHandler handler;

        public void EnableEvent(EventType type, EventMechanism mech, int customEventType = 0) { }

        public void DisableEvent(EventType type = EventType.ALL_ENABLED_EVENTS, EventMechanism mech = EventMechanism.EVENT_ALL_MECH, int customEventType = 0) { }

        public void InstallHandler(EventType type, IEventHandler handler, int userHandle = 0, int customEventType = 0)
        {
            this.handler = handler;
        }

        public void UninstallHandler(EventType type, int userHandle = 0, int customEventType = 0)
        {
            handler = null;
        }
    }
}
