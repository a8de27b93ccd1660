/*
 * Turns intercepted remote commands, each bound to a handler by an Intercept pattern, into
 * settings stored on this partial class or into writes to the connected instruments. Port routing
 * parses a channel list and writes output-port commands to the instrument module each port belongs
 * to. The terminal catalog queries build comma-separated replies whose first field is a count,
 * followed by per-port entries. Sense setters scale incoming values by freqUnitsMultiplier or
 * timeUnitsMultiplier and store them. initPower builds a one-acquisition sequence from the stored
 * center frequency, reference level, dwell time and sample count, loads it and arms the trigger;
 * fetchPower must come after it, because it reads results from that same sequence. Most handlers
 * clear bTrigArmedOnLastCommand on entry.
 */
using System;
using System.Collections.Generic;

using Agilent.Interceptor.Framework;
using System.Linq;
using Platform.Ext;



// Translates Agilent wlam requests to analyzer flavor

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        //******************************************
        //       SOURce
        //********************    ROUTe:PORT  
        [Intercept("QCOM:SOURce:ROUTe:PORT:CLOSe")]
        public void SourceRoutePortClose(string fullText)
        {
            // Cleared before any parsing, so the flag ends up false even for the EXTC model or a
            // malformed channel list.
            this.bTrigArmedOnLastCommand = false;
            // Collects one-based port numbers; each one maps to instrument index (port-1)/4 and to
            // a sub-port from 1 to 4 within that instrument.
            List<int> lqport = new List<int>();

            try
            {
                // Only the channel-list form containing '@' is parsed; without it, port 1 is used.
                if (fullText.Contains("@"))
                {
                    // Expects a list such as '(@1,5)': with '(' at position p and ')' at p+5, n is
                    // 5, and Substring(p+2, 3) yields '1,5', skipping the '(@' and dropping the
                    // ')'.
                    int x1 = fullText.IndexOf("(");
                    int n = fullText.IndexOf(")") - x1;
                    string pstr = fullText.Substring(x1 + 2, n - 2);
                    System.Console.WriteLine(pstr);
                    var ax = pstr.Split(',');
                    foreach (string ps in ax)
                    {
                        // A non-numeric entry throws into the catch below; ports parsed before it
                        // stay in the list, and port 1 is appended after them.
                        lqport.Add(Int32.Parse(ps));
                    }
                }
                else
                {
                    lqport.Add(1);
                }
            }
            catch
            {
                // Any failure while parsing, including a missing ')', falls back to port 1 instead
                // of rejecting the command.
                lqport.Add(1);
            }

            // For EXTC the handler returns only after parsing, so no routing write reaches any
            // instrument for that model.
            if (m_model == InstrumentModel.EXTC)
            {
                // not used in extc
                return;
            }

            foreach (int qport in lqport)
            {
                // Ports whose instrument index is not reported present are skipped without error.
                if (m_exmInsts.IsPresent((qport - 1) / 4))
                {
                    // Example: port 6 gives index (6-1)/4 = 1 and sub-port 6 - 4 = 2; port 4 gives
                    // index 0 and sub-port 4.
                    int subPort = qport - ((qport - 1) / 4) * 4;
                    InstIo currentInstrument = m_exmInsts.Inst((qport - 1) / 4);
                    // VXTHD modules send sub-ports 3 and 4 through a separate HDUP output, so both
                    // the RF feed and the HDUP port are written for them; other sub-ports and
                    // other module types set only the RF feed port.
                    if (currentInstrument.ModuleType == EXMModuleType.VXTHD)
                    {
                        if ((subPort == 3) || (subPort == 4)) // also change HDUP port for vxt
                        {
                            // The RF feed is pointed at RFOut first, and then the HDUP port
                            // selects the sub-port.
                            currentInstrument.Write(":FEED:RF:PORT:OUTP RFOut");
                            currentInstrument.Write("HDUP:PORT:OUTP " + getPortName(subPort, false));
                        }
                        else
                        {
                            currentInstrument.Write("FEED:RF:PORT:OUTP " + getPortName(subPort, false));
                        }
                    }
                    else
                    {
                        currentInstrument.Write("FEED:RF:PORT:OUTP " + getPortName(subPort, false));
                    }
                    // Holds the sub-port of the last present instrument written; when several
                    // ports are listed, only the final one remains.
                    m_TalvavanPort = subPort;
                }
            }
        }

        //******************                     ROUTe:TERMinals
        [Intercept("QCOM:ROUTe:TERMinals:CATalog:RF:LABel?")]
        public string WlanCatalogRFLabel()
        {
            // Replies take the form of a count followed by one quoted label per port; the PXA and
            // MXG models report a fixed pair.
            if ((m_model == InstrumentModel.PXA) || (m_model == InstrumentModel.MXG))
            {
                return "2,'PXA-N9030X RF Input', 'MXG-N5182X RF Output'";
            }
            if (m_model == InstrumentModel.EXM)
            {
                // The leading count is four per instrument from InstCount, while labels come only
                // from indices below m_wlamMaxMimoChannels that IsPresent reports.
                string retMsg = (m_exmInsts.InstCount * 4).ToString();
                string sname = "E6640A";
                for (int i = 0; i < m_wlamMaxMimoChannels; i++)
                {
                    if (m_exmInsts.IsPresent(i))
                    {
                        // Example: index 0 yields four labels, the model string followed by 'TRX1
                        // RFIO1' through 'TRX1 RFIO4'.
                        string sloc = "TRX" + (i + 1).ToString();
                        for (int j = 0; j < 4; j++)
                        {
                            retMsg = retMsg + ",'" + sname + " " + sloc + " RFIO" + (j + 1).ToString() + "'";
                        }
                    }
                }
                return retMsg;
            }
            if (m_model == InstrumentModel.UXM) // UXM
            {
                string retMsg = (m_exmInsts.InstCount * 4).ToString();
                string sname = "E7515B";
                for (int i = 0; i < m_wlamMaxMimoChannels; i++)
                {
                    if (m_exmInsts.IsPresent(i))
                    {
                        string sloc = "TRX" + (i + 1).ToString();
                        // UXM emits four labels per instrument, matching the leading count.
                        for (int j = 0; j < 4; j++)
                        {
                            retMsg = retMsg + ",'" + sname + " " + sloc + " RFIO" + (j + 1).ToString() + "'";
                        }
                    }
                }
                return retMsg;
            }
            if (m_model == InstrumentModel.VXT)
            {
                string retMsg = (m_exmInsts.InstCount * 4).ToString();
                string sname = "VXT-M9421A";
                for (int i = 0; i < m_wlamMaxMimoChannels; i++)
                {
                    if (m_exmInsts.IsPresent(i))
                    {
                        string sslot = "SLOT";
                        // The instrument index picks a slot by index % 4 and a chassis by index /
                        // 4 + 1; for example, index 5 gives SLOT6 in Chassis2.
                        if ((i % 4) == 0)
                        {
                            sslot = "SLOT2";
                        }
                        else if ((i % 4) == 1)
                        {
                            sslot = "SLOT6";
                        }
                        else if ((i % 4) == 2)
                        {
                            sslot = "SLOT11";
                        }
                        else if ((i % 4) == 3)
                        {
                            sslot = "SLOT15";
                        }
                        string schassis = "Chassis" + ((i / 4) + 1).ToString();
                        // Each instrument gets four labels: RF Input for j = 0, RF Output for j =
                        // 1, and 'RFIO HD' for j = 2 and 3.
                        for (int j = 0; j < 4; j++)
                        {
                            if (j == 0)
                            {
                                retMsg = retMsg + ",'" + sname + " " + schassis + " " + sslot + " RF Input'";
                            }
                            else if (j == 1)
                            {
                                retMsg = retMsg + ",'" + sname + " " + schassis + " " + sslot + " RF Output'";
                            }
                            else
                            {
                                retMsg = retMsg + ",'" + sname + " " + schassis + " " + sslot + " RFIO HD'";
                            }
                        }
                    }
                }
                return retMsg;
            }
            // Any other model returns only the count, with no labels.
            return (m_exmInsts.InstCount * 4).ToString();
        }

        [Intercept("QCOM:ROUTe:TERMinals:CATalog:RF:SWLabel?")]
        public string WlanCatalogRFSWLabel()
        {
            // These are fixed lists regardless of how many instruments are present: EXTC reports
            // eight labels numbered from 0, EXM four numbered from 1, and every other model two
            // RFIO entries plus RFIn and RFOut.
            if (m_model == InstrumentModel.EXTC)
            {
                return "8,'RFIO0','RFIO1','RFIO2','RFIO3','RFIO4','RFIO5','RFIO6','RFIO7'";
            }
            if (m_model == InstrumentModel.EXM)
            {
                return "4,'RFIO1','RFIO2','RFIO3','RFIO4'";
            }
            return "4,'RFIO1','RFIO2','RFIn','RFOut'";
        }
        
        [Intercept("QCOM:ROUTe:TERMinals:CATalog:RF:DIRection?")]
        public string WlanCatalogRFDirection()
        {
            // The count is computed before the model checks; every branch except PXA/MXG returns
            // it as the first field, and a model not listed returns it alone.
            string retMsg = (m_exmInsts.InstCount * 4).ToString();
            if ((m_model == InstrumentModel.PXA) || (m_model == InstrumentModel.MXG))
            {
                return "2,'ANALYZER', 'GENERATOR'";
            }
            if (m_model == InstrumentModel.EXM)
            {
                for (int i = 0; i < m_wlamMaxMimoChannels; i++)
                {
                    if (m_exmInsts.IsPresent(i))
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            // Every EXM port is reported as BOTH, four entries per present
                            // instrument.
                            retMsg = retMsg + ",'BOTH'";
                        }
                    }
                }
                return retMsg;
            }
            // VXT entries line up with its labels: RF Input is ANALYZER, RF Output is GENERATOR,
            // and the two HD ports are BOTH.
            if (m_model == InstrumentModel.VXT) 
            {
                for (int i = 0; i < m_wlamMaxMimoChannels; i++)
                {
                    if (m_exmInsts.IsPresent(i))
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            if (j == 0)
                            {
                                retMsg = retMsg + ",'ANALYZER'";
                            }
                            else if (j == 1)
                            {
                                retMsg = retMsg + ",'GENERATOR'";
                            }
                            else
                            {
                                retMsg = retMsg + ",'BOTH'";
                            }
                        }
                    }
                }
                return retMsg;
            }

            if (m_model == InstrumentModel.UXM)
            {
                for (int i = 0; i < m_wlamMaxMimoChannels; i++)
                {
                    if (m_exmInsts.IsPresent(i))
                    {
                        // UXM is listed with four directions per instrument here, matching its
                        // label list.
                        for (int j = 0; j < 4; j++)
                        {
                            // Only positions 1 and 3 of the four carry a direction; positions 0
                            // and 2 are reported as NONE.
                            if (j == 1)
                            {
                                retMsg = retMsg + ",'ANALYZER'";
                            }
                            else if (j == 3)
                            {
                                retMsg = retMsg + ",'GENERATOR'";
                            }
                            else
                            {
                                retMsg = retMsg + ",'NONE'";
                            }
                        }
                    }
                }
                return retMsg;
            }

            return retMsg;
        }

        [Intercept("QCOM:ROUTe:TERMinals:CATalog:RF:TECHnology?")]
        public string WlanCatalogRFTechnology()
        {

            // Builds one space-separated technology list from m_licenses, then repeats it as the
            // entry for every port.
            string retMsg = (m_exmInsts.InstCount * 4).ToString();
            string sp = "";

            // Each technology is added if the upper-cased m_licenses contains any of its tokens.
            // The first token is tested in all eight conditions, so it alone adds every name. The
            // order of the checks fixes the order of names in the reply.
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9072B")) || (m_licenses.ToUpper().Contains("N9072")))
            {
                sp = sp + "CDMA ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9073B")) || (m_licenses.ToUpper().Contains("N9073")))
            {
                sp = sp + "WCDM ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9071B")) || (m_licenses.ToUpper().Contains("N9071")))
            {
                sp = sp + "GSM ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9080B")) || (m_licenses.ToUpper().Contains("V9082B")) || (m_licenses.ToUpper().Contains("N9080")) || (m_licenses.ToUpper().Contains("N9082")))
            {
                sp = sp + "LTE ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9079B")) || (m_licenses.ToUpper().Contains("N9079")))
            {
                sp = sp + "TDSC ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9077B")) || (m_licenses.ToUpper().Contains("Y9077B"))  || (m_licenses.ToUpper().Contains("N9077")))
            {
                sp = sp + "WLAN ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9081B")) || (m_licenses.ToUpper().Contains("N9081")))
            {
                sp = sp + "BT ";
            }
            if ((m_licenses.ToUpper().Contains("N7699A-D24")) || (m_licenses.ToUpper().Contains("V9063B")) || (m_licenses.ToUpper().Contains("N9063")))
            {
                sp = sp + "FM ";
            }

            // Removes the trailing space left by the last name appended; with no matching license,
            // sp stays empty and every entry is ''.
            sp = sp.TrimEnd();
            for (int i = 0; i < m_wlamMaxMimoChannels; i++)
            {
                if (m_exmInsts.IsPresent(i))
                {
                    for (int j = 0; j < 4; j++)
                    {
                        // Four identical entries per present instrument, in the same order as the
                        // label list.
                        retMsg = retMsg + ",'" + sp + "'";
                    }
                }
            }
            // For PXA/MXG, the per-port list built above is replaced by exactly two entries made
            // from the same string.
            if ((m_model == InstrumentModel.PXA) || (m_model == InstrumentModel.MXG))
            {
                retMsg = "2,'" + sp + "','" + sp + "'";
            }

            return retMsg;
        }


        // ***********************************
        // SENSe
        //        FREQuency:CENTer?
        //        RLEVel?
        //        DWELL
        //        SWEep:COUNt
        [Intercept("QCOM:SENSe:FREQuency[:CENTer]")]
        public void freqCenter(double freq)
        {
            this.bTrigArmedOnLastCommand = false;
            // With MHz units, a value above 100000 is taken as already being in Hz; for example,
            // 2412 becomes 2.412e9, while 2.412e9 is stored unchanged.
            if ((freqUnitsMultiplier == 1e6) && (freq > 100000))
            {
                centerFreq = freq * 1.0; 
            }
            else
            {
                centerFreq = freq * freqUnitsMultiplier;
            }
            // Marks the single center frequency as current; ListSegmentFrequencyCenter clears this
            // flag when a per-segment list is set.
            this.bUseIntantaneousFreq = true;
        }

        [Intercept("QCOM:SENSe:FREQuency[:CENTer]?")]
        public double freqCenter()
        {
            this.bTrigArmedOnLastCommand = false;

            // Returns the value in the caller's units; for example, 2.412e9 with a 1e6 multiplier
            // reads back as 2412.
            return centerFreq / freqUnitsMultiplier;
        }

        [Intercept("QCOM:SENSe:POWer:REFerence[:LEVel]")]
        [Intercept("QCOM:SENSe:RLEVel")]
        public void referenceLevel(double level)
        {
            this.bTrigArmedOnLastCommand = false;
            // Stored as given, with no unit scaling; initPower adds
            // m_simplepowermeasureleveloffset only for the acquisition.
            refLevel = level;
        }

        [Intercept("QCOM:SENSe:POWer:REFerence[:LEVel]?")]
        [Intercept("QCOM:SENSe:RLEVel?")]
        public double referenceLevel()
        {
            this.bTrigArmedOnLastCommand = false;
            return refLevel;
        }

        [Intercept("QCOM:SENSe:RLEVl")]
        public void referenceLevl(double level)
        {
            // This alternate spelling delegates to the main handler, which is what clears the
            // trigger flag.
            referenceLevel(level);
        }

        [Intercept("QCOM:SENSe:RLEVl?")]
        public double referenceLevl()
        {
            return referenceLevel();
        }

        [Intercept("QCOM:SENSe:POWer:REFerence[:LEVel]:MAXimum?")]
        public double referenceLevelMax()
        {
            this.bTrigArmedOnLastCommand = false;
            // A fixed maximum, independent of model or instrument state.
            return 100;
        }


        [Intercept("QCOM:SENSe:BANDwidth")]
        [Intercept("QCOM:SENSe:BWIDth")]
        public void BandWidth(double bw)
        {
            this.bTrigArmedOnLastCommand = false;
            // Stored in scaled form and written to the instrument at once, unlike frequency and
            // level, which are only stored here; ListMaxduration also reads this value.
            bandWidth = bw * freqUnitsMultiplier;
            xSA.Write("LSEQ:BTXP:DIF:BAND " + bandWidth.ToString());
        }

        [Intercept("QCOM:SENSe:BWIDth?")]
        [Intercept("QCOM:SENSe:BANDwidth?")]
        public double BandWidth()
        {
            this.bTrigArmedOnLastCommand = false;
            return bandWidth / freqUnitsMultiplier;
        }

        [Intercept("QCOM:TDScdma:SENSe:FILTer:TYPE")]
        [Intercept("QCOM:CDMA:SENSe:FILTer:TYPE")]
        [Intercept("QCOM:WCDMa:SENSe:FILTer:TYPE")]
        [Intercept("QCOM:SENSe:FILTer:TYPE")]
        public void FilterType(string filter)
        {
            this.bTrigArmedOnLastCommand = false;
            filter = filter.Replace("\'", "");  // remove single quotes
            // Matching is case-insensitive against the name with quotes removed; a name that
            // matches no branch leaves both the instrument and filterType unchanged.
            if (filter.ToUpper() == "CDMA")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 2e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BAND 1.23e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:ALPH 0.1");
                // The stored name is what the query returns; for some presets its case differs
                // from the input, as with 'BANDPASS_30kHz' and 'TDScdma'.
                filterType = "CDMA";
                return;
            }
            // The bandpass presets acquire 1.6 times the filter bandwidth; for example, 30e3 gives
            // 48e3 and 20e6 gives 32e6. This preset writes the BIQData settings, while the other
            // bandpass presets write BTXP.
            if (filter.ToUpper() == "BANDPASS_30KHZ")
            {
                xSA.Write("LSEQ:BIQData:DIF:BAND 48e3");
                xSA.Write("LSEQ:BIQData:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BIQData:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BIQData:DIF:FILT:BWID 30e3");
                filterType = "BANDPASS_30kHz";
                return;
            }

            if (filter.ToUpper() == "BANDPASS_1_08MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 1.728e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 1.08e6");
                filterType = "BANDPASS_1_08MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_2_70MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 4.32e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 2.70e6");
                filterType = "BANDPASS_2_70MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_1_40MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 2.24e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 1.40e6");
                filterType = "BANDPASS_1_40MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_3MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 4.8e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 3e6");
                filterType = "BANDPASS_3MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_4_5MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 7.2e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 4.5e6");
                filterType = "BANDPASS_4_5MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_5MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 8e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 5e6");
                filterType = "BANDPASS_5MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_9MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 14.4e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 9e6");
                filterType = "BANDPASS_9MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_10MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 16e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 10e6");
                filterType = "BANDPASS_10MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_13_50MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 21.6e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 13.5e6");
                filterType = "BANDPASS_13_50MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_15MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 24e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 15e6");
                filterType = "BANDPASS_15MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_18MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 28.8e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 18e6");
                filterType = "BANDPASS_18MHz";
                return;
            }

            if (filter.ToUpper() == "BANDPASS_20MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 32e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 20e6");
                filterType = "BANDPASS_20MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_38MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 60.8e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 38e6");
                filterType = "BANDPASS_38MHz";
                return;
            }
            if (filter.ToUpper() == "BANDPASS_40MHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 64e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE SNYQ");
                xSA.Write("LSEQ:BTXP:DIF:ALPH 0.1");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BWID 40e6");
                filterType = "BANDPASS_40MHz";
                return;
            }

            if (filter.ToUpper() == "GAUSSIAN_100KHZ")
            {
                // Both Gaussian presets acquire 4 MHz. The 100 kHz preset sends a 100e3 filter
                // bandwidth.
                xSA.Write("LSEQ:BTXP:DIF:BAND 4e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE GAUS");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BAND 100e3");
                xSA.Write("LSEQ:BTXP:DIF:FILT:ALPH 0.1");
                filterType = "GAUSSIAN_100KHZ";
                return;
            }
            if (filter.ToUpper() == "GAUSSIAN_500KHZ")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 4e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE GAUS");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BAND 500e3");
                xSA.Write("LSEQ:BTXP:DIF:FILT:ALPH 0.1");
                filterType = "GAUSSIAN_500KHZ";
                return;
            }
            // The RRC presets share a 12.288e6 acquisition bandwidth and a 0.22 roll-off, and
            // differ only in filter bandwidth: 3.84e6 here and 1.28e6 for TD-SCDMA.
            if (filter.ToUpper() == "WCDMA")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 12.288e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE RRC");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BAND 3.84e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:ALPH 0.22");
                filterType = "WCDMA";
                return;
            }
            if (filter.ToUpper() == "TD-SCDMA")
            {
                xSA.Write("LSEQ:BTXP:DIF:BAND 12.288e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:TYPE RRC");
                xSA.Write("LSEQ:BTXP:DIF:FILT:BAND 1.28e6");
                xSA.Write("LSEQ:BTXP:DIF:FILT:ALPH 0.22");
                filterType = "TDScdma";
                return;
            }
        }

        [Intercept("QCOM:CDMA:SENSe:FILTer:TYPE?")]
        [Intercept("QCOM:SENSe:FILTer:TYPE?")]
        [Intercept("QCOM:WCDMa:SENSe:FILTer:TYPE?")]
        public string FilterType()
        {
            this.bTrigArmedOnLastCommand = false;
            // Returns whatever the last matching FilterType call stored.
            return filterType;
        }

        [Intercept("QCOM:SENSe:DWELl")]
        public void SenseDwell(double time)
        {
            this.bTrigArmedOnLastCommand = false;
            // Scaled by timeUnitsMultiplier before it is stored; initPower multiplies it by 1000
            // for the acquisition and analysis Duration, so 0.002 becomes 2.
            dwellTime = time * timeUnitsMultiplier;
        }

        [Intercept("QCOM:SENSe:DWELl?")]
        public double SenseDwell()
        {
            this.bTrigArmedOnLastCommand = false;
            return dwellTime / timeUnitsMultiplier;
        }

        [Intercept("QCOM:SENSe:SWEep:COUNt")]
        public void MeasSampleCount(int time)
        {
            this.bTrigArmedOnLastCommand = false;
            // Despite the parameter name, this is a count; initPower passes it as the
            // acquisition's AvgCount.
            measSampleCount = time;
        }

        [Intercept("QCOM:SENSe:SWEep:COUNt?")]
        public int MeasSampleCount()
        {
            this.bTrigArmedOnLastCommand = false;
            return measSampleCount;
        }

        [Intercept("QCOM:SENSe:POWer:INITiate")] // might return after idle
        [Intercept("QCOM:SENSe:POWer:EXECute")]
        [Intercept("QCOM:INIT:SENSe:POWer")]
        public void initPower()
        {
            this.bTrigArmedOnLastCommand = false;
            // Resets a static flag shared on ResultBase before the new sequence is built.
            Platform.Ext.ResultBase.resultTechTypeFlag = 0;

            String triggerType = "";
            // A nonzero m_simplepowetriggersetup overrides trigType: 1 selects video, 2 RF burst
            // and 3 immediate; any other nonzero value leaves the trigger type empty.
            if (m_simplepowetriggersetup != 0)
            {
                if (m_simplepowetriggersetup == 1)
                {
                    triggerType = "VIDeo";
                }
                if (m_simplepowetriggersetup == 2)
                {
                    triggerType = "RFBurst";
                }
                if (m_simplepowetriggersetup == 3)
                {
                    triggerType = "IMMediate";
                }
            }
            else
            {
                // Otherwise trigType picks the type: 'IF' maps to RFBurst on VXT and to video
                // elsewhere, the free-run spellings map to immediate, 'SOURCE_LM' maps to
                // internal, and anything else stays empty.
                if (trigType.ToUpper() == "IF")
                {
                    if (m_model == InstrumentModel.VXT)
                    {
                        triggerType = "RFBurst";
                    }
                    else
                    {
                        triggerType = "VIDeo";
                    }
                }
                if (trigType.ToUpper() == "FREE RUN" || trigType.ToUpper() == "FREE" || trigType.ToUpper() == "FREERUN")
                {
                    triggerType = "IMMediate";
                }
                if (trigType.ToUpper() == "SOURCE_LM")
                {
                    triggerType = "INTernal";
                }
            }


            // Clearing first leaves exactly one acquisition in seq, which fetchPower reads at
            // index 0.
            seq.Acquisitions.Clear();
            // FreqChan is the center frequency in MHz as text, so 2.412e9 gives '2412'; the
            // trigger level is -20 plus its offset.
            Acquisition acq = new Acquisition
            {
                Number = 1, // One measurement is all we need; Instrument loops itself for AvgCount times if asked to
                Duration = dwellTime * 1000,
                InputTriggerType = triggerType,
                AvgCount = measSampleCount,
                FreqChan = (centerFreq/1e6).ToString(),
                Power = refLevel +m_simplepowermeasureleveloffset,
                InputTriggerLevel = -20 + m_simplepowertriggerleveloffset
            };
            // A single analysis step with MeasurementBitmap 1, whose ResultTxPower fetchPower
            // reads; its Power is the plain reference level, without the offset added to the
            // acquisition.
            AnalysisStep analysisStep = new AnalysisStep(acq)
            {
                Number = 1,
                Power = refLevel,
                Duration = dwellTime * 1000,
                MeasurementBitmap = 1,
            };
            acq.AnalysisSteps.Add(analysisStep);
            seq.Acquisitions.Add(acq);

            xSA.Write("LSEQ:ASRL ON");
            xSA.Write("LSEQ:ASRL:ARUL EMAT");
            xSA.Write("LSEQ:ASRL:MSNR 8");
            xSA.Write("LSEQ:ASRL:PPM 0");
            xSA.Write("LSEQ:TIM:TRIG 4S");
            // When SEQ_STUDIO_DEBUG is 1, the trigger timer state is written as 0 instead of 1.
            if (SEQ_STUDIO_DEBUG == 1)
            {
                xSA.Write("LSEQ:TIM:TRIG:STAT 0"); // debug
            }
            else
            {
                xSA.Write("LSEQ:TIM:TRIG:STAT 1");
            }
            xSA.Write("SERV:TRIG:LSEQ:GMAS:TYP LOW");
            xSA.Write("SERV:TRIG:LSEQ:GMAS:TIM 0.2e-3");

            instrument.SequencerSettings.SourceSequencerEnabled = false; // disable it for WLAM

            String warningStr = "";
            // Load warnings are not fatal: they are pushed to m_wlanScpiErrors, and arming still
            // proceeds.
            instrument.LoadSequence(seq, ref warningStr, m_destFilenameSuffix);
            if (warningStr != "")
            {
                m_wlanScpiErrors.PushError(warningStr);
            }

            // Reset here so a load warning is not pushed a second time when arming reports
            // nothing.
            warningStr = "";
            instrument.ArmTrigger(ref warningStr, false, 5000, null);  // we don't want spectrum view, and initialize results
            if (warningStr != "")
            {
                m_wlanScpiErrors.PushError(warningStr);
            }

        }

        [Intercept("QCOM:FETCH:SENSe:POWer?")]  // might return after idle
        [Intercept("QCOM:SENSe:POWer:FETCH?")]  // might return after idle
        public string fetchPower()
        {
            this.bTrigArmedOnLastCommand = false;
            String message = "";
            double resultValue;
            message = "";
 
        
  
            instrument.GetListSequencerResults(seq, ref message, 5, false);  // list sequencer ok, wait 5 seconds for completion
            if (message != "")
            {
                m_wlanScpiErrors.PushError(message);
            }
            
            // Status is '1' if bit 0 is set in either the sequence summary or the acquisition
            // integrity; otherwise bit 1 gives '2', any other of the low ten bits gives '-1', and
            // none gives '0'. For example, summary 0 with integrity 6 yields '2'.
            bool integritySummaryGood = false;
            if ((seq.IntegritySummary & 1) > 0)
            {
                integritySummaryGood = true;
            }

            string returnStr = "";
            // Relies on initPower having placed an acquisition with one analysis step in seq.
            int measInt = seq.Acquisitions[0].Integrity;
            if (((measInt & 1) > 0) || (integritySummaryGood))
            {
                returnStr = returnStr + "1";
            }
            else if ((measInt & 2) > 0)
            {
                returnStr = returnStr + "2"; // power overload
            }
            else if ((measInt & 1023) > 0)
            {
                returnStr = returnStr + "-1"; // general error
            }
            else
            {
                returnStr = returnStr + "0"; // not done
            }

            returnStr = returnStr + ",";
                       
            // The power is appended whatever the status, so a '0' or '-1' reply still carries a
            // value, as in '1,-12.5'.
            resultValue = seq.Acquisitions[0].AnalysisSteps[0].GetSpecificResult<ResultTxPower>().Power;
            returnStr = returnStr + resultValue.ToString();


            return returnStr;
        }

        [Intercept("QCOM:SENSe:LIST:MAXDuration?")]
        public double ListMaxduration()
        {
            this.bTrigArmedOnLastCommand = false;
            // A fixed sample capacity divided by a sample rate of 1.25 times the bandwidth; for
            // example, bandWidth 20e6 gives 25e6 samples per second and about 10.74 before unit
            // scaling. A bandWidth of zero makes the double division non-finite.
            double samples = 2.68435456e8;
            double samplerate = bandWidth * 1.25;

            return samples/samplerate / timeUnitsMultiplier;
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:COUNT")]
        public void ListSegmentCount(int count)
        {
            this.bTrigArmedOnLastCommand = false;
            // Stored as given; nothing here compares it with the 1000 reported by
            // ListSegmentMaxcount.
            listSegmentCount = count;
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:COUNT?")]
        public int ListSegmentCount()
        {
            this.bTrigArmedOnLastCommand = false;
            return listSegmentCount;
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:MAXCount?")]
        public string ListSegmentMaxcount()
        {
            this.bTrigArmedOnLastCommand = false;
            // A fixed limit returned as text, independent of the stored segment count.
            return "1000";
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:DURation")]
        public void ListSegmentDuration(double[] values)
        {
            this.bTrigArmedOnLastCommand = false;
            // The caller's array is kept and scaled in place, so the stored field and the argument
            // are the same array.
            listSegmentDuration = values;
            for (int i = 0; i < listSegmentDuration.Length; i++)
            {
                listSegmentDuration[i] *= timeUnitsMultiplier;
            }
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:DURation?")]
        public string ListSegmentDuration()
        {
            this.bTrigArmedOnLastCommand = false;
            // Joins the already scaled values, so unlike SenseDwell this reply is not divided
            // back; with a 1e-3 multiplier, an input of 5 reads back as 0.005.
            return string.Join(",", listSegmentDuration);
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:FREQuency:CENTer")]
        public void ListSegmentFrequencyCenter(double[] values)
        {
            this.bTrigArmedOnLastCommand = false;
            // Uses the same in-place scaling as the durations, here by freqUnitsMultiplier;
            // clearing bUseIntantaneousFreq marks the list, not centerFreq, as current.
            listSegmentFrequencyCenter = values;
            for (int i = 0; i < listSegmentFrequencyCenter.Length; i++)
            {
                listSegmentFrequencyCenter[i] *= freqUnitsMultiplier;
            }
            this.bUseIntantaneousFreq = false;
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:RLEVl")]
        [Intercept("QCOM:SENSe:LIST:SEGMent:RLEVel")]
        public void ListSegmentRLevl(double[] values)
        {
            this.bTrigArmedOnLastCommand = false;
            // Levels are stored as given, with no unit scaling, and the query returns them
            // unchanged.
            listSegmentRLevl = values;
        }

        [Intercept("QCOM:SENSe:LIST:SEGMent:RLEVl?")]
        [Intercept("QCOM:SENSe:LIST:SEGMent:RLEVel?")]
        public string ListSegmentRLevl()
        {
            this.bTrigArmedOnLastCommand = false;
            return string.Join(",", listSegmentRLevl);
        }

        [Intercept("QCOM:SENSe:LIST:MOFFset")]
        public void ListMOffset(double[] values)
        {
            this.bTrigArmedOnLastCommand = false;
            // Offsets are scaled in place by timeUnitsMultiplier, like the segment durations, and
            // the query joins them in that scaled form.
            listMeasOffset = values;
            for (int i = 0; i < listMeasOffset.Length; i++)
            {
                listMeasOffset[i] *= timeUnitsMultiplier;
            }
        }

        [Intercept("QCOM:SENSe:LIST:MOFFset?")]
        public string ListMOffset()
        {
            this.bTrigArmedOnLastCommand = false;
            return string.Join(",", listMeasOffset);
        }
   }
}
