/*
 * Sets up an instrument session: SessionOpen collects the VISA connection strings, opens the xSA
 * and xSG handles, identifies the model from the *IDN? reply, and then records firmware level,
 * licensed features and module index before connecting to the other modules. The model, firmware
 * and license fields it sets are shared state for the rest of the class, so SessionOpen has to run
 * before code that reads them. AlignmentRequired is one such reader, since it picks its limits
 * from m_model. It queries temperature and alignment history to decide whether a full alignment is
 * due. The remaining members pass session close to the base class and store the command history
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.ComponentModel;
using System.Security;
using System.Globalization;

using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {        
        /// <summary>
        /// Decides whether a full alignment is due by comparing the current temperature and the
        /// elapsed time with the values saved at the last full alignment; it relies on m_model set
        /// by SessionOpen and on xSA being non-null.
        /// </summary>
        private bool AlignmentRequired()
        {
            // Both commands go out before any query, so every call leaves automatic alignment
            // switched off on the instrument, whatever the result.
            xSA.Write("CAL:AUTO:ALERT NONE");
            xSA.Write("CAL:AUTO OFF");

            xSA.Write("CAL:TEMP:CURR?");
            // Replies are parsed with the invariant culture, so a response like "31.5" reads the
            // same in any locale.
            double currTemp = double.Parse(xSA.Read(), CultureInfo.InvariantCulture);

            xSA.Write("CAL:TEMP:LALL?");
            double lastAllTemp = double.Parse(xSA.Read(), CultureInfo.InvariantCulture);

            xSA.Write("CAL:TIME:LALL?");
            double timeLastAll = double.Parse(xSA.Read(), CultureInfo.InvariantCulture);

            // EXM allows 86400 (24*60*60) against the time reply and 5 degrees of drift; every
            // other model allows 28800 (8*60*60) and 3, so the time reply is treated as seconds.
            int alignLimitTime = m_model == InstrumentModel.EXM ? 24 * 60 * 60 : 8 * 60 * 60;
            int alignLimitTemp = m_model == InstrumentModel.EXM ? 5 : 3;

            // The drift is an absolute value, so cooling counts like warming; current 40.0 and
            // last-all 36.5 give 3.5, which exceeds 3 but not 5, so only a non-EXM model reports
            // true.
            double deltaTemp = Math.Abs(lastAllTemp - currTemp);

            // Either condition alone is enough; both comparisons are strict, so a drift of exactly
            // 3 or 5 does not trigger.
            bool res = deltaTemp > alignLimitTemp || timeLastAll > alignLimitTime;

            return res;
        }

        /// <summary>
        /// Rebuilds connection state on each call, then identifies the instrument and fills the
        /// model, firmware, license and module fields; each recognized model returns early, and
        /// branch order matters because some model strings contain others.
        /// </summary>
        public override void SessionOpen(VisaDevicePipeline deviceHandle)
        {
            // Cleared first so a repeated session open does not keep connection strings from an
            // earlier one.
            visaList.Clear();

            // Parse options file
            ParseOptionsFile();

            // Keys are compared case-insensitively: "SA" or "PXA" sets xSA and clears that device,
            // "MXG" sets xSG, and any other key only adds its value to visaList; a later matching
            // key replaces the earlier handle.
            foreach (KeyValuePair<string, string> v in deviceHandle.GetAllConnectionStrings())
            {
                Trace.WriteLine("CNX: " + v.Key + " = " + v.Value);

                if (v.Key.ToUpperInvariant().Equals("SA") || v.Key.ToUpperInvariant().Equals("PXA"))
                {
                    xSA = new VisaDevice(deviceHandle, v.Key);
                    xSA.DeviceClear();
                }
                if (v.Key.ToUpperInvariant().Equals("MXG"))
                {
                    xSG = new VisaDevice(deviceHandle, v.Key);
                }

                visaList.Add(v.Value);

                // Identify master if first module is not a remote MXG
                if (v.Value.ToLower().Contains("hislip0"))
                {
                    m_isMasterFirstModule = true;
                }
                else
                {
                    m_isMasterFirstModule = false;
                }
            }

            // Only connection strings count here, because extra addresses are appended afterwards;
            // a count other than 1 or 2 leaves isSASGConfig unchanged.
            if (visaList.Count == 2)
            {
                isSASGConfig = true;
            }
            else if (visaList.Count == 1)
            {
                isSASGConfig = false;
            }

            if (m_addresses != null)
            {
                // Each non-empty entry becomes a HiSLIP resource string, so "host" becomes
                // "TCPIP0::host::hislip0::INSTR"; empty entries are skipped.
                for (int i = 0; i < m_addresses.Length; i++)
                {
                    if (m_addresses[i] != "")
                        visaList.Add("TCPIP0::" + m_addresses[i] + "::hislip0::INSTR");
                }
            }

            // xSA takes precedence when both handles exist; with neither, instrument keeps its
            // previous value.
            if (xSA != null)
                instrument = new PipedExtInstrument(xSA);
            else if (xSG != null)
                instrument = new PipedExtInstrument(xSG);

            string ID = "";
            // Tries *IDN? up to 40 times, sleeping 5 seconds after each failed write or read, so a
            // slow instrument gets about 200 seconds; the first successful read breaks out, and
            // with neither handle set the loop ends at once with ID empty.
            for (int i = 0; i < 40; i++)
            {
                try
                {
                    if (xSA != null)
                    {
                        xSA.Write("*IDN?");
                        ID = xSA.Read();
                    }
                    else if (xSG != null)
                    {
                        xSG.Write("*IDN?");
                        ID = xSG.Read();
                    }
                }
                catch
                {
                    Thread.Sleep(5000);
                    continue;
                }
                break;
            }

            // An *IDN? reply is comma-separated as manufacturer, model, serial number and
            // firmware, so index 1 is the model and index 3 the firmware text.
            string[] idSplit = ID.Split(',');

            string model = idSplit[1];
            string fw = idSplit[3];

            // "E6607" also matches E6607C, so that model gets a firmware value and the sequence
            // directory check before returning below. The cleanup deletes letters and dots and
            // turns the underscore into a decimal point: "A.19.32_R0001" becomes "1932.0001",
            // which the cast truncates to 1932.
            if (model.ToUpper().Contains("E6640A") || model.ToUpper().Contains("E6607"))
            {
                fw = fw.Replace("E", "");
                fw = fw.Replace("A", "");
                fw = fw.Replace(".", "");
                fw = fw.Replace("\n", "");
                fw = fw.Replace("_", ".");
                fw = fw.Replace("R", "");
                fw = fw.Replace("P", "");

                g_fwVersion = (int)double.Parse(fw, CultureInfo.InvariantCulture);

                instrument.CheckSequenceDirectory();
            }

            // Returns without querying licenses or module index.
            if (model.ToUpper().Contains("E6607C"))
            {
                m_model = InstrumentModel.EXTC;
                return;
            }

            if (model.ToUpper().Contains("E6640A"))
            {
                m_model = InstrumentModel.EXM;
                // The license list is one string, and every check below is a substring search in
                // it.
                xSA.Write("SYST:LIC:EXT:LIST?");
                m_licenses = xSA.Read();
                // 9077B (WLAN),9081B (BT),9064B (Zigbee), N7617C-S2D (LTE)
                // N7699A (LTE), N7619C-TDD (5G NR)
                // D/H = Dynamic installation and allocation
                if (m_licenses.Contains("V9077B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("Y9077"))
                {
                    m_wlanIsLicensed = true;
                    Output.Log("Information", "", "License WLAN", "Enabled");
                    // Only the highest matching MIMO option is taken; with none present,
                    // m_wlanMaxMimoLicensed keeps its prior value.
                    if (m_licenses.Contains("E6640A-M44") )
                    {
                        m_wlanMaxMimoLicensed = 4;
                    }
                    else if (m_licenses.Contains("E6640A-M33"))
                    {
                        m_wlanMaxMimoLicensed = 3;
                    }
                    else if (m_licenses.Contains("E6640A-M22"))
                    {
                        m_wlanMaxMimoLicensed = 2;
                    }
                    // Firmware 1463 or later sets three demod flags, and 1932 or later also sets
                    // multi-burst detection; 1443 to 1462 sets only the power flag, and lower
                    // versions leave all four unchanged.
                    if (g_fwVersion >= 1463)
                    {
                        m_wlanDemodHasPower = true;
                        m_wlanDemodHasMimoEnhancements = true;
                        m_wlanDemodHasMimoSmask = true;
                        if (g_fwVersion >= 1932)
                        {
                            m_wlanMIMOMultiBurstDetection = true;
                        }
                    }
                    else if (g_fwVersion > 1442)
                    {
                        m_wlanDemodHasPower = true;
                    }
                }

                if (m_licenses.Contains("V9081B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("Y9081"))
                {
                    m_bluetoothIsLicensed = true;
                    Output.Log("Information", "", "License BT", "Enabled");
                }
                if (m_licenses.Contains("V9064B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("Y9064"))
                {
                    m_zigbeeIsLicensed = true;
                    Output.Log("Information", "", "License Zigbee", "Enabled");
                }

                xSA.Write("SYST:MOD:IND?");
                m_moduleIndex = int.Parse(xSA.Read());
                // The suffix adds one to the reported index, so a reply of 0 gives "_TRX1".
                m_destFilenameSuffix = "_TRX" + (m_moduleIndex + 1).ToString();

                ConnectToOtherTRXs();

                return;
            }
            // E7515B is matched before the plain E7515 check below, so it gets no firmware parse
            // in this method, the "_TRX" suffix and a call to ConnectToOtherTRXs.
            if (model.ToUpper().Contains("E7515B"))
            {
                m_model = InstrumentModel.UXM;
                xSA.Write("SYST:LIC:EXT:LIST?");
                m_licenses = xSA.Read();

                xSA.Write("SYST:MOD:IND?");
                m_moduleIndex = int.Parse(xSA.Read());
                m_destFilenameSuffix = "_TRX" + (m_moduleIndex + 1).ToString();

                ConnectToOtherTRXs();
                return;
            }

            if (model.ToUpper().Contains("N903") || model.ToUpper().Contains("N904")
                || model.ToUpper().Contains("N902") || model.ToUpper().Contains("N901"))
            {
                m_model = InstrumentModel.PXA;

                // This branch sends no license query; the substring checks run on whatever
                // m_licenses already holds.
                if (m_licenses.Contains("V9077B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("Y9077"))
                {
                    m_wlanIsLicensed = true;
                    Output.Log("Information", "", "License WLAN", "Enabled");
                }
                if (m_licenses.Contains("V9081B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("Y9081"))
                {
                    m_bluetoothIsLicensed = true;
                    Output.Log("Information", "", "License BT", "Enabled");
                }
                if (m_licenses.Contains("V9064B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("Y9064"))
                {
                    m_zigbeeIsLicensed = true;
                    Output.Log("Information", "", "License Zigbee", "Enabled");
                }

                m_wlanDemodHasPower = true;

                // The module index is fixed at 0 here instead of being read from the instrument.
                m_moduleIndex = 0;
                // With two connection strings, MXG is passed along with this model to
                // ConnectToOtherTRXs.
                if (isSASGConfig)
                {
                    InstrumentModel[] models = new InstrumentModel[] { m_model, InstrumentModel.MXG };
                    ConnectToOtherTRXs(models);
                }
                else
                {
                    InstrumentModel[] models = new InstrumentModel[] { m_model };
                    ConnectToOtherTRXs(models);
                }
                return;
            }

            // An N5182 or N5172 identity sets m_model to PXA and the WLAN flags without any
            // license query; the list passed on always includes MXG.
            if (model.ToUpper().Contains("N5182") || model.ToUpper().Contains("N5172"))
            {
                m_model = InstrumentModel.PXA;

                m_wlanIsLicensed = true;
                m_wlanDemodHasPower = true;


                m_moduleIndex = 0;
                if (isSASGConfig)
                {
                    InstrumentModel[] models = new InstrumentModel[] { InstrumentModel.PXA, InstrumentModel.MXG };
                    ConnectToOtherTRXs(models);
                }
                else
                {
                    InstrumentModel[] models = new InstrumentModel[] { InstrumentModel.MXG };
                    ConnectToOtherTRXs(models);
                }
                return;
            }

            if (model.ToUpper().Contains("M942"))
            {
                // This cleanup also strips "M", and the MIMO limit and demod flags are set
                // regardless of firmware; only multi-burst detection depends on version 1932 or
                // later.
                m_model = InstrumentModel.VXT;
                
                fw = fw.Replace("E", "");
                fw = fw.Replace("A", "");
                fw = fw.Replace(".", "");
                fw = fw.Replace("\n", "");
                fw = fw.Replace("_", ".");
                fw = fw.Replace("R", "");
                fw = fw.Replace("P", "");
                fw = fw.Replace("M", "");

                g_fwVersion = (int)double.Parse(fw, CultureInfo.InvariantCulture);

                xSA.Write("SYST:LIC:EXT:LIST?");
                m_licenses = xSA.Read();
                // 9077B (WLAN),9081B (BT),9064B (Zigbee), N7617C-S2D (LTE)
                // N7699A (LTE), N7619C-TDD (5G NR)
                // D/H = Dynamic installation and allocation
                m_wlanMaxMimoLicensed = 4;
                m_wlanDemodHasPower = true;
                m_wlanDemodHasMimoEnhancements = true;
                m_wlanDemodHasMimoSmask = true;
                // Unlike the EXM checks, the third alternative matches the bare number, so any
                // entry containing "9077" (and "9081" or "9064" below) enables the feature.
                if (m_licenses.Contains("V9077B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("9077"))
                {
                    m_wlanIsLicensed = true;
                    Output.Log("Information", "", "License WLAN", "Enabled");
                }

                if (m_licenses.Contains("V9081B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("9081"))
                {
                    m_bluetoothIsLicensed = true;
                    Output.Log("Information", "", "License BT", "Enabled");
                }
                if (m_licenses.Contains("V9064B") || m_licenses.Contains("N7699A-D24") || m_licenses.Contains("9064"))
                {
                    m_zigbeeIsLicensed = true;
                    Output.Log("Information", "", "License Zigbee", "Enabled");
                }

                if (g_fwVersion >= 1932)
                {
                    m_wlanMIMOMultiBurstDetection = true;
                }

                xSA.Write("SYST:MOD:IND?");
                m_moduleIndex = int.Parse(xSA.Read());
                // The suffix uses "_VXT", and other modules are reached through ConnectToOtherVXTs
                // instead of ConnectToOtherTRXs.
                m_destFilenameSuffix = "_VXT" + (m_moduleIndex + 1).ToString();

                ConnectToOtherVXTs(m_model);

                return;
            }
            // Reached only for E7515 identities without "E7515B"; this cleanup also strips "T",
            // and the path reads licenses and module index but connects to no other modules.
            if (model.ToUpper().Contains("E7515"))
            {
                m_model = InstrumentModel.UXM;
                fw = fw.Replace("E", "");
                fw = fw.Replace("A", "");
                fw = fw.Replace(".", "");
                fw = fw.Replace("\n", "");
                fw = fw.Replace("_", ".");
                fw = fw.Replace("R", "");
                fw = fw.Replace("P", "");
                fw = fw.Replace("M", "");
                fw = fw.Replace("T", "");

                g_fwVersion = (int)double.Parse(fw, CultureInfo.InvariantCulture);

                xSA.Write("SYST:LIC:EXT:LIST?");
                m_licenses = xSA.Read();

                xSA.Write("SYST:MOD:IND?");
                m_moduleIndex = int.Parse(xSA.Read());
                m_destFilenameSuffix = "_UXM" + (m_moduleIndex + 1).ToString();

                return;
            }

            // Any identity matching none of the branches is treated as EXTA, with firmware,
            // licenses and module index left as they were.
            m_model = InstrumentModel.EXTA;
            return;
        }

        public override void SessionClose()
        {
            // Only delegates to the base class; nothing that SessionOpen set up is released here.
            base.SessionClose();
        }

        public override void RegisterCommandHistoryCallback(CommandHistoryDelegate historyCallback)
        {
            // Stores the callback in _GetHistory, replacing any earlier one; this method does not
            // invoke it.
            _GetHistory = historyCallback;
        }
    }
}
