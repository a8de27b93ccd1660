using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Platform.Tests
{
    /// <summary>A SCPI socket peer on 127.0.0.1 that records each received line and answers a few queries.</summary>
    sealed class ScpiPeer : IDisposable
    {
        /// <summary>
        /// Code page 28591 maps every char below 256 to one byte, so replies go out byte for byte.
        /// </summary>
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        /// <summary>
        /// Port 0 lets the system choose a free port, which Address reads back.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<string> received = new List<string>();
        public readonly Queue<string> Errors = new Queue<string>();
        TcpClient client;

        public ScpiPeer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address => "TCPIP0::127.0.0.1::" + ((IPEndPoint)listener.LocalEndpoint).Port + "::SOCKET";

        public string[] Received { get { lock (received) return received.ToArray(); } }

        void Serve()
        {
            try
            {
                client = listener.AcceptTcpClient();
                var s = client.GetStream();
                var line = new StringBuilder();
                // Each byte is widened to a char and only LF ends a line, so a CR stays in the
                // line and block bytes arrive as U+0000 to U+00FF.
                for (int b; (b = s.ReadByte()) >= 0;)
                {
                    if (b != '\n') { line.Append((char)b); continue; }
                    string cmd = line.ToString();
                    line.Clear();
                    lock (received) received.Add(cmd);
                    // DROP? closes the connection without an answer, which the instrument sees as
                    // a lost link.
                    if (cmd == "DROP?") { client.Close(); return; }
                    string reply = Reply(cmd);
                    if (reply != null) { var r = Latin1.GetBytes(reply); s.Write(r, 0, r.Length); }
                }
            }
            catch (Exception) { }   // closed by Dispose
        }

        string Reply(string cmd)
        {
            switch (cmd)
            {
                // ScpiQuery returns this with its CR LF, while IdnString holds it trimmed.
                case "*IDN?": return "ACME,X1,42,1.0\r\n";
                case "*OPT?": return " B25,P26\n";
                case "*STB?": return "32\n";
                case "BLK?": return "#15AB\nCD\n";       // the payload holds a newline
                case "TEXT?": return "no block here\n";
                case "SYSTem:ERRor?": return (Errors.Count > 0 ? Errors.Dequeue() : "+0,\"No error\"") + "\n";
                default: return null;                    // commands, and "SLOW?" which never answers
            }
        }

        public void Dispose()
        {
            listener.Stop();
            // Closing the client breaks the blocking ReadByte in Serve, whose exception is
            // swallowed there.
            client?.Close();
        }
    }

    sealed class TestInstrument : InstrumentBase
    {
        public void WriteBlock(string prefix, byte[] data) { ScpiWriteBlock(prefix, data); }
        public string Error() { return queryError(true); }
    }

    public class InstrumentBaseTests
    {
        [Fact]
        public void Open_IdentifiesClearsAndThenCarriesQueriesCommandsAndBlocks()
        {
            using (var peer = new ScpiPeer())
            {
                var inst = new TestInstrument();
                inst.Open(peer.Address);
                Assert.Equal(StatusState.Connected, inst.State);
                Assert.Equal("ACME,X1,42,1.0", inst.IdnString);
                Assert.Equal("B25,P26", inst.OptionString);

                inst.ScpiCommand("FREQ {0};:OUTP {1}", 1.5, true);
                // The block is read by its length header, so the LF inside the payload does not
                // end it, and the LF after it is consumed before the next query.
                Assert.Equal(Encoding.ASCII.GetBytes("AB\nCD"), inst.ScpiQueryBlock("BLK?"));
                // Four bytes give the header '#14'; the peer sees them as U+0000, U+00FF, U+0080
                // and U+0007.
                inst.WriteBlock("DATA ", new byte[] { 0, 0xFF, 0x80, 7 });
                Assert.Equal("ACME,X1,42,1.0\r\n", inst.ScpiQuery("*IDN?"));   // still in step after the block
                Assert.True(inst.PollStatusEvent());
                peer.Errors.Enqueue("-113,\"Undefined header\"");
                peer.Errors.Enqueue("-222,\"Data out of range\"");
                // Two queued errors cost three SYSTem:ERRor? queries: the queue is read until
                // '+0', and the text of the last error, without its code or quotes, is returned.
                Assert.Equal("Data out of range", inst.Error());
                inst.SetupSRQ();
                inst.Close();
                Assert.Equal(new[] { "*IDN?", "*OPT?", "*CLS", "FREQ 1.5;:OUTP ON", "BLK?", "DATA #14\0\u00FF\u0080\u0007", "*IDN?",
                    "*STB?", "SYSTem:ERRor?", "SYSTem:ERRor?", "SYSTem:ERRor?" }, peer.Received);
            }
        }

        [Fact]
        public void WaitForSRQ_EndsOnTheServiceRequestOfOpc()
        {
            using (Instrument.Server.Start(5025))   // the instrument stand-in
            {
                var inst = new TestInstrument();
                inst.Open("TCPIP0::127.0.0.1::5025::SOCKET");
                inst.SetupSRQ();
                // *ESE 1 enables the operation-complete bit of the event status register, and *SRE
                // 32 lets its summary bit raise a service request, so *OPC is what ends the wait.
                inst.ScpiCommand("*ESE 1;*SRE 32");
                Assert.False(inst.WaitForSRQ(200));   // no request yet
                inst.ScpiCommand("*OPC");
                Assert.True(inst.WaitForSRQ(2000));
                Assert.Equal("1\n", inst.ScpiQuery("*ESR?"));   // still in step after the status polls
                inst.Close();
            }
        }

        [Fact]
        public void Open_WithNothingListening_ThrowsIOExceptionAndStaysNotConnected()
        {
            // Starting and then stopping a listener yields a port with nothing listening on it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var inst = new TestInstrument();
            Assert.Throws<IOException>(() => inst.Open("TCPIP0::127.0.0.1::" + port + "::SOCKET"));
            Assert.Equal(StatusState.NotConnected, inst.State);
            Assert.Equal("Not connected.", Assert.Throws<IOException>(() => inst.ScpiQuery("*IDN?")).Message);
        }

        [Fact]
        public void Query_Timeout_MarksUnresponsiveUntilTheNextAnswer()
        {
            using (var peer = new ScpiPeer())
            {
                var inst = new TestInstrument();
                inst.Open(peer.Address);
                inst.IoTimeout = 300;
                // SLOW? is never answered, so the query runs into the 300 timeout; the next
                // answered query returns State to Connected.
                Assert.Throws<TimeoutException>(() => inst.ScpiQuery("SLOW?"));
                Assert.Equal(StatusState.Unresponsive, inst.State);
                Assert.StartsWith("ACME", inst.ScpiQuery("*IDN?"));
                Assert.Equal(StatusState.Connected, inst.State);
            }
        }

        [Fact]
        public void Query_ConnectionLost_MarksNotConnectedAndRefusesLaterCalls()
        {
            using (var peer = new ScpiPeer())
            {
                var inst = new TestInstrument();
                inst.Open(peer.Address);
                // DROP? closes the socket, so the query fails with 'Connection lost', State drops
                // to NotConnected, and the next command is refused.
                Assert.Equal("Connection lost", Assert.Throws<IOException>(() => inst.ScpiQuery("DROP?")).Message);
                Assert.Equal(StatusState.NotConnected, inst.State);
                Assert.Equal("Not connected.", Assert.Throws<IOException>(() => inst.ScpiCommand("*RST")).Message);
            }
        }

        [Fact]
        public void QueryBlock_OnAnswerWithoutBlock_ReturnsNullAndStaysInStep()
        {
            using (var peer = new ScpiPeer())
            {
                var inst = new TestInstrument();
                inst.Open(peer.Address);
                // TEXT? answers a line with no '#', so ScpiQueryBlock gives null without a state
                // change, and the next *IDN? still gets its own answer.
                Assert.Null(inst.ScpiQueryBlock("TEXT?"));
                Assert.Equal(StatusState.Connected, inst.State);
                Assert.StartsWith("ACME", inst.ScpiQuery("*IDN?"));
            }
        }
    }
}
