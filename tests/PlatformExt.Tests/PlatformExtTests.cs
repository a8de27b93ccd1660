/*
 * Tests the list-sequence file format, result parsing and instrument control of the Ext module.
 * ListSequence is saved under a German culture and reloaded. AnsweringExt swaps the SCPI calls of
 * ExtInstrument for canned replies, so that GetListSequencerResults and FillTraceData get exact
 * value streams. Settings classes round-trip through a temporary directory, and a loopback
 * ScpiPeer records the command order of Open, LoadSequence and ArmTrigger, including the
 * length-framed MMEM:DATA transfer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Platform;
using Platform.Ext;
using Xunit;

// ComponentSettings and ResultBase keep static state; the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformExt.Tests
{
    public class PlatformExtTests
    {
        // One acquisition with two analysis steps (TxPower+SEM, QpskEvm) and one source step.
        static ListSequence BuildSequence()
        {
            var seq = new ListSequence();
            // Unset properties keep defaults that show up in the saved row, such as NONE, ZERO and
            // RFIO0; MeasurementBitmap 1 | 512 is 513.
            var acq = new Acquisition { Number = 1, Standard = "WCDMA", FreqChan = "1922.4", Power = -10.5, Duration = 2.5, InputTriggerType = "VIDeo", MpaPreamp = true, IntegrationType = "PRIMary" };
            acq.AnalysisSteps.Add(new AnalysisStep(acq) { Number = 1, AbsoluteOffset = 0.25, Duration = 1.5, MeasurementBitmap = 1 | 512, Power = -12.75 });
            acq.AnalysisSteps.Add(new AnalysisStep(acq) { Number = 2, MeasurementBitmap = 4096 });
            seq.Acquisitions.Add(acq);
            seq.SourceSteps.Add(new SourceStep { Number = 1, Frequency = "2112.4", Power = -40.25, Waveform = "QC.wfm", DurationType = "TIME", Duration = 180, OutputTrigger = true, MpaTxPortBitmap = 5 });
            return seq;
        }

        static string[] Lines(byte[] text)
        {
            // Splitting on LF and dropping CR makes the checks independent of the line ending; the
            // trailing newline yields a final empty entry.
            return Encoding.UTF8.GetString(text).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        // Catches: wrong column index in the 1.3.0 maps, wrong section/header/version order, steps
        // not written under their acquisition, decimals written in the user's culture.
        [Fact]
        public void Save_WritesSequenceFileVersion130()
        {
            var seq = BuildSequence();
            var ms = new MemoryStream();
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes one half as 0,5, so -10.5 in the file proves the writer uses the
            // invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { seq.Save(ms); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            var lines = Lines(ms.ToArray());

            // The header has 23 tab-separated columns: 18 acquisition columns (0-17), then 5 step
            // columns (18-22), so the bitmap heading at 21 is the fourth step column.
            var head = lines[0].Split('\t');
            Assert.Equal(23, head.Length);
            Assert.Equal("#Acq Number", head[0]);
            Assert.Equal("Integration Type", head[17]);
            Assert.Equal("Measurement Bitmap", head[21]);
            Assert.Equal("### Analyzer ###", lines[1]);
            Assert.Equal("Version:1.3.0", lines[2]);

            var acq = lines[3].Split('\t');
            // The acquisition row stops after its 18 cells, with no empty step cells, and writes
            // bools as True.
            Assert.Equal(new[] { "1", "WCDMA", "NONE", "Ms", "1922.4", "1", "-10.5", "ZERO", "0.5", "2.5", "VIDeo", "-20", "0", "NONE", "-20", "RFIO0", "True", "PRIMary" }, acq);

            var step1 = lines[4].Split('\t');
            Assert.Equal(23, step1.Length);
            // A step row follows its acquisition, leaves the 18 acquisition cells empty, and holds
            // number, offset, duration, bitmap and power.
            Assert.All(step1.Take(18), c => Assert.Equal("", c));
            Assert.Equal(new[] { "1", "0.25", "1.5", "513", "-12.75" }, step1.Skip(18));
            Assert.Equal("4096", lines[5].Split('\t')[21]);

            var srcHead = lines[6].Split('\t');
            Assert.Equal(12, srcHead.Length);
            Assert.Equal("#Step Number", srcHead[0]);
            Assert.Equal("### Source ###", lines[7]);
            Assert.Equal("Version:1.3.0", lines[8]);
            // The source section repeats the pattern with 12 columns; IMMediate, 0.1, NONE and
            // DOWN come from the step's defaults.
            Assert.Equal(new[] { "1", "IMMediate", "0.1", "NONE", "DOWN", "2112.4", "-40.25", "QC.wfm", "TIME", "180", "True", "5" }, lines[9].Split('\t'));
            Assert.Equal("", lines[10]);
            Assert.Equal(11, lines.Length);
            Assert.False(seq.IsDirty);
        }

        // Catches: a saved sequence with a source step (byte MpaTxPortBitmap) failing to load.
        [Fact]
        public void Load_ReadsASavedSequenceWithItsSourceStep()
        {
            var ms = new MemoryStream();
            BuildSequence().Save(ms);
            bool valid;
            // The out flag reports whether the file parsed; the stream is a fresh copy positioned
            // at 0.
            var seq = new ListSequence(new MemoryStream(ms.ToArray()), out valid);
            Assert.True(valid);
            Assert.Equal(5, seq.SourceSteps.Single().MpaTxPortBitmap);
        }

        // Answers the queries from the test, as the module's PipedExtInstrument answers from its pipeline.
        class AnsweringExt : ExtInstrument
        {
            public readonly List<string> Sent = new List<string>();
            public byte[] Block;
            readonly string fetchReply;
            public AnsweringExt(string fetchReply) { this.fetchReply = fetchReply; State = StatusState.Connected; }
            public override void ScpiCommand(string command) { Sent.Add(command); }
            public override string ScpiQuery(string query, bool isSilent = false)
            {
                Sent.Add(query);
                if (query == "FETCh:LSEQ?") return fetchReply;
                if (query == "INST:NSEL?") return "123";
                if (query == "SERV:LSEQ:SIQD:NUMB:ACQ?") return "1";
                if (query.StartsWith("SYST")) return "+0,\"No error\"";
                return "0";
            }
            public override byte[] ScpiQueryBlock(string query, bool isSilent = false) { Sent.Add(query); return Block; }
        }

        static string Csv(params object[] values)
        {
            // The invariant culture keeps the decimal point, whatever culture the test runs under.
            return string.Join(",", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        // Catches: head fields or counts read in the wrong order, a block taken from the wrong bit,
        // result types mapped to the wrong bitmap, TxPower/SEM fields read from wrong indices, a
        // lower/upper acquisition dropping the wrong number of values (shifting the next one).
        [Fact]
        public void GetListSequencerResults_FillsResultsByBitmap()
        {
            var seq = BuildSequence();
            seq.Acquisitions.Add(new Acquisition { Number = 2, IntegrationType = "UPPer" });
            var acq3 = new Acquisition { Number = 3 };
            acq3.AnalysisSteps.Add(new AnalysisStep(acq3) { Number = 1, MeasurementBitmap = 1 });
            seq.Acquisitions.Add(acq3);

            // Of the 75 SEM values, index 0 is 1 (the verdict) and every other index i holds i +
            // 0.5, so each expected number below names its index.
            var sem = Enumerable.Range(0, 75).Select(i => (object)(i == 0 ? 1 : i + 0.5)).ToArray();
            // One acquisition block holds integrity 11 and step count 2. Step one has integrity
            // 21, bitmap 513, TxPower (result integrity 0, count 4, verdict 0, limits 5 and -5,
            // power 12.25) and SEM (integrity 0, count 75, values). Step two has integrity 22,
            // bitmap 4096, result integrity 3, count 2, values 7.5 and 8.5.
            var acq1 = Csv(new object[] { 11, 2, 21, 513, 0, 4, 0, 5, -5, 12.25, 0, 75 }.Concat(sem).Concat(new object[] { 22, 4096, 3, 2, 7.5, 8.5 }).ToArray());
            // After CSV come integrity summary 2 and acquisition count 3. Acquisition 2 (UPPer,
            // with no steps of its own) gets the same block, whose values must all be consumed so
            // that acquisition 3 (integrity 33, one TxPower step with power -7.5) lines up.
            var reply = Csv(1, "CSV", 2, 3) + "," + acq1 + "," + acq1 + "," + Csv(33, 1, 34, 1, 1, 4, 0, 5, -5, "-7.5\n");
            var inst = new AnsweringExt(reply);
            string error = "none";

            Assert.True(inst.GetListSequencerResults(seq, ref error, 5, false));
            Assert.Equal("none", error);
            Assert.Contains("FETCh:LSEQ?", inst.Sent);
            Assert.True(seq.HasResults);
            Assert.Equal(2, seq.IntegritySummary);
            Assert.Equal(11, seq.Acquisitions[0].Integrity);

            var step = seq.Acquisitions[0].AnalysisSteps[0];
            Assert.Equal(21, step.Integrity);
            // Results appear in bit order: TxPower for bit 1, then SEM for bit 512.
            Assert.Equal(new[] { typeof(ResultTxPower), typeof(ResultSEM) }, step.MeasurementResults.Select(r => r.GetType()));
            var tx = step.GetSpecificResult<ResultTxPower>();
            Assert.Equal(new[] { 0, 5, -5 }, new[] { tx.Verdict, tx.VerdictUpperLimit, tx.VerdictLowerLimit });
            Assert.Equal(12.25, tx.Power);
            var s = step.GetSpecificResult<ResultSEM>();
            Assert.Equal(1, s.Verdict);
            // Indices 1 and 2 hold the reference values. From index 3, six offsets take ten values
            // each, five negative then five positive: negative power at 3, 13, ... 53, positive at
            // 8, ... 58, and the last positive field of offset six at 62. Indices 63 to 74
            // alternate negative and positive margins.
            Assert.Equal(1.5, s.ReferenceAbsolutePowerCentreFrequency);
            Assert.Equal(2.5, s.ReferencePeakFrequencyInCenterFrequency);
            Assert.Equal(new[] { 3.5, 13.5, 23.5, 33.5, 43.5, 53.5 }, s.NegOffsetRelativeIntegratedPower);
            Assert.Equal(new[] { 8.5, 18.5, 28.5, 38.5, 48.5, 58.5 }, s.PosOffsetRelativeIntegratedPower);
            Assert.Equal(62.5, s.PosOffsetPeakOffsetFrequencyFromCentreFrequency[5]);
            Assert.Equal(new[] { 63.5, 65.5, 67.5, 69.5, 71.5, 73.5 }, s.NegOffsetMinimumMarginLimitLine);
            Assert.Equal(new[] { 64.5, 66.5, 68.5, 70.5, 72.5, 74.5 }, s.PosOffsetMinimumMarginLimitLine);

            var generic = Assert.IsType<ResultGeneric>(Assert.Single(seq.Acquisitions[0].AnalysisSteps[1].MeasurementResults));
            // Bitmap 4096 gets no typed result here, so its values stay raw in a ResultGeneric.
            Assert.Equal(new[] { 7.5, 8.5 }, generic.RawResults);
            // Result integrity 3 decodes to TriggerError plus InputOverload, and 1 alone, in
            // acquisition 3, to TriggerError.
            Assert.Equal(ResultBase.IntegrityIndicator.TriggerError | ResultBase.IntegrityIndicator.InputOverload, generic.IntegrityValue);

            Assert.Equal(33, seq.Acquisitions[2].Integrity);
            var last = Assert.IsType<ResultTxPower>(Assert.Single(acq3.AnalysisSteps[0].MeasurementResults));
            Assert.Equal(ResultBase.IntegrityIndicator.TriggerError, last.IntegrityValue);
            Assert.Equal(-7.5, last.Power);
        }

        // Catches: a bitmap mismatch or a reply cut short escaping as an exception (the module
        // expects false), or results marked present after a failed fill.
        [Theory]
        [InlineData("1,CSV,0,1,11,1,21,2,0,4,0,5,-5,12.25\n")] // bitmap 2 returned for a TxPower step
        [InlineData("1,CSV,0,1,11,1,21,1,0,4,0,5\n")]          // 4 values announced, 2 sent
        public void GetListSequencerResults_BadReply_ReturnsFalse(string reply)
        {
            var seq = new ListSequence();
            var acq = new Acquisition { Number = 1 };
            acq.AnalysisSteps.Add(new AnalysisStep(acq) { Number = 1, MeasurementBitmap = 1 });
            seq.Acquisitions.Add(acq);
            string error = "";

            Assert.False(new AnsweringExt(reply).GetListSequencerResults(seq, ref error, 5, false));
            // A failed fill must leave HasResults false, so partial values are not reported as
            // results.
            Assert.False(seq.HasResults);
        }

        // Catches: a 20- or 21-value modulation accuracy reply failing the fetch (the last three
        // values are optional).
        [Theory]
        [InlineData(20)]
        [InlineData(21)]
        public void GetListSequencerResults_ModAccuracyWithoutItsLastValues(int count)
        {
            var seq = new ListSequence();
            var acq = new Acquisition { Number = 1 };
            acq.AnalysisSteps.Add(new AnalysisStep(acq) { Number = 1, MeasurementBitmap = 2048 });
            seq.Acquisitions.Add(acq);
            var values = Enumerable.Range(0, count).Select(i => (object)(i + 0.5));
            string error = "";

            // With 20 values, DataRate is value 19 (19.5) and both burst powers stay 0; with 21
            // values, the extra one, 20.5, becomes BurstPowerAverage.
            Assert.True(new AnsweringExt(Csv(new object[] { 1, "CSV", 0, 1, 11, 1, 21, 2048, 0, count }.Concat(values).ToArray()) + "\n").GetListSequencerResults(seq, ref error, 5, false));
            var r = acq.AnalysisSteps[0].GetSpecificResult<ResultModulationAccuracy>();
            Assert.Equal(new[] { 19.5, count > 20 ? 20.5 : 0, 0 }, new[] { r.DataRate, r.BurstPowerAverage, r.BurstPowerPeak });
        }

        // Catches: a +Inf trace sample stored over the NaN it maps to.
        [Fact]
        public void FillTraceData_MapsInfiniteSamplesToNaN()
        {
            // The block holds a leading byte, then point count 3 from BitConverter (host byte
            // order), then 16 zero bytes, then six float samples.
            var data = new List<byte> { 1 };
            data.AddRange(BitConverter.GetBytes(3));
            data.AddRange(new byte[16]);
            foreach (var f in new[] { 1f, 0f, float.PositiveInfinity, 0f, 0f, 0f })
                data.AddRange(BitConverter.GetBytes(f));
            var inst = new AnsweringExt("") { Block = data.ToArray() };
            var acq = new Acquisition { Number = 1 };

            inst.FillTraceData(acq);
            Assert.Equal(new[] { 10f, float.NaN, float.NaN }, acq.TraceData);
        }

        // Catches: a settings property lost or changed by save/load, the wrong file name
        // (XmlType EXT / EXTLimits), a load that ignores the saved file.
        [Theory]
        [InlineData(typeof(ExtSettings), "EXT.settings")]
        [InlineData(typeof(LimitSettings), "EXTLimits.settings")]
        public void Settings_SaveThenLoad_KeepsEveryValue(Type type, string fileName)
        {
            // The directory is unique under the temp path; SettingsDirectory is static, so it is
            // restored in finally.
            var dir = Path.Combine(Path.GetTempPath(), "PlatformExtTests." + Guid.NewGuid().ToString("N"));
            var oldDir = ComponentSettings.SettingsDirectory;
            ComponentSettings.SettingsDirectory = dir;
            try
            {
                var saved = (ComponentSettings)Activator.CreateInstance(type);
                var props = type.GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null).ToList();
                int n = 0;
                foreach (var p in props)
                {
                    object v = p.GetValue(saved, null), nv;
                    // Every property gets a value unlike its default: strings get 'x' plus the
                    // name, doubles get 7.25, 8.25, ... in turn, uints get 4321, and bools are
                    // flipped. Any other type is treated as an enum and moved to its next value,
                    // wrapping to the first.
                    if (p.PropertyType == typeof(string)) nv = "x" + p.Name;
                    else if (p.PropertyType == typeof(double)) nv = 7.25 + n++;
                    else if (p.PropertyType == typeof(uint)) nv = 4321u;
                    else if (p.PropertyType == typeof(bool)) nv = !(bool)v;
                    else { var all = Enum.GetValues(p.PropertyType); nv = all.GetValue((Array.IndexOf(all, v) + 1) % all.Length); }
                    p.SetValue(saved, nv, null);
                }
                saved.Save();
                // The file name comes from the type: EXT.settings or EXTLimits.settings.
                Assert.True(File.Exists(Path.Combine(dir, fileName)));

                var loaded = ComponentSettings.Load(type);
                Assert.NotSame(saved, loaded);
                Assert.All(props, p => Assert.Equal(p.GetValue(saved, null), p.GetValue(loaded, null)));
            }
            finally
            {
                ComponentSettings.SettingsDirectory = oldDir;
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        // A SCPI peer on 127.0.0.1: records each line, reads MMEM:DATA blocks by their length header.
        sealed class ScpiPeer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Thread thread;
            public readonly List<string> Lines = new List<string>();
            public byte[] Block;
            /// <summary>
            /// The first FailLoads MMEMory:LOAD:SEQ commands each set an error that the next
            /// SYSTem:ERRor? reports once; with FailLoads 1, the first load fails and the second
            /// succeeds.
            /// </summary>
            public int FailLoads, Loads;
            bool errorPending;
            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            public ScpiPeer(int failLoads)
            {
                FailLoads = failLoads;
                listener.Start();
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            void Serve()
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var s = client.GetStream();
                    while (true)
                    {
                        var line = new StringBuilder();
                        int b;
                        while ((b = s.ReadByte()) >= 0 && b != '\n')
                        {
                            // Only inside an MMEM:DATA line is '#' a block header: one digit gives
                            // the length of the count, the count gives the payload size, and the
                            // payload is read raw, so LF bytes in it do not end the line.
                            if (b == '#' && line.ToString().StartsWith("MMEM:DATA"))
                            {
                                int digits = s.ReadByte() - '0';
                                var len = new StringBuilder();
                                for (int i = 0; i < digits; i++) len.Append((char)s.ReadByte());
                                Block = new byte[int.Parse(len.ToString())];
                                for (int i = 0; i < Block.Length; i++) Block[i] = (byte)s.ReadByte();
                                line.Append("<block>");
                            }
                            else line.Append((char)b);
                        }
                        // End of stream ends Serve, which lets the Join in Dispose return.
                        if (b < 0) return;
                        var cmd = line.ToString().Trim();
                        lock (Lines) Lines.Add(cmd);
                        if (cmd.StartsWith("MMEMory:LOAD:SEQ") && Loads++ < FailLoads) errorPending = true;
                        // Only queries get an answer; commands are just recorded.
                        if (!cmd.Contains("?")) continue;
                        string reply = "0";
                        if (cmd == "*IDN?") reply = "Keysight Technologies,E6640A,MY00000001,A.01.00";
                        else if (cmd == "*OPC?") reply = "1";
                        else if (cmd == "INST:NSEL?") reply = "123";
                        else if (cmd.StartsWith("MMEMory:CAT")) reply = "0,0,\"[Users],,0\",\"[Sequences],,0\"";
                        else if (cmd == "SYSTem:ERRor?") { reply = errorPending ? "-256,\"File name not found\"" : "+0,\"No error\""; errorPending = false; }
                        var bytes = Encoding.ASCII.GetBytes(reply + "\n");
                        s.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            /// <summary>
            /// Stopping the listener and joining the thread (for up to 5 s) lets the tests read
            /// Lines after Close without racing Serve.
            /// </summary>
            public void Dispose() { listener.Stop(); thread.Join(5000); }
        }

        // Catches: Open stopping short of Idle, so the user and limit settings are never sent.
        [Fact]
        public void Open_SendsUserAndLimitSettings()
        {
            using (var peer = new ScpiPeer(0))
            {
                var inst = new ExtInstrument();
                inst.Open("TCPIP0::127.0.0.1::" + peer.Port + "::SOCKET");
                // Open with its default second argument goes on to Idle, sending display and limit
                // settings on the way.
                Assert.Equal(StatusState.Idle, inst.State);
                inst.Close();
                // Disposing the peer here waits for Serve to record the last lines before they are
                // checked; the using block disposes it again.
                peer.Dispose();
                Assert.Contains(":DISPlay:ENABle ON", peer.Lines);
                Assert.Contains(":LSEQuencer:BTXPower:LIMit:UPPer 5", peer.Lines);
            }
        }

        // Catches: a broken command order or path for the sequence transfer, a corrupt or
        // truncated MMEM:DATA block, the load retry on "File name not found" not repeating,
        // not stopping, or leaving a stale error, and an arm that does not return on idle.
        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 2)]
        [InlineData(int.MaxValue, 12)]
        public void LoadSequence_OverTcp_SendsFileAndLoadsIt(int failLoads, int expectedLoads)
        {
            // The sequence file goes to this path, with the '_TRX1' argument of LoadSequence
            // placed just before '.txt'.
            const string path = @"C:\ProgramData\Keysight\sequence_for_recall_TRX1.txt";
            var seq = BuildSequence();
            var expectedFile = new MemoryStream();
            seq.Save(expectedFile);

            using (var peer = new ScpiPeer(failLoads))
            {
                var inst = new ExtInstrument();
                // With false as its second argument, Open stops at Connected instead of going on
                // to Idle.
                inst.Open("TCPIP0::127.0.0.1::" + peer.Port + "::SOCKET", false);
                Assert.Equal(StatusState.Connected, inst.State);
                Assert.Equal("Keysight Technologies,E6640A,MY00000001,A.01.00", inst.IdnString);

                string error = "";
                if (failLoads == int.MaxValue)
                    Assert.Throws<IOException>(() => inst.LoadSequence(seq, ref error, "_TRX1"));
                else
                {
                    inst.LoadSequence(seq, ref error, "_TRX1");
                    Assert.Equal("", error);
                    Assert.True(inst.ArmTrigger(ref error, false, 5000, null));
                    Assert.Equal(StatusState.WaitingForTrigger, inst.State);
                }
                inst.Close();
                peer.Dispose();

                var lines = peer.Lines;
                // The order is identify, options and clear from Open, then two NSEL selects each
                // confirmed by *OPC?, continuous sweep off, delete the old file, send it as a
                // block, load it, and check the error queue.
                Assert.Equal(new[] { "*IDN?", "*OPT?", "*CLS", "INST:NSEL 123", "*OPC?", "INST:NSEL 123", "*OPC?", ":INIT:CONT OFF",
                    "MMEMory:DELete \"" + path + "\"", "*OPC?", "MMEM:DATA \"" + path + "\", <block>", "*OPC?",
                    "MMEMory:LOAD:SEQ:SAAL \"" + path + "\"", "SYSTem:ERRor?" }, lines.Take(14));
                Assert.Equal(expectedFile.ToArray(), peer.Block);
                // The file holds LF bytes, so this also checks that the block was read by its
                // length, not by line.
                Assert.Contains((byte)'\n', peer.Block);
                Assert.Equal(expectedLoads, lines.Count(l => l == "MMEMory:LOAD:SEQ:SAAL \"" + path + "\""));
                if (failLoads != int.MaxValue)
                    Assert.Equal(new[] { "INITiate:RESTart", "STATus:OPERation:CONDition?" }, lines.SkipWhile(l => l != "INITiate:RESTart").Take(2));
            }
        }
    }
}
