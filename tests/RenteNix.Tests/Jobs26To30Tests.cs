/*
 * Tests of the WLAN analysis path: spectral-mask margins, traces and IQ blocks, per-RU OFDMA
 * results, CW results, and the list mode's configure, fetch and per-segment results. Every test
 * builds its own Bench, sends command strings, and asserts on the replies, on the error queue, or
 * on internal fields read by reflection, so tests share no bench state. Routed and TwoModules give
 * the two usual starting setups. ConfigureList sends a fixed three-segment list, and
 * LseqAcquisitions and Segments turn its replies into values the tests compare. The last test
 * calls the spectral-mask classes directly through the Call and Get reflection helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

using static RenteNix.Tests.Bench;

namespace RenteNix.Tests
{
    /// <summary>J26-J30: WLAN mask/IQ readback, OFDMA per-RU results, CW measurement, analyzer list mode.</summary>
    public class Jobs26To30Tests
    {
        /// <summary>Licence, routes DUT ports 1 and 2 to RFIO 1 and 2 of module 0.</summary>
        private static Bench Routed()
        {
            var b = Open();
            // Port masks are bit sets (3 is binary 11, ports 1 and 2), followed by one routing
            // value for each set bit in port order.
            b.Send("OBVIRO:WLAN:SENSe:ROUTe:PMASk 3,1,2");
            return b;
        }

        /// <summary>
        /// Two modules (commandscheck=1), licence, preset, DUT ports 1 and 2 on RFIO1 of modules 0
        /// and 1, both measured at 5.18 GHz with modulation on.
        /// </summary>
        private static Bench TwoModules()
        {
            // The option string goes into the bench along with the module count; the later
            // TwoModules tests rely on the error queue being empty after this setup.
            var b = Open(2, true, "commandscheck=1");
            // The routing values 1, 5 and 9 used across these tests step by four per module, so 5
            // is RFIO1 of module 1. Each PMASk setter then takes one value per port in mask 3.
            b.Run("QCOM:SYSTem:PRESet", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 3,1,5",
                "QCOM:WLAN:SENSe:FREQuency:PMASk 3,5180e6,5180e6", "QCOM:WLAN:SENSe:POWer:REFerence:PMASk 3,10,12",
                "QCOM:WLAN:SENSe:EVM:OCEM:PMASk 3,PRE,PRE", "QCOM:WLAN:SENSe:CFO:OEM:PMASk 3,PRE,PRE",
                "OBVIRO:WLAN:SENSe:CONFigure:MODulation:PMASk 3,ON,ON");
            return b;
        }

        // ---- J26 spectral-mask readback and IQ trace ----

        [Fact]
        public void J26_MaskMarginTracesAndIq_PerPortFromItsModule()
        {
            // The two ports are given different standards and bandwidths so that their mask
            // traces, frequency steps and margins differ; the asserts below use those differences
            // to show each port reads its own data.
            using (var b = TwoModules())
            {
                // These setters return no reply, so b.Send's result is ignored here; INITiate must
                // come last so that it measures with the mask, standard and bandwidth already set.
                foreach (string line in new[] { "OBVIRO:WLAN:SENSe:CONFigure:SMASk:PMASk 3,ON,ON",
                    "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11AC','WIFI_11AX'",
                    "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,20e6,40e6", "QCOM:WLAN:SENSe:INITiate" })
                    b.Send(line);
                // "0,mask", then per module: count, bad count, count pairs of frequency and margin
                string[] margin = b.Send("QCOM:WLAN:CALCulate:SMASk:MARGin?").Split(',');
                // The first two fields are the status and the port mask echoed back, before the
                // per-module blocks.
                Assert.Equal(new[] { "0", "3" }, margin.Take(2));
                // Module 0's block is a count, a bad count, then count frequency/margin pairs, so
                // module 1's count sits at index 4 + 2·n0. For example, n0 = 2 puts n1 at index 8.
                int n0 = int.Parse(margin[2]), n1 = int.Parse(margin[4 + 2 * n0]);
                // Total length check: two header fields plus two count fields per module, plus two
                // values per pair. For n0 = 2 and n1 = 3 that is 6 + 10 = 16 fields.
                Assert.True(n0 > 0 && n1 > 0 && margin.Length == 6 + 2 * (n0 + n1), string.Join(",", margin));
                // Skip(6 + 2·n0) steps over module 0's block plus module 1's count and bad count,
                // landing on module 1's first pair.
                Assert.NotEqual(margin.Skip(4).Take(2 * n0), margin.Skip(6 + 2 * n0).Take(2 * n1));   // each module's own margins
                // Unlike the margin list, the endpoints reply has a fixed six fields whatever the
                // per-module counts.
                Assert.Equal(4 + 2, b.Send("QCOM:WLAN:CALCulate:SMASk:MARGin:FREQuency:ENDPoints?").Split(',').Length);

                // The trace queries take a one-port mask: 1 is port 1 and 2 is port 2. The plain
                // and PMASk forms are read the same way.
                double[] p1 = Numbers(b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:POWer? 1"), 2);
                double[] p2 = Numbers(b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:POWer:PMASk? 2"), 2);
                Assert.True(p1.Length == 250 && p1.Max() == 0 && p2.Max() == 0);             // normalised: peak at 0 dB
                double[] f1 = Numbers(b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency? 1"), 2);
                double[] f2 = Numbers(b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency? 2"), 2);
                // Each trace holds 250 points.
                Assert.True(f1.Length == 250 && f1[125] == 5180e6);                           // even length: centre at 125
                // The step is 68e6 / 249 ≈ 273092.4 Hz, so the first point is 5180e6 − 125 ·
                // 273092.4 ≈ 5145.86 MHz, checked to whole hertz.
                Assert.Equal(5180e6 - 125 * 68e6 / 249, f1[0], 0);                           // and 125 steps below it
                // Adjacent points differ by span / 249, since 250 points cover the span with 249
                // steps.
                Assert.Equal(68e6 / 249, f1[250 - 1] - f1[250 - 2], 0);                       // 11ac 20 MHz span: 68 MHz
                Assert.Equal(130e6 / 249, f2[250 - 1] - f2[250 - 2], 0);                      // 11ax 40 MHz span: 130 MHz
                string m1 = b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:MASK? 1"), m2 = b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:MASK? 2");
                // Both limits open with the same −40 value after the "0,250" header but differ
                // further on, because the ports use different standards and bandwidths.
                Assert.True(m1.StartsWith("0,250,-40,") && m2.StartsWith("0,250,-40,") && m1 != m2);
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));

                // Mask 3 names two ports, while a trace query takes one. The reply is status −1, a
                // zero count and 9.91e37, the no-value marker, and the reason goes to the error
                // queue.
                Assert.Equal("-1,0,9.91e37", b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:POWer? 3"));   // one port only
                Assert.Contains("too many ports", b.Send("QCOM:WLAN:ERRor?"));

                // The IQ trace for port 2 arrives as a definite-length block: '#', one digit
                // giving the length's digit count (4), then the 4096 byte length.
                string iq = b.Send("QCOM:WLAN:CALCulate:IQ:TRACe? 2");
                Assert.StartsWith("0,4096,#44096", iq);
                // Code page 1252 turns each reply character back into a single byte, so the binary
                // block keeps its 4096 bytes: 1024 floats, or 512 interleaved I/Q pairs.
                byte[] block = System.Text.Encoding.GetEncoding(1252).GetBytes(iq.Substring("0,4096,#44096".Length));
                Assert.Equal(4096, block.Length);
                // The first pair has I = 0.1/√2 ≈ 0.0707 and Q = 0, compared to five decimals.
                Assert.Equal(0.1 / Math.Sqrt(2), BitConverter.ToSingle(block, 0), 5);         // I, Q interleaved, scaled
                Assert.Equal(0, BitConverter.ToSingle(block, 4), 5);
                // Each I/Q pair takes 8 bytes, so offset 8·8 + 4 = 68 is the Q float of pair 8.
                Assert.Equal(0.1 / Math.Sqrt(2), BitConverter.ToSingle(block, 8 * 8 + 4), 5);  // a quarter period later: Q
                // Mask 8 is port 4, which is not routed, so the reply is only the status −1 with
                // no block.
                Assert.Equal("-1", b.Send("QCOM:WLAN:CALCulate:IQ:TRACe? 8"));                  // port 4 is not routed
                // The sample-rate reply is status, count 1, then the rate in Hz.
                Assert.Equal("0,1, 40000000", b.Send("QCOM:WLAN:CALCulate:IQ:SRATe? 1"));

                // 10 MHz 11p is named "JP10"; a PARameters setup keeps its standard apart (AC40: 130 MHz span)
                var masks = new List<string>();
                // Each setup string holds one or more commands joined by '|', which are split
                // below together with an appended INITiate. The second setup uses the PARameters
                // form, which carries a full standard name.
                foreach (string setup in new[] { "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11P','WIFI_11P'|QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,10e6,10e6",
                    "OBVIRO:WLAN:SENSe:PARameters:PMASk 3,'WIFI_11AC_HT40_MCS7',1,'WIFI_11AC_HT40_MCS7',1" })
                {
                    foreach (string line in (setup + "|QCOM:WLAN:SENSe:INITiate").Split('|'))
                        b.Send(line);
                    // Only port 1's mask is kept per setup; the two must differ, so the 11p and
                    // AC40 setups yield different limits.
                    masks.Add(b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:MASK? 1"));
                }
                Assert.True(masks.All(m => m.StartsWith("0,250,")) && masks[0] != masks[1]);
                // After the last setup, port 1's frequency step is 130e6 / 249, the AC40 span,
                // rather than a span taken from the earlier bandwidth.
                f1 = Numbers(b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency? 1"), 2);
                Assert.Equal(130e6 / 249, f1[250 - 1] - f1[250 - 2], 0);
            }
        }

        [Fact]
        public void J26_IqTrace_ReadsThePortsOfTheQueriedMask()
        {
            // This bench is built directly with two modules and only the licence, with no preset
            // and no routing of ports 1 and 2.
            using (var b = new Bench(2))
            {
                b.License("m_wlanIsLicensed");
                // Mask 12 (binary 1100) names ports 3 and 4, routed to RFIO1 of modules 0 and 1.
                b.Send("OBVIRO:WLAN:SENSe:ROUTe:PMASk 12,1,5");                               // ports 3 and 4 only
                // Querying mask 12 still returns a full 4096-byte block, so the trace follows the
                // queried mask rather than ports 1 and 2.
                Assert.StartsWith("0,4096,#44096", b.Send("QCOM:WLAN:CALCulate:IQ:TRACe? 12"));
            }
        }

        // ---- J27 OFDMA per-RU results ----

        private static void Ofdma(Bench b, string ppdu)
        {
            // Every setter must reply null. The MCS list is a count (4) and then four values,
            // 7,9,7,9: two RUs on each of the two ports.
            foreach (string line in new[] { "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11AX_OFDMA','WIFI_11AX_OFDMA'",
                "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,20e6,20e6", "QCOM:WLAN:SENSe:LINK:PMASk 3,UP,UP",
                "QCOM:WLAN:SENSe:PPDU:PMASk 3," + ppdu + "," + ppdu, "QCOM:WLAN:SENSe:RUTPlan:PMASk 3,'60','60'",
                "QCOM:WLAN:SENSe:RUNit:MCS:PMASk 3,4,7,9,7,9", "QCOM:WLAN:SENSe:INITiate" })
                Assert.Null(b.Send(line));
            // The error queue is read once, after all setters and the initiate.
            Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
        }

        [Fact]
        public void J27_PerRuResults_OneValuePerRuAndChain()
        {
            using (var b = TwoModules())
            {
                // "MU" takes the RU allocation from the plan '60' on both ports.
                Ofdma(b, "MU");                                                               // RU allocation loaded from the plan
                Assert.Equal("0,3,'60','60'", b.Send("QCOM:WLAN:SENSe:RUTPlan?"));
                // 106-26-106: the 26-tone entry between the two RUs is skipped in the results
                Assert.Equal("0,3,4,LDPC,LDPC,BCC,BCC", b.Send("QCOM:WLAN:CALCulate:RUNit:FEC?"));
                Assert.Equal("0,3,4,0,0,0,0", b.Send("QCOM:WLAN:CALCulate:RUNit:DCM?"));
                foreach (string q in new[] { "EVM:CHAin", "EVM:CHAin:MINimum", "EVM:CHAin:MAXimum", "EAMPlitude", "EAMPlitude:MINimum",
                    "EAMPlitude:MAXimum", "EPHase", "EPHase:MINimum", "EPHase:MAXimum", "RATE", "POWer:AVERage", "POWer:AVERage:MINimum",
                    "POWer:AVERage:MAXimum", "POWer:PEAK", "POWer:PEAK:MINimum", "POWer:PEAK:MAXimum" })
                {
                    string reply = b.Send("QCOM:WLAN:CALCulate:RUNit:" + q + "?");
                    Assert.StartsWith("0,3,4,", reply);
                    // Numbers(reply, 3) is compared after the three header fields; four distinct
                    // values show no RU or chain repeats another's result.
                    Assert.Equal(4, Numbers(reply, 3).Distinct().Count());                   // 2 RUs x 2 chains, each its own value
                }
                // For EVM per chain, the plain query gives the same reply as the MINimum query.
                Assert.Equal(b.Send("QCOM:WLAN:CALCulate:RUNit:EVM:CHAin?"), b.Send("QCOM:WLAN:CALCulate:RUNit:EVM:CHAin:MINimum?"));
            }
        }

        [Fact]
        public void J27_PerRuResults_80MHzPlanSkipsEachCentreEntry()
        {
            using (var b = TwoModules())
            {
                // At 80 MHz the plan repeats '60' four times, and the MCS list grows to a count of
                // 16 followed by 16 values.
                foreach (string line in new[] { "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11AX_OFDMA','WIFI_11AX_OFDMA'",
                    "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,80e6,80e6", "QCOM:WLAN:SENSe:LINK:PMASk 3,UP,UP", "QCOM:WLAN:SENSe:PPDU:PMASk 3,MU,MU",
                    "QCOM:WLAN:SENSe:RUTPlan:PMASk 3,'60606060','60606060'", "QCOM:WLAN:SENSe:RUNit:MCS:PMASk 3,16,7,9,7,9,7,9,7,9,7,9,7,9,7,9,7,9",
                    "QCOM:WLAN:SENSe:INITiate" })
                    Assert.Null(b.Send(line));
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                // 106-26-106 four times: records 0,2,3,5,6,8,9,11 (DCM is the record's parity)
                Assert.Equal("0,3,16,0,0,1,1,0,0,1,1,0,0,1,1,0,0,1,1", b.Send("QCOM:WLAN:CALCulate:RUNit:DCM?"));
            }
        }

        [Fact]
        public void PerRuResults_AnalyzerReportsFewerUsersThanRus_RestStayWithoutResult()
        {
            using (var b = TwoModules())
            {
                // With an SU PPDU only one user is reported, so only the first RU of each chain
                // gets a record.
                Ofdma(b, "SU");                                                               // RU detection on: one user found
                string[] evm = b.Send("QCOM:WLAN:CALCulate:RUNit:EVM:CHAin?").Split(',');
                Assert.Equal(new[] { "0", "3", "4" }, evm.Take(3));
                // Here 9.91E-37 marks an RU with no record, while index 3, the first RU of the
                // first chain, carries a measured value.
                Assert.NotEqual("9.91E-37", evm[3]);
                Assert.Equal("9.91E-37", evm[4]);                                             // RU 2 of each chain: no record
                Assert.Equal("9.91E-37", evm[6]);
                // FEC, a text result, reports the missing RU with 9.91E37 instead.
                Assert.Equal("9.91E37", b.Send("QCOM:WLAN:CALCulate:RUNit:FEC?").Split(',')[4]);
            }
        }

        /// <summary>
        /// A three-segment analyzer list: 11ac 20 MHz at 2.412 GHz (modulation), 11ax 80 MHz at
        /// 5.18 GHz (modulation and mask), 11ac 20 MHz at 5.5 GHz (modulation); then one override
        /// line, and the list configure/initiate (the lines keep passes, all without it).
        /// </summary>
        private static void ConfigureList(Bench b, string change = null, Func<string, bool> keep = null)
        {
            // The change line comes after every base line and before the configure/initiate line,
            // so a command it repeats is sent after its base value. When change is null, the line
            // drops out below.
            string[] lines =
            {
                "QCOM:WLAN:SENSe:LIST:SEGMent:COUNt 3",
                "QCOM:WLAN:SENSe:LIST:SEGMent:PMASk 1,2,1",
                "QCOM:WLAN:SENSe:LIST:SEGMent:OPERation 1,1,1",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:PARameters:STANdard 'WIFI_11AC','WIFI_11AX','WIFI_11AC'",
                "QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency:BWIDth 20000000,80000000,20000000",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency 2.412e9,5.18e9,5.5e9",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:POWer:REFerence 10,5,12",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:DURation 10,10,10",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:MDURation 0.001,0.001,0.001",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:MOFFset 0,0,0",
                "QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation 1,1,1",
                "QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:POWer 1,1,1",
                "QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:SMASk 0,1,0",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:AVERage:COUNt 2,2,2",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:EVM:OCEM PRE,DATA,PRE",
                ":QCOM:WLAN:SENSe:LIST:SEGMent:CFO:OEM PRE,DATA,PRE",
                change,
                ":QCOM:WLAN:SENSe:LIST:CONFigure:INITiate",
            };
            // Null entries are removed first. Each entry is then split on '|' so that one change
            // can carry several commands, and keep filters single commands after the split. Every
            // kept command must reply null.
            foreach (string line in lines.Where(l => l != null).SelectMany(l => l.Split('|')).Where(l => keep == null || keep(l))) Assert.Null(b.Send(line));
        }

        /// <summary>
        /// A FETC:LSEQ? reply read as the stand-in builds it: per acquisition, its steps' result
        /// lists by measurement bit (0 power, 9 mask, 11 modulation).
        /// </summary>
        internal static List<Dictionary<int, double[]>> LseqAcquisitions(string reply)
        {
            // The first three fields are skipped; the fourth is the acquisition count, which is
            // the field the tests read as Split(',')[3].
            var q = new Queue<string>(reply.Split(',').Skip(3));
            var acqs = new List<Dictionary<int, double[]>>();
            for (int a = int.Parse(q.Dequeue()); a > 0; a--)
            {
                var results = new Dictionary<int, double[]>();
                // One field per acquisition is dropped before its step count; it is never read.
                q.Dequeue();
                for (int step = int.Parse(q.Dequeue()); step > 0; step--)
                {
                    // One field per step is dropped before that step's measurement bitmap.
                    q.Dequeue();
                    int bitmap = int.Parse(q.Dequeue());
                    // Bits 0 to 30 are scanned in order. Each set bit owns one skipped field, a
                    // count, and that many values. For example, bitmap 2049 sets bits 0 and 11:
                    // the power list, then the modulation list.
                    for (int bit = 0; bit < 31; bit++)
                        if ((bitmap & (1 << bit)) != 0)
                        {
                            q.Dequeue();
                            // The new array only sets how many values Select takes. ToArray runs
                            // it at once, so values leave the queue in reply order before the next
                            // bit is read. A later bit with the same number in another step
                            // overwrites the earlier list.
                            results[bit] = new double[int.Parse(q.Dequeue())].Select(v => double.Parse(q.Dequeue(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                        }
                }
                // An acquisition with no set bits adds an empty dictionary, so list indexes still
                // match acquisition order.
                acqs.Add(results);
            }
            return acqs;
        }

        /// <summary>"status,value" pairs of a list result, one per segment.</summary>
        private static string[][] Segments(string reply)
        {
            string[] f = reply.Split(',');
            // Integer division drops an odd trailing field; for example, 7 fields give 3 pairs.
            return Enumerable.Range(0, f.Length / 2).Select(i => new[] { f[2 * i], f[2 * i + 1] }).ToArray();
        }

        // ---- J28 CW measurement ----

        [Fact]
        public void J28_CwFrequencyError_MeasuresTheLastPortSetAndReports()
        {
            using (var b = Routed())
            {
                // Mask 3 names two ports but only one value follows, so the command queues −222.
                b.Send("QCOM:WLAN:SENSe:CW:FREQuency 3,2.412e9");                       // one value for two ports
                Assert.Contains("-222", b.Send("QCOM:WLAN:ERRor?"));
                // The PMASk form with mask 2 sets port 2 only; these are the values the
                // measurement should use.
                b.Send("QCOM:WLAN:SENSe:CW:FREQuency:PMASk 2,2.437e9");
                b.Send("QCOM:WLAN:SENSe:CW:POWer:REFerence:PMASk 2,-10");
                b.Send("OBVIRO:WLAN:SENSe:CW:INITiate");
                b.Send("OBVIRO:WLAN:CW:FETCh");
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                // The first acquisition's settings read back in Hz here, showing that the CW run
                // used port 2's frequency and power.
                Assert.Equal("2437000000", b.Send("LSEQ:ACQ1:SET:CNFR?"));               // frequency and power of port 2
                Assert.Equal("-10", b.Send("LSEQ:ACQ1:SET:PPOW?"));
                string[] efr = b.Send("QCOM:WLAN:CALCulate:CW:EFRequency:HZ?").Split(',');
                string[] pow = b.Send("OBVIRO:WLAN:CALCulate:CW:POWer:AVERage?").Split(',');
                Assert.Equal(new[] { "0", "3" }, efr.Take(2));
                Assert.Equal(new[] { "0", "3" }, pow.Take(2));
                // Different first values show frequency error and power are separate results
                // rather than one copied value.
                Assert.NotEqual(efr[2], pow[2]);                                          // phase and power results, not one value
                // Parsing with the invariant culture throws, failing the test, if the frequency
                // error is not a number.
                double.Parse(efr[2], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        // ---- J29 list configure ----

        [Fact]
        public void J29_ListConfigure_LoadsAcquisitionsPerSegmentAndBindsTheirConfigurations()
        {
            using (var b = Routed())
            {
                ConfigureList(b);
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                Assert.Equal("3", b.Send("QCOM:WLAN:SENSe:LIST:SEGMent:COUNT?"));
                // Segment masks 1, 2, 1 combine to 1 | 2 = 3.
                Assert.Equal("3", b.Send("QCOM:WLAN:SENSe:PMASk?"));                      // union of the segment masks
                // two averages of: 1 modulation acquisition; 1 modulation + 5 mask (80 MHz); 1 modulation
                Assert.Equal("16", b.Send("FETC:LSEQ?").Split(',')[3]);
                // Acquisitions are numbered from 1. With 2 + 12 + 2 = 16 of them, ACQ2 is still in
                // segment 1, ACQ4 is in segment 2, and ACQ16 is the last one of segment 3.
                Assert.Equal("\"CONFIG_WLAN_AC20_SEGMENT_1\"", b.Send("LSEQ:ACQ2:CONF?"));
                Assert.Equal("\"CONFIG_WLAN_AX80_SEGMENT_2\"", b.Send("LSEQ:ACQ4:CONF?"));
                Assert.Equal("\"CONFIG_WLAN_AC20_SEGMENT_3\"", b.Send("LSEQ:ACQ16:CONF?"));
                // Unlike the CW readback, the centre frequency here reads back in MHz.
                Assert.Equal("5180", b.Send("LSEQ:ACQ4:SET:CNFR?"));
                // the mask step keeps its own interval while no SEM time is set in the options
                var seq = b.Field<Platform.Ext.ListSequence[]>("seqs")[0];
                // Acquisitions is zero-based, so index 3 is ACQ4 from the query above.
                Assert.Equal(0.03, seq.Acquisitions[3].AnalysisSteps[0].Duration);
                // 2048 is bit 11 (modulation) and 1 is bit 0 (power), the same bit numbers
                // LseqAcquisitions reads.
                Assert.Equal(2048 + 1, seq.Acquisitions[0].AnalysisSteps[0].MeasurementBitmap);   // power read with the demodulation
            }
        }

        [Fact]
        public void J29_ListMaskWithATriggerTypeOffsetNumber_BurstsOnlyTheFirstOffsetsOfEachHalf()
        {
            // The option is passed at open; routing follows because this bench is not built by
            // Routed.
            using (var b = Open(1, true, "wlantrigtypeforseqmaskoffsetnumber=1"))
            {
                b.Send("OBVIRO:WLAN:SENSe:ROUTe:PMASk 3,1,2");
                ConfigureList(b);
                // segment 2 (80 MHz): the mask acquisition, then 4 offsets, 2 LOWer and 2 UPPer
                var acqs = b.Field<Platform.Ext.ListSequence[]>("seqs")[0].Acquisitions.Skip(3).Take(5);
                // Skip(3).Take(5) takes zero-based acquisitions 3 to 7, the mask acquisition of
                // segment 2 and its four offsets.
                Assert.Equal("RFBurst RFBurst IMMediate RFBurst IMMediate", string.Join(" ", acqs.Select(a => a.InputTriggerType)));
            }
        }

        [Fact]
        public void J29_ListConfigure_WithoutOcemOrCfoSent_LoadsTheList()
        {
            using (var b = Routed())
            {
                // No change line is sent, and the filter drops both the EVM:OCEM and CFO:OEM list
                // lines before they reach the bench.
                ConfigureList(b, null, l => !l.Contains("EVM:OCEM") && !l.Contains("CFO:OEM"));
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                Assert.Equal("16", b.Send("FETC:LSEQ?").Split(',')[3]);
            }
        }

        [Fact]
        public void J29_ListConfigure_WithMoreDurationsThanSegments_LoadsTheList()
        {
            using (var b = Routed())
            {
                // Four durations for three segments load without an error and give the same 16
                // acquisitions.
                ConfigureList(b, ":QCOM:WLAN:SENSe:LIST:SEGMent:DURation 10,10,10,10");
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                Assert.Equal("16", b.Send("FETC:LSEQ?").Split(',')[3]);
            }
        }

        [Fact]
        public void J29_ListOnTwoModules_LoadsTheSequenceIntoEach()
        {
            using (var b = TwoModules())
            {
                ConfigureList(b);
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                // The second module's instrument is queried directly, showing that its copy of the
                // sequence also holds 16 acquisitions.
                Assert.Equal("16", b.Field<RaldaVio.ExmInstruments>("m_exmInsts").Inst(1).Query("FETC:LSEQ?").Split(',')[3]);
            }
        }

        [Theory]
        [InlineData(":QCOM:WLAN:SENSe:LIST:SEGMent:MCS 7,x,9", "-151,Invalid string data;:QCOM:WLAN:SENSe:LIST:SEGMent:MCS at index 1", NoError)]
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:SMASk 0,MAYBE,0", "-222,Data out of range;QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:SMASk MAYBE", NoError)]
        [InlineData(":QCOM:WLAN:SENSe:LIST:SEGMent:MOFFset 0,0", "ERROR 904", NoError)]               // padded with 0
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation 1,1", "ERROR 906", NoError)]  // padded with OFF
        [InlineData(":QCOM:WLAN:SENSe:LIST:SEGMent:AVERage:COUNt 2,2", "ERROR 909", NoError)]       // padded with 1
        [InlineData(":QCOM:WLAN:SENSe:LIST:SEGMent:POWer:REFerence 10,5", "ERROR 901", "INIT:POWER:LIST failed")]
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:PMASk 1,2", "INIT:POWER:LIST failed", NoError)]   // segment 3 has no mask
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:COUNt 4", "INIT:POWER:LIST failed", NoError)]
        public void ListSegments_ShortOrBadLists_GoToTheErrorQueue(string change, string error, string next)
        {
            // Each case reads two queue entries in order: the error raised by the change, then the
            // next entry, which is either an empty queue or a follow-on failure of the power list.
            using (var b = Routed())
            {
                ConfigureList(b, change);
                Assert.Contains(error, b.Send("QCOM:WLAN:ERRor?"));
                Assert.Contains(next, b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        // ---- J30 list run and results ----

        [Fact]
        public void J30_ListFetch_ReportsEverySegmentFromItsOwnAcquisitions()
        {
            using (var b = Routed())
            {
                // The Bluetooth measurement runs before the list is configured, so list results
                // must come from the list's own acquisitions.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 1,1", "QCOM:BT:SENS:PAR 1,'BT_DH1_X_1'", "QCOM:BT:SENS:INIT", "QCOM:BT:FETC");   // a BT measurement first
                // Operation 0 on segment 3 makes it the ignored segment, reported with status "#"
                // and the no-value marker.
                ConfigureList(b, "QCOM:WLAN:SENSe:LIST:SEGMent:OPERation 1,1,0");
                b.Send(":QCOM:WLAN:SENSe:LIST:SEGMent:INITiate");
                b.Send(":QCOM:WLAN:SENSe:LIST:SEGMent:FETCh");
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                foreach (string query in new[] { "EVM?", "RATE?", "POWer:AVERage?", "EFRequency:HZ?", "ECLock?" })
                {
                    var seg = Segments(b.Send("QCOM:WLAN:CALCulate:LIST:SEGMent:" + query));
                    Assert.Equal(3, seg.Length);
                    Assert.Equal(new[] { "0", "0", "#" }, seg.Select(s => s[0]));
                    Assert.NotEqual(seg[0][1], seg[1][1]);
                    Assert.Equal("9.91E37", seg[2][1]);                                   // the ignored segment
                }
                // Segment 2 is the only mask segment; its violation reply's status is "0".
                Assert.Equal("0", Segments(b.Send("QCOM:WLAN:CALCulate:LIST:SEGMent:SMASk:MARGin:VIOLation?"))[1][0]);
                Assert.Equal("2000", b.Send("QCOM:WLAN:SENSe:LIST:CONFigure:DURation?"));
            }
        }

        /// <summary>
        /// Ports 1 and 3 (segments on 1, 3, 1), two averages unless changed: each segment reads
        /// its own count of averages from its own acquisitions, a mask-only segment its mask
        /// acquisition, and a segment with nothing to measure none. acqs: per segment, the
        /// modulation acquisitions whose frequency error (field 11) it averages ('-': no value).
        /// </summary>
        [Theory]
        [InlineData(":QCOM:WLAN:SENSe:LIST:SEGMent:AVERage:COUNt 2,1,1", "0 1|2|8", "0,1")]   // seg 2: mod, mask, 4 more mask acqs
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation 1,0,0|QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:POWer 1,1,0",
            "0 1|-|-", "0,1")]                                                                    // mask verdict read, not a pass
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation 1,0,1|QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:POWer 1,0,1|" +
            "QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:SMASk 0,0,0", "0 1|-|2 3", "0,0")]
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation 0,1,1|QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:POWer 0,1,1",
            "-|0 6|12 13", "0,1")]                                                                // the sequence is fetched for segments 2 and 3
        public void J30_ListFetch_EachSegmentReadsItsOwnAcquisitions(string change, string acqs, string mask2)
        {
            // Mask 5 (binary 101) routes ports 1 and 3 to RFIO 1 and 2 on a bench that has only
            // the licence.
            using (var b = new Bench(2))
            {
                b.License("m_wlanIsLicensed");
                b.Send("OBVIRO:WLAN:SENSe:ROUTe:PMASk 5,1,2");
                // The segment masks 1, 4, 1 put segments 1 and 3 on port 1 and segment 2 on port
                // 3; the theory's change lines follow.
                ConfigureList(b, "QCOM:WLAN:SENSe:LIST:SEGMent:PMASk 1,4,1|" + change);
                b.Send(":QCOM:WLAN:SENSe:LIST:SEGMent:FETCh");
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERRor?"));
                var replies = LseqAcquisitions(b.Send("FETC:LSEQ?"));
                var seg = Segments(b.Send("QCOM:WLAN:CALCulate:LIST:SEGMent:EFRequency:HZ?"));
                string[] expected = acqs.Split('|');
                Assert.Equal(3, seg.Length);
                for (int i = 0; i < 3; i++)
                {
                    if (expected[i] == "-")
                        Assert.Equal(new[] { "-1", "9.91E37" }, seg[i]);
                    else
                    {
                        Assert.Equal("0", seg[i][0]);
                        // The expected value is the mean of the modulation list's field 11 over
                        // the listed zero-based acquisitions. For example, "0 1" averages
                        // replies[0][11][11] and replies[1][11][11], compared to six decimals.
                        Assert.Equal(expected[i].Split(' ').Average(k => replies[int.Parse(k)][11][11]), double.Parse(seg[i][1], System.Globalization.CultureInfo.InvariantCulture), 6);
                    }
                }
                // Index 1 is segment 2's status/value pair in the mask-violation reply.
                Assert.Equal(mask2.Split(','), Segments(b.Send("QCOM:WLAN:CALCulate:LIST:SEGMent:SMASk:MARGin:VIOLation?"))[1]);
            }
        }

        [Theory]
        [InlineData(":QCOM:WLAN:SENSe:LIST:SEGMent:POWer:REFerence 10,5,40", 2, "-1")]   // analyzer fails it: -999 values
        [InlineData("QCOM:WLAN:SENSe:LIST:SEGMent:NSS 0,1,1", 0, "0")]                   // first segment discarded
        public void ListResults_BadOrDiscardedSegment_ReportsNoValueOnlyForIt(string change, int segment, string status)
        {
            using (var b = Routed())
            {
                ConfigureList(b, change);
                // Each query's reply is checked the same way.
                foreach (string query in new[] { "EVM?", "EAMPlitude?", "EPHase?", "LEAKage?", "ECLock:HZ?", "EFRequency?" })
                {
                    string reply = b.Send("QCOM:WLAN:CALCulate:LIST:SEGMent:" + query);
                    // A −999 value from the analyzer never reaches the reply; the segment shows
                    // the no-value marker instead.
                    Assert.DoesNotContain("-999", reply);
                    var seg = Segments(reply);
                    Assert.Equal(new[] { status, "9.91E37" }, seg[segment]);
                    // Every other segment keeps status "0".
                    Assert.All(seg.Where((s, i) => i != segment), s => Assert.Equal("0", s[0]));
                }
            }
        }

        // ---- J26 rule: a mask's Compare over a trace ----

        private static readonly Assembly Module = typeof(RaldaVio).Assembly;

        /// <summary>
        /// A Type target calls a static method with a null instance. The first method whose name
        /// and parameter count match and that returns a value is used. Type.Missing can fill an
        /// optional parameter, since the counts must still match.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
        {
            Type t = target as Type ?? target.GetType();
            return t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length && m.ReturnType != typeof(void))
                .Invoke(target is Type ? null : target, args);
        }

        private static T Get<T>(object o, string field)
        {
            // GetField with only a name finds public fields, so Margin, NumViolations,
            // PctViolations and Name must be public.
            return (T)o.GetType().GetField(field).GetValue(o);
        }

        [Fact]
        public void SpectralMask_Compare_GivesMarginAndViolationsPerSection()
        {
            // The factory instance comes from its static Instance method.
            object factory = Call(Module.GetType("SivPlatform.EnhSpectralMaskFactory"), "Instance");
            // The mask is built with 681 points over a 68 MHz span.
            object mask = Call(factory, "Get11ac205G", 681, 68.0);
            var limit = (List<double>)Call(mask, "Mask");
            Assert.Equal(681, limit.Count);

            // A trace 3 dB under the limit everywhere gives every compared section a margin of
            // exactly 3.
            var trace = limit.Select(v => v - 3).ToList();
            var sections = ((IEnumerable)Call(mask, "Compare", trace)).Cast<object>().ToList();
            Assert.Equal(8, sections.Count);                                              // the centre is not compared
            Assert.All(sections, s => Assert.Equal(3, Get<double>(s, "Margin"), 6));
            Assert.All(sections, s => Assert.Equal(0, Get<int>(s, "NumViolations")));

            // Point 100 is 1 dB over the limit, so exactly one section shows a violation, with
            // margin −1.
            trace[100] = limit[100] + 1;                                                  // one point over the limit
            sections = ((IEnumerable)Call(mask, "Compare", trace)).Cast<object>().ToList();
            var hit = sections.Single(s => Get<int>(s, "NumViolations") > 0);
            Assert.Equal("[-30..-20MHz)", Get<string>(hit, "Name"));
            Assert.Equal(-1, Get<double>(hit, "Margin"), 6);
            Assert.Equal(100.0 / 100, Get<double>(hit, "PctViolations"), 6);              // 1 of 100 points

            // An exception thrown inside the invoked method reaches the test wrapped in
            // TargetInvocationException; the check is on its inner message.
            var e = Assert.Throws<TargetInvocationException>(() => Call(mask, "Compare", trace.Take(680).ToList()));
            Assert.Contains("amplitudes.Count < m_stop", e.InnerException.Message);       // one point short

            // Spans are in MHz, as the section offsets: without one the 11ax 40 MHz mask spans 130,
            // flat from -19.5 to +19.5 (1298 points: 9.98 a MHz).
            var ax40 = (List<double>)Call(Call(factory, "Get11ax40", 1299, Type.Missing), "Mask");
            // With 1299 points, index 649 is the centre. At about 9.98 points per MHz, ±190 points
            // is about ±19 MHz, inside the flat ±19.5 MHz part.
            Assert.Equal(new[] { -40.0, 0, 0 }, new[] { ax40[0], ax40[649 - 190], ax40[649 + 190] });
            // The 11n 40 MHz mask is built with its constructor instead of the factory, with 1301
            // points and centre index 650.
            var n40 = (List<double>)Call(Activator.CreateInstance(Module.GetType("SivPlatform.CEnhSpectralMask11n40"), 1301), "Mask");
            Assert.Equal(new[] { -45.0, -28, 0 }, new[] { n40[0], n40[250], n40[650] });   // -60, -40 MHz, centre
        }
    }
}
