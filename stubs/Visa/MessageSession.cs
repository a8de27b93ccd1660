// Stand-in (stubs/Visa): a VISA message-based session over a plain TCP socket. It carries
// newline-terminated SCPI and IEEE 488.2 definite-length blocks; there is no COM and no VISA library.
// A socket has no SRQ line: while a service-request handler is installed and enabled, the session
// polls the status byte (*STB?) between exchanges and calls the handler when bit 6 shows a request.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ivi.Visa.Interop
{
    public class MessageSession : IMessage, IEventManager
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly object io = new object();   // one exchange at a time: the program's or the status poll's
        private bool awaitingReply;                  // a query was written and its reply not read yet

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
                lock (io)
                {
                    stream.Write(data, 0, data.Length);
                    awaitingReply |= Array.IndexOf(data, (byte)'?') >= 0;
                    requestSeen = false;   // a request still shown after this is delivered again
                }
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
            lock (io)
            {
                var sb = new StringBuilder();
                while (true)
                {
                    int b = ReadByte();
                    sb.Append((char)b);
                    if (b == '\n') { awaitingReply = false; return sb.ToString(); }
                }
            }
        }

        /// <summary>Reads "#&lt;n&gt;&lt;len&gt;&lt;bytes&gt;" (skipping anything before the '#' when asked) and the terminator.</summary>
        public byte[] ReadBlock(bool seekToBlock, bool flushToEnd)
        {
            lock (io)
            {
                byte[] data = ReadBlockLocked(seekToBlock, flushToEnd);
                if (flushToEnd) awaitingReply = false;
                return data;
            }
        }

        private byte[] ReadBlockLocked(bool seekToBlock, bool flushToEnd)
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
            lock (io)
            {
                while (client.Available > 0) stream.ReadByte();
                awaitingReply = false;
            }
        }

        /// <summary>Serial poll: the status byte from *STB?.</summary>
        public short ReadSTB()
        {
            lock (io)
            {
                WriteString("*STB?");
                return short.Parse(ReadLine().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        public void Close()
        {
            StopPolling();
            client.Close();
        }

        // Service requests: the handler installed for EVENT_SERVICE_REQ is called from a timer
        // thread, once per request seen by the status poll (again after the program wrote anything).
        private const int PollMs = 100;
        private IEventHandler handler;
        private int userHandle;
        private Timer poll;         // runs while the handler mechanism is enabled
        private bool requestSeen;   // the last poll saw a request and delivered it

        private sealed class ServiceRequestEvent : IEvent
        {
        }

        public void EnableEvent(EventType type, EventMechanism mech, int customEventType = 0)
        {
            lock (io)
            {
                if (type == EventType.EVENT_SERVICE_REQ && (mech & EventMechanism.EVENT_HNDLR) != 0 && poll == null)
                    poll = new Timer(Poll, null, PollMs, PollMs);
            }
        }

        public void DisableEvent(EventType type = EventType.ALL_ENABLED_EVENTS, EventMechanism mech = EventMechanism.EVENT_ALL_MECH, int customEventType = 0)
        {
            if ((type == EventType.EVENT_SERVICE_REQ || type == EventType.ALL_ENABLED_EVENTS) && (mech & EventMechanism.EVENT_HNDLR) != 0)
                StopPolling();
        }

        public void InstallHandler(EventType type, IEventHandler handler, int userHandle = 0, int customEventType = 0)
        {
            if (type != EventType.EVENT_SERVICE_REQ) return;
            this.handler = handler;
            this.userHandle = userHandle;
        }

        public void UninstallHandler(EventType type, int userHandle = 0, int customEventType = 0)
        {
            if (type == EventType.EVENT_SERVICE_REQ) handler = null;
        }

        private void StopPolling()
        {
            lock (io)
            {
                if (poll != null) poll.Dispose();
                poll = null;
            }
        }

        /// <summary>Reads the status byte when no reply is awaited; a new request (bit 6) goes to the handler.</summary>
        private void Poll(object state)
        {
            IEventHandler request;
            lock (io)
            {
                if (poll == null || handler == null || awaitingReply) return;
                short stb;
                try
                {
                    byte[] query = Latin1.GetBytes("*STB?\n");
                    stream.Write(query, 0, query.Length);
                    stb = short.Parse(ReadLine().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException || e is FormatException)
                {
                    return;
                }
                bool shown = (stb & 64) != 0;
                request = shown && !requestSeen ? handler : null;
                requestSeen = shown;
            }
            if (request != null) request.HandleEvent(this, new ServiceRequestEvent(), userHandle);
        }
    }
}
