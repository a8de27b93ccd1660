/*
 * Tests of the WLAN source path: routing, RF and ARB settings for each port, stored-waveform names
 * built from PHY parameters, waveforms generated for each chain, source list files, trigger types,
 * and KS-prefixed analyzer and generator tuning. Rig wraps a Bench. It moves the working folder to
 * a fresh temp folder, resets every module, and captures every line written to the instruments in
 * a StringWriter. Tests then assert on that trace, on files read back from a module, on the error
 * queue and on private fields. Io and Mark first wait for the modules with *OPC?, and Mark clears
 * the trace so later asserts see only the lines that follow it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

using static RenteNix.Tests.Bench;

namespace RenteNix.Tests
{
    /// <summary>WLAN source jobs J31-J37: RF/ARB per port, PHY parameters, waveform generation, list mode, trigger routing, KS tuning.</summary>
    public class Jobs31To37Tests
    {
        /// <summary>
        /// The base name of a generated waveform. When one file is generated per chain, "_" and the
        /// module index are appended before ".wfm".
        /// </summary>
        private const string OnTheFly = "QC_WLAN_GENERAL_WAVEFORM_ON_THE_FLY";

        /// <summary>
        /// A session on 1-3 modules with extra options; the WLAN licence passed by the test, what
        /// reaches the instruments traced as "[module] line", and the working folder moved to a
        /// temp folder while it runs (the generator writes C:\NVARB\… relative to it).
        /// </summary>
        private sealed class Rig : IDisposable
        {
            /// <summary>
            /// The Guid in "N" format, 32 hex digits with no hyphens, gives each Rig its own
            /// folder, and home is kept for Dispose to restore.
            /// </summary>
            private readonly string home = Environment.CurrentDirectory, temp = Path.Combine(Path.GetTempPath(), "jobs31-37-" + Guid.NewGuid().ToString("N"));
            private readonly StringWriter io = new StringWriter();
            public readonly Bench B;

            public Rig(int modules, params string[] options)
            {
                Directory.CreateDirectory(temp);
                // The folder is changed before the Bench is built so that files it writes relative
                // to the working folder land in temp.
                Environment.CurrentDirectory = temp;
                // If construction throws, the working folder is restored before rethrowing, so
                // later tests do not run inside this rig's folder.
                try { B = new Bench(modules, options); }
                catch { Environment.CurrentDirectory = home; throw; }
                B.License("m_wlanIsLicensed");
                // Every module receives *RST before tracing starts.
                for (int m = 0; m < Insts.InstCount; m++) Insts.Inst(m).Write("*RST");   // no values left on the stand-in by earlier tests
                // Sync waits for the resets to finish before the trace is attached, so the reset
                // lines never appear in Io.
                Sync();
                // TextWriter.Synchronized wraps io so that concurrent writes are serialized.
                Instrument.Rules.Trace = TextWriter.Synchronized(io);
            }

            /// <summary>
            /// The instruments are fetched from the Bench's private field by reflection on each
            /// use.
            /// </summary>
            private RaldaVio.ExmInstruments Insts { get { return B.Field<RaldaVio.ExmInstruments>("m_exmInsts"); } }

            /// <summary>Waits until every module has run what was written to it (the extra modules' sessions do not wait).</summary>
            private void Sync()
            {
                // *OPC? returns only after a module has completed its pending operations, so a
                // query to each module in turn orders everything written before it.
                for (int m = 0; m < Insts.InstCount; m++) Insts.Inst(m).Query("*OPC?");
            }

            public string Send(params string[] lines)
            {
                string reply = null;
                // Only the last line's reply is returned; with no lines, the result is null.
                foreach (string line in lines) reply = B.Send(line);
                return reply;
            }

            public string Io { get { Sync(); return io.ToString(); } }
            /// <summary>
            /// Each read takes one entry off the error queue, which is why tests can read it twice
            /// in a row.
            /// </summary>
            public string Error { get { return B.Send("QCOM:WLAN:ERR?"); } }
            /// <summary>
            /// Syncing before the clear keeps late trace lines from earlier commands from appearing
            /// after the mark.
            /// </summary>
            public void Mark() { Sync(); io.GetStringBuilder().Clear(); }
            public T Field<T>(string name) { return B.Field<T>(name); }

            /// <summary>A file as the stand-in of one module holds it (read back with MMEM:DATA?).</summary>
            public string Read(int module, string path)
            {
                // The module's file bytes are decoded as ASCII for text asserts.
                return Encoding.ASCII.GetString(Insts.Inst(module).PlatformInst.DownloadFileFromEXT(path));
            }

            public void Dispose()
            {
                // Tracing stops before the Bench is disposed, and the working folder is restored
                // before the temp folder is deleted.
                Sync();
                Instrument.Rules.Trace = null;
                B.Dispose();
                Environment.CurrentDirectory = home;
                try { Directory.Delete(temp, true); }
                catch (IOException)   // MONO_IOMAP maps every '\' of a path, so a folder made under a literal name like "C:\NVARB\temp\" goes by its bytes
                {
                    // Each subfolder is removed with libc rmdir, and then the recursive delete is
                    // tried once more.
                    foreach (string dir in Directory.GetDirectories(temp)) rmdir(dir);
                    Directory.Delete(temp, true);
                }
            }

            /// <summary>
            /// P/Invoke into libc for rmdir, taking the path and returning an int.
            /// </summary>
            [DllImport("libc")]
            private static extern int rmdir(string path);
        }

        // ---- one test per job ----

        [Fact]
        public void J31_SourceRfAndArb_LoadPlayAndStopPerPort()
        {
            using (var r = new Rig(2, "wlansourcewfmloadingmethod=1"))
            {
                // Mask 3 routes port 1 to module 0 and port 2 to module 1, so trace lines for port
                // 1 show "[0]" and those for port 2 show "[1]".
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", "QCOM:WLAN:SOUR:FREQ 3,5180e6,5200e6", "QCOM:WLAN:SOUR:POW 3,-20,-25",
                    "QCOM:WLAN:SOUR:ARB:LOAD 3,'WIFI_11N_HT20_MCS7',1");
                string wfm = "QC_WIFI_11N_HT20_MCS7_UNICAST.wfm";
                // The reply is the loaded enum followed by one quoted file name per port.
                Assert.Equal("'WIFI_11N_HT20_MCS7',\"" + wfm + "\",\"" + wfm + "\"", r.Send("QCOM:WLAN:SOUR:ARB:WAV? 3"));
                Assert.Contains("[1] SOUR:RAD:ARB:LOAD \"NVWFM:" + wfm + "\"", r.Io);
                r.Send("QCOM:WLAN:SOUR:TRIG:TYPE 3,SING,SING", "QCOM:WLAN:SOUR:SWE:COUN 3,4,6", "QCOM:WLAN:SOUR:INIT");
                // SWE:COUN 4,6 becomes each module's sequence repeat count, with its own "_0" or
                // "_1" sequence file.
                Assert.Contains("[0] SOUR:RAD:ARB:SEQ \"NVWFM:QC_WIFI_11N_HT20_MCS7_UNICAST_0.seq\", \"NVWFM:" + wfm + "\", 4, ALL", r.Io);
                Assert.Contains("[1] SOUR:RAD:ARB:SEQ \"NVWFM:QC_WIFI_11N_HT20_MCS7_UNICAST_1.seq\", \"NVWFM:" + wfm + "\", 6, ALL", r.Io);
                Assert.Contains("[0] SOUR:FREQ 5180000000", r.Io);
                Assert.Contains("[1] SOUR:FREQ 5200000000", r.Io);
                Assert.Contains("[1] SOUR:POW -25", r.Io);
                r.Mark();
                // A count of 0 switches port 1 to the continuous trigger type, while port 2 still
                // builds a sequence of 6.
                r.Send("QCOM:WLAN:SOUR:SWE:COUN 3,0,6", "QCOM:WLAN:SOUR:INIT");     // port 1 plays on, port 2 still counts 6
                Assert.Contains("[0] SOUR:RAD:ARB:TRIG:TYPE CONT", r.Io);
                Assert.Contains("[1] SOUR:RAD:ARB:SEQ", r.Io);
                Assert.Contains(wfm + "\", 6, ALL", r.Io);
                r.Mark();
                // Reloading the same enum writes no ARB:LOAD, and STAT ON,OFF turns off the ARB
                // only on module 1.
                r.Send("QCOM:WLAN:SOUR:ARB:LOAD 3,'WIFI_11N_HT20_MCS7',1", "QCOM:WLAN:SOUR:ARB:STAT 3,ON,OFF");
                Assert.DoesNotContain("ARB:LOAD", r.Io);                       // the same load again is skipped
                Assert.Contains("[1] SOUR:RAD:ARB OFF", r.Io);
                Assert.DoesNotContain("[0] SOUR:RAD:ARB OFF", r.Io);
                // IQ:LOAD takes the enum, streams, sample rate, a further value and two file
                // names; the rate becomes the module's SCL:RATE line.
                r.Send("KS:WLAN:SOUR:FREQ 3,2412e6,2437e6", "KS:WLAN:SOUR:POW 3,-5,-6",
                    "QCOM:WLAN:SOUR:ARB:IQ:LOAD 3,'WIFI_11N_HT20_MCS7',1,160000000,70,'a','b.bin'");
                Assert.Contains("[1] SOUR:FREQ 2437000000", r.Io);                 // the KS forms write at once
                Assert.Contains("[1] SOUR:POW -6", r.Io);
                Assert.Contains("[1] SOUR:RAD:ARB:LOAD \"NVWFM:b.bin\"", r.Io);
                Assert.Contains("[1] :SOUR:RAD:ARB:SCL:RATE 160000000", r.Io);
                // 'a' has ".wfm" appended, while 'b.bin' is kept with its extension.
                Assert.Equal("'WIFI_11N_HT20_MCS7',\"a.wfm\",\"b.bin\"", r.Send("QCOM:WLAN:SOUR:ARB:WAV? 3"));
                Assert.Equal(NoError, r.Error);
            }
        }

        [Fact]
        public void J31_TwoStreamsPlayedOnThreeChains_ConfigureEveryChain()
        {
            using (var r = new Rig(3, "wlansourcewfmloadingmethod=1"))
            {
                // Mask 7 routes three ports to modules 0, 1 and 2; two streams played on three
                // chains make each module receive SYNC:CONF THR.
                r.Send("QCOM:WLAN:SOUR:ROUT 7,1,5,9", "QCOM:WLAN:SOUR:ARB:LOAD 7,'WIFI_11N_HT20_MCS7',2", "QCOM:WLAN:SOUR:SWE:COUN 7,0,0,0", "QCOM:WLAN:SOUR:INIT");
                for (int m = 0; m < 3; m++)
                    Assert.Contains("[" + m + "] SOUR:SYNC:CONF THR", r.Io);
                Assert.Equal(NoError, r.Error);
            }
        }

        [Fact]
        public void J31_InitiateOfTwoDevices_TheSecondKeepsTheLoadedStreams()
        {
            using (var r = new Rig(2, "wlansourcewfmloadingmethod=1"))
            {
                // ROUT:PMASk2 gives the second device the same routing, and both devices load two
                // streams.
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", "QCOM:WLAN:SOUR:ROUT:PMASk2 3,1,5", "QCOM:WLAN:SOUR:ARB:LOAD 3,'WIFI_11N_HT20_MCS7',2");
                r.Mark();
                r.Send("QCOM:WLAN:SOUR:INIT (@1,2)");
                // Initiating devices 1 and 2 together writes SYNC:CONF TWO to module 1 twice, once
                // per device.
                Assert.Equal(2, r.Io.Split('\n').Count(l => l.StartsWith("[1] SOUR:SYNC:CONF TWO")));   // two streams for each device
            }
        }

        [Fact]
        public void ArbLoad_AxWithA4kPayload_NamesTheRateBeforeThe4kSuffix()
        {
            using (var r = new Rig(1, "wlansourcewfmloadingmethod=1"))
            {
                // A 4000-byte payload adds "_4K", placed after the MCS and before "_UNICAST". BW20
                // becomes HE20, and LDPC adds "_LDPC".
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1", "KS:WLAN:SOUR:CONF:PACK:PAYL:LENG 4000", "QCOM:WLAN:SOUR:FEC 1,LDPC", "QCOM:WLAN:SOUR:ARB:LOAD 1,'WIFI_11AX_BW20_MCS7',1");
                Assert.Contains("[0] SOUR:RAD:ARB:LOAD \"NVWFM:QC_WIFI_11AX_HE20_LDPC_MCS7_4K_UNICAST.wfm\"", r.Io);
            }
        }

        [Fact]
        public void J32_SourcePhyParameters_NameTheWaveformOfEachPort()
        {
            using (var r = new Rig(2, "wlansourcewfmloadingmethod=1"))
            {
                // MIGR ON leaves out the "_UNICAST" suffix (port 1) while OFF keeps it (port 2);
                // LDPC adds "_LDPC", and BCC adds no FEC token.
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", "QCOM:WLAN:SOUR:PAR:STAN 3,'WIFI_11AC','WIFI_11N'", "QCOM:WLAN:SOUR:FREQ:BWID 3,40e6,20e6",
                    "QCOM:WLAN:SOUR:NSS 3,1,1", "QCOM:WLAN:SOUR:MCS 3,9,3", "QCOM:WLAN:SOUR:FEC 3,LDPC,BCC", "QCOM:WLAN:SOUR:MIGR 3,ON,OFF",
                    "QCOM:WLAN:SOUR:CONF:INIT");
                Assert.Contains("[0] SOUR:RAD:ARB:LOAD \"NVWFM:QC_WIFI_11AC_HT40_LDPC_MCS9.wfm\"", r.Io);
                Assert.Contains("[1] SOUR:RAD:ARB:LOAD \"NVWFM:QC_WIFI_11N_HT20_MCS3_UNICAST.wfm\"", r.Io);
                Assert.Equal(NoError, r.Error);
            }
        }

        [Fact]
        public void J33_SourceConfigureInitiate_GeneratesTransfersLoadsAndPlaysEachChain()
        {
            using (var r = new Rig(3, "wlansourcewfmloadingmethod=1"))
            {
                r.Send("QCOM:WLAN:SOUR:ROUT 7,1,5,9", "QCOM:WLAN:SOUR:FREQ 7,5180e6,5200e6,5220e6", "QCOM:WLAN:SOUR:POW 7,-20,-25,-30",
                    "QCOM:WLAN:SOUR:PAR:STAN 7,'WIFI_11AX','WIFI_11AX','WIFI_11AX'", "QCOM:WLAN:SOUR:FREQ:BWID 7,40e6,40e6,40e6",
                    "QCOM:WLAN:SOUR:NSS 7,2,2,2", "QCOM:WLAN:SOUR:MCS 7,7,7,7", "QCOM:WLAN:SOUR:FEC 7,LDPC,LDPC,LDPC",
                    "QCOM:WLAN:SOUR:PPDU 7,SU,SU,SU", "QCOM:WLAN:SOUR:MIGR 7,ON,ON,ON", "QCOM:WLAN:SOUR:CONF:INIT");
                for (int m = 0; m < 3; m++)   // 2 streams on 3 chains: one generated file per chain, on its own module
                {
                    // Each chain's file is read back from its own module: chain m writes "Output="
                    // with m + 1 of 3 and is loaded under the file name ending "_m".
                    string wfm = OnTheFly + "_" + m + ".wfm", file = r.Read(m, @"D:\NVARB\" + wfm);
                    Assert.Contains("Output=" + (m + 1) + "/3", file);
                    Assert.Contains("WaveformSetup.Bandwidth=BW40", file);
                    Assert.Contains("UserSetups[0].NumOfSpatialStreams=2", file);
                    Assert.Contains("[" + m + "] SOUR:RAD:ARB:LOAD \"NVWFM:" + wfm + "\"", r.Io);
                }
                // INIT plays the configured chains; module 0 gets its frequency and a sync start.
                r.Send("QCOM:WLAN:SOUR:INIT");
                Assert.Contains("[0] SOUR:FREQ 5180000000", r.Io);
                Assert.Contains("[0] SOUR:SYNC:STAR", r.Io);
                Assert.Equal(NoError, r.Error);
                // 1 stream, LTF 2x, duty cycle: still one generated file per chain, named as the generator wrote it
                r.Send("KS:WLAN:SOUR:CONF:WFM:DUTY:CYCL 50", "QCOM:WLAN:SOUR:LTFT 7,2,2,2", "QCOM:WLAN:SOUR:CONF:INIT");
                for (int m = 0; m < 3; m++)
                {
                    Assert.Contains("UserSetups[0].NumOfSpatialStreams=1", r.Read(m, @"D:\NVARB\" + OnTheFly + "_" + m + ".wfm"));
                    Assert.Contains("[" + m + "] SOUR:RAD:ARB:LOAD \"NVWFM:" + OnTheFly + "_" + m + ".wfm\"", r.Io);
                }
            }
            // With the on-the-fly option and one module, a single file with no chain suffix is
            // generated and played.
            using (var r = new Rig(1, "wlansourcewfmloadingmethod=1", "wlanwaveformonthefly=1"))
            {
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1", "QCOM:WLAN:SOUR:PAR:STAN 1,'WIFI_11N'", "QCOM:WLAN:SOUR:FREQ:BWID 1,20e6",
                    "QCOM:WLAN:SOUR:MCS 1,3", "QCOM:WLAN:SOUR:FEC 1,BCC", "QCOM:WLAN:SOUR:CONF:INIT");   // generated on the fly: that file plays
                Assert.Contains("Config.McsIndex.Index=3", r.Read(0, @"D:\NVARB\" + OnTheFly + ".wfm"));
                Assert.Contains("[0] SOUR:RAD:ARB:LOAD \"NVWFM:" + OnTheFly + ".wfm\"", r.Io);
                Assert.Equal(NoError, r.Error);
            }
        }

        [Fact]
        public void J34_SourceList_BuildsLoadsAndStartsTheSequenceOnEachModule()
        {
            using (var r = new Rig(2, "wlansourcewfmloadingmethod=1"))
            {
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", "QCOM:WLAN:SOUR:LIST:SEGM:COUN 2", "QCOM:WLAN:SOUR:LIST:SEGM:PMAS 1,2",
                    "QCOM:WLAN:SOUR:LIST:SEGM:PAR:STAN 'WIFI_11AC','WIFI_11A_54_MBPS'", "QCOM:WLAN:SOUR:LIST:SEGM:FREQ:BWID 40000000,20000000",
                    "QCOM:WLAN:SOUR:LIST:SEGM:FEC LDPC,BCC", "QCOM:WLAN:SOUR:LIST:SEGM:MCS 9,0", "QCOM:WLAN:SOUR:LIST:SEGM:MIGR 1,0",
                    "QCOM:WLAN:SOUR:LIST:SEGM:FREQ 5190e6,2412e6", "QCOM:WLAN:SOUR:LIST:SEGM:POW -30,-40", "QCOM:WLAN:SOUR:LIST:SEGM:DUR 10,20",
                    "QCOM:WLAN:SOUR:LIST:SEGM:MOFF 1,2", "QCOM:WLAN:SOUR:LIST:SEGM:OPER 1,1", "QCOM:WLAN:SOUR:LIST:SEGM:SWE:COUN 3,4",
                    "QCOM:WLAN:SOUR:LIST:CONF:INIT", "QCOM:WLAN:SOUR:LIST:SEGM:INIT");
                for (int m = 0; m < 2; m++)
                {
                    // Only lines starting with a digit are step rows, and their first ten
                    // tab-separated fields are compared.
                    string[] steps = r.Read(m, @"C:\ProgramData\Keysight\sequence_for_recall_TRX1.txt").Split('\n')
                        .Where(l => l.Length > 0 && char.IsDigit(l[0])).Select(l => string.Join(" ", l.Split('\t').Take(10))).ToArray();
                    // Each segment becomes three steps: a null waveform for the MOFF offset, the
                    // waveform for its count, and a null filler. Segment 1: 10 − 1 − 8.97 = 0.03
                    // ms for 3 plays; segment 2: 20 − 2 − 17.96 = 0.04 ms for 4 plays, about 0.01
                    // ms each.
                    Assert.Equal(new[]
                    {
                        "1 IMMediate 0 NONE DOWN 5190 -30 NullWaveform.wfm TIME 1",
                        "2 IMMediate 0 NONE DOWN 5190 -30 QC_WIFI_11AC_HT40_LDPC_MCS9.wfm COUNt 3",
                        "3 IMMediate 0 NONE DOWN 5190 -30 NullWaveform.wfm TIME 8.97",
                        "4 IMMediate 0 NONE DOWN 2412 -40 NullWaveform.wfm TIME 2",
                        "5 IMMediate 0 NONE DOWN 2412 -40 QC_WIFI_11A_54_MBPS_UNICAST.wfm COUNt 4",
                        "6 IMMediate 0 NONE DOWN 2412 -40 NullWaveform.wfm TIME 17.96",
                    }, steps);
                    // The sequence file is loaded and the list is turned on for every module.
                    Assert.Contains("[" + m + "] MMEMory:LOAD:SEQ:SLIS \"C:\\ProgramData\\Keysight\\sequence_for_recall_TRX1.txt\"", r.Io);
                    Assert.Contains("[" + m + "] SOUR:LIST ON", r.Io);
                }
                Assert.Equal("5", r.Send("QCOM:WLAN:SOUR:LIST:SEGM:MAXC?"));
                Assert.Equal(NoError, r.Error);
            }
        }

        [Fact]
        public void J35_TriggerRouting_KeepsOneTypePerMaskedPort()
        {
            using (var r = new Rig(2, "commandscheck=1"))
            {
                // The trigger commands take a port mask, a 0, and one quoted type per masked port;
                // analyzer mask 2 sets only port 2's entry.
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", "OBVIRO:WLAN:SENS:ROUT 3,1,5",
                    "QCOM:WLAN:TRIG:ARB:TYPE 3,0,'EXT1','INT'", "QCOM:WLAN:TRIG:ANAL:TYPE 2,0,'VIDEO'");
                Assert.Equal(new[] { "'EXT1'", "'INT'" }, r.Field<string[]>("m_sourceTriggerType").Take(2));
                Assert.Equal("'VIDEO'", r.Field<string[]>("m_senseTriggerType")[0]);
                Assert.Equal(NoError, r.Error);
                // Mask 4 names port 3, which is not routed. The command queues −222 and leaves the
                // stored types unchanged.
                r.Send("QCOM:WLAN:TRIG:ARB:OUTP:TYPE 4,0,'EXT2'");            // port 3 is not routed
                Assert.StartsWith("-1,\"-222,", r.Error);
                Assert.Equal("'EXT1'", r.Field<string[]>("m_sourceTriggerType")[0]);
            }
        }

        [Fact]
        public void J36_KsAnalyzerTuning_AndPerSymbolEvmPerChain()
        {
            using (var r = new Rig(2))
            {
                r.Send("OBVIRO:WLAN:SENS:ROUT 3,1,5", "KS:WLAN:SENS:EVM:TIME:INT 3", "KS:WLAN:SENS:EVM:TIME:OFFS 2",
                    "KS:WLAN:SENS:EVM:PIL:TRAC:AMPL ON", "KS:WLAN:SENS:EVM:PIL:TRAC:PHAS 0", "KS:WLAN:SENS:EVM:FREQ:SYNC 1",
                    "KS:WLAN:SENS:EVM:COMP 1", "KS:WLAN:SENS:RAD:STAN AX");
                Assert.Equal("ON", r.Send("KS:WLAN:SENS:EVM:PIL:TRAC:AMPL?"));
                // A phase tracking value of 0 reads back as OFF.
                Assert.Equal("OFF", r.Send("KS:WLAN:SENS:EVM:PIL:TRAC:PHAS?"));
                Assert.Equal("1", r.Send("KS:WLAN:SENS:EVM:FREQ:SYNC?"));
                Assert.Equal("1", r.Send("KS:WLAN:SENS:EVM:COMP?"));
                // The standard reaches module 1 as an LSEQ command.
                Assert.Contains("[1] LSEQ:WLAN:RAD:STAN AX", r.Io);
                // The new interval reset the per-symbol results to "not available"; module 1 (chain 1) then gets a value.
                r.Field<RaldaVio.TxEvmSymbolResults>("m_txEvmSymbolResults").EvmSymbol[1][0] = -31.5;
                // The reply lists module 0's three symbols, then module 1's, so −31.5 is the
                // fourth of six values.
                Assert.Equal("9.91E-37,9.91E-37,9.91E-37,-31.5,9.91E-37,9.91E-37", r.Send("KS:WLAN:SENS:CALC:SYMB?"));
                Assert.Equal("-31.5,9.91E-37,9.91E-37", r.Send("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn1?"));
                // A chain number with no results replies −999.
                Assert.Equal("-999", r.Send("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn5?"));
                // NUMBer selects the chain that the INDex queries read.
                r.Send("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn:NUMBer 1");
                Assert.Equal("-31.5", r.Send("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn:INDex0?"));   // symbol 0 of chain 1
                r.Send("KS:WLAN:SENS:EVM:TIME:PRES");
                // After the preset, two chains of 16 symbols give 32 values.
                Assert.Equal(32, r.Send("KS:WLAN:SENS:CALC:SYMB?").Split(',').Length);   // 16 symbols per chain after the preset
            }
        }

        [Fact]
        public void J37_KsWaveformTuning_ReachesTheGeneratedWaveformAndThePlayback()
        {
            using (var r = new Rig(1, "wlansourcewfmloadingmethod=1", "wlanwfmgenheadidlelength=7", "wlanwfmgensamplerate=160"))
            {
                // The idle interval of 50 reaches the generated file as 5E-05 seconds, and the
                // head idle option of 7 as 7E-06.
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1", "KS:WLAN:SOUR:CONF:PACK:PAYL:LENG 1200", "KS:WLAN:SOUR:CONF:WFM:IDLE:INTE 50",
                    "KS:WLAN:SOUR:WFM:MARK:IMPR ON", "KS:WLAN:SOUR:CONF:ARB:SCLK:RATE 80e6",
                    "QCOM:WLAN:SOUR:PAR:STAN 1,'WIFI_11AX'", "QCOM:WLAN:SOUR:FREQ:BWID 1,20e6", "QCOM:WLAN:SOUR:MCS 1,5",
                    "QCOM:WLAN:SOUR:FEC 1,LDPC", "QCOM:WLAN:SOUR:PPDU 1,SU", "QCOM:WLAN:SOUR:GINT 1,1.6", "QCOM:WLAN:SOUR:LTFT 1,2",
                    "QCOM:WLAN:SOUR:CONF:INIT", "QCOM:WLAN:SOUR:INIT");
                string file = r.Read(0, @"D:\NVARB\" + OnTheFly + ".wfm");   // a GI of 1.6 us is not stored: generated
                Assert.Contains("MpduSetups[0].DataLength=1200", file);
                Assert.Contains("WaveformSetup.FrameIdleInterval=5E-05", file);
                Assert.Contains("HELTFType=_2x_HELTF_Plus_0_point8us_HELTFGI", file);
                // The head idle value given by option is kept in the file after the sample-rate
                // option is applied.
                Assert.Contains("WaveformSetup.HeadIdleInterval=7E-06", file);             // the sample-rate option does not overwrite it
                Assert.Equal(160, r.Field<int>("m_wlansourcewfmgensamplerate_mhz"));
                // With marker improvement on, playback writes PULS NONE and ALCH M4.
                Assert.Contains("[0] :SOUR:RAD:ARB:MDES:PULS NONE", r.Io);
                Assert.Contains("[0] :SOUR:RAD:ARB:MDES:ALCH M4", r.Io);
                Assert.Contains("[0] :SOUR:RAD:ARB:SCL:RATE 80000000", r.Io);
                Assert.Equal("ON", r.Send("KS:WLAN:SOUR:WFM:MARK:IMPR?"));
                Assert.Equal(NoError, r.Error);
            }
        }

        // ---- rules and error paths ----

        [Theory]
        [InlineData("QCOM:WLAN:SOUR:FREQ 3,5180e6", "-222")]                     // one value for two ports
        [InlineData("QCOM:WLAN:SOUR:MCS 4,7", "-222")]                           // port 3 is not routed
        [InlineData("QCOM:WLAN:SOUR:STAT 3,ON,MAYBE", "-222")]
        [InlineData("QCOM:WLAN:SOUR:TRIG:TYPE 3,SING,BURST", "-141")]
        [InlineData("QCOM:WLAN:SOUR:ARB:LOAD 3,'WIFI_11Z_BW20_MCS7',1", "-141")] // unknown family
        [InlineData("QCOM:WLAN:SOUR:CONF:INIT", "-151")]                         // nothing configured yet
        [InlineData("QCOM:WLAN:SOUR:CPR 3,BW80_P_1st_20,BW80_P_1st_20", "-151")] // no 80 MHz 11ac waveform loaded
        [InlineData("QCOM:WLAN:SOUR:LIST:SEGM:FREQ:BWID 20000000,2e7", "-151")]   // list bandwidths are integers
        [InlineData("QCOM:WLAN:SOUR:LIST:SEGM:CONF:GEN ON,PERHAPS", "-222")]
        public void SourceCommands_ThatDoNotFitTheMaskOrTheirValues_QueueOneError(string line, string code)
        {
            using (var r = new Rig(2, "commandscheck=1"))
            {
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", line);
                // Each failing command queues one entry of the form −1,"code,…", and the next read
                // finds the queue empty.
                Assert.StartsWith("-1,\"" + code + ",", r.Error);
                Assert.Equal(NoError, r.Error);
            }
        }

        [Fact]
        public void J31_OnePortWithAContinuousTriggerAndACount_PlaysContinuously()
        {
            using (var r = new Rig(1, "wlansourcewfmloadingmethod=1"))
            {
                // A continuous trigger with a count of 5 still plays continuously and turns the
                // output on.
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1", "QCOM:WLAN:SOUR:ARB:LOAD 1,'WIFI_11N_HT20_MCS7',1", "QCOM:WLAN:SOUR:TRIG:TYPE 1,CONT",
                    "QCOM:WLAN:SOUR:SWE:COUN 1,5", "QCOM:WLAN:SOUR:INIT");
                Assert.Contains("[0] SOUR:RAD:ARB:TRIG:TYPE CONT", r.Io);
                Assert.Contains("[0] OUTP ON", r.Io);
            }
        }

        [Theory]
        [InlineData("'WIFI_11A_54',1", "OFF", "QC_WIFI_11A_54_MBPS_UNICAST.wfm|QC_WIFI_11A_54_MBPS_UNICAST.wfm")]   // the rate stays in a legacy name
        [InlineData("'WIFI_11A_54_MBPS',1", "OFF", "QC_WIFI_11A_54_MBPS_UNICAST.wfm|QC_WIFI_11A_54_MBPS_UNICAST.wfm")]   // ... or spelled out
        [InlineData("'WIFI_11B_LONG_5_5',1", "ON", "QC_WIFI_11B_LONG_5_5_MBPS.wfm|QC_WIFI_11B_LONG_5_5_MBPS.wfm")]
        [InlineData("'WIFI_11N_HT40_MCS7',1", "ON", "QC_WIFI_11N_HT40_LDPC_MCS7.wfm|QC_WIFI_11N_HT40_LDPC_MCS7.wfm")]
        [InlineData("'WIFI_11AC_HT80_MCS11',2", "ON", "QC_WIFI_11AC_HT80_LDPC_MCS1B_0.wfm|QC_WIFI_11AC_HT80_LDPC_MCS1B_1.wfm")]  // 2 streams: 1B, one file each
        public void ArbLoad_NamesEachPortsStoredWaveformFromTheEnum(string enumAndStreams, string multicast, string waveforms)
        {
            using (var r = new Rig(2, "wlansourcewfmloadingmethod=1"))
            {
                // Both ports get LDPC and the same multicast setting, so names differ only by
                // stream: two streams give "_0" and "_1" files.
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,5", "QCOM:WLAN:SOUR:FEC 3,LDPC,LDPC", "QCOM:WLAN:SOUR:MIGR 3," + multicast + "," + multicast,
                    "QCOM:WLAN:SOUR:ARB:LOAD 3," + enumAndStreams);
                string[] names = waveforms.Split('|');
                for (int m = 0; m < 2; m++)
                    Assert.Contains("[" + m + "] SOUR:RAD:ARB:LOAD \"NVWFM:" + names[m] + "\"", r.Io);
                Assert.Equal(NoError, r.Error);
            }
        }

        [Theory]
        [InlineData("'WIFI_11AX'", "40e6", "BCC", 7, null)]                       // BCC only at 20 MHz for 11ax
        [InlineData("'WIFI_11AC'", "20e6", "BCC", 9, null)]                       // no MCS 9-11 with BCC at 20 MHz
        [InlineData("'WIFI_11AC'", "80e6", "BCC", 9, "QC_WIFI_11AC_HT80_MCS9_UNICAST.wfm")]
        [InlineData("'WIFI_11AX'", "20e6", "BCC", 11, "QC_WIFI_11AX_HE20_MCSB_UNICAST.wfm")]
        [InlineData("'WIFI_11AX'", "80e6", "LDPC", 10, "QC_WIFI_11AX_HE80_LDPC_MCSA_UNICAST.wfm")]
        [InlineData("'WIFI_11A_6_MBPS'", "10e6", "BCC", 0, "QC_WIFI_11A_6_MBPS_HALF_UNICAST.wfm")]
        public void SourceStandardAndBandwidth_SelectTheStoredWaveformOrQueueAnError(string std, string bw, string fec, int mcs, string waveform)
        {
            using (var r = new Rig(1, "wlansourcewfmloadingmethod=1"))
            {
                // The combination is applied with CONF:INIT; an unsupported one must queue the
                // fixed message and load nothing.
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1", "QCOM:WLAN:SOUR:PAR:STAN 1," + std, "QCOM:WLAN:SOUR:FREQ:BWID 1," + bw,
                    "QCOM:WLAN:SOUR:FEC 1," + fec, "QCOM:WLAN:SOUR:MCS 1," + mcs, "QCOM:WLAN:SOUR:PPDU 1,SU", "QCOM:WLAN:SOUR:CONF:INIT");
                if (waveform == null)
                {
                    Assert.Equal("-1,Error! Waveform Settings are not supported!", r.Error);
                    Assert.DoesNotContain("ARB:LOAD", r.Io);
                }
                else
                {
                    Assert.Contains("[0] SOUR:RAD:ARB:LOAD \"NVWFM:" + waveform + "\"", r.Io);
                    Assert.Equal(NoError, r.Error);
                }
            }
        }

        [Theory]
        [InlineData(new[] { "KS:WLAN:SOUR:CONF:WFM:DUTY:CYCL 25" }, "_UNICAST_DutyCycle25")]
        [InlineData(new[] { "KS:WLAN:SOUR:CONF:WFM:DUTY:CYCL 100" }, "_UNICAST")]                 // only 1-99 are taken
        [InlineData(new[] { "KS:WLAN:SOUR:CONF:PACK:PAYL:LENG 4000" }, "_4K_UNICAST")]
        [InlineData(new[] { "KS:WLAN:SOUR:CONF:WFM:LENG:METH SYMBOL", "KS:WLAN:SOUR:CONF:PACK:PAYL:SYMB:LENG 40" }, "_LongSymbol40_UNICAST")]
        [InlineData(new[] { "KS:WLAN:SOUR:CONF:WFM:LENG:METH PACKETLEN", "KS:WLAN:SOUR:CONF:WFM:PACK:LENG 300" }, "_PacketLengh300_UNICAST")]
        public void KsWaveformLengthAndDutyCycle_NameTheStoredWaveform(string[] tuning, string suffix)
        {
            using (var r = new Rig(1, "wlansourcewfmloadingmethod=1"))
            {
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1");
                // The tuning lines are sent before the standard, so CONF:INIT builds the name with
                // the suffix.
                r.Send(tuning);
                r.Send("QCOM:WLAN:SOUR:PAR:STAN 1,'WIFI_11AC'", "QCOM:WLAN:SOUR:FREQ:BWID 1,20e6", "QCOM:WLAN:SOUR:MCS 1,7", "QCOM:WLAN:SOUR:CONF:INIT");
                // The suffix follows "MCS7" directly in the name of the stored waveform.
                Assert.Contains("[0] SOUR:RAD:ARB:LOAD \"NVWFM:QC_WIFI_11AC_HT20_MCS7" + suffix + ".wfm\"", r.Io);
            }
        }

        [Theory]
        [InlineData("sources2marker=3", "OFF", "'WIFI_11N_HT20_MCS7'", "TRIG2:OUTP S3Marker|:SOUR:RAD:ARB:MDES:PULS M2|:SOUR:RAD:ARB:MDES:ALCH M2|OUTP:MOD ON")]
        [InlineData("sources2marker=1", "ON", "'WIFI_11N_HT20_MCS7'", "TRIG2:OUTP S1Marker|:SOUR:RAD:ARB:MDES:PULS NONE|:SOUR:RAD:ARB:MDES:ALCH M4")]
        [InlineData("sources2marker=0", "OFF", "'CW'", ":SOUR:RAD:ARB:MDES:PULS NONE|:SOUR:RAD:ARB:MDES:ALCH NONE")]
        [InlineData("sources2marker=4", "OFF", "'Null'", "TRIG2:OUTP S4Marker|OUTP:MOD OFF")]
        public void ContinuousPlayback_RoutesMarkersByOptionImprovementAndWaveform(string option, string improve, string waveform, string lines)
        {
            // The option's number selects the S-number marker on TRIG2:OUTP, as the expected lines
            // show.
            using (var r = new Rig(1, option))
            {
                r.Send("QCOM:WLAN:SOUR:ROUT 1,1", "KS:WLAN:SOUR:WFM:MARK:IMPR " + improve, "QCOM:WLAN:SOUR:ARB:LOAD 1," + waveform + ",1", "QCOM:WLAN:SOUR:INIT");
                foreach (string line in lines.Split('|'))
                    Assert.Contains("[0] " + line + Environment.NewLine, r.Io);
                Assert.Contains("[0] SOUR:RAD:ARB:TRIG:TYPE CONT", r.Io);
            }
        }

        [Fact]
        public void SourceList_SegmentBookkeeping()
        {
            using (var r = new Rig(1, "commandscheck=1", "wlansourcewfmloadingmethod=1"))
            {
                // Segment ports 2, 1, 2 are stored as each port's routing value from ROUT 3,1,2,
                // here 2, 1, 2.
                r.Send("QCOM:WLAN:SOUR:ROUT 3,1,2", "QCOM:WLAN:SOUR:LIST:SEGM:PMAS 2,1,2");
                Assert.Equal(new[] { 2, 1, 2 }, r.Field<int[]>("m_wlanSourceListSegmentPortMask"));   // the RFIO of each segment's port
                Assert.Equal("3", r.Send("QCOM:WLAN:SOUR:PMAS?"));                                     // the union of the segments' ports
                // Three segments with only two powers queue ERROR 901 and stop before any sequence
                // file is loaded.
                r.Send("QCOM:WLAN:SOUR:LIST:SEGM:COUN 3", "QCOM:WLAN:SOUR:LIST:SEGM:POW -30,-40", "QCOM:WLAN:SOUR:LIST:CONF:INIT");
                Assert.StartsWith("-1,ERROR 901", r.Error);
                Assert.DoesNotContain("SLIS", r.Io);
                r.Send("QCOM:WLAN:SOUR:LIST:SEGM:PAR:STAN 'WIFI_11N','WIFI_11AC','WIFI_11N'", "QCOM:WLAN:SOUR:LIST:SEGM:FREQ:BWID 20000000,20000000,20000000",
                    "QCOM:WLAN:SOUR:LIST:SEGM:FEC BCC,BCC,BCC", "QCOM:WLAN:SOUR:LIST:SEGM:MCS 7,7,7", "QCOM:WLAN:SOUR:LIST:SEGM:MIGR 1,1,1",
                    "QCOM:WLAN:SOUR:LIST:SEGM:FREQ 2412e6,5180e6,2437e6", "QCOM:WLAN:SOUR:LIST:SEGM:POW -30,-40,-50", "QCOM:WLAN:SOUR:LIST:SEGM:DUR 1,1,1",
                    "QCOM:WLAN:SOUR:LIST:SEGM:MOFF 0.255,0.255,0.255", "QCOM:WLAN:SOUR:LIST:SEGM:OPER 1,1,1", "QCOM:WLAN:SOUR:LIST:SEGM:SWE:COUN 10,10,100",
                    "QCOM:WLAN:SOUR:LIST:CONF:INIT");
                // Segments 1 and 3 use the same waveform, and it is loaded once.
                Assert.Single(r.Io.Split('\n').Where(l => l.Contains("SOUR:RAD:ARB:LOAD \"NVWFM:QC_WIFI_11N_HT20_MCS7.wfm\"")));   // a shared waveform is loaded once
                // Segment 3 is found by its 2437 MHz field, and field 9 of each of its rows is
                // taken.
                string[] last = r.Read(0, @"C:\ProgramData\Keysight\sequence_for_recall_TRX1.txt").Split('\n').Where(l => l.Contains("\t2437\t")).Select(l => l.Split('\t')[9]).ToArray();
                // 100 repeats of 0.01 ms after a 0.255 ms offset overrun the 1 ms segment: 74 repeats and a 0.005 ms gap
                Assert.Equal(new[] { "0.255", "74", "0.005" }, last.Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture), 6).ToString(CultureInfo.InvariantCulture)));
            }
        }

        [Theory]
        [InlineData("macAddress1", "01:00:00:c0:ff:ee", "010000C0FFEE")]
        [InlineData("macAddress4", "0x0A1B2C3D4E5F", "0A1B2C3D4E5F")]
        [InlineData("macAddress2", "01-00-00", "FFFFFFFFFFFF")]       // not six bytes: kept as -1
        [InlineData("frameControlStr", "08 01", "0801")]
        [InlineData("frameControlStr", "0x80000", "FFFF")]           // not two bytes: kept as -1
        public void GeneratorMacAndFrameControl_ConvertToNumbersAndBack(string property, string text, string readBack)
        {
            // A fresh generator is used per case, and the property is found by name.
            var generator = new RaldaVio.WlanWaveformGenerator();
            PropertyInfo p = typeof(RaldaVio.WlanWaveformGenerator).GetProperty(property);
            // Before any set, frameControlStr and the MAC properties read back their default
            // values.
            Assert.Equal(property == "frameControlStr" ? "0800" : "010000C0FFEE", p.GetValue(generator));
            p.SetValue(generator, text);
            // Read back gives uppercase hex without separators or a 0x prefix.
            Assert.Equal(readBack, p.GetValue(generator));
        }
    }
}
