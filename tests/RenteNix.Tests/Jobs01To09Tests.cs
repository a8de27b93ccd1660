using System;
using System.Globalization;
using Xunit;

using static RenteNix.Tests.Bench;

namespace RenteNix.Tests
{
    /// <summary>J01-J09: presets, completion, identification, error queue, calibration, units,
    /// correction tables and DUT-port routing, sent through the host's dispatch.</summary>
    public class Jobs01To09Tests
    {
        /// <summary>
        /// Parses only the text before the first comma with the invariant culture, so "-19.99" and
        /// "-19.99,0" both give -19.99; Bench.Numbers serves when every field is wanted.
        /// </summary>
        private static double Number(string s)
        {
            return double.Parse(s.Split(',')[0], CultureInfo.InvariantCulture);
        }

        [Theory]
        [InlineData("QCOM:SYSTem:PRESet")]
        [InlineData("QCOM:WLAN:SYSTem:PRESet")]
        [InlineData("QCOM:BT:SYSTem:PRESet")]
        [InlineData("QCOM:ZIGBee:SYSTem:PRESet")]
        public void J01_SystemPreset_ResetsModeUnitsMasksAndErrors(string preset)
        {
            using (var b = Open())
            {
                // These lines change every value checked after the preset: the source route ending
                // in 9 queues an error, the sense route sets a mask, and INST:SEL SA leaves SEQAN
                // mode.
                b.Run("OBVIRO:WLAN:SENS:ROUT 3,1,2", "QCOM:WLAN:SOUR:ROUT 3,1,9", "QCOM:UNIT:TIME US", "QCOM:UNIT:FREQ MHZ", "INST:SEL SA");
                b.Send(preset);
                Assert.Equal("SEQAN", b.Send("INST:SEL?"));
                Assert.Equal("MS", b.Send("QCOM:UNIT:TIME?"));
                Assert.Equal("HZ", b.Send("QCOM:UNIT:FREQ?"));
                Assert.Equal("0", b.Send("QCOM:WLAN:SENS:PMAS?"));
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERR?"));   // the route error was cleared
                b.Send("INST:SEL SA");   // the stand-in's mode as found
            }
        }

        [Fact]
        public void WlanPreset_WithoutLicence_Queues300AndKeepsOutOfWlanMode()
        {
            using (var b = Open(wlan: false))
            {
                // With null, Traced waits for nothing beyond its trailing *OPC?, so the trace
                // holds what the refused preset sent.
                string trace = b.Traced(null, () => b.Send("QCOM:WLAN:SYST:PRES"));
                Assert.Contains("-300,QCOM:WLAN:SYSTem:PRESet - WLAN not licensed", b.Send("QCOM:WLAN:ERR?"));
                Assert.DoesNotContain("INST:SEL WLAN", trace);
            }
        }

        [Fact]
        public void J02_Completion_OpcIdleAndSourceSweeping()
        {
            using (var b = Open())
            {
                b.Run("QCOM:WLAN:SOUR:ROUT 3,1,2", "QCOM:BT:SOUR:ROUT 1,1");
                foreach (string opc in new[] { "QCOM:SYST:OPC?", "QCOM:WLAN:SYST:OPC?", "QCOM:BT:SYST:OPC?", "QCOM:ZIGB:SYST:OPC?" })
                    Assert.Equal("1", b.Send(opc));
                b.Send("SOUR:LIST:PLAY:COMP 0");   // the list still plays
                Assert.Equal("1", b.Send("QCOM:WLAN:SOUR:SWE?"));
                Assert.Equal("1", b.Send("OBVIRO:BT:SOUR:SWE?"));
                b.Send("SOUR:LIST:PLAY:COMP 1");
                Assert.Equal("0", b.Send("QCOM:WLAN:SOUR:SWE?"));
                Assert.Equal("0", b.Send("OBVIRO:BT:SOUR:SWE?"));
            }
        }

        [Theory]
        [InlineData("OBVIRO:WLAN:SENS:ROUT:PMAS 1,1|QCOM:WLAN:SENS:CW:FREQ:PMAS 1,2.437e9|QCOM:WLAN:SENS:CW:POW:REF:PMAS 1,-10|OBVIRO:WLAN:SENS:CW:INIT",
            "QCOM:WLAN:SYST:OPC?", "OBVIRO:WLAN:CW:FETC", "OBVIRO:WLAN:CALC:CW:POW:AVER?")]
        [InlineData("QCOM:BT:SENS:ROUT:PMAS 1,1|QCOM:BT:SENS:CONF:MOD 1,ON|QCOM:BT:SENS:CONF:POW 1,ON|QCOM:BT:SENS:PAR 1,'BT_DH1_X_1'|QCOM:BT:SENS:INIT",
            "QCOM:BT:SYST:OPC?", "QCOM:BT:FETC", "QCOM:BT:CALC:POW?")]
        [InlineData("QCOM:ZIGB:SENS:ROUT:PMAS 1,1|QCOM:ZIGB:SENS:CONF:MOD 1,ON|QCOM:ZIGB:SENS:CONF:POW 1,ON|QCOM:ZIGB:SENS:PAR 1,'ZIGBEE_OQPSK_PN9_20'|QCOM:ZIGB:SENS:INIT",
            "QCOM:ZIGB:SYST:OPC?", "QCOM:ZIGB:FETC", "QCOM:ZIGB:CALC:POW?")]
        public void J02_OpcAfterArmingInitiate_ReportsArmedAndTheFetchStillReads(string initiate, string opc, string fetch, string result)
        {
            using (var b = Open())
            {
                // Each case packs its route, configuration and initiate lines into one
                // '|'-separated string; Run sends them one by one and asserts that none replies.
                b.Run(initiate.Split('|'));
                Assert.Equal("1", b.Send(opc));   // the sequencer waits for its trigger
                b.Send(fetch);
                // After the fetch, the calculated result still begins with 0,1, so arming and the
                // OPC? query leave the measurement readable.
                Assert.StartsWith("0,1,", b.Send(result));
            }
        }

        [Fact]
        public void ZigbeeOpc_WithSourceListArmed_PollsTheZigbeeSourcePorts()
        {
            using (var b = Open())
            {
                b.Run("QCOM:ZIGB:SOUR:ROUT 1,1", "QCOM:ZIGB:SOUR:INIT");
                // With the Zigbee source list armed, OPC? polls STAT:OPER:COND? on the instrument,
                // and the trace records that poll.
                string trace = b.Traced(null, () => Assert.Equal("1", b.Send("QCOM:ZIGB:SYST:OPC?")));
                Assert.Contains("STAT:OPER:COND?", trace);
            }
        }

        [Fact]
        public void J03_RchIsIgnoredAndIdnNudgesSourcePowerBackAndForth()
        {
            using (var b = Open(wlan: false))
            {
                // QCOM:RCH is accepted with no reply, and the last assertion shows that it is
                // never forwarded.
                Assert.Null(b.Send("QCOM:RCH 1"));
                b.Send("SOUR:POW -20");
                b.Send("*IDN?");
                // Each *IDN? moves the source power by 0.01. The first moves it from -20 to -19.99
                // or -20.01, and checking |x + 20| = 0.01 to six places accepts either direction.
                // The second brings it back to -20.
                Assert.Equal(0.01, Math.Abs(Number(b.Send("SOUR:POW?")) + 20), 6);
                b.Send("*IDN?");
                Assert.Equal(-20, Number(b.Send("SOUR:POW?")), 6);
                Assert.DoesNotContain("RCH", b.Traced(null, () => b.Send("QCOM:RCH 0")));
            }
        }

        [Fact]
        public void J04_ErrorQueue_TranslatorErrorsInOrderThenInstrumentsThenNoError()
        {
            using (var b = Open())
            {
                b.Send("QCOM:WLAN:SOUR:ROUT 3,1,'x'");   // an unreadable path: -151, then out of range -222
                b.Send("MMEM:COPY 'a'");                 // the instrument queues -100
                // Translator errors come out first, in the order they were raised, each as
                // -1,"code,message;. The instrument's -100 follows, and a fourth read finds
                // nothing left.
                Assert.StartsWith("-1,\"-151,Invalid string data;", b.Send("QCOM:WLAN:ERR?"));
                Assert.StartsWith("-1,\"-222,Data out of range;", b.Send("QCOM:WLAN:ERR?"));
                Assert.StartsWith("-1,\"-100,Command error;", b.Send("QCOM:WLAN:ERR?"));
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERR?"));
                // The out-of-range route queues a fresh -222. The BT and Zigbee queries do not
                // report it, but the generic SYST query does.
                b.Send("QCOM:WLAN:SOUR:ROUT 3,1,9");
                Assert.Equal(NoError, b.Send("QCOM:BT:ERR?"));   // BT and Zigbee report no errors, as written
                Assert.Equal(NoError, b.Send("QCOM:ZIGB:ERR?"));
                Assert.StartsWith("-1,\"-222,", b.Send("QCOM:SYST:ERR?"));
            }
        }

        [Theory]
        [InlineData("QCOM:SYSTem:ERRor?", "-1,\"-256,File name not found;")]
        [InlineData("QCOM:WLAN:ERRor?", NoError)]   // WLAN leaves out 153, 256, 257 and 410
        public void ErrorQuery_FiltersInstrumentErrorsPerQuery(string query, string expected)
        {
            using (var b = Open())
            {
                // The missing file makes the instrument queue -256. The generic query reports it,
                // while the WLAN query filters it out.
                b.Run("QCOM:WLAN:SOUR:ROUT 1,1", "MMEM:LOAD:SEQ:SAAL 'D:\\none.txt'");
                Assert.StartsWith(expected, b.Send(query));
                // A second read of the same query gives no error, whether the first read consumed
                // the -256 or filtered it.
                Assert.StartsWith("0,\"No ", b.Send(query));
            }
        }

        [Theory]
        [InlineData("CAL:ALL", "QCOM:SYSTem:OPC?")]
        [InlineData("QCOM:WLAN:SYSTem:CALibration:ALL", "QCOM:WLAN:SYSTem:OPC?")]
        [InlineData("QCOM:BT:SYSTem:CALibration:ALL", "QCOM:BT:SYSTem:OPC?")]
        [InlineData("QCOM:ZIGBee:SYSTem:CALibration:ALL", "QCOM:ZIGBee:SYSTem:OPC?")]
        public void J05_Calibration_StartsAlignmentThatOpcPollsUntilDone(string cal, string opc)
        {
            using (var b = Open())
            {
                b.Send("QCOM:WLAN:SOUR:ROUT 1,1");
                Assert.Contains("CAL:NPEN", b.Traced("CAL:NPEN", () => b.Send(cal)));
                string trace = b.Traced(null, () => Assert.Equal("1", b.Send(opc)));
                Assert.Contains("STAT:OPER:COND?", trace);   // the alignment bit is polled
                Assert.DoesNotContain("STAT:OPER:COND?", b.Traced(null, () => b.Send(opc)));   // and then no more
            }
        }

        [Theory]
        [InlineData("QCOM")]
        [InlineData("QCOM:WLAN")]
        [InlineData("QCOM:BT")]
        [InlineData("QCOM:ZIGBee")]
        public void J06_Units_SetAndQueryPerTechnology(string prefix)
        {
            using (var b = Open(wlan: false))
            {
                b.Run(prefix + ":UNIT:TIME US", prefix + ":UNIT:FREQ MHZ", prefix + ":UNIT:POW:REL DBC", prefix + ":UNIT:POW:ABS DBM");
                b.Send(prefix + ":UNIT:TIME KS");   // unknown: ignored
                Assert.Equal("US", b.Send(prefix + ":UNIT:TIME?"));
                Assert.Equal("MHZ", b.Send(prefix + ":UNIT:FREQ?"));
                Assert.Equal("DBC", b.Send(prefix + ":UNIT:POW:REL?"));
                Assert.Equal("DBM", b.Send(prefix + ":UNIT:POW:ABS?"));
                // Units are kept per technology. Only the bare QCOM prefix changes the generic
                // time unit, so after QCOM:BT the generic query still reads MS.
                Assert.Equal(prefix == "QCOM" ? "US" : "MS", b.Send("QCOM:UNIT:TIME?"));
            }
        }

        [Fact]
        public void Units_MegahertzScaleTheSourceFrequency()
        {
            using (var b = Open(wlan: false))
            {
                b.Run("QCOM:UNIT:FREQ MHZ", "QCOM:SOUR:FREQ 2412");
                // With MHZ set, 2412 is multiplied by 1e6 before it reaches the instrument, which
                // reads back 2.412e9.
                Assert.Equal(2.412e9, Number(b.Send("SOUR:FREQ?")));
            }
        }

        [Theory]
        [InlineData("QCOM:MMEMory")]
        [InlineData("QCOM:WLAN:MMEMory")]
        [InlineData("QCOM:BT:MMEMory")]
        [InlineData("KS:BT:MMEMory")]
        [InlineData("QCOM:ZIGBee:MMEMory")]
        public void J07_CorrectionTables_StoreAddListDelete(string prefix)
        {
            using (var b = Open(wlan: false))
            {
                // Two tables are stored so that deleting T1 can be shown to leave T2. The KS:BT
                // prefix handles tables the same way as the QCOM ones.
                b.Run("QCOM:SENS:ROUT:PORT:CLOS (@1)", prefix + ":STOR:CORR 'T1'", prefix + ":STOR:CORR 'T2'", prefix + ":ADD:CORR 'T1',2.4e9,1.5,5.8e9,2.5");
                Assert.Equal("YES", b.Send(prefix + ":DIR:CORR? 'T1'"));
                Assert.Equal("NO", b.Send(prefix + ":DIR:CORR? 'T3'"));
                b.Send(prefix + ":DEL:CORR 'T1'");
                Assert.Equal("NO", b.Send(prefix + ":DIR:CORR? 'T1'"));
                Assert.Equal("YES", b.Send(prefix + ":DIR:CORR? 'T2'"));
            }
        }

        [Fact]
        public void AuxAsDownlink_EveryTableCommandUsesTheSwappedName()
        {
            // The Bench constructor appends setauxasdownlink=1 to RenteNixOptions.ini for this
            // session only and restores the file once the session is open.
            using (var b = Open(1, false, "setauxasdownlink=1"))
            {
                b.Send("QCOM:MMEM:STOR:CORR 'AuxLosses'");   // kept as 'DownlinkLosses', Downlink names as 'AuxDownlinkLosses'
                Assert.Equal("YES", b.Send("QCOM:MMEM:DIR:CORR? 'AuxLosses'"));
                // DownlinkLosses is itself looked up as AuxDownlinkLosses, which was never stored,
                // so the table cannot be reached under the name it is kept as.
                Assert.Equal("NO", b.Send("QCOM:MMEM:DIR:CORR? 'DownlinkLosses'"));
                b.Send("QCOM:MMEM:DEL:CORR 'AuxLosses'");
                Assert.Equal("NO", b.Send("QCOM:MMEM:DIR:CORR? 'AuxLosses'"));
            }
        }

        [Theory]
        [InlineData("QCOM:MMEMory")]
        [InlineData("QCOM:WLAN:MMEMory")]
        [InlineData("QCOM:BT:MMEMory")]
        [InlineData("KS:BT:MMEMory")]
        [InlineData("QCOM:ZIGBee:MMEMory")]
        public void AddCorrection_WithAnUnpairedValue_IsRefused(string prefix)
        {
            using (var b = Open(wlan: false))
            {
                b.Run("QCOM:SENS:ROUT:PORT:CLOS (@1)", prefix + ":STOR:CORR 'T1'", prefix + ":ADD:CORR 'T1',2.4e9,1.5");
                // The first add is a full pair and succeeds. The second leaves 5.8e9 without a
                // loss, and the refusal comes out of Dispatch as an ArgumentException rather than
                // a queued error.
                Assert.Throws<ArgumentException>(() => b.Send(prefix + ":ADD:CORR 'T1',2.4e9,1.5,5.8e9"));
            }
        }

        [Fact]
        public void GenericCorrection_AddWritesBothSetsOnTheClosedPort()
        {
            using (var b = Open(wlan: false))
            {
                b.Run("QCOM:SENS:ROUT:PORT:CLOS (@3)", "QCOM:MMEM:STOR:CORR 'UplinkLosses'", "QCOM:SENS:CORR 'UplinkLosses',1,2",
                    "QCOM:MMEM:ADD:CORR 'UplinkLosses',2.4e9,1.5", "QCOM:MMEM:ADD:CORR 'UplinkLosses',2.5e9,2.5");
                // Two adds to one table accumulate, and the readback holds both frequency-loss
                // pairs in order.
                Assert.Equal("2400000000,1.5,2500000000,2.5", b.Send("CORR:CSET1:DATA?"));
                Assert.Equal("2400000000,1.5,2500000000,2.5", b.Send("CORR:CSET3:DATA?"));
                // Set 1 follows the closed port (@3) to RFIO3.
                Assert.Equal("RFIO3", b.Send("CORR:CSET1:RF:PORT?"));
                Assert.Equal("RFIO2", b.Send("CORR:CSET3:RF:PORT?"));   // the companion set stays on port 2
                // Only the first set is switched on; its companion holds the same points with
                // state 0.
                Assert.Equal("1", b.Send("CORR:CSET1?"));
                Assert.Equal("0", b.Send("CORR:CSET3:STAT?"));
            }
        }

        [Fact]
        public void J08_WlanCorrections_AppliedPerDutPortWithIgnoreAndCsetAll()
        {
            using (var b = Open())
            {
                // Each correction line lists one table per DUT port. The source line's last entry
                // names W9, which was never stored, and the line still gives no reply.
                b.Run("OBVIRO:WLAN:SENS:ROUT 3,1,2", "QCOM:WLAN:SOUR:ROUT 3,1,2",
                    "QCOM:WLAN:MMEM:STOR:CORR 'W1'", "QCOM:WLAN:MMEM:ADD:CORR 'W1',2.4e9,1,5.8e9,3",
                    "QCOM:WLAN:MMEM:STOR:CORR 'W2'", "QCOM:WLAN:MMEM:ADD:CORR 'W2',2.4e9,2,5.8e9,4",
                    "QCOM:WLAN:SENS:CORR 'W1',1,1,'W2',1,2", "QCOM:WLAN:SOUR:CORR 'W2',1,1,'W1',1,2,'W9',1,1");
                Assert.Equal("2400000000,1,5800000000,3", b.Send("CORR:CSET1:DATA?"));   // sense: sets 1, 3, ...
                Assert.Equal("RFIO2", b.Send("CORR:CSET3:RF:PORT?"));
                Assert.Equal("2400000000,2,5800000000,4", b.Send("CORR:CSET2:DATA?"));   // source: sets 2, 4, ...
                // The source sets carry the tables swapped: W2 in set 2 and W1 in set 4.
                Assert.Equal("2400000000,1,5800000000,3", b.Send("CORR:CSET4:DATA?"));
                Assert.Equal("RFIO1", b.Send("CORR:CSET2:RF:PORT?"));
                foreach (string ignore in new[] { "QCOM:WLAN", "QCOM", "QCOM:BT", "KS:BT", "QCOM:ZIGB" })
                {
                    // With the ignore flag on, W1's points are still written into set 3, but the
                    // NONE binding set by hand survives. Every prefix in the list, WLAN or not,
                    // switches this behaviour for WLAN sense corrections.
                    b.Run(ignore + ":MMEM:CORR:IGN TRUE", "CORR:CSET3:RF:PORT NONE", "QCOM:WLAN:SENS:CORR 'W1',1,2");
                    Assert.Equal("2400000000,1,5800000000,3", b.Send("CORR:CSET3:DATA?"));
                    Assert.Equal("NONE", b.Send("CORR:CSET3:RF:PORT?"));   // the port binding is kept
                    // Turning the flag off and applying W2 rebinds set 3 to RFIO2, which is the
                    // state the next pass starts from.
                    b.Run(ignore + ":MMEM:CORR:IGN 0", "QCOM:WLAN:SENS:CORR 'W2',1,2");
                    Assert.Equal("RFIO2", b.Send("CORR:CSET3:RF:PORT?"));
                }
                // The ALL switch turns every correction set off or on at once, as CSET:ALL? shows;
                // both the SENS path and the SOUR path reach it.
                b.Send("KS:WLAN:SENS:CORR:ALL OFF");
                Assert.Equal("0", b.Send("CORR:CSET:ALL?"));
                b.Send("KS:WLAN:SOUR:CORR:ALL ON");
                Assert.Equal("1", b.Send("CORR:CSET:ALL?"));
            }
        }

        /// <summary>BT (QCOM or KS tables) and Zigbee source lists play at the level plus the loss at their frequency.</summary>
        [Theory]
        [InlineData("BT", "2.40e9,1,2.48e9,3", 2.42e9, -28.5)]   // between the points
        [InlineData("BT", "2.40e9,1,2.48e9,3", 2.48e9, -27)]     // on a point
        [InlineData("BT", "2.40e9,1,2.48e9,3", 2.30e9, -29)]     // below: the first loss
        [InlineData("ZIGB", "2.40e9,1,2.48e9,3", 2.50e9, -27)]   // above: the last loss
        [InlineData("ZIGB", "2.40e9,2,2.48e9,4", 2.405e9, -27.875)]
        [InlineData("ZIGB", "2.44e9,2", 2.46e9, -28)]            // one point: its loss on either side
        [InlineData("BT", "2.44e9,2", 2.42e9, -28)]
        [InlineData("KS:BT", "2.40e9,1,2.48e9,3", 2.44e9, -28)]
        public void PathLoss_SourceLevelAddsTheInterpolatedLoss(string tech, string table, double freq, double level)
        {
            using (var b = Open())
            {
                // Formatting with "R" round-trips the double, so the command carries exactly the
                // frequency the expected level was worked out for. KS technologies keep their own
                // prefix, and the rest get QCOM:.
                string f = freq.ToString("R", CultureInfo.InvariantCulture), p = tech.StartsWith("KS") ? tech : "QCOM:" + tech;
                // BT, under either prefix, is set up with OBVIRO commands and a continuous
                // trigger; Zigbee has no trigger line.
                if (tech != "ZIGB")
                    b.Run("QCOM:BT:SOUR:ROUT 1,1", "OBVIRO:BT:SOUR:FREQ 1," + f, "OBVIRO:BT:SOUR:POW 1,-30", "OBVIRO:BT:SOUR:TRIG:TYPE 1,CONT");
                else
                    b.Run("QCOM:ZIGB:SOUR:ROUT 1,1", "QCOM:ZIGB:SOUR:FREQ 1," + f, "QCOM:ZIGB:SOUR:POW 1,-30");
                b.Run(p + ":MMEM:STOR:CORR 'T'", p + ":MMEM:ADD:CORR 'T'," + table, p + ":SOUR:CORR 'T',1,1",
                    (tech == "ZIGB" ? "QCOM:ZIGB" : "OBVIRO:BT") + ":SOUR:INIT");
                // The expected level is -30 plus the linearly interpolated loss. For 2.42e9
                // between 2.40e9:1 and 2.48e9:3 the loss is 1 + 2 × 0.02/0.08 = 1.5, giving -28.5.
                // For 2.405e9 between losses 2 and 4 it is 2.125, giving -27.875. Outside the
                // table, the loss at the nearest end applies.
                Assert.Equal(level, Number(b.Send("SOUR:LIST:SET:AMPL?")), 9);
            }
        }

        [Fact]
        public void ZigbeeCorrection_LeavesTheBtCorrectionAlone()
        {
            using (var b = Open())
            {
                // BT plays at 2.44e9 on route 1,1 with table B, whose loss there is 5. Zigbee
                // table Z, on route 1,2, has a loss of 9 at the same frequency.
                b.Run("QCOM:BT:SOUR:ROUT 1,1", "OBVIRO:BT:SOUR:FREQ 1,2.44e9", "OBVIRO:BT:SOUR:POW 1,-30", "OBVIRO:BT:SOUR:TRIG:TYPE 1,CONT",
                    "QCOM:BT:MMEM:STOR:CORR 'B'", "QCOM:BT:MMEM:ADD:CORR 'B',2.40e9,1,2.44e9,5,2.48e9,3", "QCOM:BT:SOUR:CORR 'B',1,1",
                    "QCOM:ZIGB:SOUR:ROUT 1,2", "QCOM:ZIGB:MMEM:STOR:CORR 'Z'", "QCOM:ZIGB:MMEM:ADD:CORR 'Z',2.44e9,9", "QCOM:ZIGB:SOUR:CORR 'Z',1,1",
                    "OBVIRO:BT:SOUR:INIT");
                // -30 + 5 = -25 shows the BT list used only B; Z's loss of 9 would have given -21.
                Assert.Equal(-25, Number(b.Send("SOUR:LIST:SET:AMPL?")), 9);
            }
        }

        [Theory]
        [InlineData("OBVIRO:WLAN:SENS:ROUT 3,1,2", "OBVIRO:WLAN:SENS:PMAS 2", "QCOM:WLAN:SENS:PMAS?", "FEED:RF:PORT?", null)]
        [InlineData("QCOM:WLAN:SOUR:ROUT 3,1,2", "QCOM:WLAN:SOUR:PMAS 2", "QCOM:WLAN:SOUR:PMAS?", "FEED:RF:PORT:OUTP?", null)]
        [InlineData("QCOM:BT:SENS:ROUT:PMAS 3,1,2", "QCOM:BT:SENS:PMAS 2", "QCOM:BT:SENS:PMAS?", "FEED:RF:PORT?", "m_bluetoothIsLicensed")]
        [InlineData("QCOM:BT:SOUR:ROUT 3,1,2", "QCOM:BT:SOUR:PMAS 2", "OBVIRO:BT:SOUR:PMAS?", "FEED:RF:PORT:OUTP?", "m_bluetoothIsLicensed")]
        [InlineData("QCOM:ZIGB:SENS:ROUT:PMAS 3,1,2", "QCOM:ZIGB:SENS:PMAS 2", "QCOM:ZIGB:SENS:PMAS?", "FEED:RF:PORT?", "m_zigbeeIsLicensed")]
        [InlineData("QCOM:ZIGB:SOUR:ROUT 3,1,2", "QCOM:ZIGB:SOUR:PMAS 2", "QCOM:ZIGB:SOUR:PMAS?", "FEED:RF:PORT:OUTP?", "m_zigbeeIsLicensed")]
        public void J09_Routing_BehindTheWlanLicenceThenMasks(string route, string mask, string query, string port, string ownLicence)
        {
            using (var b = Open(wlan: false))
            {
                if (ownLicence != null) b.License(ownLicence);   // not enough: routing checks the WLAN licence
                b.Send(route);
                // Without the WLAN licence, each route fails with -300 and leaves the mask query
                // at 0, whichever technology is routed.
                Assert.Contains("-300,", b.Send("QCOM:WLAN:ERR?"));
                Assert.Equal("0", b.Send(query));
                b.License("m_wlanIsLicensed");
                b.Send(route);
                // Once licensed, route 3,1,2 sets mask 3 and puts the instrument port on RFIO2;
                // mask 2 then narrows it without error.
                Assert.Equal("3", b.Send(query));
                Assert.Equal("RFIO2", b.Send(port));
                b.Send(mask);
                Assert.Equal("2", b.Send(query));
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERR?"));
            }
        }

        [Fact]
        public void PortMask_ValidationErrorsQueueInOrderAndKeepTheMask()
        {
            using (var b = Open(1, true, "commandscheck=1"))
            {
                b.Run("QCOM:WLAN:SOUR:ROUT 3,1,2", "QCOM:WLAN:SOUR:PMAS 4", "QCOM:WLAN:SOUR:PMAS 0", "QCOM:WLAN:SOUR:PBON 3,3");
                Assert.EndsWith("port mask 4 not subset or equal to 3\"", b.Send("QCOM:WLAN:ERR?"));
                Assert.EndsWith("invalid port mask: 0\"", b.Send("QCOM:WLAN:ERR?"));
                // Mask 4 lies outside the routed mask 3, mask 0 selects no port, and PBON 3,3
                // fails the parameter-count check. The three messages queue in that order.
                Assert.EndsWith("#paramters 1 > #1's in port mask 3\"", b.Send("QCOM:WLAN:ERR?"));
                Assert.Equal(NoError, b.Send("QCOM:WLAN:ERR?"));
                // None of the refused masks replaced the routed mask 3.
                Assert.Equal("3", b.Send("QCOM:WLAN:SOUR:PMAS?"));
            }
        }

        [Fact]
        public void PortMask_BitsSelectDutPortsOnTheirModules()
        {
            // Bench leaves numtrxmaxlimit=1 in place and appends numtrxmaxlimit=4 after it; the
            // traces below expect lines on module [1].
            using (var b = Open(1, true, "numtrxmaxlimit=4"))
            {
                b.Send("QCOM:BT:SOUR:ROUT 5,1,5");   // DUT port 1 on module 0, DUT port 3 on module 1
                // Traced waits for module 1's line. Mask 5's values go in bit order: 2.41e9 to
                // module 0 and 2.45e9 to module 1.
                string trace = b.Traced("[1] SOUR:FREQ", () => b.Send("OBVIRO:BT:SOUR:FREQ 5,2.41e9,2.45e9"));
                Assert.Contains("[0] SOUR:FREQ 2410000000", trace);
                Assert.Contains("[1] SOUR:FREQ 2450000000", trace);
                // RES 4 sets only bit 2, DUT port 3, so only module 1 receives the preset.
                trace = b.Traced("[1] :SOUR:PRES", () => b.Send("QCOM:BT:SOUR:RES 4"));
                Assert.Contains("[1] :SOUR:PRES", trace);
                Assert.DoesNotContain("[0] :SOUR:PRES", trace);
            }
        }
    }
}
