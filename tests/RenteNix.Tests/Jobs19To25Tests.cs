/*
 * Checks that WLAN sense and source commands sent through a Bench reach the right instrument
 * module for each DUT port, and that the results come back in port order. Each test opens a bench
 * with Open, presets it, routes the DUT ports, applies settings and then sends INITiate, so
 * settings must be in place before that command. After that, the test reads module settings
 * directly over TCP with Ask and reads results and the error queue through Send. Refused commands
 * are checked by reading the error queue right after them; "0,\"No Error\"" shows that nothing was
 * refused.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xunit;

using static RenteNix.Tests.Bench;

namespace RenteNix.Tests
{
    /// <summary>WLAN sense jobs J19-J25: settings per DUT port, standards, masks, RUs, initiate/fetch, results.</summary>
    public class Jobs19To25Tests
    {
        /// <summary>A query straight to module n of the instrument stand-in (what the module set there).</summary>
        private static string Ask(int module, string query)
        {
            // Each module listens on its own port, 5025 plus 100 per module: module 0 is on 5025
            // and module 1 is on 5125. A new connection is opened for every query and closed again
            // by the using blocks.
            using (var client = new TcpClient("127.0.0.1", 5025 + 100 * module))
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream))
            {
                // The query is ASCII text ending in a newline, so the module can tell where the
                // line ends.
                byte[] q = System.Text.Encoding.ASCII.GetBytes(query + "\n");
                stream.Write(q, 0, q.Length);
                // Only the first line of the reply is read. The test gets null if the module
                // closes the connection without answering.
                return reader.ReadLine();
            }
        }

        /// <summary>Preset, DUT ports 1 and 2 on modules 0 and 1 (RFIO1 each), modulation measured.</summary>
        private static void TwoPorts(Bench b, string freqs = "5180e6,5180e6")
        {
            // Commands with a leading 3 carry two values, one for each DUT port. The routing puts
            // port 1 on input 1 and port 2 on input 5. EVM and CFO are both set to PRE here, so
            // tests that skip these commands still start from a known state.
            b.Run("QCOM:SYSTem:PRESet", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 3,1,5",
                "QCOM:WLAN:SENSe:FREQuency:PMASk 3," + freqs, "QCOM:WLAN:SENSe:POWer:REFerence:PMASk 3,10,10",
                "QCOM:WLAN:SENSe:EVM:OCEM:PMASk 3,PRE,PRE", "QCOM:WLAN:SENSe:CFO:OEM:PMASk 3,PRE,PRE",
                "OBVIRO:WLAN:SENSe:CONFigure:MODulation:PMASk 3,ON,ON");
        }

        /// <summary>
        /// This is a parameter name and a value of 1 for each of the two ports. The bandwidth of
        /// the decoded standard is used later by the mask and result tests.
        /// </summary>
        private const string Ac20 = "OBVIRO:WLAN:SENSe:PARameters:PMASk 3,'WIFI_11AC_HT20_MCS7',1,'WIFI_11AC_HT20_MCS7',1";

        /// <summary>
        /// Port 1 gets 5745 MHz and 12, and port 2 gets 5500 MHz and -6. The average count of 2
        /// gives module 0 a second acquisition (ACQ2) with the same frequency. The later
        /// single-value frequency command is refused, so it must not overwrite either port's
        /// frequency.
        /// </summary>
        [Fact]
        public void J19_SenseRfSettings_LandInEachPortsAcquisitions()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b);
                b.Run("QCOM:WLAN:SENSe:FREQuency:PMASk 3,5745e6,5500e6", "QCOM:WLAN:SENSe:POWer:REFerence:PMASk 3,12,-6",
                    "QCOM:WLAN:SENSe:TRIGger:LEVel:PMASk 3,-20,-30", "QCOM:WLAN:SENSe:DWELl:PMASk 3,1,2",
                    "QCOM:WLAN:SENSe:AVERage:COUNt:PMASk 3,2,2", "QCOM:WLAN:SENSe:LINK:PMASk 3,UP,UP", Ac20,
                    "QCOM:WLAN:SENSe:FREQuency:PMASk 3,2412e6", "QCOM:WLAN:SENSe:INITiate");
                Assert.Equal(new[] { "5745", "12", "5745" }, new[] { Ask(0, "LSEQ:ACQ:SET:CNFR?"), Ask(0, "LSEQ:ACQ:SET:PPOW?"), Ask(0, "LSEQ:ACQ2:SET:CNFR?") });
                Assert.Equal(new[] { "5500", "-6" }, new[] { Ask(1, "LSEQ:ACQ:SET:CNFR?"), Ask(1, "LSEQ:ACQ:SET:PPOW?") });   // 2 averages: 2 acquisitions
                Assert.StartsWith("-1,\"-222,", b.Send("QCOM:WLAN:ERRor?"));   // one frequency for two ports: refused
            }
        }

        /// <summary>
        /// The expected values show the mapping. A CFO setting of FULL on port 1 gives SYNC PPD,
        /// and PREAMBLE on port 2 gives PRE. An OCEM setting of PRE gives SEQ, and FULL gives SDAT.
        /// </summary>
        [Fact]
        public void J20_DemodMethods_ReachEachPortsModule()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b);
                b.Run("OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11AX','WIFI_11AX'", "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,20e6,20e6",
                    "QCOM:WLAN:SENSe:NSS:PMASk 3,1,1", "QCOM:WLAN:SENSe:MCS:PMASk 3,7,9", "QCOM:WLAN:SENSe:FEC:PMASk 3,LDPC,LDPC",
                    "QCOM:WLAN:SENSe:GINTerval:PMASk 3,0.8,1.6", "QCOM:WLAN:SENSe:LTFType:PMASk 3,2,4", "QCOM:WLAN:SENSe:DCM:PMASk 3,0,1",
                    "QCOM:WLAN:SENSe:EVM:OCEM:PMASk 3,PRE,FULL", "QCOM:WLAN:SENSe:CFO:OEM:PMASk 3,FULL,PREAMBLE", "QCOM:WLAN:SENSe:INITiate");
                Assert.Equal(new[] { "PPD", "SEQ" }, new[] { Ask(0, "LSEQ:WLAN:EVM:FREQ:SYNC?"), Ask(0, "CALC:LSEQ:WLAN:EVM:EQU:TMOD?") });
                Assert.Equal(new[] { "PRE", "SDAT" }, new[] { Ask(1, "LSEQ:WLAN:EVM:FREQ:SYNC?"), Ask(1, "CALC:LSEQ:WLAN:EVM:EQU:TMOD?") });
                // Two commands are sent here, and both are expected to be refused.
                b.Run("QCOM:WLAN:SENSe:CFO:OEM:PMASk 3,PRE,BEST", "QCOM:WLAN:SENSe:EVM:DMM:PMASk 1,STD42");
                // The queue is read twice and the two replies are joined. This way both errors,
                // 701 and -141, are found whatever order they were queued in.
                string errors = b.Send("QCOM:WLAN:ERRor?") + b.Send("QCOM:WLAN:ERRor?");
                Assert.True(errors.Contains("-1,701 ") && errors.Contains("-1,\"-141,"), errors);
            }
        }

        /// <summary>
        /// The ports use mask classes C and D at 10 MHz. Different start lists on the two modules
        /// show that each port got its own class.
        /// </summary>
        [Fact]
        public void J21_StandardAndMaskClass_SelectEachPortsMask()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b, "5900e6,5910e6");
                b.Run("OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11P','WIFI_11P'", "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,10e6,10e6",
                    "QCOM:WLAN:SENSe:SMASk:CLASs:PMASk 3,C,D", "OBVIRO:WLAN:SENSe:CONFigure:SMASk:PMASk 3,ON,ON",
                    "OBVIRO:WLAN:SENSe:CONFigure:POWer:PMASk 3,ON,ON", "OBVIRO:WLAN:SENSe:CONFigure:OBW:PMASk 3,OFF,MAYBE", "QCOM:WLAN:SENSe:INITiate");
                Assert.Equal("0,0,-26,-32,-40,-50", Ask(0, "LSEQ:WLAN:SEM:OFFS:LIST:STAR:RCAR?"));
                Assert.Equal("0,0,-35,-45,-55,-65", Ask(1, "LSEQ:WLAN:SEM:OFFS:LIST:STAR:RCAR?"));
                Assert.StartsWith("-1,\"-222,", b.Send("QCOM:WLAN:ERRor?"));   // MAYBE is no switch value
            }
        }

        /// <summary>
        /// The stored table 'EDGE' is given as frequency and level pairs. 'LOST' was never stored,
        /// so assigning it is refused. After that, "none" in lower case is accepted for port 1,
        /// which keeps the mask from its standard.
        /// </summary>
        [Fact]
        public void J22_CustomMaskTable_StoredAndAssignedToItsPort()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b);
                b.Run("OBVIRO:WLAN:SENSe:CONFigure:SMASk:PMASk 3,ON,ON", Ac20,
                    "OBVIRO:WLAN:MEMory:STORe:SMASk:LIMit 'EDGE',-31e6,-47,-21e6,-33,-10e6,-21,0,0,10e6,-21,21e6,-33,31e6,-47",
                    "OBVIRO:WLAN:SENSe:CONFigure:SMASk:TABLe:PMASk 3,NONE,'LOST'",
                    "OBVIRO:WLAN:SENSe:CONFigure:SMASk:TABLe:PMASk 3,none,'EDGE'", "QCOM:WLAN:SENSe:INITiate");
                Assert.Equal("9000000,11000000,20000000,30000000,34000000", Ask(0, "LSEQ:WLAN:SEM:OFFS:LIST:FREQ:STOP?"));   // port 1: the standard's
                // The segments are built from the table's points from 0 Hz upward: (0,0),
                // (10e6,-21), (21e6,-33) and (31e6,-47). The stop frequencies are the three upper
                // edges, 10e6, 21e6 and 31e6. The start levels are the levels at the lower edges,
                // 0, -21 and -33.
                Assert.Equal("10000000,21000000,31000000", Ask(1, "LSEQ:WLAN:SEM:OFFS:LIST:FREQ:STOP?"));   // port 2: the table
                Assert.Equal("0,-21,-33", Ask(1, "LSEQ:WLAN:SEM:OFFS:LIST:STAR:RCAR?"));
                Assert.StartsWith("-1,\"-222,", b.Send("QCOM:WLAN:ERRor?"));
                // A table with only two points is expected to throw ArgumentException from Send,
                // not to put an entry in the error queue.
                Assert.Throws<ArgumentException>(() => b.Send("OBVIRO:WLAN:MEMory:STORe:SMASk:LIMit 'TINY',0,0,1e6,-20"));
            }
        }

        /// <summary>
        /// With plan '60', each port has two RUs in this test. Each RUNit command therefore gives a
        /// count of 4 and then four values, the first two for port 1 and the last two for port 2.
        /// </summary>
        [Fact]
        public void J23_ResourceUnits_SenseAllocationFileAndSourceCounts()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b);
                b.Run("QCOM:WLAN:SOURce:ROUTe:PMASk 3,1,5",
                    "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11AX_OFDMA','WIFI_11AX_OFDMA'", "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,20e6,20e6",
                    "QCOM:WLAN:SENSe:LINK:PMASk 3,UP,UP", "QCOM:WLAN:SENSe:PPDU:PMASk 3,MU,MU", "QCOM:WLAN:SENSe:RUTPlan:PMASk 3,'60','60'",
                    "QCOM:WLAN:SENSe:RUNit:MCS:PMASk 3,4,7,9,7,9", "QCOM:WLAN:SENSe:RUNit:NSS:PMASk 3,4,1,1,1,1",
                    "QCOM:WLAN:SENSe:RUNit:FEC:PMASk 3,4,LDPC,LDPC,LDPC,LDPC", "QCOM:WLAN:SENSe:RUNit:DCM:PMASk 3,4,OFF,OFF,OFF,OFF",
                    "QCOM:WLAN:SENSe:RUNit:POWer:BOOSt:PMASk 3,4,0,0,0,0", "QCOM:WLAN:SENSe:RUNit:MACAdress:PMASk 3,4,A,B,A,B",
                    "QCOM:WLAN:SENSe:RUNit:POWer:TARGet:PMASk 3,4,-10,-10,-10,-10", "QCOM:WLAN:SENSe:INITiate");
                // The module replies with a file path in single quotes. The quotes are stripped so
                // that the file can be read.
                string csv = Ask(0, "MMEM:LOAD:SET:WLAN?").Trim('\'');
                Assert.Contains("Vector-MCS Per each user in each RU,7,0,9", File.ReadAllText(csv));
                b.Send("QCOM:WLAN:SENSe:RUTPlan:PMASk 3,'60'");   // one plan for two ports: refused before merging
                Assert.StartsWith("-1,\"-222,", b.Send("QCOM:WLAN:ERRor?"));
                // With plans '60' and '0F', the source has 2 + 5 = 7 RUs, so every RUNit command
                // needs 7 values.
                b.Run("QCOM:WLAN:SOURce:RUTPlan:PMASk 3,'60','0F'", "QCOM:WLAN:SOURce:RUNit:MCS:PMASk 3,7,1,2,3,4,5,6,7",
                    "QCOM:WLAN:SOURce:RUNit:NSS:PMASk 3,7,1,1,1,1,1,1,1", "KS:WLAN:SOURce:RUNit:SID:PMASk 3,7,1,2,3,4,5,6,7",
                    "QCOM:WLAN:SOURce:RUNit:AID:PMASk 3,7,11,12,13,14,15,16,17", "QCOM:WLAN:SOURce:RUNit:PLLength:PMASk 3,7,100,100,100,100,100,100,100");
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
                // Port 2's five RUs take values 3 to 7 from the SID list, which are the values
                // after port 1's two. The AID list, 11 to 17, must not be mixed into this field.
                Assert.Equal(new[] { 3, 4, 5, 6, 7 }, b.Field<int[][]>("m_sourceRUSID")[1]);   // port 2's RUs: the SIDs, apart from the AIDs
                b.Send("QCOM:WLAN:SOURce:RUNit:MCS:PMASk 3,6,1,2,3,4,5,6");   // 2 + 5 RUs need 7 values
                Assert.StartsWith("-1,\"-222,", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        /// <summary>
        /// Module 1 is expected to be loaded with 5280 MHz as well as module 0, even though the
        /// initiate list names only DUT 1.
        /// </summary>
        [Fact]
        public void J24_Initiate_LoadsSequencesFetchesResults_LoopbackKeepsSources()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b, "5260e6,5280e6");
                b.Run("QCOM:WLAN:SOURce:ROUTe:PMASk 1,1", Ac20, "QCOM:WLAN:SENSe:INITiate (@1)", "QCOM:WLAN:FETCh (@1)");
                Assert.Equal(new[] { "5260", "5280" }, new[] { Ask(0, "LSEQ:ACQ:SET:CNFR?"), Ask(1, "LSEQ:ACQ:SET:CNFR?") });
                Assert.Equal("123", Ask(1, "INST:NSEL?"));
                // The reply has status 0, then 3, then one value for each port.
                Assert.Matches(@"^0,3,-?[\d.]+,-?[\d.]+$", b.Send("QCOM:WLAN:CALCulate:EVM:CHAin?"));
                // The first INITiate of this sequence runs with loopback on, after OUTP 1. This is
                // checked by OUTP? staying at 1.
                b.Run("QCOM:WLAN:RX:STARt", "QCOM:WLAN:SOURce:INITiate", "QCOM:WLAN:RX:STOP", "OUTP 1", "KS:WLAN:SENSe:LOOPback 1", "QCOM:WLAN:SENSe:INITiate");
                Assert.Equal("1", b.Send("OUTP?"));   // loopback: the Rx DUT's source stays on
                // Here loopback is switched off before the next INITiate. The output is then
                // expected back at 0, and the error queue should stay empty.
                b.Run("QCOM:WLAN:SOURce:INITiate", "KS:WLAN:SENSe:LOOPback 0", "QCOM:WLAN:SENSe:INITiate (@1");   // unreadable list: DUT 1
                Assert.Equal("0", b.Send("OUTP?"));
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        /// <summary>
        /// A preset alone must be enough setup for EVM and CFO. INITiate still has to produce a
        /// result for both ports.
        /// </summary>
        [Fact]
        public void J24_Initiate_WithoutOcemOrCfoSent_Runs()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                b.Run("QCOM:SYSTem:PRESet", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 3,1,5", "QCOM:WLAN:SENSe:FREQuency:PMASk 3,5180e6,5180e6",
                    "OBVIRO:WLAN:SENSe:CONFigure:MODulation:PMASk 3,ON,ON", "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 3,20e6,20e6",
                    "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 3,'WIFI_11AX','WIFI_11AC'", "QCOM:WLAN:SENSe:INITiate");   // CFO for 11ax, OCEM for 11ac
                Assert.Matches(@"^0,3,-?[\d.]+,-?[\d.]+$", b.Send("QCOM:WLAN:CALCulate:EVM:CHAin?"));
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        /// <summary>
        /// Each DUT is started in the same initiate list. Each chain query then returns one value
        /// under status 0, which shows that the second DUT's run did not replace the first DUT's
        /// result.
        /// </summary>
        [Fact]
        public void J24_InitiateTwoDuts_KeepsTheResultsOfEach()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b);
                b.Run(Ac20, "OBVIRO:WLAN:SENSe:ROUTe:PMASk2 1,5", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 1,1", "QCOM:WLAN:SENSe:INITiate (@1,2)");   // DUT 1 on module 0, DUT 2 on module 1
                Assert.Matches(@"^0,1,-?[\d.]+$", b.Send("QCOM:WLAN:CALCulate:EVM:CHAin1?"));
                Assert.Matches(@"^0,1,-?[\d.]+$", b.Send("QCOM:WLAN:CALCulate:EVM:CHAin2?"));
            }
        }

        /// <summary>
        /// All 17 scalar queries must return status 0, then 3, then two values. The two values must
        /// differ, because the ports are at 5180 and 2437 MHz.
        /// </summary>
        [Fact]
        public void J25_ScalarResults_OneValuePerModuleInPortOrder()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b, "5180e6,2437e6");
                b.Run(Ac20, "OBVIRO:WLAN:SENSe:CONFigure:OBW:PMASk 3,ON,ON", "QCOM:WLAN:SENSe:INITiate");
                var values = new[] { "EVM:CHAin", "EVM:CHAin:MINimum", "EVM:CHAin:MAXimum", "EAMPlitude", "EPHase", "LEAKage", "RATE",
                    "POWer:AVERage", "POWer:AVERage:MINimum", "POWer:AVERage:MAXimum", "POWer:PEAK", "POWer:PEAK:MINimum", "POWer:PEAK:MAXimum",
                    "ECLock:HZ", "ECLock", "EFRequency:HZ", "EFRequency" }.ToDictionary(q => q, q => b.Send("QCOM:WLAN:CALCulate:" + q + "?").Split(','));
                foreach (var r in values)
                {
                    Assert.True(r.Value.Length == 4 && r.Value[0] == "0" && r.Value[1] == "3", r.Key + ": " + string.Join(",", r.Value));
                    Assert.True(r.Value[2] != r.Value[3], r.Key + " gives module 0's value for both ports");
                }
                // The values are parsed with the invariant culture so that the period decimal
                // separator in replies does not depend on the machine's settings. Index 0 is port
                // 1 and index 1 is port 2.
                Func<string, int, double> v = (q, i) => double.Parse(values[q][2 + i], CultureInfo.InvariantCulture);
                // The ppm value equals the Hz error divided by the port's own carrier, times 1e6.
                // For example, 518 Hz at 5180e6 gives 0.1 ppm. Port 2 is checked against 2437e6,
                // not 5180e6.
                Assert.Equal(v("EFRequency:HZ", 0) / 5180e6 * 1e6, v("EFRequency", 0), 6);   // ppm and Hz at each port's own frequency
                // The conversion is the same in reverse: ppm times carrier times 1e-6 gives Hz. It
                // is compared to 3 decimals.
                Assert.Equal(v("ECLock", 0) * 5180e6 * 1e-6, v("ECLock:HZ", 0), 3);
                Assert.Equal(v("EFRequency:HZ", 1) / 2437e6 * 1e6, v("EFRequency", 1), 6);
                Assert.Matches(@"^0,3(,-?[\d.]+){4}$", b.Send("QCOM:WLAN:CALCulate:EVM:STReam?"));   // EVM and power per module
                Assert.Matches(@"^0,3(,-?[\d.]+,-?\d+){2}$", b.Send("QCOM:WLAN:CALCulate:SFLatness?"));   // flatness and subcarrier
                Assert.Matches(@"^0,3,-?[\d.]+$", b.Send("QCOM:WLAN:CALCulate:OBW?"));
                // FEC comes back with status -1 and BCC for both ports.
                Assert.Equal("-1,3,BCC,BCC", b.Send("QCOM:WLAN:CALCulate:FEC?"));
            }
        }

        /// <summary>
        /// The analyzer standard is reset to NONE first. A refused name must then leave it at NONE,
        /// return an empty parameter string and queue error -141.
        /// </summary>
        [Theory]
        [InlineData("WIFI_11A_54_MBPS", "AG")]
        [InlineData("WIFI_11B_LONG_11_MBPS", "BG")]
        [InlineData("WIFI_11N_HT40_MCS7", "N40")]
        [InlineData("WIFI_11AC_HT80P80_MCS9", "AC80")]   // ACT80 goes to the sequencer as AC80
        [InlineData("WIFI_11AX_BW160_MCS11", "AX160")]
        [InlineData("WIFI_11AX_BW20_OFDMA", "AX20")]
        [InlineData("WIFI_11P_BW10_MCS3", "JP10")]
        [InlineData("WIFI_11N_HT80_MCS7", null)]          // no 80 MHz HT: refused
        [InlineData("WLAN_11N_HT20_MCS7", null)]
        public void StandardNames_DecodeToTheAnalyzerStandard(string name, string std)
        {
            using (var b = Open(1, true, "commandscheck=1"))
            {
                b.Run("QCOM:SYSTem:PRESet", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 1,1", "LSEQ:WLAN:RAD:STAN NONE",
                    "OBVIRO:WLAN:SENSe:PARameters:PMASk 1,'" + name + "',1");
                Assert.Equal(std ?? "NONE", b.Send("LSEQ:WLAN:RAD:STAN?"));
                Assert.Equal(std == null ? "" : name, b.Send("QCOM:WLAN:SENSe:PARameters?"));
                Assert.StartsWith(std == null ? "-1,\"-141," : "0,", b.Send("QCOM:WLAN:ERRor?"));
            }
        }

        /// <summary>
        /// The mask trace reply starts with a status and a point count, followed by the levels. The
        /// first and last levels must equal the outer limit for the band, and the middle level must
        /// be 0.
        /// </summary>
        [Theory]
        [InlineData(2412e6, "WIFI_11N", 20e6, -45)]     // 2.4 GHz: outer limit -45 dBr
        [InlineData(5180e6, "WIFI_11N", 20e6, -40)]
        [InlineData(2422e6, "WIFI_11N", 40e6, -45)]
        [InlineData(5190e6, "WIFI_11N", 40e6, -40)]
        [InlineData(5955e6, "WIFI_11AX", 20e6, -40)]
        public void SpectralMask_FollowsBandAndBandwidth(double freq, string std, double bw, double outer)
        {
            using (var b = Open(1, true, "commandscheck=1"))
            {
                string f = freq.ToString("R", CultureInfo.InvariantCulture), w = bw.ToString("R", CultureInfo.InvariantCulture);
                b.Run("QCOM:SYSTem:PRESet", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 1,1", "QCOM:WLAN:SENSe:FREQuency:PMASk 1," + f,
                    "QCOM:WLAN:SENSe:EVM:OCEM:PMASk 1,PRE", "QCOM:WLAN:SENSe:CFO:OEM:PMASk 1,PRE", "OBVIRO:WLAN:SENSe:CONFigure:MODulation:PMASk 1,ON",
                    "OBVIRO:WLAN:SENSe:CONFigure:SMASk:PMASk 1,ON", "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 1,'" + std + "'",
                    "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 1," + w, "QCOM:WLAN:SENSe:INITiate");
                double[] r = b.Send("QCOM:WLAN:CALCulate:SMASk:TRACe:MASK? 1").Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                double[] mask = r.Skip(2).ToArray();
                // The index math treats the trace as running from -span/2 to +span/2 around the
                // carrier. The span is 130 MHz for bandwidths above 20 MHz and 68 MHz otherwise.
                double span = bw > 20e6 ? 130e6 : 68e6;
                Assert.Equal(new[] { 0, mask.Length, outer, outer, 0 }, new[] { r[0], r[1], mask[0], mask[mask.Length - 1], mask[mask.Length / 2] });
                // This picks the point one bandwidth above the carrier. At 20 MHz it lies (34e6 +
                // 20e6) / 68e6, about 0.794, of the way along the trace. At 40 MHz it lies 105e6 /
                // 130e6, about 0.808, of the way along.
                Assert.InRange(mask[(int)Math.Round((span / 2 + bw) * (mask.Length - 1) / span)], -29, -27);   // -28 dBr one bandwidth off
            }
        }

        /// <summary>
        /// With these options, each half of the mask has two offset acquisitions. Only the first
        /// offset of each half is expected to use an RF burst trigger, and the second uses
        /// IMMediate.
        /// </summary>
        [Fact]
        public void SpectralMask_WithATriggerTypeOffsetNumber_BurstsOnlyTheFirstOffsetsOfEachHalf()
        {
            using (var b = Open(1, true, "commandscheck=1", "wlanftmsemacquisitionnumbersiso=5", "wlantrigtypeforseqmaskoffsetnumber=1"))
            {
                b.Run("QCOM:SYSTem:PRESet", "OBVIRO:WLAN:SENSe:ROUTe:PMASk 1,1", "QCOM:WLAN:SENSe:FREQuency:PMASk 1,5180e6",
                    "QCOM:WLAN:SENSe:EVM:OCEM:PMASk 1,PRE", "QCOM:WLAN:SENSe:CFO:OEM:PMASk 1,PRE", "OBVIRO:WLAN:SENSe:CONFigure:MODulation:PMASk 1,ON",
                    "OBVIRO:WLAN:SENSe:CONFigure:SMASk:PMASk 1,ON", "OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk 1,'WIFI_11AC'",
                    "QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk 1,20e6", "QCOM:WLAN:SENSe:INITiate");
                // after the modulation and mask acquisitions: 4 offsets, 2 LOWer and 2 UPPer
                var acqs = b.Field<Platform.Ext.ListSequence>("seq").Acquisitions.Skip(2);
                // The expected order is both lower offsets first, then both upper offsets.
                Assert.Equal("LOWer RFBurst|LOWer IMMediate|UPPer RFBurst|UPPer IMMediate", string.Join("|", acqs.Select(a => a.IntegrationType + " " + a.InputTriggerType)));
            }
        }

        [Fact]
        public void MaskFactory_11pGettersBuildTheirOwnMasks()
        {
            // The factory type is found by name in the assembly that holds RaldaVio, and it is
            // used only through reflection. Instance is called as a static method with no
            // arguments.
            Type factory = typeof(RaldaVio).Assembly.GetType("SivPlatform.EnhSpectralMaskFactory");
            object instance = factory.GetMethod("Instance").Invoke(null, null);
            // Every getter is called on the same instance with the single argument 601.
            Func<string, object> get = name => factory.GetMethod(name).Invoke(instance, new object[] { 601 });
            // This returns the first entry of the List<double> that Mask returns, which is the
            // edge level.
            Func<object, double> edge = m => ((System.Collections.Generic.List<double>)m.GetType().GetMethod("Mask").Invoke(m, null))[0];
            // Each 11p getter must return its own class, not a shared one.
            Assert.Equal(new[] { "CEnhSpectralMask11p5", "CEnhSpectralMask11p10", "CEnhSpectralMask11p20" }, new[] { "Get11p5", "Get11p10", "Get11p20" }.Select(n => get(n).GetType().Name));
            Assert.Equal(new[] { -40.0, -45.0 }, new[] { edge(get("Get11p5")), edge(get("Get11p20")) });
        }

        /// <summary>
        /// The trace has 250 values per port. An offset of 240 leaves 10 real values, so the
        /// remaining 6 of the 16 symbols are filled with -999. That gives 16 per port and 32 in
        /// total, laid out as 10 values then 6 padding, twice.
        /// </summary>
        [Fact]
        public void EvmSymbolTrace_TooFewFields_PaddedWithMinus999()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                TwoPorts(b);
                b.Run(Ac20, "KS:WLAN:SENSe:EVM:TIME:INTerval 16", "KS:WLAN:SENSe:EVM:TIME:OFFSet 240", "QCOM:WLAN:SENSe:INITiate");
                string[] symbols = b.Send("KS:WLAN:SENSe:CALCulate:SYMBol?").Split(',');   // 16 per port from a 250-value trace at offset 240
                Assert.Equal(32, symbols.Length);
                Assert.Equal(new[] { 10, 6, 10, 6 }, new[] { symbols.Take(10).Count(x => x != "-999"), symbols.Skip(10).Take(6).Count(x => x == "-999"),
                    symbols.Skip(16).Take(10).Count(x => x != "-999"), symbols.Skip(26).Count(x => x == "-999") });
            }
        }

        /// <summary>
        /// 9.91E+37 is the SCPI not-a-number value that RATE reports for both ports while there is
        /// no burst. The status is -1. The same NSS command then gives valid results once the
        /// frequency is back at 5180 MHz.
        /// </summary>
        [Fact]
        public void BadBurst_Minus999MakesTheResultsInvalid()
        {
            using (var b = Open(2, true, "commandscheck=1"))
            {
                try
                {
                    TwoPorts(b, "6500e6,6500e6");   // above the analyzer's range: no burst, -999 in the first field
                    b.Run(Ac20, "QCOM:WLAN:SENSe:NSS:PMASk 3,2,2", "QCOM:WLAN:SENSe:INITiate");
                    Assert.StartsWith("-1,3,", b.Send("QCOM:WLAN:CALCulate:EVM:CHAin?"));
                    Assert.Equal("-1,3,9.91E+37,9.91E+37", b.Send("QCOM:WLAN:CALCulate:RATE?"));
                    b.Run("QCOM:WLAN:SENSe:FREQuency:PMASk 3,5180e6,5180e6", "QCOM:WLAN:SENSe:NSS:PMASk 3,2,2", "QCOM:WLAN:SENSe:INITiate");
                    Assert.Matches(@"^0,3,-?[\d.]+,-?[\d.]+$", b.Send("QCOM:WLAN:CALCulate:RATE?"));
                }
                finally
                {
                    // This line runs even when an assertion above throws, so the centre frequency
                    // is reset before the bench is disposed.
                    b.Send("FREQ:CENT 1e9");
                }
            }
        }
    }
}
