/*
 * Allocates the per-channel resource-unit arrays and configures signal analyzers to measure either
 * WLAN bursts or a CW tone. WlanSenseConfigureParameters first flags which sense parameters are
 * OFDMA. On a PXA it then configures a single instrument. On other models it walks the DUT port
 * mask one bit at a time, deriving a standard string and burst time for each set bit, setting the
 * matching active instrument's dwell time, and writing SCPI commands in either WLAN mode or
 * sequence-analyzer mode. CWMeasurement_PXA runs a narrow-span sweep on every active instrument of
 * a port and stores the peak marker power in g_cwPower.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Xml.XPath;

using System.Web.Script.Serialization;
using System.Drawing.Drawing2D;

using Agilent.Interceptor.Framework;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Gives slot chanIdx a fresh set of RUCount-long arrays for every source RU field,
        /// discarding whatever arrays were there; new elements start at 0, 0.0 or null. Each outer
        /// array must already exist and be longer than chanIdx, or the assignment throws. The
        /// source set has SID, AID and payload-length arrays that the sense set lacks.
        /// </summary>
        private void InitializeSourceRUVariables(int chanIdx, int RUCount)
        {
            m_sourceRUPower[chanIdx] = new double[RUCount];
            m_sourceRUMCS[chanIdx] = new int[RUCount];
            m_sourceRUSID[chanIdx] = new int[RUCount];
            m_sourceRUDCM[chanIdx] = new string[RUCount];
            m_sourceRUFEC[chanIdx] = new string[RUCount];
            m_sourceRUPowerBoost[chanIdx] = new double[RUCount];
            m_sourceRUNSS[chanIdx] = new int[RUCount];
            m_sourceRUMacAddress[chanIdx] = new string[RUCount];
            m_sourceRUAID[chanIdx] = new int[RUCount];
            m_sourceRUPLLength[chanIdx] = new int[RUCount];
        }

        /// <summary>
        /// Same per-channel allocation as the source version, but for the seven sense RU fields.
        /// Previous arrays in slot chanIdx are replaced, not resized.
        /// </summary>
        private void InitializeSenseRUVariables(int chanIdx, int RUCount)
        {
            m_senseRUPower[chanIdx] = new double[RUCount];
            m_senseRUMCS[chanIdx] = new int[RUCount];
            m_senseRUDCM[chanIdx] = new string[RUCount];
            m_senseRUFEC[chanIdx] = new string[RUCount];
            m_senseRUPowerBoost[chanIdx] = new double[RUCount];
            m_senseRUNSS[chanIdx] = new int[RUCount];
            m_senseRUMacAddress[chanIdx] = new string[RUCount];
        }

        /// <summary>
        /// pmasIndex selects the entry in m_wlanSensePorts whose ActiveInsts are configured.
        /// dut_port_mask selects which DUT ports are sensed, with bit 0 being the first port.
        /// </summary>
        void WlanSenseConfigureParameters(int pmasIndex, int dut_port_mask)
        {
            // Iterate through DUTs
            //Sense Source via WLAN
            m_wlanSenseOFDMA = false;
            // m_wlanSenseOFDMA ends up true if any non-null standard name contains "OFDMA". Null
            // entries leave their m_senseOFDMA flag as it was. m_senseOFDMA must be at least as
            // long as m_senseParameterStd.
            for (int i = 0; i < m_senseParameterStd.Length; i++)
            {
                if (m_senseParameterStd[i] != null)
                {
                    if (m_senseParameterStd[i].Contains("OFDMA"))
                    {
                        m_senseOFDMA[i] = true;
                        m_wlanSenseOFDMA = true;
                    }
                    else
                    {
                        m_senseOFDMA[i] = false;
                    }
                }
            }
            // k indexes both the sense parameter arrays and the active instrument list and only
            // advances on set mask bits. moduleNum is the 1-based position of the port bit
            // currently examined.
            int k = 0;
            int moduleNum = 1;
            string std = "";

            // The PXA path configures only entry 0 and only for a mask with exactly one bit set.
            // Any other mask is configured only when the first standard name contains "cw";
            // otherwise nothing is written.
            if (m_model == InstrumentModel.PXA)
            {
                //MQA has port masks with powers of 2 for different ports.
                if ((dut_port_mask == 0b0001) || (dut_port_mask == 0b0010) || (dut_port_mask == 0b0100) || (dut_port_mask == 0b1000))
                {
                    // The derived standard is stored in m_wlanSenseStd[0] before any trimming, so
                    // the stored name keeps an OFDMA suffix while the local std does not.
                    m_wlanSenseStd[0] = GetWlanStd(m_senseParameterStd[0], m_senseFreqBw[0]);
                    std = m_wlanSenseStd[0];
                    // The "OFDMA" part is removed so that only the base standard name is placed
                    // into the RAD:STAN and DEM commands. Legacy names are collapsed to exactly
                    // "AG" or "BG". WlanEnumNameToStd receives m_senseMCS[0], m_wlanSenseStdOld
                    // and m_wlanSenseOFDMA by reference, so it can change them before the MCS is
                    // used for the burst time.
                    if (std.Contains("OFDMA"))
                    {
                        std = m_wlanSenseStd[0].Replace("OFDMA", "");
                    }
                    else if (std.Contains("AG"))
                    {
                        std = "AG";
                        WlanEnumNameToStd(m_senseParameterStd[0], m_SenseStreamCounts[0], ref m_wlanSenseStdOld, ref m_senseMCS[0], ref m_wlanSenseOFDMA);
                    }
                    else if (std.Contains("BG"))
                    {
                        std = "BG";
                        WlanEnumNameToStd(m_senseParameterStd[0], m_SenseStreamCounts[0], ref m_wlanSenseStdOld, ref m_senseMCS[0], ref m_wlanSenseOFDMA);
                    }

                    //Configure PXA
                    double sense_fc_burst_duration = WlanStdRateToBurstTime(std, m_senseMCS[0]);

                    // Legacy AG burst time is scaled up for narrow channels: ×2 at 10 MHz and ×4
                    // at 5 MHz. For example, a 100e-6 s result at 5 MHz becomes 400e-6 s. The
                    // comparison is exact floating-point equality, so other bandwidth values leave
                    // the time unchanged.
                    if (std == "AG")
                    {
                        if (m_senseFreqBw[k] == 10e6)
                        {
                            sense_fc_burst_duration *= 2;
                        }
                        else if (m_senseFreqBw[k] == 5e6)
                        {
                            sense_fc_burst_duration *= 4;
                        }
                    }
                    // The narrow N5/N10 names have already been used for the burst time. From here
                    // on the instrument is sent N20.
                    if (std == "N5" || std == "N10")
                    {
                        std = "N20";
                    }


                    //Set up instrument
                    List<InstIo> instList = m_wlanSensePorts[pmasIndex].ActiveInsts;

                    // The PXA path applies no subcarrier-spacing adjustment, so the dwell time is
                    // the raw burst duration.
                    instList[k].SenseSettings.DwellTime = sense_fc_burst_duration;

                    // Turn on WLAN mode
                    WlanSetMode(pmasIndex, 1, "WLAN");

                    // For HE (AX) standards, a rate above 9 selects QAM1024 as the demodulation
                    // format; otherwise the format is taken from the signal field. Any
                    // guard-interval value other than "sig", "1/4", "1/8" or "1/16", including
                    // null, falls to the default and sends SIG.
                    if (std.ToUpper().Contains("AX"))
                    {
                        m_exmInsts.Inst(0).Write("RAD:STAN " + std);
                        if (m_wlanSenseRate > 9)
                        {
                            m_exmInsts.Inst(0).Write("DEM:" + std + ":FORM QAM1024");
                        }
                        else
                        {
                            m_exmInsts.Inst(0).Write("DEM:" + std + ":FORM SIG");
                        }
                        switch (m_wlan11axGI)
                        {
                            case "sig":
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + std + ":GINT SIG");
                                    break;
                                }
                            case "1/4":
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + std + ":GINT R1B4");
                                    break;
                                }
                            case "1/8":
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + std + ":GINT R1B8");
                                    break;
                                }
                            case "1/16":
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + std + ":GINT R1B16");
                                    break;
                                }
                            default:
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + std + ":GINT SIG");
                                    break;
                                }
                        }
                        // Maps the HE-LTF setting "sig", "1x", "2x" or "4x" to SIG, S1X, S2X or
                        // S4X. Any other value, including null, sends SIG.
                        switch (m_wlan11axHeLTF)
                        {
                            case "sig":
                                {
                                    m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE SIG");
                                    break;
                                }
                            case "1x":
                                {
                                    m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S1X");
                                    break;
                                }
                            case "2x":
                                {
                                    m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S2X");
                                    break;
                                }
                            case "4x":
                                {
                                    m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S4X");
                                    break;
                                }
                            default:
                                {
                                    m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE SIG");
                                    break;
                                }
                        }
                    }
                    else // handle none-HE cases
                    {
                        // On the PXA, the FORM and GINT commands are sent for every non-HE
                        // standard, AG and BG included. The non-PXA paths skip them for AG and BG.
                        m_exmInsts.Inst(0).Write("RAD:STAN " + std);
                        m_exmInsts.Inst(0).Write("DEM:" + std + ":FORM SIG");
                        m_exmInsts.Inst(0).Write("DEM:" + std + ":GINT SIG");
                    }
                }
                else if (m_senseParameterStd[0].ToLower().Contains("cw"))
                {
                    m_exmInsts.Inst(0).Write("INST:SEL SA");
                    m_exmInsts.Inst(0).Query("*OPC?");
                    m_exmInsts.Inst(0).Write("CONFigure:SANalyzer");
                    m_exmInsts.Inst(0).Query("*OPC?");
                    m_exmInsts.Inst(0).Write("init:cont off");
                    std = "CW";
                }
            }
            else
            {
                // Without MIMO reconfiguration, bFirstTime limits the WLAN-mode standard,
                // subcarrier spacing and HE settings to the first sensed port. It is cleared only
                // at the end of the WLAN-mode branch.
                bool bFirstTime = true; // For burst time, RF freq, subcarrier spacing
                // when reconfiguring for mimo
                while (dut_port_mask > 0)
                {
                    // The module number is recomputed on every bit, set or not, by mapping the
                    // 1-based port position through DutPortToModuleNum and adding 1.
                    int moduleNum2 = m_wlanSensePorts[pmasIndex].DutPortToModuleNum(moduleNum) + 1;

                    //Configure test ports
                    if ((dut_port_mask & 0b0001) > 0)
                    {
                        // Parameters are read by k, not by bit position, so they are packed in
                        // set-bit order. For example, with mask 0b0101, port 1 uses entry 0 and
                        // port 3 uses entry 1, because k does not advance on the clear bit for
                        // port 2.
                        m_wlanSenseStd[k] = GetWlanStd(m_senseParameterStd[k], m_senseFreqBw[k]);
                        std = m_wlanSenseStd[k];
                        if (std.Contains("OFDMA"))
                        {
                            std = m_wlanSenseStd[k].Replace("OFDMA", "");
                        }
                        else if (std.Contains("AG"))
                        {
                            std = "AG";
                            WlanEnumNameToStd(m_senseParameterStd[k], m_SenseStreamCounts[k], ref m_wlanSenseStdOld, ref m_senseMCS[k], ref m_wlanSenseOFDMA);
                        }
                        else if (std.Contains("BG"))
                        {
                            std = "BG";
                            WlanEnumNameToStd(m_senseParameterStd[k], m_SenseStreamCounts[k], ref m_wlanSenseStdOld, ref m_senseMCS[k], ref m_wlanSenseOFDMA);
                        }

                        // The OFDMA, AG and BG handling here repeats the PXA path but uses entry k
                        // instead of 0.
                        double sense_fc_burst_duration = WlanStdRateToBurstTime(std, m_senseMCS[k]);

                        if (std == "AG")
                        {
                            if (m_senseFreqBw[k] == 10e6)
                            {
                                sense_fc_burst_duration *= 2;
                            }
                            else if (m_senseFreqBw[k] == 5e6)
                            {
                                sense_fc_burst_duration *= 4;
                            }
                        }
                        if (std == "N5" || std == "N10")
                        {
                            std = "N20";
                        }


                        //Set up instrument
                        List<InstIo> instList = m_wlanSensePorts[pmasIndex].ActiveInsts;

                        // With the new subcarrier-spacing adjustment enabled, the dwell time is
                        // the burst time divided by the adjust rate. For example, a 200e-6 s burst
                        // with rate 2 gives 100e-6 s. A rate of 0 takes the else branch, so the
                        // division never yields infinity.
                        if (m_wlanSubCarrierSpacingAdjustRateNew && !(instList[k].SenseSettings.SubCarrierSpacingAdjustRate == 0))
                        {
                            instList[k].SenseSettings.DwellTime = sense_fc_burst_duration / instList[k].SenseSettings.SubCarrierSpacingAdjustRate;
                            Output.Log("Information", "", "parmnum= " + k, "");
                            Output.Log("Information", "", "wlanBurstTime= " + sense_fc_burst_duration, "");
                            Output.Log("Information", "", "DwellTime= " + instList[k].SenseSettings.DwellTime, "");
                        }
                        else
                        {
                            instList[k].SenseSettings.DwellTime = sense_fc_burst_duration;
                        }

                        // The sync reset runs only when DutPortToModuleNum returns 0 or less, i.e.
                        // on the first module, and only if MIMO sync reconfiguration is requested.
                        // It also requires that WLAN mode is not in use or that m_wlanMimoResync
                        // equals 1. The commands go to instList[0] whatever k is.
                        if ((moduleNum2 < 2) && senseMimoSyncReconf)
                        {
                            if ((!WlanSenseUseWlanMode(pmasIndex)) || (1 == m_wlanMimoResync))
                            {
                                // Turn on mimo sync 
                                InstIo inst = instList[0];

                                inst.Write("SYST:COMM:ANAL:DEL:ALL");
                                if (m_model == InstrumentModel.VXT)
                                {
                                    inst.Query("SYST:COMM:ANAL:REL:WCOM?");
                                }
                                // The sleep length m_AnaylzerRemotesyncDelayMs is applied after
                                // the reset commands, before any further configuration is written.
                                Thread.Sleep(m_AnaylzerRemotesyncDelayMs);
                            }
                        }


                        // If VXT, use WLAN secondary mode instead of SEQAN mode. 
                        if (WlanSenseUseWlanMode(pmasIndex))
                        {
                            // With MIMO reconfiguration, every sensed port's module is switched to
                            // WLAN mode and fully configured. Otherwise only the first sensed port
                            // gets the standard and spacing, and its mode is not set here.
                            if (senseMimoSyncReconf)
                            {
                                WlanSetMode(pmasIndex, moduleNum2, "WLAN");
                                m_exmInsts.Write(moduleNum2, "RAD:STAN " + std);
                                if (std != "BG" && std != "AG")
                                {
                                    m_exmInsts.Write(moduleNum2, "DEM:" + std + ":FORM SIG");
                                    m_exmInsts.Write(moduleNum2, "DEM:" + std + ":GINT SIG");
                                }
                                // The base subcarrier spacing is 312.5 kHz, scaled by a nonzero
                                // adjust rate. For example, a rate of 0.5 sends 156250. The value
                                // is appended with the default double formatting.
                                double spac = 312.5e3;
                                if (m_wlanSubCarrierSpacingAdjustRateNew && !(instList[k].SenseSettings.SubCarrierSpacingAdjustRate == 0))
                                {
                                    spac *= instList[k].SenseSettings.SubCarrierSpacingAdjustRate;
                                }
                                m_exmInsts.Write(moduleNum2, "DEM:" + std + ":SUBC:SPAC " + spac);
                            }
                            else if (bFirstTime)
                            {
                                // Only configured once, on the first sensed port.
                                m_exmInsts.Write(moduleNum2, "RAD:STAN " + std);
                                if (std != "BG" && std != "AG")
                                {
                                    m_exmInsts.Write(moduleNum2, "DEM:" + std + ":FORM SIG");
                                    m_exmInsts.Write(moduleNum2, "DEM:" + std + ":GINT SIG");
                                }
                                double spac = 312.5e3;
                                if (m_wlanSubCarrierSpacingAdjustRateNew && !(instList[k].SenseSettings.SubCarrierSpacingAdjustRate == 0))
                                {
                                    spac *= instList[k].SenseSettings.SubCarrierSpacingAdjustRate;
                                }
                                m_exmInsts.Write(moduleNum2, "DEM:" + std + ":SUBC:SPAC " + spac);
                            }

                            //If HE MCS mode, C-LEVM likes to know more settings
                            //Here we only sense 802.11ax
                            if (std.Contains("AX"))
                            {
                                // The HE guard-interval and LTF settings are written to
                                // instList[0], the first active instrument, rather than to module
                                // moduleNum2. The value mappings match the PXA path.
                                if (bFirstTime || senseMimoSyncReconf)
                                {
                                    InstIo inst = instList[0];
                                    switch (m_wlan11axGI)
                                    {
                                        case "sig":
                                            {
                                                inst.Write("DEM:" + std + ":GINT SIG");
                                                break;
                                            }
                                        case "1/4":
                                            {
                                                inst.Write("DEM:" + std + ":GINT R1B4");
                                                break;
                                            }
                                        case "1/8":
                                            {
                                                inst.Write("DEM:" + std + ":GINT R1B8");
                                                break;
                                            }
                                        case "1/16":
                                            {
                                                inst.Write("DEM:" + std + ":GINT R1B16");
                                                break;
                                            }
                                        default:
                                            {
                                                inst.Write("DEM:" + std + ":GINT SIG");
                                                break;
                                            }
                                    }
                                    switch (m_wlan11axHeLTF)
                                    {
                                        case "sig":
                                            {
                                                inst.Write("CALC:EVM:HLTF:SIZE SIG");
                                                break;
                                            }
                                        case "1x":
                                            {
                                                inst.Write("CALC:EVM:HLTF:SIZE S1X");
                                                break;
                                            }
                                        case "2x":
                                            {
                                                inst.Write("CALC:EVM:HLTF:SIZE S2X");
                                                break;
                                            }
                                        case "4x":
                                            {
                                                inst.Write("CALC:EVM:HLTF:SIZE S4X");
                                                break;
                                            }
                                        default:
                                            {
                                                inst.Write("CALC:EVM:HLTF:SIZE SIG");
                                                break;
                                            }
                                    }
                                }
                            }

                            // Cleared after the first sensed port handled in WLAN mode, so later
                            // ports configure standard and spacing only when senseMimoSyncReconf
                            // is set.
                            bFirstTime = false;
                        }  // WlanSenseUseWlanMode (secondary vxt inst)
                        else
                        {
                            // Sequence-analyzer path: each sensed port's module is switched to
                            // SEQAN and every WLAN command carries the LSEQ:WLAN prefix. It has no
                            // first-time guard, so every set bit is fully configured.
                            m_exmInsts.Write(moduleNum2, "INST:SEL SEQAN");

                            // The 80 MHz AC and AX standards are matched through their
                            // WlanStandard enum names but sent to the instrument as AC80 and AX80.
                            // Their subcarrier spacing uses the same 312.5 kHz base and
                            // adjust-rate scaling.
                            if (std == WlanStandard.ACT80.ToString())
                            {
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:RAD:STAN AC80");
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:AC80:FORM SIG");
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:AC80:GINT SIG");
                                double subc_spac = 312.5e3;
                                if (m_wlanSubCarrierSpacingAdjustRateNew && !(instList[k].SenseSettings.SubCarrierSpacingAdjustRate == 0))
                                {
                                    subc_spac *= instList[k].SenseSettings.SubCarrierSpacingAdjustRate;
                                }
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:AC80:SUBC:SPAC " + subc_spac);
                            }
                            else if (std == WlanStandard.AXT80.ToString())
                            {
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:RAD:STAN AX80");
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:AX80:FORM SIG");
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:AX80:GINT SIG");
                                double subc_spac = 312.5e3;
                                if (m_wlanSubCarrierSpacingAdjustRateNew && !(instList[k].SenseSettings.SubCarrierSpacingAdjustRate == 0))
                                {
                                    subc_spac *= instList[k].SenseSettings.SubCarrierSpacingAdjustRate;
                                }
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:AX80:SUBC:SPAC " + subc_spac);
                            }
                            else
                            {
                                // For other standards the name is sent unchanged, and AG and BG
                                // skip FORM and GINT. For AG, the EVM bandwidth of 25e6 is scaled
                                // by a nonzero adjust rate; for example, rate 2 sends 50000000. BG
                                // never receives a SUBC:SPAC command.
                                m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:RAD:STAN " + std);
                                if (std != "BG" && std != "AG")
                                {
                                    m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":FORM SIG");
                                    m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":GINT SIG");
                                }
                                double subc_spac = 312.5e3;
                                if (m_wlanSubCarrierSpacingAdjustRateNew && !(instList[k].SenseSettings.SubCarrierSpacingAdjustRate == 0))
                                {
                                    subc_spac *= instList[k].SenseSettings.SubCarrierSpacingAdjustRate;
                                    if (std == "AG")
                                    {
                                        m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:EVM:BAND " + 25e6 * instList[k].SenseSettings.SubCarrierSpacingAdjustRate);

                                    }
                                }
                                else if (std == "AG")
                                {
                                    m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:EVM:BAND 25e6");
                                }
                                if (std != "BG")
                                {
                                    m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":SUBC:SPAC " + subc_spac);
                                }
                            }

                            //If HE MCS mode, C-LEVM likes to know more settings
                            //Here we only sense 802.11ax
                            if (std.ToUpper().Contains("AX"))
                            {
                                // The guard-interval and HE-LTF mappings mirror the other paths
                                // but are written to module moduleNum2 with the LSEQ prefixes. The
                                // GINT command here follows the SIG value already written for the
                                // standard, so the mapped value is the last one sent.
                                switch (m_wlan11axGI)
                                {
                                    case "sig":
                                        {
                                            m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":GINT SIG");
                                            break;
                                        }
                                    case "1/4":
                                        {
                                            m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":GINT R1B4");
                                            break;
                                        }
                                    case "1/8":
                                        {
                                            m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":GINT R1B8");
                                            break;
                                        }
                                    case "1/16":
                                        {
                                            m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":GINT R1B16");
                                            break;
                                        }
                                    default:
                                        {
                                            m_exmInsts.Write(moduleNum2, "LSEQ:WLAN:DEM:" + std + ":GINT SIG");
                                            break;
                                        }
                                }
                                switch (m_wlan11axHeLTF)
                                {
                                    case "sig":
                                        {
                                            m_exmInsts.Write(moduleNum2, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE SIG");
                                            break;
                                        }
                                    case "1x":
                                        {
                                            m_exmInsts.Write(moduleNum2, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE S1X");
                                            break;
                                        }
                                    case "2x":
                                        {
                                            m_exmInsts.Write(moduleNum2, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE S2X");
                                            break;
                                        }
                                    case "4x":
                                        {
                                            m_exmInsts.Write(moduleNum2, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE S4X");
                                            break;
                                        }
                                    default:
                                        {
                                            m_exmInsts.Write(moduleNum2, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE SIG");
                                            break;
                                        }
                                }
                            }
                        }

                        // k advances only after a set bit has been fully configured, which keeps
                        // it aligned with the next parameter entry and the next active instrument.
                        k++;
                    }
                    else if (m_wlanSenseStd[k].ToLower().Contains("cw"))
                    {
                        // On a clear bit whose standard entry at k contains "cw", only continuous
                        // sweep on that module is turned off. m_wlanSenseStd[k] must be non-null
                        // here, or ToLower throws.
                        m_exmInsts.Write(moduleNum2, "init:cont off");
                        std = "CW";
                    }
                    // The loop ends once all set bits have been shifted out. A zero or negative
                    // mask never enters it, so nothing is configured. moduleNum tracks the bit
                    // position independently of k.
                    dut_port_mask = dut_port_mask >> 1;
                    moduleNum++;
                } // while dut_port_mask > 0
            }
        }

        /// <summary>
        /// dut_index selects the port entry. Each active instrument in turn gets a
        /// spectrum-analyzer setup at its sense frequency with a 1 MHz span and 100 Hz resolution
        /// bandwidth, a single sweep, and a peak marker read. g_cwPower is overwritten per
        /// instrument, so with several instruments only the last reading remains.
        /// </summary>
        private void CWMeasurement_PXA(int dut_index)
        {
            foreach (InstIo inst in m_wlanSensePorts[dut_index].ActiveInsts)
            {
                InstIo.SenseSettings_t si = inst.SenseSettings;
                inst.Write("INST:SEL SA");
                inst.Query("*OPC?");
                inst.Write("CONFigure:SANalyzer");
                inst.Query("*OPC?");
                inst.Write("init:cont off");
                inst.Write("freq:cent " + si.Frequency.ToString());
                inst.Write("freq:span 1e+6");
                inst.Write("band:auto off");
                inst.Write("band 100Hz");
                inst.Write("pow:att:auto on");
                // Attenuation is chosen from the reference level. For example, -10 gives 6 dB,
                // while exactly -20 or lower gives 0 dB, since the test is strictly greater than.
                if (si.ReferenceLevel > -20)
                {
                    inst.Write("pow:att 6");
                }
                else
                {
                    inst.Write("pow:att 0");
                }
                inst.Write("init");
                // The sweep is started without a completion query, so the fixed 2000 ms pause is
                // the only wait before the marker search.
                Thread.Sleep(2000);
                inst.Write("CALC:MARK:MAX");
                string cwPower = inst.Query("CALC:MARK:Y?");
                g_cwPower = Convert.ToDouble(cwPower);
            }
        }

    }
}
