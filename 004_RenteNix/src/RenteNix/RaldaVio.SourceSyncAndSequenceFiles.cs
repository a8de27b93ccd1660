/*
 * Sets up the WLAN test instruments over SCPI: it routes the measurement RF ports, starts and
 * stops source synchronisation across several signal sources, and builds and loads ARB waveform
 * sequence files. The Generate* methods write `.seq` files into `NVWFM` storage, one per waveform,
 * antenna or MU index. The matching Config* methods then load one of those sequences, arm it for a
 * single bus trigger, and set frequency, power, optional sample clock, sync configuration and
 * output state. Sequence names are built from the same quoted waveform name in both groups, so the
 * two must agree on stem, suffix and index. State is shared through `m_wlanSourcePorts`,
 * `m_wlanSensePorts`, `m_exmInsts`, `waveformSampleRate`, `wfmNameStorageForMIMO`, `sclRateNew`
 * and `g_fwVersion`.
 */
using System;
using System.Xml.Serialization;
using Platform.Ext;
using Agilent.Interceptor.Framework;
using System.Linq;

namespace RenteNix
{
    /// <summary>
    /// This class implements the Interceptor behavior.
    /// </summary>
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Prepares every active measurement instrument of the sense port at `initIndex`. For each
        /// one it switches list mode off and stops continuous initiation, then routes the RF input
        /// of each enabled DUT port that belongs to that instrument's module. The routing commands
        /// depend on the module type: half duplex, full duplex or VXTHD. Any other module type gets
        /// only the list and continuous-initiation commands.
        /// </summary>
        void RFPortConfigurationSense(int initIndex)
        {
            string sense_list_enabled;

            foreach (var instIo in m_wlanSensePorts[initIndex].ActiveInsts)
            {
                // The reply is compared as the exact text "1"; any other reply, including one with
                // trailing characters, leaves list mode as it is.
                sense_list_enabled = instIo.Query("SOURCE:LIST?");
                if (sense_list_enabled == "1")
                {
                    instIo.Write("SOURCE:LIST OFF");
                    // After list mode is switched off, the thread blocks for
                    // `m_arbSourceSettlingDelayMs` before the next command is sent to this
                    // instrument.
                    System.Threading.Thread.Sleep(m_arbSourceSettlingDelayMs);
                }

                instIo.Write("INIT:CONT OFF");

                if (instIo.ModuleType == EXMModuleType.HalfDuplex)
                {
                    // Configure RF Ports
                    int dut_port_mask = System.Convert.ToInt32(m_wlanSensePorts[initIndex].ActiveMask);
                    // Bit 0 of the mask is DUT port 1, bit 1 is DUT port 2, and so on. Port
                    // numbers are 1-based, while module indices from `DutPortToModuleNum` and
                    // `ModuleIndex` are 0-based; both sides get +1 before they are compared.
                    int dut_port_number = 1;

                    // Both branches shift the mask and advance the port, so the loop visits every
                    // bit up to the highest set one. Example: mask 5 (binary 101) runs three
                    // passes, for ports 1, 2 and 3, with the mask going 5, 2, 1, 0. Port 2 is
                    // skipped because its bit is clear. A zero or negative mask sends no routing
                    // commands at all.
                    while (dut_port_mask > 0)
                    {
                        int module_number = m_wlanSensePorts[initIndex].DutPortToModuleNum(dut_port_number) + 1;
                        if (module_number == instIo.ModuleIndex + 1)
                        {
                            if ((dut_port_mask & 1) > 0)
                            {
                                int rfio_number = m_wlanSensePorts[initIndex].DutPortToRfioNum(dut_port_number);
                                // On a half-duplex module, RF ports 3 and 4 are reached through
                                // the RFIN feed plus a half-duplex input selection. Ports 1 and 2
                                // are selected directly as the feed. Any other RF port number
                                // sends nothing.
                                if ((rfio_number == 3) || (rfio_number == 4))
                                {
                                    instIo.Write("FEED:RF:PORT RFIN");
                                    instIo.Write("HDUP:PORT:INP " + getPortName(rfio_number, false));
                                }
                                else if ((rfio_number == 1) || (rfio_number == 2))
                                {
                                    instIo.Write("FEED:RF:PORT " + getPortName(rfio_number, false));
                                }
                            }
                            dut_port_mask >>= 1;
                            dut_port_number++;
                        }
                        else
                        {
                            dut_port_mask >>= 1;
                            dut_port_number++;
                        }
                    }
                }
                else if (instIo.ModuleType == EXMModuleType.FullDuplex)
                {
                    // Configure RF Ports
                    int dut_port_mask = System.Convert.ToInt32(m_wlanSensePorts[initIndex].ActiveMask );
                    int dut_port_number = 1;

                    while (dut_port_mask > 0)
                    {
                        int module_number = m_wlanSensePorts[initIndex].DutPortToModuleNum(dut_port_number) + 1;
                        if (module_number == instIo.ModuleIndex + 1)
                        {
                            if ((dut_port_mask & 1) > 0)
                            {
                                int rfio_number = m_wlanSensePorts[initIndex].DutPortToRfioNum(dut_port_number);
                                // Full-duplex modules select any of RF ports 1 to 4 directly as
                                // the feed; other numbers are ignored.
                                if ((rfio_number == 1) || (rfio_number == 2) || (rfio_number == 3) || (rfio_number == 4))
                                    instIo.Write("FEED:RF:PORT " + getPortName(rfio_number, false));
                            }
                            dut_port_mask >>= 1;
                            dut_port_number++;
                        }
                        else
                        {
                            dut_port_mask >>= 1;
                            dut_port_number++;
                        }
                    }
                }
                else if (instIo.ModuleType == EXMModuleType.VXTHD)
                {
                    // Configure RF Ports
                    int dut_port_mask = System.Convert.ToInt32(m_wlanSensePorts[initIndex].ActiveMask);
                    int dut_port_number = 1;

                    while (dut_port_mask > 0)
                    {
                        int module_number = m_wlanSensePorts[initIndex].DutPortToModuleNum(dut_port_number) + 1;
                        if (module_number == instIo.ModuleIndex + 1)
                        {
                            if ((dut_port_mask & 1) > 0)
                            {
                                int rfio_number = m_wlanSensePorts[initIndex].DutPortToRfioNum(dut_port_number);
                                // On VXTHD, RF ports 3 and 4 map to the RFHD input. Every other RF
                                // number, including out-of-range values, falls back to RFIN.
                                if ((rfio_number == 3) || (rfio_number == 4))
                                {
                                    // If the output is currently on RFHD, it is moved to RFO
                                    // first, and only then is the input switched to RFHD.
                                    if (instIo.Query("FEED:RF:PORT:OUTP?").Contains("RFHD"))
                                    {
                                        instIo.Write("FEED:RF:PORT:OUTP RFO");
                                    }
                                    instIo.Write("FEED:RF:PORT RFHD");
                                }
                                else
                                {
                                    instIo.Write("FEED:RF:PORT RFIN");
                                }
                            }
                            dut_port_mask >>= 1;
                            dut_port_number++;
                        }
                        else
                        {
                            dut_port_mask >>= 1;
                            dut_port_number++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the source sync if the sources are synced.
        /// </summary>
        bool WlanQueryAndStopSourceSync(int dut_index)
        {
            // The value starts as true and is never changed, so the method returns true on every
            // path, whether or not a stop was sent.
            bool synced = true;
            // Sync is only handled when the DUT's source port drives more than one active
            // instrument. Instrument 0 of `m_exmInsts` is the one that is queried and commanded
            // for sync.
            if (m_wlanSourcePorts[dut_index].ActiveInsts.Count > 1)
            {
                if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") != 0)
                {
                    // The combined command stops sync and then asks for the connection state in
                    // the same message. Its reply is read through `QueryInt` and discarded.
                    m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:STOP;CONN?");
                }
            }

            return synced;
        }

        /// <summary>
        /// This event handler is to start the source sync at the
        /// end of configuring WLAN Transmit configuration.
        /// </summary>
        void WlanSyncSources(int dut_index, bool were_synced = true)
        {
            // Starts source sync only when all of these hold: more than one active source
            // instrument, `were_synced` is true, sync is not already connected, and the configured
            // sync mode is not the none setting. `ConfigWaveformSequenceForDLMIMO` calls it with
            // the default `were_synced` of true.
            if (m_wlanSourcePorts[dut_index].ActiveInsts.Count > 1)
            {
                if (were_synced == true)
                {
                    InstIo sync_inst = m_exmInsts.Inst(0);
                    bool is_synced = sync_inst.QueryInt("SOUR:SYNC:CONN?") != 0;

                    // `Contains("NON")` matches both spellings written by the sync-configuration
                    // tables, "NON" and "NONE". So a single-source configuration never starts
                    // sync, whatever the firmware version.
                    if ((is_synced == false) && (sync_inst.Query("SOUR:SYNC:CONF?").Contains("NON") == false))
                    {
                        sync_inst.Write("SOUR:SYNC:STAR");
                    }
                }
            }
        }


        /// <summary>
        /// This event handler is to check sources are in sync,
        /// then stop it. For MIMO 5G signals.
        /// </summary>
        bool WlanSourcesSyncStop()
        {
            // Unlike `WlanQueryAndStopSourceSync`, this method does not check how many sources are
            // active. It reports whether sync was connected before the stop and returns false when
            // instrument 0 is null.
            bool sources_synced = false;
            InstIo sync_inst = m_exmInsts.Inst(0);
            if (sync_inst != null)
            {
                sources_synced = (sync_inst.QueryInt("SOUR:SYNC:CONN?") != 0);
                if (sources_synced == true)
                {
                    // Stop and the follow-up connection query go in one message. Only the earlier
                    // `CONN?` result decides the return value.
                    sync_inst.Query("SOUR:SYNC:STOP;CONN?");
                }
                return sources_synced;
            }
            return false;
        }
      
        void ConfigFreqforDLMIMO(InstIo inst)
        {
            var settings = inst.SourceSettings;
            // Copies the frequency of the first active instrument of source port entry 1, not of
            // `inst` itself. This requires `m_wlanSourcePorts` to have an entry at index 1 with at
            // least one active instrument; otherwise the indexing throws.
            inst.Write("SOUR:FREQ {0}", m_wlanSourcePorts[1].ActiveInsts[0].SourceSettings.Frequency);
        }

        void ConfigPowerforDLMIMO(InstIo inst)
        {
            var settings = inst.SourceSettings;
            // Takes the output power from the same fixed entry, port 1 and its first active
            // instrument, as `ConfigFreqforDLMIMO` does for frequency.
            inst.Write("SOUR:POW {0}", m_wlanSourcePorts[1].ActiveInsts[0].SourceSettings.OutputPower);
        }

        /// <summary>
        /// Puts an instrument into a quiet state: it loads the null waveform, arms it for a single
        /// bus trigger, tunes to 1 GHz at power level -130 and enables the output.
        /// </summary>
        void ConfigDummySourceForDLMIMO(InstIo inst)
        {
            var settings = inst.SourceSettings;
            // The null waveform file is loaded from drive C on the VXT model and from drive D on
            // every other model.
            if (m_model == InstrumentModel.VXT)
            {
                inst.Write(@"SOUR:RAD:ARB:LOAD 'C:\NVARB\NullWaveform.wfm'");
            }
            else
            {
                inst.Write(@"SOUR:RAD:ARB:LOAD 'D:\NVARB\NullWaveform.wfm'");
            }
            // `*OPC?` blocks until the load has completed, so the waveform selection on the next
            // line does not run ahead of the file transfer.
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NullWaveform.wfm\"");
            inst.Write("SOUR:RAD:ARB ON");
            // Single trigger type, retrigger off and bus trigger together mean playback waits for
            // a bus trigger and plays once per trigger.
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ 1GHz");
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW -130");
            inst.Write("OUTP ON");
            inst.Query("*OPC?");


        }

        /// <summary>
        /// Writes one sequence that repeats the waveform `count` times. Both names take the text
        /// before the first dot of `wfmName`, and `Substring(1)` drops its first character.
        /// Example: `"sig.wfm"`, with the quotes, gives `Split` stem `"sig`, and the command
        /// becomes SOUR:RAD:ARB:SEQ "NVWFM:sig.seq", "NVWFM:sig.wfm", count, ALL. A name with no
        /// dot gives the whole name as the stem.
        /// </summary>
        void GenerateWaveformSeqfiles(InstIo inst, string wfmName, int count)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            splitValues = wfmName.Split('.');
            string seqName = splitValues[0] + ".seq";
            string wfmNameinSeq = splitValues[0] + ".wfm";
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + seqName.Substring(1) + "\", \"NVWFM:" + wfmNameinSeq.Substring(1) + "\", " + count + ", ALL");
        }

        /// <summary>
        /// Names the sequence after an MU index. When `wfmName` contains "seq", it is taken as a
        /// ready sequence name. Example: `"sig_2.seq"` with its closing character dropped gives
        /// sequence `sig_2.seq`, and its stem minus two characters gives waveform `sig.wfm`.
        /// Otherwise, `"sig.wfm"` with index 3 gives sequence `sig_3.seq` playing `sig.wfm`. Stems
        /// shorter than two characters throw in the first branch.
        /// </summary>
        void GenerateWaveformSeqfiles(InstIo inst, string wfmName, int count, int index)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            string seqName = null;
            string wfmNameinSeq = null;

            if (wfmName.Contains("seq"))
            {
                seqName = wfmName.Substring(0, wfmName.Length - 1); //for SRM mode
                splitValues = wfmName.Split('.');
                wfmNameinSeq = splitValues[0].Substring(0, splitValues[0].Length - 2) + ".wfm"; //for SRM mode to get waveform name w/o MU index
            }
            else
            {
                splitValues = wfmName.Split('.');
                seqName = splitValues[0] + "_" + index + ".seq"; //for VIVE mode adding mu index
                wfmNameinSeq = splitValues[0] + ".wfm";
            }
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + seqName.Substring(1) + "\", \"NVWFM:" + wfmNameinSeq.Substring(1) + "\", " + count + ", ALL");

        }

        /// <summary>
        /// Writes two sequences. The first is the plain one built from the stem. The second is
        /// built from the stem minus its last three characters. Example: stem `"sig_0_0` becomes
        /// base `"sig_`, which yields `sig_1_0.seq` playing `sig_0_1.wfm`. Each write is followed
        /// by `*OPC?`, so the second sequence is created only after the first completes.
        /// </summary>
        void GenerateWaveformSeqfilesFor1x1_80p80(InstIo inst, string wfmName, int count)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];

            splitValues = wfmName.Split('.');
            string seqName = splitValues[0] + ".seq";
            string wfmNameinSeq = splitValues[0] + ".wfm";
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + seqName.Substring(1) + "\", \"NVWFM:" + wfmNameinSeq.Substring(1) + "\", " + count + ", ALL");
            inst.Query("*OPC?");


            string nameWithoutseqAndMIndex = "";
            nameWithoutseqAndMIndex = splitValues[0].Substring(0, splitValues[0].Length - 3);
            String waveform_00 = nameWithoutseqAndMIndex + "0_1.wfm";
            String filename_00 = nameWithoutseqAndMIndex + "1_0.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_00.Substring(1) + "\", \"NVWFM:" + waveform_00.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

        }

        /// <summary>
        /// Writes four sequences on the same instrument: the plain one from the stem, then 0_1, 1_0
        /// and 1_1. Each of these plays the waveform with the same suffix and is built from the
        /// stem minus three characters. Example: stem `"sig_0_0` gives `sig_0_1.seq`/`sig_0_1.wfm`
        /// and so on. An `*OPC?` follows every write, so creation is strictly sequential.
        /// </summary>
        void GenerateWaveformSeqfilesFor2x2_80p80(InstIo inst, string wfmName, int count)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            splitValues = wfmName.Split('.');
            string seqName = splitValues[0] + ".seq";
            string wfmNameinSeq = splitValues[0] + ".wfm";
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + seqName.Substring(1) + "\", \"NVWFM:" + wfmNameinSeq.Substring(1) + "\", " + count + ", ALL");
           
            inst.Query("*OPC?");

            string nameWithoutseqAndMIndex = "";
            nameWithoutseqAndMIndex = splitValues[0].Substring(0, splitValues[0].Length - 3);
            String waveform_01 = nameWithoutseqAndMIndex + "0_1.wfm";
            String filename_01 = nameWithoutseqAndMIndex + "0_1.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_01.Substring(1) + "\", \"NVWFM:" + waveform_01.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

            String waveform_10 = nameWithoutseqAndMIndex + "1_0.wfm";
            String filename_10 = nameWithoutseqAndMIndex + "1_0.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_10.Substring(1) + "\", \"NVWFM:" + waveform_10.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

            String waveform_11 = nameWithoutseqAndMIndex + "1_1.wfm";
            String filename_11 = nameWithoutseqAndMIndex + "1_1.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_11.Substring(1) + "\", \"NVWFM:" + waveform_11.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");
        }

        /// <summary>
        /// Splits eight sequences across two instruments. `inst` gets suffixes 0_0 to 0_3 and
        /// `inst_slave` gets 1_0 to 1_3, each sequence playing the waveform with the same suffix.
        /// The base is the stem minus its last three characters; for example, `"sig_2_1` becomes
        /// `"sig_`. The stem must have at least three characters, or `Substring` throws.
        /// </summary>
        void GenerateWaveformSeqfilesFor_Nss4_ChainMask255_80p80(InstIo inst, InstIo inst_slave, string wfmName, int count)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            splitValues = wfmName.Split('.');
            string nameWithoutseqAndMIndex = "";
            nameWithoutseqAndMIndex = splitValues[0].Substring(0, splitValues[0].Length - 3);
    
         
            string waveform_00 = nameWithoutseqAndMIndex + "0_0.wfm";
            string filename_00 = nameWithoutseqAndMIndex + "0_0.seq";
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_00.Substring(1) + "\", \"NVWFM:" + waveform_00.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");


            string waveform_01 = nameWithoutseqAndMIndex + "0_1.wfm";
            string filename_01 = nameWithoutseqAndMIndex + "0_1.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_01.Substring(1) + "\", \"NVWFM:" + waveform_01.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

            string waveform_02 = nameWithoutseqAndMIndex + "0_2.wfm";
            string filename_02 = nameWithoutseqAndMIndex + "0_2.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_02.Substring(1) + "\", \"NVWFM:" + waveform_02.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

            string waveform_03 = nameWithoutseqAndMIndex + "0_3.wfm";
            string filename_03 = nameWithoutseqAndMIndex + "0_3.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_03.Substring(1) + "\", \"NVWFM:" + waveform_03.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

            String waveform_10 = nameWithoutseqAndMIndex + "1_0.wfm";
            String filename_10 = nameWithoutseqAndMIndex + "1_0.seq";

            // From here on, the commands go to `inst_slave`, and each is paired with an `*OPC?` on
            // that same instrument.
            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_10.Substring(1) + "\", \"NVWFM:" + waveform_10.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");

            String waveform_11 = nameWithoutseqAndMIndex + "1_1.wfm";
            String filename_11 = nameWithoutseqAndMIndex + "1_1.seq";

            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_11.Substring(1) + "\", \"NVWFM:" + waveform_11.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");

            String waveform_12 = nameWithoutseqAndMIndex + "1_2.wfm";
            String filename_12 = nameWithoutseqAndMIndex + "1_2.seq";

            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_12.Substring(1) + "\", \"NVWFM:" + waveform_12.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");

            String waveform_13 = nameWithoutseqAndMIndex + "1_3.wfm";
            String filename_13 = nameWithoutseqAndMIndex + "1_3.seq";

            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_13.Substring(1) + "\", \"NVWFM:" + waveform_13.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");
        }

        /// <summary>
        /// Same scheme as the four-stream variant, but with two streams per instrument: `inst` gets
        /// 0_0 and 0_1, and `inst_slave` gets 1_0 and 1_1.
        /// </summary>
        void GenerateWaveformSeqfilesFor_Nss2_ChainMask255_80p80(InstIo inst, InstIo inst_slave, string wfmName, int count)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            splitValues = wfmName.Split('.');
            string nameWithoutseqAndMIndex = "";
            nameWithoutseqAndMIndex = splitValues[0].Substring(0, splitValues[0].Length - 3);
           
            string waveform_00 = nameWithoutseqAndMIndex + "0_0.wfm";
            string filename_00 = nameWithoutseqAndMIndex + "0_0.seq";
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_00.Substring(1) + "\", \"NVWFM:" + waveform_00.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");


            string waveform_01 = nameWithoutseqAndMIndex + "0_1.wfm";
            string filename_01 = nameWithoutseqAndMIndex + "0_1.seq";

            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_01.Substring(1) + "\", \"NVWFM:" + waveform_01.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

            String waveform_10 = nameWithoutseqAndMIndex + "1_0.wfm";
            String filename_10 = nameWithoutseqAndMIndex + "1_0.seq";

            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_10.Substring(1) + "\", \"NVWFM:" + waveform_10.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");

            String waveform_11 = nameWithoutseqAndMIndex + "1_1.wfm";
            String filename_11 = nameWithoutseqAndMIndex + "1_1.seq";

            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_11.Substring(1) + "\", \"NVWFM:" + waveform_11.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");
        }

        /// <summary>
        /// Unlike the other 80p80 helpers, only one trailing character is removed from the stem.
        /// Example: `"sig_0` becomes `"sig_`. `inst` then gets `sig_0.seq`/`sig_0.wfm` and
        /// `inst_slave` gets `sig_1.seq`/`sig_1.wfm`.
        /// </summary>
        void GenerateWaveformSeqfilesFor_Nss1_ChainMask255_80p80(InstIo inst, InstIo inst_slave, string wfmName, int count)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            splitValues = wfmName.Split('.');
            string nameWithoutseqAndMIndex = "";
            nameWithoutseqAndMIndex = splitValues[0].Substring(0, splitValues[0].Length - 1);
       
            string waveform_00 = nameWithoutseqAndMIndex + "0.wfm";
            string filename_00 = nameWithoutseqAndMIndex + "0.seq";
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_00.Substring(1) + "\", \"NVWFM:" + waveform_00.Substring(1) + "\" , " + count + ", ALL");
            inst.Query("*OPC?");

          
            String waveform_10 = nameWithoutseqAndMIndex + "1.wfm";
            String filename_10 = nameWithoutseqAndMIndex + "1.seq";

            inst_slave.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + filename_10.Substring(1) + "\", \"NVWFM:" + waveform_10.Substring(1) + "\" , " + count + ", ALL");
            inst_slave.Query("*OPC?");
        }

        /// <summary>
        /// Loads the index-free sequence `stem.seq`, so the plain `GenerateWaveformSeqfiles` must
        /// have created it beforehand. The method then arms a single bus-triggered playback with
        /// this instrument's own frequency and power and enables the output. Last, it turns on sync
        /// settings and calls `WlanSyncSources` to start sync across the DUT's sources.
        /// </summary>
        void ConfigWaveformSequenceForDLMIMO(int dut_index, InstIo inst, string wfmName)
        {
            var settings = inst.SourceSettings;

            string[] splitValues = new string[2];
            splitValues = wfmName.Split('.');
            string filename = splitValues[0] + ".seq";

            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ {0}", settings.Frequency);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW {0}", settings.OutputPower);

            // The sample-clock rate is set only when `sclRateNew` is true. A nonzero
            // `sclkAdjustRate` wins over a fixed `sclRate`. Example: a stored rate of 200000000
            // with an adjust factor of 0.5 writes 100000000. If both are zero, the rate is left
            // alone.
            if (sclRateNew == true)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        // The lookup key is `wfmName` with all double and single quotes removed.
                        // It must match how the entries in `waveformSampleRate` are keyed.
                        string key = wfmName.Replace("\"", "");
                        key = key.Replace("\'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[key]) * inst.SourceSettings.sclkAdjustRate);
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }

            inst.Write("OUTP ON");
            inst.Query("*OPC?");
            // Sync settings are enabled after the output is on and confirmed by `*OPC?`, and sync
            // is started as the last step.
            inst.Write("SOUR:SYNC:SETT:ENAB ON");
            WlanSyncSources(dut_index);
        }


        /// <summary>
        /// This method keeps state in `wfmNameStorageForMIMO` across calls. A call with a `.wfm`
        /// name records that waveform name under `index`. A later call with a "seq" name and the
        /// same index reads it back as the waveform the sequence plays. So for a given index, the
        /// WFM-mode call must come before the SRM-mode call.
        /// </summary>
        void GenerateWaveformSeqfilesForMIMOWithDummyTRX(InstIo inst, string wfmName, int count, int index)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            string seqName = null;
            string wfmNameinSeq = null;

            if (wfmName.Contains("seq"))
            {
                seqName = wfmName.Substring(0, wfmName.Length - 1); //for SRM mode
                splitValues = wfmName.Split('.');
                wfmNameinSeq = wfmNameStorageForMIMO[index]; //for MIMO w/ dummy TRX mode, the WFM name is taken from the stored names
            }
            else //for WFM mode where we have seq created after loading it and use the index for MIMO with dummy TRX
            {
                splitValues = wfmName.Split('.');
                // Replaces the last character of the stem with the index. Example: `"sig_0.wfm"`
                // with index 2 gives sequence `sig_2.seq` playing `sig_0.wfm`. It stores
                // `"sig_0.wfm` (closing character dropped) for index 2.
                seqName = (splitValues[0].Substring(0, splitValues[0].Length - 1)) + index + ".seq";
                wfmNameinSeq = splitValues[0] + ".wfm";
                wfmNameStorageForMIMO[index] = wfmName.Substring(0, wfmName.Length - 1);
            }
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + seqName.Substring(1) + "\", \"NVWFM:" + wfmNameinSeq.Substring(1) + "\", " + count + ", ALL");

        }

        /// <summary>
        /// For names without "80p80" (case-insensitive), this behaves like the MU-index overload of
        /// `GenerateWaveformSeqfiles`. For 80p80 names, the stem loses two characters before
        /// `_index` is appended.
        /// </summary>
        void GenerateWaveformSeqfilesWithDummyIndex(InstIo inst, string wfmName, int count, int index)
        {
            var settings = inst.SourceSettings;
            string[] splitValues = new string[2];
            string seqName = null;
            string wfmNameinSeq = null;

            if (!wfmName.ToLower().Contains("80p80"))
            {
                if (wfmName.Contains("seq"))
                {
                    seqName = wfmName.Substring(0, wfmName.Length - 1); //for SRM mode
                    splitValues = wfmName.Split('.');
                    wfmNameinSeq = splitValues[0].Substring(0, splitValues[0].Length - 2) + ".wfm"; //for SRM mode to get waveform name w/o MU index
                }
                else
                {
                    splitValues = wfmName.Split('.');
                    seqName = splitValues[0] + "_" + index + ".seq"; //for VIVE mode adding mu index
                    wfmNameinSeq = splitValues[0] + ".wfm";
                }
            }
            else
            {
               if (wfmName.Contains("seq"))
               {
                   splitValues = wfmName.Split('.');
                   seqName = splitValues[0].Substring(0, splitValues[0].Length - 2) + "_" + index + ".seq";
                   // Indices 0 and 1 play waveform `_0` and any index of 2 or more plays `_1`.
                   // Example: `"sig_1.seq"` with index 3 gives `sig_3.seq` playing `sig_1.wfm`.
                   // Index 0 gives `sig_0.seq` playing `sig_0.wfm`.
                   wfmNameinSeq = splitValues[0].Substring(0, splitValues[0].Length - 2) + "_" + (index < 2 ? 0 : 1) + ".wfm";
                }
                else
                {
                    splitValues = wfmName.Split('.');
                    seqName = splitValues[0].Substring(0, splitValues[0].Length - 2) + "_" + index + ".seq";
                    // In 80p80 WFM mode the sequence name is reindexed, but the waveform keeps its
                    // full stem. Example: `"sig_1.wfm"` with index 2 gives `sig_2.seq` playing
                    // `sig_1.wfm`.
                    wfmNameinSeq = splitValues[0] + ".wfm";
                }
            }
            
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + seqName.Substring(1) + "\", \"NVWFM:" + wfmNameinSeq.Substring(1) + "\", " + count + ", ALL");
        }

        /// <summary>
        /// Loads the sequence named by the same rules as the MU-index `GenerateWaveformSeqfiles`. A
        /// "seq" name has its closing character dropped; otherwise the name is `stem_index.seq`.
        /// The method then arms bus-triggered single playback, sets this instrument's frequency,
        /// power and optional sample clock, writes the sync configuration and enables the output.
        /// </summary>
        void ConfigWaveformSequenceForDLSISO(int dut_index, InstIo inst, string wfmName, bool sourcesWereSynced, int index)
        {
            var settings = inst.SourceSettings;

            string[] splitValues = new string[2];
            string filename = null;
            if (wfmName.Contains("seq"))
            {
                filename = wfmName.Substring(0, wfmName.Length - 1); //for SRM mode
            }
            else
            {
                splitValues = wfmName.Split('.');
                filename = splitValues[0] + "_" + index + ".seq";
            }
            
            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ {0}", settings.Frequency);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW {0}", settings.OutputPower);

            if (sclRateNew == true)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string key = wfmName.Replace("\"", "");
                        key = key.Replace("\'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[key]) * inst.SourceSettings.sclkAdjustRate);
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }

            // Indexed by the number of active source instruments minus one. One source gives the
            // none setting, two gives TWO, three gives THR, four gives FOUR, and five to eight
            // give EIGH. A count of zero or above eight indexes outside the table and throws.
            string[] sourceSyncConfigOlderFW = new string[]
            {
                "NON", "TWO", "THR", "FOUR","EIGH","EIGH","EIGH","EIGH"
            };

            string[] sourceSyncConfigNewerFW = new string[]
            {
                "NONE", "TWO", "THR", "FOUR","EIGH","EIGH","EIGH","EIGH"
            };

            string[] sourceSyncConfigFinal;
            // Firmware version values below 1506 get "NON" as the none keyword; later ones get
            // "NONE". `WlanSyncSources` treats either spelling as no sync because it checks for
            // the substring "NON".
            if (g_fwVersion < 1506)
            {
                sourceSyncConfigFinal = sourceSyncConfigOlderFW;
            }
            else
            {
                sourceSyncConfigFinal = sourceSyncConfigNewerFW;
            }

            // The sync configuration is written before `OUTP ON`. The closing `*OPC?` then waits
            // for both commands before the method returns.
            inst.Write("SOUR:SYNC:CONF " + sourceSyncConfigFinal[m_wlanSourcePorts[dut_index].ActiveInsts.Count - 1]);
            inst.Write("OUTP ON");
            inst.Query("*OPC?");
        }
    
        /// <summary>
        /// The file name must follow `GenerateWaveformSeqfilesForMIMOWithDummyTRX`. In WFM mode,
        /// the last stem character is replaced by `index`; for example, `"sig_0.wfm"` with index 2
        /// loads `sig_2.seq`. The remaining setup is the same as in
        /// `ConfigWaveformSequenceForDLSISO`.
        /// </summary>
        void ConfigWaveformSequenceForDLMIMOForDummyTRX(int dut_index, InstIo inst, string wfmName, bool sourcesWereSynced, int index)
        {
            var settings = inst.SourceSettings;

            string[] splitValues = new string[2];
            string filename = null;
            if (wfmName.Contains("seq"))
            {
                filename = wfmName.Substring(0, wfmName.Length - 1); //for SRM mode
            }
            else
            {
                splitValues = wfmName.Split('.');
                filename = (splitValues[0].Substring(0, splitValues[0].Length - 1)) + index + ".seq";
            }

            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ {0}", settings.Frequency);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW {0}", settings.OutputPower);

            if (sclRateNew == true)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string key = wfmName.Replace("\"", "");
                        key = key.Replace("\'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[key]) * inst.SourceSettings.sclkAdjustRate);
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }

            string[] sourceSyncConfigOlderFW = new string[]
            {
                "NON", "TWO", "THR", "FOUR","EIGH","EIGH","EIGH","EIGH"
            };

            string[] sourceSyncConfigNewerFW = new string[]
            {
                "NONE", "TWO", "THR", "FOUR","EIGH","EIGH","EIGH","EIGH"
            };

            string[] sourceSyncConfigFinal;
            if (g_fwVersion < 1506)
            {
                sourceSyncConfigFinal = sourceSyncConfigOlderFW;
            }
            else
            {
                sourceSyncConfigFinal = sourceSyncConfigNewerFW;
            }
            inst.Write("SOUR:SYNC:CONF " + sourceSyncConfigFinal[m_wlanSourcePorts[dut_index].ActiveInsts.Count - 1]);
            inst.Write("OUTP ON");
            inst.Query("*OPC?");
        }

        /// <summary>
        /// The file name must follow `GenerateWaveformSeqfilesWithDummyIndex`. For non-80p80 names,
        /// it is the SRM name or `stem_index.seq`. For 80p80 names, both branches drop two stem
        /// characters and append `_index`; for example, `"sig_1.seq"` with index 3 loads
        /// `sig_3.seq`. Trigger, frequency, power, sample clock, sync configuration and output are
        /// then set as in the other DL loaders.
        /// </summary>
        void ConfigWaveformSequenceForDLSISOWithDummyIndex(int dut_index, InstIo inst, string wfmName, bool sourcesWereSynced, int index)
        {
            var settings = inst.SourceSettings;

            string[] splitValues = new string[2];
            string filename = null;
            if (!wfmName.ToLower().Contains("80p80"))
            {
                if (wfmName.Contains("seq"))
                {
                    filename = wfmName.Substring(0, wfmName.Length - 1); //for SRM mode
                }
                else
                {
                    splitValues = wfmName.Split('.');
                    filename = splitValues[0] + "_" + index + ".seq";
                }
            }
            else
            {
                if (wfmName.Contains("seq"))  //for seq case
                {
                    splitValues = wfmName.Split('.');
                    filename = splitValues[0].Substring(0, splitValues[0].Length - 2) + "_" + index + ".seq";
                }
                else
                {
                    splitValues = wfmName.Split('.');
                    filename = splitValues[0].Substring(0, splitValues[0].Length - 2) + "_" + index + ".seq";
                }
            }

            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + filename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ {0}", settings.Frequency);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW {0}", settings.OutputPower);

            if (sclRateNew == true)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string key = wfmName.Replace("\"", "");
                        key = key.Replace("\'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[key]) * inst.SourceSettings.sclkAdjustRate);
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }

            string[] sourceSyncConfigOlderFW = new string[]
            {
                "NON", "TWO", "THR", "FOUR","EIGH","EIGH","EIGH","EIGH"
            };

            string[] sourceSyncConfigNewerFW = new string[]
            {
                "NONE", "TWO", "THR", "FOUR","EIGH","EIGH","EIGH","EIGH"
            };

            string[] sourceSyncConfigFinal;
            if (g_fwVersion < 1506)
            {
                sourceSyncConfigFinal = sourceSyncConfigOlderFW;
            }
            else
            {
                sourceSyncConfigFinal = sourceSyncConfigNewerFW;
            }

            inst.Write("SOUR:SYNC:CONF " + sourceSyncConfigFinal[m_wlanSourcePorts[dut_index].ActiveInsts.Count - 1]);
            inst.Write("OUTP ON");
            inst.Query("*OPC?");
        }

        /// <summary>
        /// Leaves an instrument armed on the null waveform at 1 GHz and power level -130 with its
        /// output on. It sends the same command sequence as `ConfigDummySourceForDLMIMO`, including
        /// the drive chosen by instrument model.
        /// </summary>
        void ConfigDummySourceForDL80p80SISO(InstIo inst)
        {
            var settings = inst.SourceSettings;
            if (m_model == InstrumentModel.VXT)
            {
                inst.Write(@"SOUR:RAD:ARB:LOAD 'C:\NVARB\NullWaveform.wfm'");
            }
            else
            {
                inst.Write(@"SOUR:RAD:ARB:LOAD 'D:\NVARB\NullWaveform.wfm'");
            }
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NullWaveform.wfm\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ 1GHz");
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW -130");
            inst.Write("OUTP ON");
            inst.Query("*OPC?");
        }
    }
}
