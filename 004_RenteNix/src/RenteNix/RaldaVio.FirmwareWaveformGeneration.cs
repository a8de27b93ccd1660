/*
 * Builds JSON waveform descriptions for WLAN signal generation and hands them to an instrument.
 * Three builders cover single-user OFDM, legacy and MU-OFDMA waveforms. Each fills a config object
 * from the per-source m_source* arrays at position idx, serializes it with JavaScriptSerializer,
 * traces it and returns the text. The Configure…OnFW wrappers pass that text to ConfigHeWfm, which
 * sends it inside a quoted SOUR:RAD:ARB:WLAN:CONF command and reads the error queue. GenHeWfm is a
 * separate step that issues the generate command with a file name, waits for completion, checks
 * errors and queries the result.
 */
using Agilent.Interceptor.Framework;

using System;
using System.Linq;
using System.Runtime.InteropServices;

using System.Web.Script.Serialization;
using System.Diagnostics;

using System.Linq;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region SCPI Waveform creation function.

        // Generates and returns the SCPI string for an OFDM waveform which can later be passed to deviceConig
        public string GetWlanOfdmWfmScpi(string wfmRadioStd, int idx, string ppdu, int payloadlength_byte = 1024)
        {
            // Holds the serialized JSON that is traced and returned; ConfigHeWfm later wraps this
            // JSON in the actual SCPI command.
            string showMsg = "";
            // Pulse type 2 is sent for every waveform built in this file; the other two builders
            // use the same value.
            int wgPulseType = 2;
            // A local constant, so every call writes the JSON to the trace output.
            bool showScpiTransaction = true;

            WlanAxSUWfmScpiConfig config = new WlanAxSUWfmScpiConfig();
            int bss_id = 22;   // From hardware offloading coverage experiments.

            int usrNum; int numRus;
            string srcMac; string destMac;
            config.Std = wfmRadioStd;

            // The check is case-sensitive, and only standards containing "AX" get the full PPDU
            // choice and a GI/LTF string; for other standards GiLtf is never assigned here.
            if (wfmRadioStd.Contains("AX"))
            {
                // Unrecognized ppdu text falls to default and is sent as SU; a null string also
                // reaches default in a C# string switch.
                switch (ppdu)
                {
                    case "SU":
                        config.HePpdu = (int)Ppdu_Type.SU;
                        break;
                    case "ERSU":
                        config.HePpdu = (int)Ppdu_Type.EXT_SU;
                        break;
                    case "MU":
                        config.HePpdu = (int)Ppdu_Type.MU;
                        break;
                    case "TB":
                        config.HePpdu = (int)Ppdu_Type.TB;
                        break;
                    case "NDP":
                        config.HePpdu = (int)Ppdu_Type.NDP;
                        break;
                    case "TRIGGER":
                        config.HePpdu = (int)Ppdu_Type.TRIGGER;
                        break;
                    default:
                        config.HePpdu = (int)Ppdu_Type.SU;
                        break;
                }
                // GetGiLtfSizeStr returns "" for LTF types other than 1, 2 and 4, so GiLtf can be
                // sent empty.
                config.GiLtf = GetGiLtfSizeStr(m_sourceLTFType[idx], m_sourceGInterval[idx]);
            }
            else
            {
                // Non-AX standards distinguish only TRIGGER; every other value, including SU, maps
                // to SU.
                switch (ppdu)
                {
                    case "SU":
                    default:
                        config.HePpdu = (int)Ppdu_Type.SU;
                        break;
                    case "TRIGGER":
                        config.HePpdu = (int)Ppdu_Type.TRIGGER;
                        break;
                }
            }
            config.Idle = m_wlansourcewfmidletime_us;
            config.HdIdle = m_wlanwfmgenheadidlelength;
            config.Pulse = wgPulseType;
            // Oversampling ratio is the generator sample rate converted from MHz to Hz, divided by
            // the bandwidth entry; with a sample rate of 160 and m_sourceFreqBw[idx] = 20e6 it is
            // 160e6 / 20e6 = 8.
            config.Osr = Convert.ToDouble(m_wlansourcewfmgensamplerate_mhz * 1e6) / m_sourceFreqBw[idx];

            // The transmitter count comes from the active instruments on entry 1 of
            // m_wlanSourcePorts, not from idx, so that entry must exist.
            config.Ntx = m_wlanSourcePorts[1].ActiveInsts.Count;
            config.BssId = bss_id;

            config.Stbc = m_sourceStbcTypes[idx];
            // This is a single-user waveform, so every per-user array below has exactly one slot.
            usrNum = 1;
            config.UsrNum = usrNum;
            config.UsrNss = new int[usrNum];
            config.UsrNss[0] = m_sourceNSS[idx];
            config.UsrMcs = new int[usrNum];
            config.UsrMcs[0] = m_sourceMCS[idx];
            config.UsrFec = new int[usrNum];
            // The match is an exact, case-sensitive comparison with "LDPC" (code 1); any other
            // value is sent as 0.
            if (m_sourceFecTypes[idx] == "LDPC")
            {
                config.UsrFec[0] = 1;
            }
            else  // BCC
            {
                config.UsrFec[0] = 0;
            }
            // Data type and length are jagged arrays with one inner array per user; each inner
            // array holds a single entry.
            config.UsrDatType = new int[usrNum][];
            config.UsrDatType[0] = new int[1];
            config.UsrDatType[0][0] = 1; // Type 1: PRBS, Type 3: Pink PN

            config.UsrDatLen = new int[usrNum][];
            config.UsrDatLen[0] = new int[1];
            config.UsrDatLen[0][0] = payloadlength_byte;

            numRus = 1;
            srcMac = "000000C0FFEE";
            destMac = "010000C0FFEE";

            config.UsrMac1 = new string[numRus][];
            config.UsrMac1[0] = new string[1];
            // When the MI group flag is set, destMac is used; otherwise srcMac is used. The same
            // choice fills all four address fields.
            config.UsrMac1[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            config.UsrMac2 = new string[numRus][];
            config.UsrMac2[0] = new string[1];
            config.UsrMac2[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            config.UsrMac3 = new string[numRus][];
            config.UsrMac3[0] = new string[1];
            config.UsrMac3[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            config.UsrMac4 = new string[numRus][];
            config.UsrMac4[0] = new string[1];
            config.UsrMac4[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            // JavaScriptSerializer writes the public members of config by name, so those member
            // names become the JSON keys the instrument receives.
            JavaScriptSerializer js = new JavaScriptSerializer();
            showMsg = js.Serialize(config);

            if (showScpiTransaction)
                System.Diagnostics.Trace.WriteLine("WfmScpi to FW --> " + showMsg);

            // The caller passes this JSON to ConfigHeWfm; nothing is sent to the instrument in
            // this method.
            return showMsg;

        }

        /// <summary>
        /// Chooses the standard letter and data rate by substring tests on wfmRadioStd. It returns
        /// "" when no branch matches, and ConfigureWlanLegacyWaveformOnFW still forwards that empty
        /// string.
        /// </summary>
        public string GetWlanLegacyWfmScpi(string wfmRadioStd, int idx, int payloadlength_byte = 1024)
        {
            string showMsg = "";
            int wgPulseType = 2;
            bool showScpiTransaction = true;

            WlanLegacyWfmScpiConfig config = new WlanLegacyWfmScpiConfig();

            // Branch order decides the result: a lowercased name containing "ag" or "a_" anywhere
            // becomes A before the G and B tests are tried.
            if ((wfmRadioStd.ToLower().Contains("ag")) || (wfmRadioStd.ToLower().Contains("a_")))
            {
                config.Std = "A";
                // The data rate is the third underscore-separated token; for a name "X_Y_54" it is
                // "54". A name with fewer than two underscores throws IndexOutOfRangeException
                // here.
                config.DataRate = wfmRadioStd.Split('_')[2];
            }
            else if ((wfmRadioStd.ToLower().Contains("ag")) || (wfmRadioStd.ToLower().Contains("g_") && !wfmRadioStd.ToLower().Contains("long_")))
            {
                config.Std = "G";
                config.DataRate = wfmRadioStd.Split('_')[2];
            }
            else if ((wfmRadioStd.ToLower().Contains("b_")))
            {
                config.Std = "B";
                // These comparisons are case-sensitive against upper-case names, and an 11b name
                // matching none of them leaves DataRate unset. Long and short preamble at the same
                // rate yield the same string, so the preamble is not carried in DataRate.
                if (wfmRadioStd.Contains("WIFI_11B_LONG_1_MBPS"))
                {
                    config.DataRate = "1";
                }
                else if (wfmRadioStd.Contains("WIFI_11B_LONG_2_MBPS"))
                {
                    config.DataRate = "2";
                }
                else if (wfmRadioStd.Contains("WIFI_11B_LONG_5_5_MBPS"))
                {
                    config.DataRate = "5.5";
                }
                else if (wfmRadioStd.Contains("WIFI_11B_LONG_11_MBPS"))
                {
                    config.DataRate = "11";
                }
                else if (wfmRadioStd.Contains("WIFI_11B_SHORT_2_MBPS"))
                {
                    config.DataRate = "2";
                }
                else if (wfmRadioStd.Contains("WIFI_11B_SHORT_5_5_MBPS"))
                {
                    config.DataRate = "5.5";
                }
                else if (wfmRadioStd.Contains("WIFI_11B_SHORT_11_MBPS"))
                {
                    config.DataRate = "11";
                }
            }
            else if ((wfmRadioStd.ToLower().Contains("j_")))
            {
                // J and P set no data rate.
                config.Std = "J";
            }
            else if ((wfmRadioStd.ToLower().Contains("p_")))
            {
                config.Std = "P";
            }
            else
            {
                return "";
            }

            config.Idle = m_wlansourcewfmidletime_us;
            config.HdIdle = m_wlanwfmgenheadidlelength;
            config.Pulse = wgPulseType;


            // One user only, so each per-user array below has a single slot.
            int totalUsers = 1;

            config.UsrDatType = new int[totalUsers][];
            config.UsrDatType[0] = new int[1];
            config.UsrDatType[0][0] = 1;
            config.UsrDatLen = new int[totalUsers][];
            config.UsrDatLen[0] = new int[1];
            config.UsrDatLen[0][0] = payloadlength_byte;

            // Configure Payloads
            config.UsrMac1 = new string[totalUsers][];
            config.UsrMac1[0] = new string[1];
            string srcMac = "000000C0FFEE";
            string destMac = "010000C0FFEE";

            config.UsrMac1 = new string[totalUsers][];
            config.UsrMac1[0] = new string[1];
            // When the MI group flag is set, destMac is used; otherwise srcMac is used. The same
            // address goes into all four address fields.
            config.UsrMac1[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            config.UsrMac2 = new string[totalUsers][];
            config.UsrMac2[0] = new string[1];
            config.UsrMac2[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            config.UsrMac3 = new string[totalUsers][];
            config.UsrMac3[0] = new string[1];
            config.UsrMac3[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            config.UsrMac4 = new string[totalUsers][];
            config.UsrMac4[0] = new string[1];
            config.UsrMac4[0][0] = m_sourceMIGroup[idx] ? destMac : srcMac;

            JavaScriptSerializer js = new JavaScriptSerializer();
            showMsg = js.Serialize(config);

            if (showScpiTransaction)
                System.Diagnostics.Trace.WriteLine("WfmScpi to FW --> " + showMsg);

            return showMsg;

        }

        /// <summary>
        /// Payload length comes from the instrument's SourceSettings. The method returns false and
        /// traces the instrument's error text when ConfigHeWfm reports a failure.
        /// </summary>
        private bool ConfigureWlanLegacyWaveformOnFW(string wfmRS, int idx, InstIo inst)
        {
            string retMsg = "";
            //Now generate the waveform using the SCPI string
            string ScpiStrnge = GetWlanLegacyWfmScpi(wfmRS, idx, inst.SourceSettings.payloadLength);
            bool flag = ConfigHeWfm(inst, ScpiStrnge, ref retMsg);

            if (!flag)
            {
                System.Diagnostics.Trace.WriteLine("Error generating legacy wfm" + wfmRS + " on FW --> " + retMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as the legacy wrapper, but through the OFDM builder; ppdu defaults to SU.
        /// </summary>
        private bool ConfigureWlanOfdmWaveformOnFW(string wfmRS, int idx, InstIo inst, string ppdu = "SU")
        {
            string retMsg = "";

            //Now generate the waveform using the SCPI string
            string ScpiStrnge = GetWlanOfdmWfmScpi(wfmRS, idx, ppdu, inst.SourceSettings.payloadLength);
            bool flag = ConfigHeWfm(inst, ScpiStrnge, ref retMsg);

            if (!flag)
            {
                System.Diagnostics.Trace.WriteLine("Error generating OFDM wfm " + wfmRS + " on FW --> " + retMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The MU-OFDMA builder takes its standard from m_wlanSourceStd[idx], not from a name
        /// argument.
        /// </summary>
        private bool ConfigureMuOFDMAWaveformOnFW(int idx, InstIo inst)
        {
            string retMsg = "";

            //Now generate the waveform using the SCPI string
            string ScpiStrnge = GetMuOfdmaWfmScpi(idx, inst.SourceSettings.payloadLength);
            bool flag = ConfigHeWfm(inst, ScpiStrnge, ref retMsg);

            if (!flag)
            {
                System.Diagnostics.Trace.WriteLine("Error generating Mu OFDMA wfm on FW --> " + retMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty file name sends an empty quoted argument. Otherwise single quotes in the name
        /// are doubled so it stays inside the single-quoted SCPI string; a'b is sent as 'a''b'. A
        /// null name fails the != "" test, so the ?? turns it into an empty quoted argument.
        /// </summary>
        private string GenHeWfm(InstIo inst,string sourceWfmFilename)
        {
            string retStr;
            try
            {
                if (sourceWfmFilename != "")
                    inst.Write("SOUR:RAD:ARB:WLAN:GEN '" + (sourceWfmFilename ?? "").Replace("'", "''") + "'", true);
                else
                    inst.Write("SOUR:RAD:ARB:WLAN:GEN \"\"", true);

                // Waiting on *OPC? lets the generate command finish before the error queue is
                // read, so the check below sees its outcome.
                inst.Query("*OPC?");

                string err = inst.Query("SYST:ERROR?");
                // Any error text containing "-2", such as a -200 or -221 code, is pushed to
                // m_wlanScpiErrors and yields ""; other replies fall through to the result query.
                if (err.Contains("-2"))
                {
                    m_wlanScpiErrors.PushError(err);
                    return "";
                }

                retStr = inst.Query("SOUR:RAD:ARB:WLAN:GEN?");
                return retStr;
            }
            catch (Exception e) 
            {
                string msg = "Exception: " + e.Message;
                Agilent.Interceptor.Framework.Output.Log("ERROR", "", "GenHeWfm error: " + msg);
                return "";
            }

        }

        public string GetMuOfdmaWfmScpi(int idx, int payloadlength_byte = 1024)
        {
            string showMsg = "";
            string originalRs = "";
            int wgPulseType = 2;
            bool showScpiTransaction = true;

            WlanAxMUWfmScpiConfig config = new WlanAxMUWfmScpiConfig();
            int bss_id = 22;  // From hardware offloading coverage experiments.

            originalRs = m_wlanSourceStd[idx];
            // Replace removes every occurrence of "OFDMA", so a standard name ending in it is sent
            // without that suffix.
            originalRs = originalRs.Replace("OFDMA", "");

            config.Std = originalRs;

            config.Idle = m_wlansourcewfmidletime_us;
            config.HdIdle = m_wlanwfmgenheadidlelength;
            config.Pulse = wgPulseType;

            config.Osr = Convert.ToDouble(m_wlansourcewfmgensamplerate_mhz * 1e6) / m_sourceFreqBw[idx];
            config.HePpdu = (int)Ppdu_Type.MU;
            config.GiLtf = GetGiLtfSizeStr(m_sourceLTFType[idx], m_sourceGInterval[idx]);
            config.Ntx = m_wlanSourcePorts[1].ActiveInsts.Count;
            config.SigbMcs = m_sourceMCS[idx];
            // SIG-B DCM is set only for the exact text "ON", while the per-RU DCM below also
            // accepts "1".
            if (m_sourceDCM[idx] == "ON")
                config.SigbDcm = 1;
            else
                config.SigbDcm = 0;

            config.BssId = bss_id;
            config.Stbc = m_sourceStbcTypes[idx];
            string str = m_sourceRUTonePlan[idx];
            // Single quotes are stripped from the tone plan before it is sent as RuHex.
            str = str.Replace("'", "");

            config.RuHex = str;
            config.RuNum = m_sourceRUCount[idx];
            //Hydrogen definition for UsrNum = total number of users combined across RUs.
            //So in Case of Punctured RU's this should be equal to RuNum.
            config.UsrNum = m_sourceRUCount[idx];

            // The arrays are set based on the number of RUs
            int numRus = m_sourceRUCount[idx];

            config.RuPbf = new double[numRus];
            config.UsrRuIdx = new int[numRus];
            config.UsrAid = new int[numRus];
            config.UsrNss = new int[numRus];
            config.UsrMcs = new int[numRus];
            config.UsrFec = new int[numRus];
            config.UsrDcm = new int[numRus];

            config.UsrDatType = new int[numRus][];
            config.UsrDatLen = new int[numRus][];
            config.UsrMac1 = new string[numRus][];
            config.UsrMac2 = new string[numRus][];
            config.UsrMac3 = new string[numRus][];
            config.UsrMac4 = new string[numRus][];

            for (int i = 0; i < numRus; ++i)
            {
                // null-data packets have MCS=999 in Engineering Personality definitions, but scpi structure doesn't allow this.
                // Therefore, MCS field is set to 0 in this case.
                config.RuPbf[i] = 1;
                config.UsrRuIdx[i] = m_sourceRUSID[idx][i];
                config.UsrNss[i] = m_sourceRUNSS[idx][i];

                if (m_sourceRUMCS[idx][i] == 999)
                {
                    config.UsrMcs[i] = 0;
                    config.UsrAid[i] = 2046; // Per Part1 Section 8.1.7 always set to 2046 for unassigned
                }
                else
                {
                    config.UsrMcs[i] = m_sourceRUMCS[idx][i];
                    config.UsrAid[i] = m_sourceRUAID[idx][i];
                }
                // The per-RU FEC uses the same exact "LDPC" test as the single-user builder;
                // anything else becomes 0.
                if (m_sourceRUFEC[idx][i] == "LDPC")
                {
                    config.UsrFec[i] = 1;
                }
                else  // BCC
                {
                    config.UsrFec[i] = 0;
                }

                if (m_sourceRUDCM[idx][i] == "ON" || m_sourceRUDCM[idx][i] == "1")
                    config.UsrDcm[i] = 1;
                else
                    config.UsrDcm[i] = 0;

                config.UsrDatType[i] = new int[1];
                config.UsrDatType[i][0] = 1; // Type 1: PRBS, Type 3: Pink PN

                // Check the PL length , if 0 use the default
                config.UsrDatLen[i] = new int[1];
                // A zero or negative per-RU length falls back to the caller's payload length; with
                // the default, 0 becomes 1024.
                if (m_sourceRUPLLength[idx][i] > 0)
                {
                    config.UsrDatLen[i][0] = m_sourceRUPLLength[idx][i]; 
                }
                else
                {
                    config.UsrDatLen[i][0] = payloadlength_byte;
                }
                config.UsrMac1[i] = new string[1];
                // Dots and single quotes are removed, so "00.11.22" becomes "001122". The same
                // address fills all four address fields.
                config.UsrMac1[i][0] = m_sourceRUMacAddress[idx][i].Replace(".", "").Replace("'", "");

                config.UsrMac2[i] = new string[1];
                config.UsrMac2[i][0] = m_sourceRUMacAddress[idx][i].Replace(".", "").Replace("'", "");

                config.UsrMac3[i] = new string[1];
                config.UsrMac3[i][0] = m_sourceRUMacAddress[idx][i].Replace(".", "").Replace("'", "");

                config.UsrMac4[i] = new string[1];
                config.UsrMac4[i][0] = m_sourceRUMacAddress[idx][i].Replace(".", "").Replace("'", "");
            }

            JavaScriptSerializer js = new JavaScriptSerializer();
            showMsg = js.Serialize(config);

            if (showScpiTransaction)
                System.Diagnostics.Trace.WriteLine("WfmScpi to FW --> " + showMsg);

            return showMsg;
        }

        /// <summary>
        /// Maps an LTF multiplier and a guard interval to "NxG" text using exact double equality.
        /// (2, 1.6) gives "2x1.6", (4, 2.0) falls through to "4x3.2", and LTF type 3 gives "".
        /// </summary>
        public string GetGiLtfSizeStr(int ltfType, double gi)
        {
            string retStr = "";

            int ltfTypeCode = ltfType;

            switch (ltfTypeCode)
            {
                case 1: // 1x LTF
                    if (gi == 0.8)
                        retStr = "1x0.8";
                    else if (gi == 1.6)
                        retStr = "1x1.6";
                    else
                        retStr = "1x3.2";
                    break;
                case 2: // 2x LTF
                    if (gi == 0.8)
                        retStr = "2x0.8";
                    else if (gi == 1.6)
                        retStr = "2x1.6";
                    else
                        retStr = "2x3.2";
                    break;
                case 4: // 4x LTF
                    if (gi == 0.8)
                        retStr = "4x0.8";
                    else if (gi == 1.6)
                        retStr = "4x1.6";
                    else
                        retStr = "4x3.2";
                    break;
                default:
                    break;
            }
            return retStr;
        }

        /// <summary>
        /// Sends the JSON inside a single-quoted CONF command, with inner quotes doubled, then
        /// reads one error-queue entry into errMsg. It returns false only when that text contains
        /// "settings conflict" or "reject" (case-insensitive) or an exception occurs. Other error
        /// text leaves the result true, and errMsg holds the reply even on success.
        /// </summary>
        public bool ConfigHeWfm(InstIo inst, string wfmScpi, ref string errMsg)
        {
            bool ret = true;
            errMsg = "";
            try
            {
                inst.Write("SOUR:RAD:ARB:WLAN:CONF '" + (wfmScpi ?? "").Replace("'", "''") + "'");

                errMsg = inst.Query("SYST:ERROR?");

                //INTERFERENCE CHECK ALSO. We have seen this issueue to be -200 ERROR as WELL as SETTINGS CONFLICT
                //so cannot assume all -200 as WIFI is busy, as well we must handle settings conflict the same way.
                if (errMsg.ToLower().Contains("settings conflict") || errMsg.ToLower().Contains("reject"))
                {
                    ret = false;
                }

            }
            catch (Exception e)
            {
                // The exception message replaces any error text, so callers trace it the same way
                // as an instrument rejection.
                errMsg = "Exception: " + e.Message;
                ret = false;
            }
            return ret;
        }
        #endregion


    }

}
