/*
 * Drives a simulated four-port bench with the module value-count checks on, sending Bluetooth and
 * Zigbee source and sense lines and checking what each port's module receives and what the
 * combined queries answer. Each test opens its own bench, routes two ports (mostly path 1 for port
 * 1 and path 5 for port 2), sets per-port values, then initiates and fetches. The trace prefixes
 * each instrument command with [0] for the master or [1] for module 1. Expected results are built
 * from the modules' own raw FETC replies rather than fixed constants. Error paths are checked by
 * draining the private error queues by reflection, which empties them.
 */
using System;
using System.Globalization;
using System.Linq;
using Platform.Ext;
using Xunit;

using static RenteNix.Tests.Bench;

namespace RenteNix.Tests
{
    /// <summary>
    /// Bluetooth and Zigbee jobs J38-J45: two DUT ports on two modules (paths 1 and 5, i.e. the
    /// master and module 1), with the module's mask/value-count checks on (commandscheck=1).
    /// </summary>
    public class Jobs38To45Tests
    {
        /// <summary>The entries of one of the module's error queues (m_wlanScpiErrors, m_btScpiErrors, m_zigbeeScpiErrors), emptied.</summary>
        private static string[] Drain(Bench b, string queue)
        {
            // The queue's type is not known here, so Count and Pop are looked up by reflection on
            // the field's runtime type.
            object q = b.Field<object>(queue);
            var count = q.GetType().GetProperty("Count");
            var pop = q.GetType().GetMethod("Pop");
            var all = new System.Collections.Generic.List<string>();
            while ((int)count.GetValue(q) > 0) all.Add((string)pop.Invoke(q, null));
            return all.ToArray();
        }

        [Fact]
        public void J38_BtSource_TwoPortsLoadAndStartTheirLists()
        {
            // Every test opens its bench the same way, and the using block disposes it when the
            // test ends.
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // Mask 3 selects ports 1 and 2 (bits 0 and 1), and the two values after it give
                // each port's path. Later per-port lines with mask 3 must carry exactly two
                // values.
                b.Run("QCOM:BT:SOUR:ROUT 3,1,5");
                // Traced returns the module commands caused by the lines; "\r" is removed so the
                // asserts can match on "\n" line ends.
                string state = b.Traced("QCOM:BT:SOUR:STAT 3,ON,OFF").Replace("\r", "");
                Assert.Contains("[0] OUTP 1\n", state);                            // ON switches port 1's output on, OFF port 2's off
                Assert.Contains("[1] OUTP 0\n", state);
                // The refused POW line leaves the earlier -10,-20 levels in place. Its error goes
                // to the WLAN queue, which is checked below through QCOM:WLAN:ERR?.
                b.Run("OBVIRO:BT:SOUR:FREQ 3,2402e6,2480e6",
                    "OBVIRO:BT:SOUR:POW 3,-10,-20", "OBVIRO:BT:SOUR:ARB:LOAD 3,'BT_DH1_X_1'", "OBVIRO:BT:SOUR:SWE:COUN 3,5,0",
                    "OBVIRO:BT:SOUR:TRIG:TYPE 3,CONT,CONT", "OBVIRO:BT:SOUR:POW 3,-30");   // one level for two ports: refused
                // Module 1's list commands are checked from this trace, while the master's list
                // settings are read back directly with SOUR:LIST queries.
                string trace = b.Traced("OBVIRO:BT:SOUR:INIT", "OBVIRO:BT:SOUR:ARB:WAV? 3");
                // The reply gives the loaded name, then one file name per port. Both ports show
                // the same QC_-prefixed .wfm because a single LOAD set both.
                Assert.Equal("'BT_DH1_X_1','QC_BT_DH1_X_1.wfm','QC_BT_DH1_X_1.wfm'", b.Send("OBVIRO:BT:SOUR:ARB:WAV? 3"));
                // Port 1 (master): counted list of 5 plays then the null waveform; port 2: one continuous step.
                Assert.Equal("2402000000,2402000000", b.Send("SOUR:LIST:SET:CNFR?"));
                // Only the first entry of each list reflects port 1's settings; the second belongs
                // to the step after the counted plays.
                Assert.Equal("-10,-199", b.Send("SOUR:LIST:SET:AMPL?"));
                // 5 is port 1's sweep count. Port 2's 0 does not appear here because port 2's list
                // is on module 1.
                Assert.Equal("5,1", b.Send("SOUR:LIST:SET:DUR:TCO?"));
                // Port 2's frequency and level reach module 1 as single list settings.
                Assert.Contains("[1] SOUR:LIST:SET:CNFR 2480000000\n", trace.Replace("\r", ""));
                Assert.Contains("[1] SOUR:LIST:SET:AMPL -20\n", trace.Replace("\r", ""));
                // Port 2's CONT trigger type becomes a continuous list step on module 1.
                Assert.Contains("[1] SOUR:LIST:SET:DUR:TYPE CONT", trace);
                // The initiate also triggers module 1's list.
                Assert.Contains("[1] SOUR:LIST:TRIG", trace);
                // The refused POW line is the first WLAN queue entry. The reply starts with -1 and
                // quotes the -222 code with the command's long form.
                Assert.StartsWith("-1,\"-222,Data out of range;OBVIRO:BT:SOURce:POWer", b.Send("QCOM:WLAN:ERR?"));
                // ARB state and trigger type are paired per port in the same way: port 1's value
                // goes to the master and port 2's to module 1.
                string arb = b.Traced("OBVIRO:BT:SOUR:ARB:STAT 3,ON,OFF", "OBVIRO:BT:SOUR:TRIG:TYPE 3,SING,CONT").Replace("\r", "");
                Assert.Contains("[0] SOUR:RAD:ARB 1\n", arb);                       // ON switches port 1's ARB on, OFF port 2's off
                Assert.Contains("[1] SOUR:RAD:ARB 0\n", arb);
                Assert.Contains("[0] SOUR:RAD:ARB:TRIG:TYPE SING\n", arb);          // SINGle plays once, CONTinuous free-runs
                Assert.Contains("[1] SOUR:RAD:ARB:TRIG:TYPE CONT\n", arb);
            }
        }

        [Fact]
        public void J39_BtSense_PerPortSettingsReachEachModuleAtInitiate()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // After the refused SPEC line, port 1 keeps SPEC OFF and port 2 keeps ON. The
                // initiate therefore sends TX configuration to the master and ACP to module 1. The
                // refusal is the single BT error checked at the end.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:BT:SENS:CONF:MOD 3,ON,ON", "QCOM:BT:SENS:CONF:POW 3,ON,ON",
                    "QCOM:BT:SENS:CONF:SPEC 3,OFF,ON", "QCOM:BT:SENS:CONF:SPEC 3,OFF,MAYBE",   // refused, port 2 keeps ON
                    "QCOM:BT:SENS:PAR 3,'BT_LELR2_X_1','BT_LELR2_X_1'", "QCOM:BT:UNIT:FREQ MHZ", "QCOM:BT:SENS:FREQ 3,2402,2478",
                    "QCOM:BT:SENS:TRIG:LEV 3,-30,-35", "QCOM:BT:SENS:AVER:COUN 3,1,1");
                // PMAS? returns the routing mask, 3 for ports 1 and 2.
                Assert.Equal("3", b.Send("QCOM:BT:SENS:PMAS?"));
                // The initiate sends each port's trigger level, configuration and frequency to
                // that port's module.
                string trace = b.Traced("QCOM:BT:SENS:INIT", "QCOM:BT:FETC");
                // After the BT initiate, the master's INST:SEL? answers BT.
                Assert.Equal("BT", b.Send("INST:SEL?"));
                Assert.Contains("[0] TRIG:RFB:LEV:ABS -30", trace);
                Assert.Contains("[0] CONF:TX", trace);
                // With MHZ as the BT frequency unit, port 1's 2402 reaches the master as
                // 2402000000 Hz.
                Assert.Contains("[0] FREQ:CENT 2402000000", trace);
                Assert.Contains("[1] TRIG:RFB:LEV:ABS -35", trace);
                // Port 2, with ACP on, gets a channel number instead of a center frequency.
                Assert.Contains("[1] CONF:ACP", trace);
                Assert.Contains("[1] CHAN 76", trace);   // 2478 MHz is channel 76 from 2402 MHz
                // Assert.Single fails on zero or several entries, so only the refused MAYBE may be
                // queued.
                Assert.Single(Drain(b, "m_btScpiErrors"));
            }
        }

        [Fact]
        public void J39_BtSenseParameters_SetA5MsDwell()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // No DWEL is given, so the first acquisition of the private seq field takes the
                // duration that BT_DH1_X_1 leads to.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:BT:SENS:PAR 3,'BT_DH1_X_1','BT_DH1_X_1'", "QCOM:BT:SENS:INIT");
                Assert.Equal(5 + 0.1, b.Field<ListSequence>("seq").Acquisitions[0].Duration, 6);   // the dwell and a 0.1 ms trigger lead
                // With US as the time unit, a dwell of 8 becomes 0.008 ms. The second initiate
                // rebuilds acquisition 0 as 0.108 ms, compared to 6 decimals.
                b.Run("QCOM:BT:UNIT:TIME US", "QCOM:BT:SENS:DWEL 3,8,8", "QCOM:BT:SENS:INIT");
                Assert.Equal(0.008 + 0.1, b.Field<ListSequence>("seq").Acquisitions[0].Duration, 6);   // 8 us in the BT time unit
            }
        }

        [Fact]
        public void J40_BtTx_InitiateFetchAndResultsPerPort()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // Port 1 on module 1, port 2 on the master.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,5,1", "QCOM:BT:SENS:CONF:MOD 3,ON,ON", "QCOM:BT:SENS:CONF:POW 3,ON,ON",
                    "QCOM:BT:SENS:CONF:SPEC 3,OFF,OFF", "QCOM:BT:SENS:PAR 3,'BT_DH1_X_1','BT_DH1_X_1'",
                    "QCOM:BT:SENS:FREQ 3,2402e6,2480e6", "QCOM:BT:SENS:INIT (@1)", "QCOM:BT:FETC (@1)");
                // Each module's sequencer reply: 10 header fields, then the BT transmit analysis values.
                double[] p1 = Numbers(b.Send("KS:BT:QUER:PARS:DOUB 'FETC:LSEQ?'")).Skip(10).ToArray();
                // The plain FETC:LSEQ? goes to the master, which holds port 2 here.
                // KS:BT:QUER:PARS:DOUB sends the query to sense port 1's module, module 1.
                double[] p2 = Numbers(b.Send("FETC:LSEQ?")).Skip(10).ToArray();
                // The two modules must differ, or the per-port asserts below could pass with the
                // ports swapped.
                Assert.NotEqual(p1[1], p2[1]);
                // Result replies start with 0 and the mask 3, then each port's values in port
                // order: fields 1 and 2 of port 1, then of port 2.
                Assert.Equal(new[] { 0, 3, p1[1], p1[2], p2[1], p2[2] }, Numbers(b.Send("QCOM:BT:CALC:POW?")));
                Assert.Equal(new[] { 0, 3, p1[3], p2[3] }, Numbers(b.Send("QCOM:BT:CALC:MOD:DELT:FONE:AVER?")));
                // Drift reports field 12 and the absolute value of field 13 for each port.
                Assert.Equal(new[] { 0, 3, p1[12], Math.Abs(p1[13]), p2[12], Math.Abs(p2[13]) }, Numbers(b.Send("QCOM:BT:CALC:MOD:DRIF?")));
                Assert.Equal("", b.Send("QCOM:BT:CALC:MOD:EDR:DEVM?"));   // no EDR results for a basic-rate packet
            }
        }

        [Fact]
        public void J40_BtSequencerAcp_WindowAroundEachPortsChannel()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // SPEC is on for both ports, so the ACP reply holds a 7-channel window per port.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:BT:SENS:CONF:MOD 3,ON,ON", "QCOM:BT:SENS:CONF:POW 3,ON,ON",
                    "QCOM:BT:SENS:CONF:SPEC 3,ON,ON", "QCOM:BT:SENS:PAR 3,'BT_DH1_X_1','BT_DH1_X_1'",
                    "QCOM:BT:SENS:FREQ 3,2402e6,2480e6", "QCOM:BT:SENS:INIT", "QCOM:BT:FETC");
                // 7 channels around channel 0 (port 1) and 78 (port 2); outside 0..78 -999.
                double[] acp = Numbers(b.Send("QCOM:BT:CALC:SPEC:ACP?"));
                // Port 1 is at 2402 MHz, channel 0, so its window covers -3..3. Channels -3..-1
                // are out of range and give three -999 values after the 0,3 prefix.
                Assert.Equal(new double[] { 0, 3, -999, -999, -999 }, acp.Take(5));
                // Port 2 is at 2480 MHz, channel 78, so its window covers 75..81. Channels 79..81
                // give the last three -999 values.
                Assert.Equal(new double[] { -999, -999, -999 }, acp.Skip(13));
                // The eight values in between are channels 0..3 of port 1 and 75..78 of port 2,
                // all in range.
                Assert.DoesNotContain(-999, acp.Skip(5).Take(8));
            }
        }

        [Fact]
        public void BtObmFetch_ReadsTx6FieldsAndAnAcpWindowClippedAtChannels0To78()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // With SPEC off, only the TX analysis runs. Its FETC:TX6? fields feed POW,
                // DELT:FTWO, EFR and DRIF.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:BT:SENS:CONF:MOD 3,ON,ON", "QCOM:BT:SENS:CONF:POW 3,ON,ON",
                    "QCOM:BT:SENS:CONF:SPEC 3,OFF,OFF", "QCOM:BT:SENS:PAR 3,'BT_LELR8_X_1','BT_LELR8_X_1'",
                    "QCOM:BT:SENS:FREQ 3,2402e6,2480e6", "QCOM:BT:SENS:AVER:COUN 3,1,1", "QCOM:BT:SENS:INIT", "QCOM:BT:FETC");
                // The expected lists repeat each field for port 2, so both modules return the same
                // TX6 fields in this bench.
                double[] tx6 = Numbers(b.Send("FETC:TX6?"));
                // POW takes field 4, then field 2, for each port.
                Assert.Equal(new[] { 0, 3, tx6[4], tx6[2], tx6[4], tx6[2] }, Numbers(b.Send("QCOM:BT:CALC:POW?")));
                Assert.Equal(new[] { 0, 3, tx6[13], tx6[17], tx6[13], tx6[17] }, Numbers(b.Send("QCOM:BT:CALC:MOD:DELT:FTWO?")));
                // EFR gives one value per port, from field 26.
                Assert.Equal(new[] { 0, 3, tx6[26], tx6[26] }, Numbers(b.Send("QCOM:BT:CALC:MOD:EFR?")));
                // Drift takes field 29 and the absolute value of field 32 for each port.
                Assert.Equal(new[] { 0, 3, tx6[29], Math.Abs(tx6[32]), tx6[29], Math.Abs(tx6[32]) }, Numbers(b.Send("QCOM:BT:CALC:MOD:DRIF?")));

                // ACP: 7 channels around the reference channel (ACP2 field 0); outside 0..78 -999.
                b.Run("QCOM:BT:SENS:CONF:SPEC 3,ON,ON", "QCOM:BT:SENS:INIT", "QCOM:BT:FETC");
                // ACP1 holds per-channel values; ACP2 field 0 is the reference channel, asserted
                // to be 0.
                double[] acp1 = Numbers(b.Send("FETC:ACP1?"));
                Assert.Equal(0, Numbers(b.Send("FETC:ACP2?"))[0]);
                // With reference channel 0, the index into acp1 equals the channel number. Port
                // 1's window uses indexes 0..3 and port 2's, at channel 78, uses indexes 75..78,
                // each padded with -999 outside 0..78.
                var expected = new[] { 0, 3, -999, -999, -999, acp1[0], acp1[1], acp1[2], acp1[3],
                    acp1[75], acp1[76], acp1[77], acp1[78], -999, -999, -999 };
                Assert.Equal(expected, Numbers(b.Send("QCOM:BT:CALC:SPEC:ACP?")));
            }
        }

        /// <summary>
        /// Alone, after a BT single measurement (which leaves BT results selected) and after a
        /// WLAN list's segment masks (another count of list values).
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("QCOM:BT:SENS:ROUT:PMAS 3,1,5|QCOM:BT:SENS:PAR 3,'BT_DH1_X_1','BT_DH1_X_1'|QCOM:BT:SENS:INIT|QCOM:BT:FETC")]
        [InlineData("OBVIRO:WLAN:SENS:ROUT:PMAS 3,1,5|QCOM:WLAN:SENS:LIST:SEGM:COUN 4|QCOM:WLAN:SENS:LIST:SEGM:PMAS 1,2,1,1")]
        public void J41_BtList_SegmentsInitiateOneSequencePerPortFetchResultsPerSegment(string before)
        {
            // The same list setup runs after each case's earlier state. It checks that neither BT
            // results left selected nor WLAN segment masks change how the BT list counts its
            // values.
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // The InlineData lines are '|'-separated. The empty case splits into one empty
                // string, which the Where drops, so Run gets no lines.
                b.Run(before.Split('|').Where(l => l != "").ToArray());
                // Segment masks 1,2,1 put segments 1 and 3 on port 1 and segment 2 on port 2.
                // Operations 1,1,0 leave segment 3 without an operation.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:BT:SENS:LIST:SEGM:COUN 3", "QCOM:BT:SENS:LIST:SEGM:OPER 1,1,0",
                    "QCOM:BT:SENS:LIST:SEGM:PMAS 1,2,1", "QCOM:BT:SENS:LIST:SEGM:CONF:MOD ON,ON,OFF",
                    "QCOM:BT:SENS:LIST:SEGM:CONF:POW ON,ON,ON", "QCOM:BT:SENS:LIST:SEGM:CONF:SMAS OFF,OFF,OFF",
                    "QCOM:BT:SENS:LIST:SEGM:PAR 'BT_DH1_X_1',1,'BT_DH1_X_1',1,'BT_DH1_X_1',1",
                    "QCOM:BT:SENS:LIST:SEGM:DUR 2,2,2,2",   // read for every used port from each segment's offset
                    "QCOM:BT:SENS:LIST:SEGM:MOFF 0,0,0", "QCOM:BT:SENS:LIST:SEGM:MDUR 1,1,1",
                    "QCOM:BT:SENS:LIST:SEGM:FREQ 2402e6,2440e6,2480e6", "QCOM:BT:SENS:LIST:SEGM:POW:REF 10,10,5",
                    "QCOM:BT:SENS:LIST:SEGM:TRIG:LEV -30,-30,-30", "QCOM:BT:SENS:LIST:SEGM:TRIG:OFFS 0,0,0",
                    "QCOM:BT:SENS:LIST:SEGM:AVER:COUN 1,1,1");
                // The OBVIRO prefix reads the same BT segment count that the QCOM line set.
                Assert.Equal("3", b.Send("OBVIRO:BT:SENS:LIST:SEGM:COUN?"));
                string trace = b.Traced("QCOM:BT:SENS:LIST:INIT ON,ON,ON", ":QCOM:BT:SENS:LIST:FETC");
                // Port 1 on the master and port 2 on module 1 each get their own sequence, one acquisition per segment.
                Assert.Contains("[0] MMEMory:LOAD:SEQ:SAAL \"C:\\ProgramData\\Keysight\\sequence_for_recall_TRX1p0.txt\"", trace);
                // Each port's recall file ends in pN, where N is the port number minus one: p0 for
                // port 1 and p1 for port 2.
                Assert.Contains("[1] MMEMory:LOAD:SEQ:SAAL \"C:\\ProgramData\\Keysight\\sequence_for_recall_TRX1p1.txt\"", trace);
                // Module 1's sequence reaches a third acquisition, one per segment, even though
                // only segment 2 uses port 2.
                Assert.Contains("[1] LSEQ:ACQ3:CONF", trace);
                Assert.Contains("[1] FETCh:LSEQ?", trace);   // each port's sequence fetched from its module
                // seqs[0] is port 1's sequence, and acquisition index 2 is segment 3.
                var seg3 = b.Field<ListSequence[]>("seqs")[0].Acquisitions[2];
                // FreqChan holds the segment frequency in MHz as text, and the power is segment
                // 3's reference level 5 plus 4.
                Assert.Equal(new[] { 2480, 5 + 4.0 }, new[] { double.Parse(seg3.FreqChan), seg3.Power });   // its own frequency and level
                // Results: port 1's sequence, acquisition i for segment i (modulation field 11: frequency error); segment 3 ignored.
                var acqs = Jobs26To30Tests.LseqAcquisitions(b.Send("FETC:LSEQ?"));
                // Port 1's reply holds three acquisitions, one per segment.
                Assert.Equal(3, acqs.Count);
                // Each segment gives a 0 followed by its value. The ignored segment 3 appears as
                // ",#,9.91E37", which is removed before parsing so only segments 1 and 2 are
                // compared.
                Assert.Equal(new[] { 0, acqs[0][11][11], 0, acqs[1][11][11] }, Numbers(b.Send("QCOM:BT:CALC:LIST:SEGM:EFR:HZ?").Replace(",#,9.91E37", "")));
                // The ppm value is the Hz value divided by the segment frequency in MHz:
                // acqs[0][11][11] / 2402 for segment 1, compared to 9 decimals.
                Assert.Equal(acqs[0][11][11] / 2402, double.Parse(b.Send("QCOM:BT:CALC:LIST:SEGM:EFR?").Split(',')[1], CultureInfo.InvariantCulture), 9);   // ppm at 2402 MHz
                // EVM ends with the same marker for the ignored segment 3.
                Assert.EndsWith(",#,9.91E37", b.Send("QCOM:BT:CALC:LIST:SEGM:EVM?"));
            }
        }

        /// <summary>
        /// A segment on two ports (mask 3), or one on port 3 (ports 1 and 3 routed): each port's
        /// sequence is loaded on its module and the results come per segment. Lists hold one
        /// entry per port of each segment.
        /// </summary>
        [Theory]
        [InlineData("3,1,5", "1,3,1", "p1")]
        [InlineData("5,1,5", "1,4,1", "p2")]
        public void J41_BtList_SegmentOnTwoPortsOrPort3_LoadsEachPortsSequence(string route, string masks, string second)
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // Case 1 routes ports 1 and 2 and gives segment 2 mask 3, so segment 2 uses both
                // ports. Case 2 routes ports 1 and 3 (mask 5) and puts segment 2 on port 3 (mask
                // 4).
                b.Run("QCOM:BT:SENS:ROUT:PMAS " + route, "QCOM:BT:SENS:LIST:SEGM:COUN 3", "QCOM:BT:SENS:LIST:SEGM:OPER 1,1,1",
                    "QCOM:BT:SENS:LIST:SEGM:PMAS " + masks, "QCOM:BT:SENS:LIST:SEGM:CONF:MOD ON,ON,ON,ON",
                    "QCOM:BT:SENS:LIST:SEGM:CONF:POW ON,ON,ON,ON", "QCOM:BT:SENS:LIST:SEGM:CONF:SMAS OFF,OFF,OFF,OFF",
                    "QCOM:BT:SENS:LIST:SEGM:PAR 'BT_DH1_X_1',1,'BT_DH1_X_1',1,'BT_DH1_X_1',1,'BT_DH1_X_1',1",
                    "QCOM:BT:SENS:LIST:SEGM:DUR 2,2,2,2,2,2,2", "QCOM:BT:SENS:LIST:SEGM:MOFF 0,0,0,0", "QCOM:BT:SENS:LIST:SEGM:MDUR 1,1,1,1",
                    "QCOM:BT:SENS:LIST:SEGM:FREQ 2402e6,2440e6,2480e6,2450e6", "QCOM:BT:SENS:LIST:SEGM:POW:REF 10,10,10,5",
                    "QCOM:BT:SENS:LIST:SEGM:AVER:COUN 1,1,1,1");
                string trace = b.Traced("QCOM:BT:SENS:LIST:INIT ON,ON,ON", ":QCOM:BT:SENS:LIST:FETC");
                Assert.Contains("[0] MMEMory:LOAD:SEQ:SAAL \"C:\\ProgramData\\Keysight\\sequence_for_recall_TRX1p0.txt\"", trace);
                // The second file's suffix follows the port number minus one: p1 for port 2 and p2
                // for port 3.
                Assert.Contains("[1] MMEMory:LOAD:SEQ:SAAL \"C:\\ProgramData\\Keysight\\sequence_for_recall_TRX1" + second + ".txt\"", trace);
                var acqs = Jobs26To30Tests.LseqAcquisitions(b.Send("FETC:LSEQ?"));
                // All three segments have operations on, so the reply holds three 0/value pairs
                // and no marker.
                Assert.Equal(new[] { 0, acqs[0][11][11], 0, acqs[1][11][11], 0, acqs[2][11][11] }, Numbers(b.Send("QCOM:BT:CALC:LIST:SEGM:EFR:HZ?")));
            }
        }

        [Fact]
        public void J41_BtListThatCannotBeBuilt_QueuesTheFailure()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // OPER is never set, so the initiate fails with an index error. Run still returns,
                // and the message is queued as -300 with the command's long form.
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:BT:SENS:LIST:SEGM:COUN 2", "QCOM:BT:SENS:LIST:SEGM:PMAS 1,1",
                    "QCOM:BT:SENS:LIST:SEGM:CONF:MOD ON,ON", "QCOM:BT:SENS:LIST:SEGM:CONF:POW ON,ON", "QCOM:BT:SENS:LIST:SEGM:CONF:SMAS OFF,OFF",
                    "QCOM:BT:SENS:LIST:SEGM:PAR 'BT_DH1_X_1',1,'BT_DH1_X_1',1", "QCOM:BT:SENS:LIST:SEGM:DUR 2,2", "QCOM:BT:SENS:LIST:SEGM:MOFF 0,0",
                    "QCOM:BT:SENS:LIST:SEGM:MDUR 1,1", "QCOM:BT:SENS:LIST:SEGM:FREQ 2402e6,2440e6", "QCOM:BT:SENS:LIST:SEGM:POW:REF 10,10",
                    "QCOM:BT:SENS:LIST:SEGM:AVER:COUN 1,1", "QCOM:BT:SENS:LIST:INIT ON,ON");   // no segment operations
                Assert.Equal(new[] { "\"-300,:QCOM:BT:SENSe:LIST:INITiate Index was outside the bounds of the array.\"" }, Drain(b, "m_btScpiErrors"));
            }
        }

        [Theory]
        [InlineData(":QCOM:BT:SENS:LIST:SEGM:PAR 'BT_DH1_X_1',1,'BT_DH1_X_1'", "\"-151,Invalid string data;:QCOM:BT:SENSe:LIST:SEGMent:PARameters at index 0\"")]
        [InlineData(":QCOM:BT:SENS:LIST:SEGM:DUR 2,x,2", "\"-151,Invalid string data;:QCOM:BT:SENSe:LIST:SEGMent:DURation at index 1\"")]
        [InlineData("QCOM:BT:SENS:LIST:SEGM:CONF:POW ON,MAYBE", "\"-222,Data out of range;QCOM:BT:SENSe:LIST:SEGMent:CONFigure:POWer MAYBE\"")]
        public void BtListSegmentSetters_QueueTheFirstBadEntryInTheBtQueue(string line, string error)
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // Send returns null for a refused setter. The BT queue then holds one message
                // naming the command's long form and the failing index or value.
                Assert.Null(b.Send(line));
                Assert.Equal(new[] { error }, Drain(b, "m_btScpiErrors"));
            }
        }

        [Fact]
        public void J42_KsBtQuery_ParsesTheReplyOfSensePort1sModule()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // With no BT sense port routed, the query has no module and replies -999.
                Assert.Equal("-999", b.Send("KS:BT:QUER:GET:POS '*IDN?',2"));   // no BT sense port 1 yet
                b.Run("QCOM:BT:SENS:ROUT:PMAS 3,5,1");
                Assert.Equal("1", b.Send("KS:BT:QUER:GET:POS '*IDN?',2"));      // port 1 is on module 1
                double[] tx6 = Numbers(b.Send("FETC:TX6?"));
                // The whole module 1 reply, parsed as doubles, equals the master's FETC:TX6?
                // reply, so both modules return the same TX6 data here.
                Assert.Equal(tx6, Numbers(b.Send("KS:BT:QUER:PARS:DOUB 'FETC:TX6?'")));
                // Positions are zero-based: position 32 returns tx6[32], formatted with the
                // invariant culture.
                Assert.Equal(tx6[32].ToString(CultureInfo.InvariantCulture), b.Send("KS:BT:QUER:GET:POS 'FETC:TX6?',32"));
                // tx6.Length is one past the last zero-based position.
                Assert.Equal("-999", b.Send("KS:BT:QUER:GET:POS 'FETC:TX6?'," + tx6.Length));   // past the last field
                Assert.Equal("-999", b.Send("KS:BT:QUER:PARS:DOUB '*IDN?'"));                  // not all numbers
            }
        }

        [Fact]
        public void J43_ZigbeeSource_TwoPortsLoadAndStartTheirLists()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                b.Run("QCOM:ZIGB:SOUR:ROUT 3,1,5");
                string state = b.Traced("QCOM:ZIGB:SOUR:STAT 3,ON,OFF").Replace("\r", "");
                Assert.Contains("[0] OUTP 1\n", state);
                Assert.Contains("[1] OUTP 0\n", state);
                // The first LOAD's OQPSK waveform stays, as the WAV? reply below shows. The second
                // LOAD's refusal is the single Zigbee error checked at the end.
                b.Run("QCOM:ZIGB:UNIT:FREQ MHZ", "QCOM:ZIGB:SOUR:FREQ 3,2405,2480",
                    "QCOM:ZIGB:SOUR:POW 3,-10,-20", "QCOM:ZIGB:SOUR:ARB:STAT 3,ON,ON", "QCOM:ZIGB:SOUR:ARB:LOAD 3,'ZIGBEE_OQPSK_PN9_20'",
                    "QCOM:ZIGB:SOUR:ARB:LOAD 3,'ZIGBEE_FSK_PN9_20'",   // unknown modulation: refused, nothing loaded
                    "QCOM:ZIGB:SOUR:SWE:COUN 3,5,0");
                // SWE:COUN? reports port 1's count of 5.
                Assert.Equal("5", b.Send("QCOM:ZIGB:SOUR:SWE:COUN?"));
                string trace = b.Traced("QCOM:ZIGB:SOUR:INIT", "QCOM:ZIGB:SOUR:ARB:WAV? 3");
                Assert.Equal("'ZIGBEE_OQPSK_PN9_20','QC_ZIGBEE_OQPSK_PN9_20.wfm','QC_ZIGBEE_OQPSK_PN9_20.wfm'", b.Send("QCOM:ZIGB:SOUR:ARB:WAV? 3"));
                Assert.Equal("2405000000,2405000000", b.Send("SOUR:LIST:SET:CNFR?"));
                Assert.Equal("-10,-199", b.Send("SOUR:LIST:SET:AMPL?"));
                Assert.Equal("5,1", b.Send("SOUR:LIST:SET:DUR:TCO?"));
                // Port 2's 2480 MHz reaches module 1 in Hz.
                Assert.Contains("[1] SOUR:LIST:SET:CNFR 2480000000\n", trace.Replace("\r", ""));
                Assert.Contains("[1] SOUR:LIST:SET:DUR:TCO 3\n", trace.Replace("\r", ""));   // at least 3 plays
                Assert.Contains("[1] SOUR:LIST:TRIG", trace);
                // Exactly one Zigbee error is queued: the refused second LOAD.
                Assert.Single(Drain(b, "m_zigbeeScpiErrors"));
            }
        }

        [Fact]
        public void J44_ZigbeeSense_PerPortSettingsAndAveragesReachEachModule()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // The refused FREQ line leaves 2405 and 2480 in place. AVER:COUN 3,2,0 gives port
                // 1 a count of 2.
                b.Run("QCOM:ZIGB:SENS:ROUT:PMAS 3,1,5", "QCOM:ZIGB:SENS:CONF:MOD 3,ON,ON", "QCOM:ZIGB:SENS:CONF:POW 3,ON,ON",
                    "QCOM:ZIGB:SENS:CONF:SMAS 3,ON,ON", "QCOM:ZIGB:SENS:PAR 3,'ZIGBEE_OQPSK_PN9_20','ZIGBEE_OQPSK_PN9_20'",
                    "QCOM:ZIGB:UNIT:FREQ MHZ", "QCOM:ZIGB:SENS:FREQ 3,2405,2480", "QCOM:ZIGB:SENS:FREQ 3,2450",   // one value for two ports: refused
                    "QCOM:ZIGB:SENS:POW:REF 3,10,5", "QCOM:ZIGB:SENS:TRIG:LEV 3,-30,-35", "QCOM:ZIGB:SENS:DWEL 3,1,2",
                    "QCOM:ZIGB:SENS:AVER:COUN 3,2,0");
                Assert.Equal("3", b.Send("QCOM:ZIGB:SENS:PMAS?"));
                // Before the Zigbee initiate, the master's INST:SEL? answers VSA.
                Assert.Equal("VSA", b.Send("INST:SEL?"));
                string trace = b.Traced("QCOM:ZIGB:SENS:INIT");
                // The master, which holds port 1, receives 2405 MHz in Hz.
                Assert.Equal("2405000000", b.Send("FREQ:CENT?"));
                Assert.Contains("[1] FREQ:CENT 2480000000", trace);
                // Module 1 receives the Zigbee demodulation preset at initiate.
                Assert.Contains("[1] DDEM:STAN:PRES ZIGBEE2450", trace);
                // The count of the first port (2) sets the rounds: two captures and fetches per module.
                Assert.Equal(2, trace.Split('\n').Count(l => l.StartsWith("[1] FETCH:LSEQ?")));
                // The refused FREQ line goes to the WLAN queue, so the WLAN error query reports it
                // with -222 and the Zigbee command's long form.
                Assert.StartsWith("-1,\"-222,Data out of range;QCOM:ZIGBee:SENSe:FREQuency", b.Send("QCOM:WLAN:ERR?"));
            }
        }

        [Fact]
        public void J45_ZigbeeTx_InitiateMeasuresEachPortAndReportsResults()
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                b.Run("QCOM:ZIGB:SENS:ROUT:PMAS 3,1,5", "QCOM:ZIGB:SENS:CONF:MOD 3,ON,ON", "QCOM:ZIGB:SENS:CONF:POW 3,ON,ON",
                    "QCOM:ZIGB:SENS:CONF:SMAS 3,ON,ON", "QCOM:ZIGB:SENS:PAR 3,'ZIGBEE_OQPSK_PN9_20','ZIGBEE_OQPSK_PN9_20'",
                    "QCOM:ZIGB:SENS:FREQ 3,2405e6,2480e6", "QCOM:ZIGB:SENS:AVER:COUN 3,1,1", "QCOM:ZIGB:SENS:INIT (@1)", "QCOM:ZIGB:FETC (@1)");
                // The raw sequencer replies, read by field position: the master's, and module 1's (fetched last).
                double[] f = Numbers(b.Send("FETC:LSEQ?"));
                // Module 1's reply is read from the seqfetch field of the private
                // m_zigbeeSavedSeqFetches object.
                object saved = b.Field<object>("m_zigbeeSavedSeqFetches");
                double[] g = Numbers((string)saved.GetType().GetField("seqfetch").GetValue(saved));
                // The two replies must differ, or the per-port asserts could pass with the ports
                // swapped.
                Assert.NotEqual(f[13], g[13]);
                // Power comes from field 13 of each port's reply.
                Assert.Equal(new[] { 0, 3, f[13], g[13] }, Numbers(b.Send("QCOM:ZIGB:CALC:POW?")));
                // EVM comes from field 20, and ppm frequency error from field 17 below.
                Assert.Equal(new[] { 0, 3, f[20], g[20] }, Numbers(b.Send("QCOM:ZIGB:CALC:MOD:EVM:ALL?")));
                Assert.Equal(new[] { 0, 3, f[17], g[17] }, Numbers(b.Send("QCOM:ZIGB:CALC:MOD:EFR:PPM?")));
                // The EFR:HZ and ECL:HZ replies are joined so one comparison covers both.
                double[] hz = Numbers(b.Send("QCOM:ZIGB:CALC:MOD:EFR:HZ?")).Concat(Numbers(b.Send("QCOM:ZIGB:CALC:MOD:ECL:HZ?"))).ToArray();
                // Field 18 feeds ECL. For example, a port 1 ppm of 1.5 at 2405 MHz gives 3607.5
                // Hz.
                double[] expected = { 0, 3, f[17] * 2405, g[17] * 2480, 0, 3, f[18] * 2405, g[18] * 2480 };   // ppm at each port's own frequency
                // Rounding both sides to 6 decimals absorbs floating-point differences in the
                // multiplication.
                Assert.Equal(expected.Select(v => Math.Round(v, 6)), hz.Select(v => Math.Round(v, 6)));
                // The mask margin takes fields 28 and 33 for each port.
                Assert.Equal(new[] { 0, 3, f[28], f[33], g[28], g[33] }, Numbers(b.Send("QCOM:ZIGB:CALC:SMAS:MARG?")));
                // The flag the Zigbee initiate leaves must still let the next sequencer fetch build its result map.
                Assert.Equal(typeof(ResultModulationAccuracy), ResultBase.ResultTypes[1 << 11]);
            }
        }

        /// <summary>
        /// Mask/value-count checks (IsMaskAndValuesOk) queue in the WLAN queue, which QCOM:WLAN:ERRor?
        /// reports; the other BT/Zigbee checks queue in their own queues, which QCOM:BT:ERRor? and
        /// QCOM:ZIGBee:ERRor? never read.
        /// </summary>
        [Theory]
        [InlineData("OBVIRO:BT:SOUR:POW 3,-10", "m_wlanScpiErrors", "-222")]
        [InlineData("QCOM:ZIGB:SENS:TRIG:LEV 3,-30", "m_wlanScpiErrors", "-222")]
        [InlineData("QCOM:BT:SOUR:STAT 3,ON,MAYBE", "m_btScpiErrors", "-222")]
        [InlineData("OBVIRO:BT:SOUR:ARB:LOAD 3,'XX_DH1_X_1'", "m_btScpiErrors", "-141")]
        [InlineData("QCOM:BT:SENS:PAR 3,'BT_DH1_X_1','BT_DH9_X_1'", "m_btScpiErrors", "-141")]
        [InlineData("QCOM:ZIGB:SOUR:STAT 3,MAYBE,OFF", "m_zigbeeScpiErrors", "-222")]
        [InlineData("QCOM:ZIGB:SENS:PAR 3,'ZIGBEE_NULL','BT_DH1_X_1'", "m_zigbeeScpiErrors", "-141")]
        public void BtZigbeeValidationErrors_LandInTheirQueues(string line, string queue, string code)
        {
            using (var b = Open(4, true, "commandscheck=1"))
            {
                // All four routes are set with mask 3 first, so each line reaches its own value
                // checks.
                b.Run("QCOM:BT:SOUR:ROUT 3,1,5", "QCOM:BT:SENS:ROUT:PMAS 3,1,5", "QCOM:ZIGB:SOUR:ROUT 3,1,5", "QCOM:ZIGB:SENS:ROUT:PMAS 3,1,5");
                // Every case is a refused setter with no reply.
                Assert.Null(b.Send(line));
                // Both queries answer NoError in every case, whichever queue got the entry.
                Assert.Equal(NoError, b.Send("QCOM:BT:ERR?"));
                Assert.Equal(NoError, b.Send("QCOM:ZIGB:ERR?"));
                // Reading a WLAN-queue case through the query removes that entry, so the loop
                // below expects the WLAN queue to be empty.
                if (queue == "m_wlanScpiErrors") Assert.StartsWith("-1,\"" + code + ",", b.Send("QCOM:WLAN:ERR?"));
                foreach (string q in new[] { "m_wlanScpiErrors", "m_btScpiErrors", "m_zigbeeScpiErrors" })
                {
                    // Each queue is drained once. Only the queue named by a non-WLAN case must
                    // hold a single entry starting with the code; every other queue must be empty.
                    string[] errors = Drain(b, q);
                    if (q == queue && q != "m_wlanScpiErrors") Assert.StartsWith("\"" + code + ",", Assert.Single(errors));
                    else Assert.Empty(errors);
                }
            }
        }
    }
}
