/*
 * Drives the module through Bench one SCPI line at a time and checks three kinds of evidence: the
 * replies the host dispatches back, private module state read by reflection, and what reached the
 * instruments. That last is seen either through queries sent straight to a slot's instrument
 * object or through the sequence file read back over a separate TCP connection. Scripted replaces
 * a slot in the module's private instrument table, so a test can log every write and feed fixed
 * register replies. That is how the status mapping and the slave-before-master start order are
 * checked. Each test owns its bench in a using block, so the session closes and its connections
 * are disposed even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Agilent.Interceptor.Framework;
using Platform.Ext;
using Xunit;

namespace RenteNix.Tests
{
    public class Jobs10To18Tests
    {
        /// <summary>
        /// This is where the module uploads its list sequence on the instrument of slot 0.
        /// InstrumentFile reads it back to check the rows written.
        /// </summary>
        private const string SequenceFile = @"C:\ProgramData\Keysight\sequence_for_recall_TRX1.txt";

        /// <summary>A bench on n modules (numtrxmaxlimit=n while the session opens).</summary>
        private static Bench Modules(int n)
        {
            // Unlike Bench.Open, this neither sets the WLAN licence flag nor sends *RST.
            return new Bench(n);
        }

        private static RaldaVio.InstIo Inst(Bench b, int slot)
        {
            // Reaches the private m_exmInsts field by name, so renaming that field breaks every
            // test that queries a module directly.
            return b.Field<RaldaVio.ExmInstruments>("m_exmInsts").Inst(slot);
        }

        /// <summary>A file the module put on the stand-in of module 0, read over a connection of the test's own.</summary>
        private static string InstrumentFile(string path)
        {
            // A separate connection to port 5025, so the read goes through neither the module's
            // session nor the host's dispatch.
            using (var c = new TcpClient("127.0.0.1", 5025))
            {
                var s = c.GetStream();
                byte[] q = Encoding.ASCII.GetBytes("MMEM:DATA? \"" + path + "\"\n");
                s.Write(q, 0, q.Length);
                var r = new BinaryReader(s, Encoding.GetEncoding(28591));
                // The reply is a definite-length block: a skipped first character, one digit
                // counting the length digits, the length, then the data. For #44096 that is 4
                // digits, length 4096, then 4096 characters.
                r.ReadChar();
                int digits = r.ReadChar() - '0';
                return new string(r.ReadChars(int.Parse(new string(r.ReadChars(digits)))));
            }
        }

        /// <summary>A module of the test's own put in a slot of the module table: logs writes, answers from a script (the last reply repeats).</summary>
        private sealed class Scripted : RaldaVio.InstIo
        {
            private readonly Queue<string> replies;
            private readonly List<string> log;
            public Scripted(Bench b, int slot, List<string> log, params string[] replies) : base(slot, 0)
            {
                this.log = log;
                this.replies = new Queue<string>(replies);
                IsAnalyzerConfigured = true;
                // Overwrites the slot in the module's private m_insts array, so every later call
                // the module makes for that slot lands on this object.
                var insts = b.Field<RaldaVio.ExmInstruments>("m_exmInsts");
                ((RaldaVio.InstIo[])typeof(RaldaVio.ExmInstruments).GetField("m_insts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(insts))[slot] = this;
            }
            /// <summary>
            /// Clearing does nothing, so it neither consumes a reply nor adds a log entry.
            /// </summary>
            public override void DeviceClear() { }
            /// <summary>
            /// Entries read like "[3] INIT:PAVT", the form the start-order test searches for.
            /// </summary>
            public override void Write(string c) { log.Add("[" + ModuleIndex + "] " + c); }
            /// <summary>
            /// The last reply is never dequeued. With replies 32, 32, 0 the reads give 32, 32, 0,
            /// 0, so a loop waiting for 0 stops at the third read.
            /// </summary>
            public override string Read() { return replies.Count > 1 ? replies.Dequeue() : replies.Peek(); }
        }

        // ---- J10 generic RF port selection and terminal catalog ----

        [Fact]
        public void J10_RoutePortClose_FeedsEachModule_AndCatalogListsAllPorts()
        {
            // Two modules give eight ports: 1 to 4 on the first module and 5 to 8 on the second.
            using (var b = Modules(2))
            {
                // Each entry goes to the module its number falls in, not by list position. Port 3
                // becomes RFIO3 on slot 0 and port 6 becomes RFIO2 on slot 1. In the next line, 8
                // reaches slot 1 as RFIO4 and 1 reaches slot 0 as RFIO1.
                b.Send("QCOM:SENSe:ROUTe:PORT:CLOSe (@3,6)");
                b.Send("QCOM:SOURce:ROUTe:PORT:CLOSe (@8,1)");
                Assert.Equal("RFIO3", b.Send("FEED:RF:PORT?"));
                Assert.Equal("RFIO1", b.Send("FEED:RF:PORT:OUTP?"));
                Assert.Equal("RFIO2", Inst(b, 1).Query("FEED:RF:PORT?"));
                Assert.Equal("RFIO4", Inst(b, 1).Query("FEED:RF:PORT:OUTP?"));
                b.Send("OBVIRO:SOURce:OUTPut:PORT 2");
                // Given the indexes 1 and 4, the slot 0 input reads back RFIO4.
                b.Send("QCOM:SENSe:FEED:PORT 1,4");
                Assert.Equal("RFIO2", b.Send("FEED:RF:PORT:OUTP?"));
                Assert.Equal("RFIO4", b.Send("FEED:RF:PORT?"));
                Assert.Throws<ArgumentException>(() => b.Send("QCOM:SENSe:FEED:PORT 3"));   // needs two indexes
                // The label catalog is a count of 8, then one quoted label per module and port,
                // module by module. The switch-label catalog lists the four port names only once.
                Assert.Equal("8," + string.Join(",", new[] { 1, 2 }.SelectMany(t => new[] { 1, 2, 3, 4 }.Select(p => "'E6640A TRX" + t + " RFIO" + p + "'"))),
                    b.Send("QCOM:ROUTe:TERMinals:CATalog:RF:LABel?"));
                // Every port reports both directions and an empty technology.
                Assert.Equal("8" + string.Concat(Enumerable.Repeat(",'BOTH'", 8)), b.Send("QCOM:ROUTe:TERMinals:CATalog:RF:DIRection?"));
                Assert.Equal("8" + string.Concat(Enumerable.Repeat(",''", 8)), b.Send("QCOM:ROUTe:TERMinals:CATalog:RF:TECHnology?"));
                Assert.Equal("4,'RFIO1','RFIO2','RFIO3','RFIO4'", b.Send("QCOM:ROUTe:TERMinals:CATalog:RF:SWLabel?"));
            }
        }

        [Theory]
        [InlineData("QCOM:SENSe:ROUTe:PORT:CLOSe (@2,x)", "RFIO1")]   // a bad entry appends port 1
        [InlineData("QCOM:SENSe:ROUTe:PORT:CLOSe", "RFIO1")]          // no list: port 1
        [InlineData("QCOM:SENSe:ROUTe:PORT:CLOSe (@5)", "RFIO4")]     // module 2 absent: nothing sent
        [InlineData("QCOM:SENSe:FEED:PORT 1,9", "RFIO1")]             // no RFIO9 on the module: RFIO1
        public void J10_PortList_FallsBackToPort1_AndSkipsAbsentModules(string line, string port)
        {
            using (var b = new Bench())
            {
                // RFIO4 is set first, so a line that changes nothing still reads RFIO4, which
                // tells it apart from the fallback to RFIO1.
                b.Send("FEED:RF:PORT RFIO4");
                b.Send(line);
                Assert.Equal(port, b.Send("FEED:RF:PORT?"));
            }
        }

        // ---- J11 translator process control ----

        [Fact]
        public void J11_TranslatorProcess_IdWaitAndStart()
        {
            using (var b = new Bench())
            {
                // The module runs inside the test process, so the reported ID is this process's
                // own.
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), b.Send("KS:TRANslator:PROCess:ID?"));
                var watch = Stopwatch.StartNew();
                b.Send("KS:TRANslator:PROCess:STARt:WAIT 2");   // about one second
                // The bounds are loose enough for a slow machine.
                Assert.InRange(watch.ElapsedMilliseconds, 800, 5000);
                watch.Restart();
                b.Send("KS:TRANslator:PROCess:STARt:MODule 2");  // no translator here: the shell reports it and returns
                Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
            }
        }

        [Fact]
        public void J11_Kill_EndsOnlyAProcessNamedLikeThisOne()
        {
            // A copy of /bin/sleep under this process's name gives one process whose name matches,
            // beside a plain sleep whose name does not. Only the copy may end.
            string dir = Path.Combine(Path.GetTempPath(), "j11-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string twin = Path.Combine(dir, Process.GetCurrentProcess().ProcessName);
            File.Copy("/bin/sleep", twin);
            Process other = Process.Start(new ProcessStartInfo("/bin/sleep", "30") { UseShellExecute = false });
            Process same = Process.Start(new ProcessStartInfo(twin, "30") { UseShellExecute = false });
            try
            {
                // Polls up to 50 times at 20 ms until the copy reports its own file name, so the
                // kill compares against that name.
                for (int i = 0; i < 50 && Process.GetProcessById(same.Id).ProcessName != Path.GetFileName(twin); i++) System.Threading.Thread.Sleep(20);
                using (var b = new Bench())
                {
                    b.Send("KS:TRANslator:PROCess:KILL " + other.Id);
                    b.Send("KS:TRANslator:PROCess:KILL 999999");   // no such process: logged
                    b.Send("KS:TRANslator:PROCess:KILL " + same.Id);
                }
                // The copy must exit within 5 seconds, and the plain sleep must still be running.
                Assert.True(same.WaitForExit(5000));
                Assert.False(other.HasExited);
            }
            finally
            {
                // Kills any survivor and deletes the temporary folder even when an assertion
                // fails.
                if (!other.HasExited) other.Kill();
                if (!same.HasExited) same.Kill();
                Directory.Delete(dir, true);
            }
        }

        // ---- J12 generic analyzer settings and trigger ----

        [Fact]
        public void J12_AnalyzerSettingsAndTrigger_ReadBackAndReachTheInstrument()
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:SENSe:FREQuency 2412e6");
                // Sent as RLEVl; both POWer:REFerence? and RLEVel? then read back 7, so that
                // spelling is accepted.
                b.Send("QCOM:SENSe:RLEVl 7");
                b.Send("QCOM:SENSe:BWIDth 5e6");
                // Set through the WCDMa path and read through the generic one, so the technology
                // part of the header keeps no separate setting.
                b.Send("QCOM:WCDMa:SENSe:FILTer:TYPE 'WCDMA'");
                b.Send("QCOM:SENSe:DWELl 2");
                b.Send("QCOM:SENSe:SWEep:COUNt 5");
                b.Send("OBVIRO:SENSe:TRIGger:TYPE IF");
                b.Send("OBVIRO:SENSe:TRIGger:MODE FALLING");
                b.Send("OBVIRO:SENSe:TRIGger:LEVel -25");
                b.Send("OBVIRO:SENSe:TRIGger:OFFSet 3");
                // Frequency and bandwidth read back in Hz while no MHz unit is set. The fourth
                // value, 100, is a reference maximum that no command here sets.
                Assert.Equal(new[] { "2412000000", "7", "7", "100", "5000000", "WCDMA", "2", "5", "IF", "FALLING", "-25", "3" },
                    new[] { "QCOM:SENSe:FREQuency:CENTer?", "QCOM:SENSe:POWer:REFerence?", "QCOM:SENSe:RLEVel?", "QCOM:SENSe:POWer:REFerence:MAXimum?",
                        "QCOM:SENSe:BANDwidth?", "QCOM:SENSe:FILTer:TYPE?", "QCOM:SENSe:DWELl?", "QCOM:SENSe:SWEep:COUNt?", "OBVIRO:SENSe:TRIGger:TYPE?",
                        "OBVIRO:SENSe:TRIGger:MODE?", "OBVIRO:SENSe:TRIGger:LEVel?", "OBVIRO:SENSe:TRIGger:OFFSet?" }.Select(b.Send));
                Assert.Equal("12.288e6", b.Send("LSEQ:BTXP:DIF:BAND?"));   // the filter's acquisition width replaced the bandwidth
                // The instrument itself received the filter type, and the falling edge arrived as
                // a negative slope.
                Assert.Equal("RRC", b.Send("LSEQ:BTXP:DIF:FILT:TYPE?"));
                Assert.Equal("NEG", b.Send("TRIG:LSEQ:VID:SLOP?"));
            }
        }

        [Fact]
        public void J12_UnknownNamesKeepTheSetting_AndMHzUnitsScale()
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:TDScdma:SENSe:FILTer:TYPE TD-SCDMA");
                // An unknown filter name or trigger type leaves the earlier choice in place, and
                // "FREE RUN" was stored as FREE.
                b.Send("QCOM:SENSe:FILTer:TYPE nonsense");
                b.Send("OBVIRO:SENSe:TRIGger:TYPE FREE RUN");
                b.Send("OBVIRO:SENSe:TRIGger:TYPE bogus");
                Assert.Equal("TDScdma", b.Send("QCOM:CDMA:SENSe:FILTer:TYPE?"));
                b.Send("QCOM:SENSe:FILTer:TYPE GAUSSIAN_100KHZ");
                // The Gaussian filter name sets the instrument's filter bandwidth to 100 kHz.
                Assert.Equal("100e3", b.Send("LSEQ:BTXP:DIF:FILT:BAND?"));
                Assert.Equal("FREE", b.Send("OBVIRO:SENSe:TRIGger:TYPE?"));
                b.Send("QCOM:UNIT:FREQuency MHZ");
                // With MHZ units a bandwidth of 2 reaches the instrument as 2000000 Hz, and
                // frequency replies come back in MHz.
                b.Send("QCOM:SENSe:BANDwidth 2");
                Assert.Equal("2000000", b.Send("LSEQ:BTXP:DIF:BAND?"));
                b.Send("QCOM:SENSe:FREQuency 1950");
                Assert.Equal("1950", b.Send("QCOM:SENSe:FREQuency?"));
                b.Send("QCOM:SENSe:FREQuency 2412e6");   // above 100000: taken as Hz
                Assert.Equal("2412", b.Send("QCOM:SENSe:FREQuency?"));
            }
        }

        // ---- J13 single power measurement ----

        [Fact]
        public void J13_PowerInitiate_LoadsTheSettingsAndFetchGivesStatusAndPower()
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:SENSe:FREQuency 2412e6");
                b.Send("QCOM:SENSe:RLEVel 5");
                b.Send("QCOM:SENSe:DWELl 2");
                b.Send("QCOM:SENSe:SWEep:COUNt 3");
                b.Send("OBVIRO:SENSe:TRIGger:TYPE FREE");
                // The initiate builds one acquisition in the module's private seq field from the
                // settings above; FREE becomes the IMMediate input trigger.
                b.Send("QCOM:SENSe:POWer:INITiate");
                Acquisition acq = b.Field<ListSequence>("seq").Acquisitions.Single();
                Assert.Equal(new object[] { "2412", 2.0, 3, 5.0, "IMMediate" }, new object[] { acq.FreqChan, acq.Duration, acq.AvgCount, acq.Power, acq.InputTriggerType });
                // The uploaded sequence file holds the same values as tab-separated columns:
                // frequency in MHz, count, then level.
                Assert.Contains("\t2412\t3\t5\t", InstrumentFile(SequenceFile));
                string[] reply = b.Send("QCOM:FETCH:SENSe:POWer?").Split(',');
                Assert.Equal("0", reply[0]);   // the stand-in reports integrity 0: no bit set
                // A wide range, since the measured value is not fixed.
                Assert.InRange(double.Parse(reply[1], System.Globalization.CultureInfo.InvariantCulture), -30, -10);
                // Both query spellings must give the same reply, status first.
                Assert.Equal(string.Join(",", reply), b.Send("QCOM:SENSe:POWer:FETCH?"));
                // The error queue stays empty after a good measurement.
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        [Theory]
        [InlineData("FREERUN", "IMMediate")]
        [InlineData("IF", "VIDeo")]
        [InlineData("SOURCE_LM", "INTernal")]
        public void J13_TriggerTypeSelectsTheInputTrigger(string type, string trigger)
        {
            using (var b = new Bench())
            {
                b.Send("OBVIRO:SENSe:TRIGger:TYPE " + type);
                b.Send("QCOM:INIT:SENSe:POWer");
                // The trigger is read straight from the first acquisition, before any fetch.
                Assert.Equal(trigger, b.Field<ListSequence>("seq").Acquisitions[0].InputTriggerType);
            }
        }

        // ---- J14 list-mode power measurement ----

        [Fact]
        public void J14_PowerList_OneResultPerSegment_BlueBarMarked()
        {
            using (var b = new Bench())
            {
                // Durations, offsets and the measurement duration are given in ms and read back in
                // seconds: 1,2,1 becomes 0.001,0.002,0.001, and 0.5 becomes 0.0005.
                b.Send("QCOM:SENSe:LIST:SEGMent:COUNT 3");
                b.Send("QCOM:SENSe:LIST:SEGMent:DURation 1,2,1");
                b.Send("QCOM:SENSe:LIST:SEGMent:FREQuency:CENTer 1950e6,1960e6,1970e6");
                b.Send("QCOM:SENSe:LIST:SEGMent:RLEVel 10,0,-10");
                b.Send("QCOM:SENSe:LIST:MOFFset 0.1,0.1,0.1");
                b.Send("QCOM:SENSe:LIST:MDURation 0.5");
                // Operation 0 marks a segment that is not measured. Only 1950 and 1970 MHz become
                // acquisitions, and the fetch puts # in the middle segment's first field.
                b.Send("QCOM:SENSe:LIST:SEGMent:OPERation 1,0,1");
                Assert.Equal(new[] { "3", "1000", "0.001,0.002,0.001", "10,0,-10", "0.0001,0.0001,0.0001", "0.0005" },
                    new[] { "QCOM:SENSe:LIST:SEGMent:COUNT?", "QCOM:SENSe:LIST:SEGMent:MAXCount?", "QCOM:SENSe:LIST:SEGMent:DURation?",
                        "QCOM:SENSe:LIST:SEGMent:RLEVl?", "QCOM:SENSe:LIST:MOFFset?", "QCOM:SENSe:LIST:MDURation?" }.Select(b.Send));
                b.Send("QCOM:INITiate:POWer:LIST");
                Assert.Equal(new[] { "1950", "1970" }, b.Field<ListSequence>("seq").Acquisitions.Select(a => a.FreqChan));
                Assert.Equal("1", b.Send("QCOM:SENSe:POWer:LIST:STATus?"));
                string[] reply = b.Send("QCOM:FETCH:SENSe:POWer:LIST?").Split(',');
                Assert.Equal(new[] { "0", "#", "0" }, new[] { reply[0], reply[2], reply[4] });
                // Six fields, two per segment, with the skipped segment included.
                Assert.Equal(6, reply.Length);
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        [Fact]
        public void J14_ShortListsRepeatTheirFirstValue_AndNoMeasDurationSkipsTheInit()
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:SENSe:BANDwidth 20e6");
                // The expected value is formatted with the invariant culture so the number text
                // matches the reply exactly.
                Assert.Equal((268435456 / 25e6 / 1e-3).ToString(System.Globalization.CultureInfo.InvariantCulture), b.Send("QCOM:SENSe:LIST:MAXDuration?"));
                b.Send("QCOM:SENSe:LIST:SEGMent:COUNT 3");
                // One frequency and one level for three segments make the first value repeat, so a
                // single acquisition at 1950 MHz carries three analysis steps.
                b.Send("QCOM:SENSe:LIST:SEGMent:FREQuency:CENTer 1950e6");
                b.Send("QCOM:SENSe:LIST:SEGMent:RLEVl -5");
                b.Send("QCOM:POWer:LIST:INITiate");
                ListSequence seq = b.Field<ListSequence>("seq");
                Assert.Equal("1950", seq.Acquisitions.Single().FreqChan);
                Assert.Equal(3, seq.Acquisitions[0].AnalysisSteps.Count);
                Assert.Equal(6, b.Send("QCOM:FETCH:SENSe:POWer:LIST?").Split(',').Length);
                b.Send("QCOM:SENSe:LIST:SEGMent:COUNT 2");
                // MDURation is sent with no value, and the next initiate leaves the earlier
                // sequence as it was.
                b.Send("QCOM:SENSe:LIST:MDURation");
                b.Send("QCOM:INITiate:POWer:LIST:INITiate");
                Assert.Equal(3, seq.Acquisitions[0].AnalysisSteps.Count);   // not rebuilt
            }
        }

        [Fact]
        public void J14_ListStartingWithABlueBar_MeasuresTheOtherSegments()
        {
            using (var b = new Bench())
            {
                b.Run("QCOM:SENSe:LIST:SEGMent:COUNT 3", "QCOM:SENSe:LIST:SEGMent:FREQuency:CENTer 1950e6",
                    "QCOM:SENSe:LIST:SEGMent:RLEVl -5", "QCOM:SENSe:LIST:SEGMent:OPERation 0,1,1", "QCOM:POWer:LIST:INITiate");
                // With the first segment unmeasured, the other two segments become the two
                // analysis steps.
                Assert.Equal(2, b.Field<ListSequence>("seq").Acquisitions.Single().AnalysisSteps.Count);
            }
        }

        // ---- J15 IQ capture ----

        [Theory]
        [InlineData(2, "APH", 1.0)]
        [InlineData(0, "RDAT", 0.70710678)]   // format 0 divides by sqrt(2)
        public void J15_IqCapture_ReplyIsPrefixAndBlockOfInterleavedFloats(int format, string type, double scale)
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:SENSe:IQ:RATE 20e6");
                b.Send("QCOM:SENSe:IQ:COUNt 4096");
                b.Send("QCOM:FETCH:SENSe:IQ:FORMat " + format);
                Assert.Equal(new[] { "20000000", "4096" }, new[] { b.Send("QCOM:SENSe:IQ:RATE?"), b.Send("QCOM:SENSe:IQ:COUNt?") });
                b.Send("QCOM:INITiate:IQ");
                // The format chosen before the initiate decides the instrument's data type.
                Assert.Equal(type, b.Send("LSEQ:BIQD:TYPE?"));
                // A 20 MHz sample rate gives a 16 MHz acquisition bandwidth on the instrument.
                Assert.Equal("16000000", b.Send("LSEQ:BIQD:DIF:BAND?"));
                // Duration is in ms: 4096 / 20e6 × 1000 = 0.2048.
                Assert.Equal(4096 / 20e6 * 1000, b.Field<ListSequence>("seq").Acquisitions[0].Duration, 9);
                string reply = b.Send("QCOM:FETCH:SENSe:IQ?");
                // The reply is the prefix "2, 5" followed by a block header of 4 length digits and
                // 4096 bytes of data.
                Assert.StartsWith("2, 5#44096", reply);
                // The block's characters are turned back into bytes with the block encoder before
                // the floats are read.
                byte[] data = BinaryBlock.GetEncoder().GetBytes(reply.Substring("2, 5#44096".Length));
                Assert.Equal(4096, data.Length);   // 512 I/Q pairs of the stand-in's 512 + 512 samples
                // These are the first two I/Q pairs: amplitude 0.1 times the scale, with phase 0
                // and then π/16, so the signal advances π/16 per sample.
                Assert.Equal(new[] { 0.1 * scale, 0, 0.1 * scale * Math.Cos(Math.PI / 16), 0.1 * scale * Math.Sin(Math.PI / 16) },
                    Enumerable.Range(0, 4).Select(i => (double)BitConverter.ToSingle(data, 4 * i)), new Near());
            }
        }

        private sealed class Near : IEqualityComparer<double>
        {
            /// <summary>
            /// Floats from the block carry rounding, so values within 1e-6 count as equal.
            /// </summary>
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-6; }
            /// <summary>
            /// A constant hash keeps values that Equals treats as equal from hashing apart.
            /// </summary>
            public int GetHashCode(double x) { return 0; }
        }

        // ---- J16 generic generator ----

        [Fact]
        public void J16_Generator_StateFrequencyPowerWaveformAndRepeat()
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:SOURce:STATe ON");
                b.Send("QCOM:SOURce:FREQuency 1950e6");
                b.Send("QCOM:SOURce:POWer -35.5");
                b.Send("OBVIRO:GSM:SOURce:WAVeform 'GMSK'");
                b.Send("QCOM:GENerator:REPeat 4");
                b.Send("QCOM:SOURce:POWer:ATTenuation:MODE manual");
                // Frequency limits come back in Hz (6 GHz and 10 MHz) and power limits as 20 and
                // -150. The repeat count of 4 shows as the sweep count under both the generic and
                // WLAN paths, and "manual" is stored as MAN.
                Assert.Equal(new[] { "1", "1950000000", "-35.5", "GMSK", "4", "4", "MAN", "6000000000", "10000000", "20", "-150" },
                    new[] { "QCOM:SOURce:STATe?", "QCOM:SOURce:FREQuency?", "QCOM:SOURce:POWer?", "OBVIRO:GENErator:WAVEform?", "QCOM:SOURce:SWEep:COUNt?",
                        "QCOM:WLAN:SOURce:SWEep:COUNt?", "QCOM:SOURce:POWer:ATTenuation:MODE?", "QCOM:SOURce:FREQuency:MAXimum?", "QCOM:SOURce:FREQuency:MINimum?",
                        "QCOM:SOURce:POWer:LEVel:MAXimum?", "QCOM:SOURce:POWer:LEVel:MINimum?" }.Select(b.Send));
                // Choosing GMSK loads its waveform file on the instrument and turns ARB and
                // modulation on; CW turns both off again.
                Assert.Equal("\"QC_GSM_DL.wfm\"", b.Send("SOUR:RAD:ARB:WAV?"));
                Assert.Equal(new[] { "1", "1" }, new[] { b.Send("SOUR:RAD:ARB?"), b.Send("OUTP:MOD?") });
                b.Send("OBVIRO:SOURce:WAVeform CW");
                Assert.Equal(new[] { "CW", "0", "0" }, new[] { b.Send("OBVIRO:SOURce:WAVeform?"), b.Send("SOUR:RAD:ARB?"), b.Send("OUTP:MOD?") });
            }
        }

        [Fact]
        public void J16_UnknownNamesKeepTheSetting_AndLimitsFollowTheUnits()
        {
            using (var b = new Bench())
            {
                b.Send("OBVIRO:SOURce:WAVeform CW");
                // ARB is switched on directly at the instrument. The unknown QPSK name then
                // changes neither the waveform nor the ARB state.
                b.Send("SOUR:RAD:ARB ON");
                b.Send("OBVIRO:SOURce:WAVeform QPSK");
                b.Send("QCOM:SOURce:POWer:ATTenuation:MODE MAN");
                b.Send("QCOM:SOURce:POWer:ATTenuation:MODE foo");
                Assert.Equal(new[] { "CW", "1", "MAN" }, new[] { b.Send("OBVIRO:CDMA:GENErator:WAVEform?"), b.Send("SOUR:RAD:ARB?"), b.Send("QCOM:SOURce:POWer:ATTenuation:MODE?") });
                b.Send("QCOM:UNIT:FREQuency MHZ");
                // Frequency limits follow the unit too: 6000 and 10 MHz.
                Assert.Equal(new[] { "6000", "10" }, new[] { b.Send("QCOM:SOURce:FREQuency:MAXimum?"), b.Send("QCOM:SOURce:FREQuency:MINimum?") });
                b.Send("QCOM:SOURce:FREQuency 1950");
                // 1950 in MHz reaches the instrument as 1950000000 Hz.
                Assert.Equal("1950000000", b.Send("SOUR:FREQ?"));
                b.Send("QCOM:SOURce:FREQuency:CENTer 2412e6");   // above 100000: taken as Hz
                Assert.Equal("2412", b.Send("QCOM:SOURce:FREQuency?"));
            }
        }

        // ---- J17 generic source list ----

        [Fact]
        public void J17_SourceListWithoutWaveforms_QueuesTheFailure()
        {
            using (var b = new Bench())
            {
                // Without waveform names the initiate fails inside the module. Run shows that no
                // reply comes back, and the failure message waits in the error queue with code -1.
                b.Run("OBVIRO:SOURce:LIST:SEGMent:COUNT 3", "OBVIRO:SOURce:LIST:SEGMent:FREQuency 1950e6,1960e6,1970e6", "OBVIRO:SOURce:LIST:INITiate");
                Assert.Equal("-1,Index was outside the bounds of the array.", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        [Fact]
        public void J17_SourceList_StepsPerSegmentLoadedAndStarted()
        {
            using (var b = new Bench())
            {
                // Switched off first, so the final SOUR:LIST? reply of 1 shows the initiate
                // started the list.
                b.Send("SOUR:LIST OFF");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:COUNT 3");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:DURation 2,1,3");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:STATe ON,OFF,ON");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:FREQuency 1950e6,1960e6,1970e6");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:POWer -20,-30,-40");
                // Waveforms set under the GSM path read back under WCDMa as one list.
                b.Send("OBVIRO:GSM:SOURce:LIST:SEGMent:WAVEform 'GMSK','CW','CW'");
                b.Send("OBVIRO:SENSe:TRIGger:TYPE FREE");
                Assert.Equal(new[] { "3", "1000", "0.002,0.001,0.003", "ON,OFF,ON", "-20,-30,-40", "GMSK,CW,CW" },
                    new[] { "OBVIRO:SOURce:LIST:SEGMent:COUNT?", "OBVIRO:SOURce:LIST:SEGMent:MAXCount?", "OBVIRO:SOURce:LIST:SEGMent:DURation?",
                        "OBVIRO:SOURce:LIST:SEGMent:STATe?", "OBVIRO:SOURce:LIST:SEGMent:POWer?", "OBVIRO:WCDMa:SOURce:LIST:SEGMent:WAVEform?" }.Select(b.Send));
                b.Send("MMEM:DEL \"WFM1\\QC_GSM_DL.wfm\"");   // not in the ARB's memory yet
                b.Send("OBVIRO:SOURce:LIST:INITiate");
                Assert.Contains("\"QC_GSM_DL.wfm\"", b.Send("SOUR:RAD:ARB:CAT?"));   // GMSK: its file loaded
                // Each row holds the index, trigger, frequency in MHz, level, and a column reading
                // Cont for GMSK, OFF for the segment whose state is OFF, and CW for CW. The last
                // field is the duration in ms.
                Assert.Equal(new[] { "1\tIMMediate\t1\tNONE\tDOWN\t1950\t-20\tCont\tTIME\t2", "2\tIMMediate\t1\tNONE\tDOWN\t1960\t-30\tOFF\tTIME\t1",
                    "3\tIMMediate\t1\tNONE\tDOWN\t1970\t-40\tCW\tTIME\t3" }, SourceSteps());
                Assert.Equal("1", b.Send("SOUR:LIST?"));
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        /// <summary>The source steps of the uploaded sequence file, up to their duration column.</summary>
        private static string[] SourceSteps()
        {
            string text = InstrumentFile(SequenceFile);
            // Starts at the source header, keeps only rows beginning with a digit, drops a
            // trailing carriage return and cuts each row to its first ten fields.
            return text.Substring(text.IndexOf("### Source ###")).Split('\n').Where(l => l.Length > 0 && char.IsDigit(l[0]))
                .Select(l => string.Join("\t", l.TrimEnd('\r').Split('\t').Take(10))).ToArray();
        }

        /// <summary>
        /// An IF trigger adds a lead-in step, giving three steps for two segments, and starts the
        /// list. SOURCE_LM gives one step per segment and leaves the list stopped.
        /// </summary>
        [Theory]
        [InlineData("IF", "1\tIMMediate|1950|CONTinuous;2\tINTernal|1950|TIME;3\tIMMediate|1950|TIME", "1")]   // lead-in step, started
        [InlineData("SOURCE_LM", "1\tIMMediate|1950|TIME;2\tIMMediate|1950|TIME", "0")]                          // loaded only
        public void J17_TriggerTypeShapesTheSteps_AndShortListsRepeatTheirFirstValue(string type, string steps, string started)
        {
            using (var b = new Bench())
            {
                b.Send("SOUR:LIST OFF");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:COUNT 2");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:DURation 1");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:STATe ON");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:FREQuency 1950e6");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:POWer -20");
                b.Send("OBVIRO:SOURce:LIST:SEGMent:WAVEform 'CDMA2000'");
                b.Send("OBVIRO:SENSe:TRIGger:TYPE " + type);
                b.Send("OBVIRO:INIT:SOURce:LIST");
                // Each step is cut down to its index and trigger, frequency and ninth field,
                // joined the way the theory rows write them.
                Assert.Equal(steps.Split(';'), SourceSteps().Select(s => { var f = s.Split('\t'); return f[0] + "\t" + f[1] + "|" + f[5] + "|" + f[8]; }));
                Assert.Equal(started, b.Send("SOUR:LIST?"));
            }
        }

        // ---- J18 APvT on master/slave modules ----

        [Fact]
        public void J18_APvT_ConfiguresMasterAndSlave_AndJoinsTheirResults()
        {
            // Four modules, so that slots 1 and 3 exist for the master and the slave.
            using (var b = Modules(4))
            {
                RaldaVio.InstIo master = Inst(b, 1), slave = Inst(b, 3);
                b.Send("OBVIRO:APVT:CONF:MODE DUAL");   // presets first
                Assert.Equal("DUAL", b.Send("OBVIRO:APVT:CONF:MODE?"));
                b.Send("QCOM:SENSe:RLEVel 10");
                b.Send("OBVIRO:SENSe:TRIGger:LEVel -20");
                b.Send("OBVIRO:APVT:SEGM:NUM 3");
                b.Send("OBVIRO:APVT:SEGM:TYPE SS");
                b.Send("OBVIRO:APVT:SEGM:LEN 0.5,0.25,0.25");
                b.Send("OBVIRO:APVT:SEGM:MLEN 0.4");
                b.Send("OBVIRO:APVT:SEGM:OFFS 0.1");
                b.Send("OBVIRO:APVT:TRIG:TYPE 2");
                b.Send("OBVIRO:APVT:MEAS:INIT");
                Assert.Equal("0", b.Send("OBVIRO:APVT:MEAS:STAT?"));   // ANALYZER_OK: the stand-in is idle
                // Both modules get 3 segments, a trigger source from TRIG:TYPE 2, and a video
                // level of -10, which equals the -20 trigger level plus the reference level 10.
                // The 0.3 interval matches MLEN minus OFFS both here (0.4 − 0.1) and in the
                // start-order test (0.5 − 0.2).
                foreach (var m in new[] { master, slave })
                    Assert.Equal(new[] { "NR5G", "3", "0.3", "EXTernal1", "-10" },
                        new[] { "INST:SEL?", "SENS:PAVT:SEGM?", "SENS:PAVT:SEGM:INT?", "TRIG:PAVT:SOUR?", "TRIG:VID:LEV?" }.Select(m.Query));
                Assert.Equal(new[] { "MASTer", "SLAVe" }, new[] { master.Query("PAVT:SYNC?"), slave.Query("PAVT:SYNC?") });
                // For each result query, the single form returns the master's reply, and the dual
                // form joins the master and slave replies with ", ".
                foreach (string[] r in new[] { new[] { "FETC:PAVT5?", "OBVIRO:APVT:MEAS:SNGL:FREQ:ERR?", "OBVIRO:APVT:MEAS:DUAL:FREQ:ERR?" },
                    new[] { "FETC:PAVT2?", "OBVIRO:APVT:SNGL:MEAS:PHAS?", "QCOM:APVT:DUAL:MEAS:PHAS?" }, new[] { "FETC:PAVT3?", "QCOM:APVT:SNGL:MEAS:AMP?", "QCOM:APVT:DUAL:MEAS:AMP?" } })
                {
                    Assert.Equal(master.Query(r[0]), b.Send(r[1]));
                    Assert.Equal(master.Query(r[0]) + ", " + slave.Query(r[0]), b.Send(r[2]));
                }
                // The dual time list is the single list repeated once per module.
                Assert.Equal("0, 0.25, 0.5", b.Send("QCOM:APVT:SNGL:MEAS:TIME?"));
                Assert.Equal("0, 0.25, 0.5, 0, 0.25, 0.5", b.Send("QCOM:APVT:DUAL:MEAS:TIME?"));
                // An unknown trigger type throws rather than being ignored.
                Assert.Throws<Exception>(() => b.Send("OBVIRO:APVT:TRIG:TYPE 7"));
            }
        }

        [Theory]
        [InlineData("OBVIRO:APVT:TRIG:STAT?", 0, "0", "1")]    // *OPC? 0: TRIG_ERROR
        [InlineData("OBVIRO:APVT:TRIG:STAT?", 0, "1", "0")]    // operation complete: TRIG_OK
        [InlineData("OBVIRO:APVT:TRIG:STAT?", 0, "2", "2")]    // otherwise TRIG_TIMEOUT
        [InlineData("OBVIRO:APVT:MEAS:STAT?", 1, "16", "2")]   // timeout bit: ANALYZER_ERR
        [InlineData("OBVIRO:APVT:MEAS:STAT?", 1, "32", "1")]   // executing: ANALYZER_INIT
        [InlineData("OBVIRO:APVT:MEAS:STAT?", 1, "64", "1")]
        [InlineData("OBVIRO:APVT:MEAS:STAT?", 1, "0", "0")]    // ANALYZER_OK
        public void J18_StatusQueries_MapTheRegisterBits(string query, int slot, string register, string status)
        {
            using (var b = new Bench())
            {
                // The constructor installs the script in the slot, and its one reply answers every
                // register read.
                new Scripted(b, slot, new List<string>(), register);
                Assert.Equal(status, b.Send(query));
            }
        }

        [Fact]
        public void J18_MeasInit_StartsTheMasterAfterTheSlaveIsDone()
        {
            using (var b = new Bench())
            {
                var log = new List<string>();
                // The master sits in slot 1. The slave in slot 3 reports 32 twice, then 0.
                new Scripted(b, 1, log, "0");
                new Scripted(b, 3, log, "32", "32", "0");
                b.Send("OBVIRO:APVT:SEGM:NUM 2");
                b.Send("OBVIRO:APVT:SEGM:MLEN 0.5,0.5");
                b.Send("OBVIRO:APVT:SEGM:OFFS 0.2,0.1");
                b.Send("OBVIRO:APVT:TRIG:TYPE 0");
                b.Send("OBVIRO:APVT:MEAS:INIT");
                // From the slave's INIT on, the log shows three condition polls until the register
                // reads 0, and only then the master's INIT.
                Assert.Equal(new[] { "[3] INIT:PAVT", "[3] STAT:OPER:COND?", "[3] STAT:OPER:COND?", "[3] STAT:OPER:COND?", "[1] INIT:PAVT" }, log.Skip(log.IndexOf("[3] INIT:PAVT")));
                Assert.Contains("[1] SENSE:PAVTime:SEGMents:INTerval 0.3", log);
                // Trigger type 0 becomes an immediate trigger source.
                Assert.Contains("[3] TRIG:PAVT:SOUR IMMediate", log);
            }
        }
    }
}
