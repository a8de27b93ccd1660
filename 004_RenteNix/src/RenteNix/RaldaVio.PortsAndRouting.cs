/*
 * Maps DUT ports to instrument modules and pushes the matching SCPI settings to each module.
 * Waveform names are translated between two name tables, and a waveform is loaded only when the
 * instrument catalog lacks it. Port numbers become port names for each instrument model. Further
 * helpers derive timing limits from the list-segment arrays and from the filter type, and
 * instrument addresses are expanded from visaList into master and slave entries of m_exmInsts by
 * rewriting the address digit. The WLAN routing methods rebuild the port-to-module maps and the
 * RouteMask that WlanSetActivePortMask checks later masks against, while RFPortConfigurationSource
 * and CorrectionTableSwitch walk the active mask to configure each module's output ports and
 * correction sets.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using Agilent.Interceptor.Framework;
using System.IO;
using System.Reflection;
#endregion

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Finds the first index at which wfm equals an entry of QCWaveformNames and returns the
        /// AgilentWaveformNames entry at that same index. For example, a match at index 2 returns
        /// AgilentWaveformNames[2]. It returns an empty string when there is no match.
        /// </summary>
        string LookupWaveformName(string wfm)
        {
            int quintWave = -1;
            bool bFound = false;
            
            for (int i = 0; i < QCWaveformNames.Length; i++)
            {
                if (wfm == QCWaveformNames[i])
                {
                    bFound = true;
                    quintWave = i;
                    break;
                }
            }
            // The length check covers name tables of unequal size: a match at an index past the
            // end of AgilentWaveformNames also yields an empty string rather than an out-of-range
            // access.
            if ((bFound) && (quintWave < AgilentWaveformNames.Length))
            {
                return AgilentWaveformNames[quintWave];
            }
            return "";
        }

        /// <summary>
        /// Reads the instrument's ARB catalog and issues a load from the D:\NVARB folder only when
        /// the translated name is not already listed, so repeated calls with the same waveform cost
        /// one catalog query each.
        /// </summary>
        void LoadWaveform(string wfm)
        {
            //1. get the catalog from instrument
            xSA.Write("SOUR:RAD:ARB:CAT?");
            // The catalog reply is split on commas into one string per entry.
            string[] buffList = (string[])xSA.ReadList(20000,
                VisaDevicePipeline.AsciiType.Autodetect,
                ",");

            // Catalog entries come back quoted and may have a leading space after each comma. Both
            // are stripped so that Contains can compare them with the bare name from
            // LookupWaveformName.
            for (int i = 0; i < buffList.Length; i++)
            {
                buffList[i] = buffList[i].Replace("\"", "");
                buffList[i] = buffList[i].TrimStart(new char[] { ' ' });
            }
            //2. check if the waveform name appears in the catalog
            string aglName = LookupWaveformName(wfm);
            // An exact, case-sensitive match on the cleaned entry counts as already present.
            if (!buffList.Contains(aglName))
            {
                //3. if not present upload it to Agilent Standard Locations
                xSA.Write("SOUR:RAD:ARB:LOAD " + "\"D:\\NVARB\\" + aglName + "\"");
                // *OPC? followed by Read blocks until the load has finished and consumes the
                // reply, so it is not left waiting for the next read.
                xSA.Write("*OPC?");
                xSA.Read();
            }

        }


        /* Base case port index = 1 (RFIO1), returns corresponding x-instrument port name */
        private string getPortName(int portIndex, bool source=false)
        {
            // Stays empty for any model not tested below, and for an EXM whose master module is
            // neither FullDuplex nor HalfDuplex.
            string ret = "";
            // For these three models the direction flag is ignored. Ports 1 to 7 map to RFIO1 to
            // RFIO7, and any other value, including 0 or a negative number, gives RFIO0.
            if ((m_model == InstrumentModel.VSG) || (m_model == InstrumentModel.EXTC) || (m_model == InstrumentModel.UXM))
            {                
                if (portIndex == 1)
                {
                    ret = "RFIO1";
                }
                else if (portIndex == 2)
                {
                    ret = "RFIO2";
                }
                else if (portIndex == 3)
                {
                    ret = "RFIO3";
                }
                else if (portIndex == 4)
                {
                    ret = "RFIO4";
                }
                else if (portIndex == 5)
                {
                    ret = "RFIO5";
                }
                else if (portIndex == 6)
                {
                    ret = "RFIO6";
                }
                else if (portIndex == 7)
                {
                    ret = "RFIO7";
                }
                else
                {
                    ret = "RFIO0";
                }
            }
            else if (m_model == InstrumentModel.VXT)
            {
                // For VXT the direction swaps the first two ports. As an analyzer port, 1 is RFIN
                // and 2 is RFO, and as a source port, 1 is RFO and 2 is RFIN. Ports 3 and 4 both
                // name RFHD, and any other index falls back to the direction's port-1 name.
                if (!source)
                {
                    if (portIndex == 1)
                    {
                        ret = "RFIN";
                    }
                    else if (portIndex == 2)
                    {
                        ret = "RFO";
                    }
                    else if (portIndex == 3)
                    {
                        ret = "RFHD";
                    }
                    else if (portIndex == 4)
                    {
                        ret = "RFHD";
                    }
                    else
                    {
                        ret = "RFIN";
                    }
                }
                else
                {
                    if (portIndex == 1)
                    {
                        ret = "RFO";
                    }
                    else if (portIndex == 2)
                    {
                        ret = "RFIN";
                    }
                    else if (portIndex == 3)
                    {
                        ret = "RFHD";
                    }
                    else if (portIndex == 4)
                    {
                        ret = "RFHD";
                    }
                    else
                    {
                        ret = "RFO";
                    }
                }
            }
            else if (m_model == InstrumentModel.EXM)
            {
                // For EXM the name depends on the master module's type, not on the module that
                // will receive the command. Ports 1 to 4 map to RFIO1 to RFIO4, and any other
                // index maps to RFIO1. The two HalfDuplex branches currently give identical names.
                if (m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex)
                {
                    if (portIndex == 1)
                    {
                        ret = "RFIO1";
                    }
                    else if (portIndex == 2)
                    {
                        ret = "RFIO2";
                    }
                    else if (portIndex == 3)
                    {
                        ret = "RFIO3";
                    }
                    else if (portIndex == 4)
                    {
                        ret = "RFIO4";
                    }
                    else
                    {
                        ret = "RFIO1";
                    }
                }
                else if (m_exmInsts.MasterInst.ModuleType == EXMModuleType.HalfDuplex)
                {
                    if (!source)
                    {
                        if (portIndex == 1)
                        {
                            ret = "RFIO1";
                        }
                        else if (portIndex == 2)
                        {
                            ret = "RFIO2";
                        }
                        else if (portIndex == 3)
                        {
                            ret = "RFIO3";
                        }
                        else if (portIndex == 4)
                        {
                            ret = "RFIO4";
                        }
                        else
                        {
                            ret = "RFIO1";
                        }
                    }
                    else
                    {
                        if (portIndex == 1)
                        {
                            ret = "RFIO1";
                        }
                        else if (portIndex == 2)
                        {
                            ret = "RFIO2";
                        }
                        else if (portIndex == 3)
                        {
                            ret = "RFIO3";
                        }
                        else if (portIndex == 4)
                        {
                            ret = "RFIO4";
                        }
                        else
                        {
                            ret = "RFIO1";
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Follows the VXT analyzer-direction mapping of getPortName, but has no fallback: an index
        /// outside 1 to 4 returns an empty string.
        /// </summary>
        private string getPortNameVXT(int portIndex)
        {
            string ret = "";
            if (portIndex == 1)
            {
                ret = "RFIN";
            }
            else if (portIndex == 2)
            {
                ret = "RFO";
            }
            else if (portIndex == 3)
            {
                ret = "RFHD";
            }
            else if (portIndex == 4)
            {
                ret = "RFHD";
            }

            return ret;
        }
        /// <summary>
        /// Returns 2 to the power portIndex, so bit number portIndex is set: port 1 gives 2, port 3
        /// gives 8, and port 0 gives 1.
        /// </summary>
        private int getPortBitmap(int portIndex)
        {
            return (int)(Math.Pow(2, portIndex));
        }


        /// <summary>
        /// Returns the smallest idle time in seconds between consecutive measurement intervals.
        /// Each gap is the tail left in the previous segment (segment duration minus offset minus
        /// measurement duration) plus the next interval's offset. With fewer than two segments it
        /// returns the 1e9 starting value unchanged.
        /// </summary>
        double GetMinBlueBarGap()
        {
            double minGap = 1e9;
            double segmentDuration = 0;
            double measOffset = 0;
            double measDuration = 0;
            double tmpStart = 0.0;
            double tmpStop = 0.0;
            double BlueBarGap = 0;
            
            if (listSegmentCount >= 2)
            {
                // numElements becomes the longer of the duration and offset arrays, and sets how
                // many intervals the loop walks.
                int numElements = listMeasDuration.Length;
                if (listMeasOffset.Length > numElements)
                {
                    numElements = listMeasOffset.Length;
                }
                if (listMeasDuration.Length > numElements)
                {
                    numElements = listMeasDuration.Length;
                }
                // With one shared offset and duration, each gap is offset + (segment - offset -
                // duration), so the offset cancels. For example, a 10 ms segment with a 6 ms
                // interval gives 4 ms.
                if (numElements == 1) // Single Meas Intervals assumed
                {
                    minGap = listSegmentDuration[0] - listMeasDuration[0];
                }
                else // Multiple Meas Intervals
                {
                    // Runs once per list element, so the gap before the last interval is included.
                    for (int i = 0; i < numElements; i++)
                    {
                        // An array shorter than listSegmentCount is treated as one value shared by
                        // every segment, so its first element is reused. Otherwise element i
                        // belongs to segment i.
                        if ((listSegmentDuration.Length >= 0) && (listSegmentDuration.Length < listSegmentCount))
                        {
                            segmentDuration = listSegmentDuration[0];
                        }
                        else
                        {
                            segmentDuration = listSegmentDuration[i];
                        }

                        if ((listMeasOffset.Length >= 0) && (listMeasOffset.Length < listSegmentCount))
                        {
                            measOffset = listMeasOffset[0];
                        }
                        else
                        {
                            measOffset = listMeasOffset[i];
                        }

                        if ((listMeasDuration.Length >= 0) && (listMeasDuration.Length < listSegmentCount))
                        {
                            measDuration = listMeasDuration[0];
                        }                        
                        else
                        {
                            measDuration = listMeasDuration[i];
                        }


                        // Worked case: with segments of 10 ms, offsets of 2 ms and durations of 6
                        // ms, the tail of segment 0 is 2 ms, so the gap before interval 1 is 2 + 2
                        // = 4 ms.
                        tmpStart = measOffset;
                        // The first interval has no preceding tail, so it only sets tmpStop for
                        // the next pass.
                        if (i > 0)
                        {
                            BlueBarGap = tmpStart + tmpStop;
                            if (BlueBarGap < minGap)
                            {
                                minGap = BlueBarGap; // in seconds
                            }
                        }
                        // Kept for the next iteration, where it is added to that interval's
                        // offset.
                        tmpStop = segmentDuration - measOffset - measDuration;
                    }
                }
            }
            return minGap;
        }


        /* 8 types */
        double getMinTransitionTimeMs(bool bFreqChange)
        {
            // The table holds milliseconds, and the result is divided by 1000, so callers receive
            // seconds. For example, WCDMA with a frequency change reads TTData[1,2] = 500 and
            // returns 0.5. Unknown filter types also return 0.5.
            double ret = 500.0;
            int nIndex = 0;
            // Only columns 1 and 2 are read here: column 2 when the frequency changes, column 1
            // otherwise.
            if (bFreqChange)
            {
                nIndex =2;
            }
            else
                nIndex = 1;

            //cdma, wcdma, 30KHz, 1.08MHz,3 MHz, 5 MHz
            double[,] TTData= {{342.65, 870,    870, 444.27,  689.27,  159.22, 500},
                               {128.51, 350,    500, 242.75,  500,  159.22, 500},
                               {128.51, 300,    500,  242.75, 500,  159.22, 500},
                               {1500,  1500,  1500, 1500,  1500,  1500, 1500},
                               {865,  865,  865, 865,  865,  865, 865},
                               {128.51, 350,  500, 242.75,  500,  159.22, 500},
                               {128.51, 350,  500, 242.75,  500,  159.22, 500},
                               {342.65,730,    512, 444.27,  689.27,  159.22, 500}
            };

            // The filter name is upper-cased first, so the match ignores case. Several bandpass
            // widths share one row, and both Gaussian cases read row 7.
            switch (filterType.ToUpper())
            {
                case "CDMA":
                    ret = TTData[0,nIndex];
                    break;
                case "WCDMA":
                    ret = TTData[1, nIndex];
                    break;
                case "BANDPASS_30KHZ":
                    ret = TTData[3, nIndex];  
                    break;
                case "BANDPASS_1_08MHZ":
                case "BANDPASS_1_40MHZ":
                    ret = TTData[4, nIndex];
                    break;
                case "BANDPASS_2_70MHZ":
                case "BANDPASS_3MHZ":
                    ret = TTData[5, nIndex];
                    break;
                case "BANDPASS_4_5MHZ":
                case "BANDPASS_5MHZ":
                case "BANDPASS_9MHZ":
                case "BANDPASS_13_5MHZ":
                case "BANDPASS_15MHZ":
                case "BANDPASS_18MHZ":
                case "BANDPASS_20MHZ":
                case "BANDPASS_38MHZ":
                case "BANDPASS_40MHZ":
                    ret = TTData[6, nIndex];
                    break;
                case "BANDPASS_10MHZ":
                    ret = TTData[2, nIndex];
                    break;
                case "GAUSSIAN_100KHZ":
                    ret = TTData[7, nIndex];
                    break;
                case "GAUSSIAN_500KHZ":
                    ret = TTData[7, nIndex];
                    break;
                default:
                    ret = 500;
                    break;
            }

            return ret / 1000.0;
        }


        /// <summary>
        /// Returns true as soon as any element differs from the first under the type's default
        /// equality. Empty and single-element arrays return false. For doubles the comparison is
        /// exact, so values that differ only in their last digits count as a change.
        /// </summary>
        bool CheckForFreqChange<T>(T[] freqs)
        {
            if (freqs.Length > 1)
            {
                T val = freqs[0];
                for (int i = 1; i < freqs.Length; ++i)
                {
                    var temp = freqs[i];
                    if (!EqualityComparer<T>.Default.Equals(temp, val))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies four bytes, starting at offset in inBytes, into outBytes[0] to outBytes[3] in the
        /// same order. outBytes needs at least four elements, and inBytes needs at least offset +
        /// 4.
        /// </summary>
        public void ReOrderBytes(byte[] inBytes, int offset, ref byte[] outBytes)
        {
            int i = 0;
            outBytes[i++] = inBytes[offset];
            outBytes[i++] = inBytes[offset + 1];
            outBytes[i++] = inBytes[offset + 2];
            outBytes[i++] = inBytes[offset + 3];
        }

        /// <summary>
        /// Any assignment also clears bIsArbSourceChanged. The routing and mask methods below set
        /// this property to false, so every call to them clears both flags.
        /// </summary>
        private bool bTrigArmedOnLastCommand
        {
            get
            {
                return _bTrigArmedOnLastCommand;
            }
            set
            {
                _bTrigArmedOnLastCommand = value;
                bIsArbSourceChanged = false;
            }
        }

        /// <summary>
        /// Builds m_exmInsts from visaList. The first address, if its instrument digit is 0 to 3,
        /// becomes the master at that digit, and the remaining digits up to 3 are connected as
        /// slaves by rewriting that one character. The total stays within m_numTrxMaxLimit.
        /// Example: first digit 1 with a limit of 4 gives master 1 and slaves 2 and 3. A second
        /// address then starts at digit 0 and adds only slave 0 before the limit is reached.
        /// </summary>
        private void ConnectToOtherTRXs()
        {
            int countExmInstrAdded = 0; //track number of instruments added

            for (int i = 0; i < visaList.Count; i++)
            {
                string address = visaList[i];
                // because visaList[0] is set to the first trx we skip the first trx, hence we are safe with the parameter.
                int indx = IndexOfInstNum(address.ToLower());
                // Addresses without a recognised instrument digit are skipped entirely.
                if (indx > 0)
                {
                    int masterTrx = -1;
                    char num = address[indx];
                    
                    
                    // Only the first address can create the master. For later addresses masterTrx
                    // stays -1, so the slave loop below starts at digit 0.
                    if (i == 0 && '0' <= num && num <= '3' && countExmInstrAdded < m_numTrxMaxLimit)
                    {
                        //this is the case when it is a fresh TRX, so we need to add it
                        masterTrx = (int) (num - '0');
                        InstIo inst = new CInstIoXsa(xSA, masterTrx, i, instrument);
                        m_exmInsts.AssignMasterInst(masterTrx, inst);
                        countExmInstrAdded++;
                    }
                    
                    StringBuilder slaveSb = new StringBuilder(address);
                    // The slaves keep the address text and differ only in the digit at indx. The
                    // cap is checked for each slave, so a full count stops further connections.
                    for (int j = masterTrx+1; j <= 3; j++) //the masterTrx index is one less than the first trx
                    {
                        if (countExmInstrAdded < m_numTrxMaxLimit )
                        {
                            slaveSb[indx] = j.ToString()[0];
                            m_exmInsts.ConnectSlave(slaveSb.ToString(), i, j);
                            countExmInstrAdded++;  
                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        /// this function can be called for TRXs having heterogenous instruments
        /// i.e. the VISA list could have PXA,MXG and Models of EXM
        /// </summary>
        /// <param name="instrModels"></param>
        private void ConnectToOtherTRXs(InstrumentModel[] instrModels)
        {
            
            // Same expansion as the other overload, but without the instrument-count cap, and with
            // the model of each visaList entry taken from instrModels[i]. instrModels therefore
            // needs at least as many entries as visaList.
            for (int i = 0; i < visaList.Count; i++)
            {
                string address = visaList[i];
                // because visaList[0] is set to the first trx we skip the first trx, hence we are safe with the parameter.
                int indx = IndexOfInstNum(address.ToLower());
                if (indx > 0)
                {
                    int masterTrx = -1;
                    char num = address[indx];
                    StringBuilder slaveSb = new StringBuilder(address);

                    if (i == 0 && '0' <= num && num <= '3')
                    {
                        //this is the case when it is a fresh TRX, so we need to add it
                        masterTrx = (int)(num - '0');
                        // The master wraps xSA when it is set and xSG otherwise.
                        InstIo inst = null;
                        if(xSA != null)
                            inst = new CInstIoXsa(xSA, masterTrx, i, instrument);
                        else if(xSG != null)
                            inst = new CInstIoXsa(xSG, masterTrx, i, instrument);
                        m_exmInsts.AssignMasterInst(masterTrx, inst);
                        // A lone MXG address also gets a slave at digit 0 of its own address with
                        // index 0, which the other branches below do not add for the first entry.
                        if (visaList.Count == 1 && instrModels.Length == 1 && instrModels[0] == InstrumentModel.MXG)
                        {
                            slaveSb[indx] = (0.ToString())[0];
                            m_exmInsts.ConnectSlave(slaveSb.ToString(), i, 0, instrModels[i]);
                        }
                    }

                    // EXM entries expand to digits masterTrx+1 through 3. For a later entry
                    // masterTrx is -1, so that covers digits 0 to 3. A first entry with digit 0
                    // gives slaves 1, 2 and 3.
                    if (instrModels[i] == InstrumentModel.EXM)
                    {
                        for (int j = masterTrx + 1; j <= 3; j++) //the masterTrx index is one less than the first trx
                        {
                            slaveSb[indx] = j.ToString()[0];
                            m_exmInsts.ConnectSlave(slaveSb.ToString(), i, j, instrModels[i]);
                        }
                    }
                    else if(i != 0)
                    {
                        // this is the case when the connected instruments are PXA/MXG.
                        slaveSb[indx]  = (0.ToString())[0];
                        m_exmInsts.ConnectSlave(slaveSb.ToString(), i, 0, instrModels[i]);
                    }
                }
            }
        }

        /// <summary>
        /// VXT variant of the expansion. The master is marked as a VXTHD module, and every slave is
        /// connected with the given model, under the same m_numTrxMaxLimit cap.
        /// </summary>
        private void ConnectToOtherVXTs(InstrumentModel model)
        {
            int countExmInstrAdded = 0; //track number of instruments added

            for (int i = 0; i < visaList.Count; i++)
            {
                string address = visaList[i];
                // because visaList[0] is set to the first trx we skip the first trx, hence we are safe with the parameter.
                int indx = IndexOfInstNum(address.ToLower());
                if (indx > 0)
                {
                    int masterTrx = -1;
                    char num = address[indx];


                    if (i == 0 && '0' <= num && num <= '3' && countExmInstrAdded < m_numTrxMaxLimit)
                    {
                        //this is the case when it is a fresh TRX, so we need to add it
                        masterTrx = (int)(num - '0');
                        InstIo inst = new CInstIoXsa(xSA, masterTrx, i, instrument);
                        m_exmInsts.AssignMasterInst(masterTrx, inst);
                        inst.ModuleType = EXMModuleType.VXTHD;
                        countExmInstrAdded++;
                    }

                    StringBuilder slaveSb = new StringBuilder(address);

                    // The first address gets the three digits after its master: master 0 gives
                    // slaves 1, 2 and 3. A later address has masterTrx of -1, so it gets digits 0
                    // to 3. Digits above 9 would be cut to their first character by ToString()[0].
                    if (i == 0)
                    {
                        for (int j = masterTrx + 1; j <= masterTrx + 3; j++) //the masterTrx index is one less than the first trx
                        {
                            if (countExmInstrAdded < m_numTrxMaxLimit)
                            {
                                slaveSb[indx] = j.ToString()[0];
                                m_exmInsts.ConnectSlave(slaveSb.ToString(), i, j, model);
                                countExmInstrAdded++;
                            }
                        }
                    }
                    else
                    {
                        for (int j = masterTrx + 1; j <= masterTrx + 4; j++) //the masterTrx index is one less than the first trx
                        {
                            if (countExmInstrAdded < m_numTrxMaxLimit)
                            {
                                slaveSb[indx] = j.ToString()[0];
                                m_exmInsts.ConnectSlave(slaveSb.ToString(), i, j, model);
                                countExmInstrAdded++;
                            }
                        }
                    }
                }
            }
            
        }
        

        /// <summary>
        /// Expects a lower-cased address. The digit sits just before a trailing ::instr, or three
        /// characters before a trailing ::socket. It returns that position only when the character
        /// there is 0 to 3, and -1 otherwise, including for other suffixes.
        /// </summary>
        private int IndexOfInstNum(string visa_address)
        {
            int ret = -1;
            int indx = -1;

            if (visa_address.EndsWith("::instr"))
            {
                indx = visa_address.Length - 8;
            }
            else if (visa_address.EndsWith("::socket"))
            {
                indx = visa_address.Length - 11;
            }
            if (indx > 0 && ('0' <= visa_address[indx] && visa_address[indx] <= '3'))
            {
                ret = indx;
            }
            return ret;
        }


        /// <summary>
        /// Rebuilds the DUT-port-to-module routing from scratch. On an unlicensed call it returns
        /// before clearing anything, so the old routing stays in place. wlan_ports is a WlanPorts,
        /// BtPorts or ZigbeePorts: they have the same members but no common type.
        /// </summary>
        void WlanRouteDefinePort(int dut_port_mask, string[] inst_paths, bool is_source, dynamic wlan_ports, string scpi_command)
        {
            // Runs before the licence check, so even a rejected call clears the trigger-armed and
            // ARB-changed flags.
            this.bTrigArmedOnLastCommand = false;
            if (!m_wlanIsLicensed)
            {
                m_wlanScpiErrors.PushError(-300, scpi_command + "- WLAN not licensed");
                return;
            }
            // Clear the previous definition
            wlan_ports.RouteMask = 0;
            wlan_ports.SetActiveMask(0);

            // Each instrument loses only the configured flag for this call's direction, so a
            // module routed for the other direction keeps that role.
            foreach (InstIo inst in wlan_ports.ActiveInsts)
            {
                if (is_source)
                {
                    inst.IsSourceConfigured = false;
                }
                else
                {
                    inst.IsAnalyzerConfigured = false;
                }
            }

            wlan_ports.m_DutportModuleMap.Clear();
            wlan_ports.m_ModuleDutportMap.Clear();

            List<int> routedModules = new List<int>();
            int paths_index = 0;
            // Bit k-1 of dut_port_mask stands for DUT port k, for up to 32 ports. inst_paths is
            // consumed in order, one entry per set bit, so it needs as many entries as there are
            // set bits. Mask 0b101, for example, routes port 1 with inst_paths[0] and port 3 with
            // inst_paths[1].
            for (int user_index = 1, bitmask = 1; user_index <= 32; ++user_index, bitmask <<= 1)
            {
                if ((dut_port_mask & bitmask) != 0)
                {
                    // Each bit is module
                    string path = inst_paths[paths_index].Trim();
                    int trx = -1;
                    int port = -1;
                    // A path that fails to parse leaves its port unmapped, but paths_index still
                    // advances below so later ports keep their own paths.
                    if (this.WlanModuleRouteIndexToModuleIndexAndRfio(path, scpi_command, out trx, out port))
                    {

                        InstIo module = m_exmInsts.Inst(trx);
                        // Push defs to instrument
                        if (is_source)
                        {
                            module.IsSourceConfigured = true;
                            module.SourcePort = port;
                        }
                        else
                        {
                            module.IsAnalyzerConfigured = true;
                            module.AnalyzerPort = port;
                        }

                        // A module serving several DUT ports is added once per port. The
                        // duplicates do not change the master chosen below.
                        routedModules.Add(trx);

                        module.Write("*CLS");

                        wlan_ports.m_DutportModuleMap[user_index] = new ModuleInfo(module, port);
                        // PXA and MXG modules get no ConnectRfio call here. The VXT variant always
                        // makes it.
                        if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
                        {
                            wlan_ports.m_DutportModuleMap[user_index].ConnectRfio(is_source);
                        }
                        // Builds the reverse map, from module index to every DUT port routed to
                        // it, in ascending port order.
                        if (wlan_ports.m_ModuleDutportMap.ContainsKey(trx))
                        {
                            wlan_ports.m_ModuleDutportMap[trx].Add(user_index);
                        }
                        else
                        {
                            wlan_ports.m_ModuleDutportMap[trx] = new List<int>() { user_index };
                        }
                    }
                    ++paths_index;
                }
            }

            if (routedModules.Count > 0)
            {
                routedModules.Sort();
                // the lowest routed module with an even index becomes the master
                int masterPos = routedModules.FindIndex(m => m % 2 == 0);
                if (masterPos >= 0)
                {
                    if (is_source)
                    {
                        m_exmInsts.AssignMasterSourceInst(routedModules[masterPos]);
                    }
                    else
                    {
                        m_exmInsts.AssignMasterAnalyzerInst(routedModules[masterPos]);
                    }
                }
            }

            // The stored route mask is the full requested mask, including any port whose path
            // failed to parse.
            wlan_ports.RouteMask = dut_port_mask;
            wlan_ports.SetActiveMask(dut_port_mask); // Enables all as MODE INST command does not issue a mask select
        }

        /// <summary>
        /// Same steps as WlanRouteDefinePort, with three differences: routedModules holds each
        /// module once, each module gets a device clear before *CLS, and ConnectRfio runs for every
        /// model.
        /// </summary>
        void WlanRouteDefinePort_VXT(int dut_port_mask, string[] inst_paths, bool is_source, WlanPorts wlan_ports, string scpi_command)
        {
            bTrigArmedOnLastCommand = false;
            if (!m_wlanIsLicensed)
            {
                m_wlanScpiErrors.PushError(-300, scpi_command + "- WLAN not licensed");
                return;
            }
            wlan_ports.RouteMask = 0;
            wlan_ports.SetActiveMask(0);
            foreach (InstIo inst in wlan_ports.ActiveInsts)
            {
                if (is_source)
                {
                    inst.IsSourceConfigured = false;
                }
                else
                {
                    inst.IsAnalyzerConfigured = false;
                }
            }
            wlan_ports.m_DutportModuleMap.Clear();
            wlan_ports.m_ModuleDutportMap.Clear();

            List<int> routedModules = new List<int>();
            int paths_index = 0;
            for (int user_index = 1, bitmask = 1; user_index <= 32; ++user_index, bitmask <<= 1)
            {
                if ((dut_port_mask & bitmask) != 0)
                {
                    // Each bit is module
                    string path = inst_paths[paths_index].Trim();
                    int trx = -1;
                    int port = -1;
                    if (this.WlanModuleRouteIndexToModuleIndexAndRfio(path, scpi_command, out trx, out port))
                    {


                        InstIo module = m_exmInsts.Inst(trx);
                        // Push defs to instrument
                        if (is_source)
                        {
                            module.IsSourceConfigured = true;
                            module.SourcePort = port;
                        }
                        else
                        {
                            module.IsAnalyzerConfigured = true;
                            module.AnalyzerPort = port;
                        }

                        if (!routedModules.Contains(trx))
                        {
                            routedModules.Add(trx);
                        }
                        module.DeviceClear();
                        module.Write("*CLS");

                        wlan_ports.m_DutportModuleMap[user_index] = new ModuleInfo(module, port);
                        wlan_ports.m_DutportModuleMap[user_index].ConnectRfio(is_source);
                        if (wlan_ports.m_ModuleDutportMap.ContainsKey(trx))
                        {
                            wlan_ports.m_ModuleDutportMap[trx].Add(user_index);
                        }
                        else
                        {
                            wlan_ports.m_ModuleDutportMap[trx] = new List<int>() { user_index };
                        }
                    }
                    ++paths_index;
                }
            }

            if (routedModules.Count > 0)
            {
                routedModules.Sort();
                // the lowest routed module with an even index becomes the master
                int masterPos = routedModules.FindIndex(m => m % 2 == 0);
                if (masterPos >= 0)
                {
                    if (is_source)
                    {
                        m_exmInsts.AssignMasterSourceInst(routedModules[masterPos]);
                    }
                    else
                    {
                        m_exmInsts.AssignMasterAnalyzerInst(routedModules[masterPos]);
                    }
                }
            }

            wlan_ports.RouteMask = dut_port_mask;
            wlan_ports.SetActiveMask(dut_port_mask); // Enables all as MODE INST command does not issue a mask select
        }

        /// <summary>
        /// Accepts a new active mask only when IsMaskSubsetOrEqual passes it against the RouteMask
        /// from the last route definition. Otherwise it returns false and leaves the active mask
        /// unchanged. The trigger flag reset happens in both cases.
        /// </summary>
        bool WlanSetActivePortMask(int dut_port_mask, dynamic wlan_ports, string scpi_command)
        {
            this.bTrigArmedOnLastCommand = false;
            if (!IsMaskSubsetOrEqual(wlan_ports.RouteMask, dut_port_mask, scpi_command)) // Need for null cases
            {
                return false;
            }
            wlan_ports.SetActiveMask(dut_port_mask);
            return true;
        }

        /// <summary>
        /// For each active instrument of the sense ports at dut_index, switches the instrument mode
        /// only when the reported mode differs. The comparison is an exact, case-sensitive string
        /// match, so new_mode must be in the instrument's reply form for the write to be skipped.
        /// *OPC? waits for the switch, and the reply of the final INST:SEL? is discarded.
        /// </summary>
        void WlanSetMode(int dut_index, string new_mode)
        {
            string old_mode;
            foreach (InstIo inst in m_wlanSensePorts[dut_index].ActiveInsts)
            {
                old_mode = inst.Query("INST:SEL?");
                if (old_mode != new_mode)
                {
                    inst.Write("INST:SEL " + new_mode);
                    inst.Query("*OPC?");
                    inst.Query("INST:SEL?");
                }
            }
        }


        /// <summary>
        /// Same compare-then-switch sequence for the single module trx, sent through m_exmInsts.
        /// </summary>
        void WlanSetMode(int dut_index, int trx, string new_mode)
        {
            string old_mode;
            old_mode = m_exmInsts.Query(trx, "INST:SEL?");
            if (old_mode != new_mode)
            {
                m_exmInsts.Write(trx, "INST:SEL " + new_mode);
                m_exmInsts.Query(trx, "*OPC?");
                m_exmInsts.Query(trx, "INST:SEL?");
            }
        }

        /// <summary>
        /// Sets the frequency, FEC, power-mask and sweep-count change flags and the forced sync
        /// stop, and clears the waveform change flag.
        /// </summary>
        void resetTestSpeedFlag()
        {
            b_freqchangeFlag = true;
            b_fecChangeFlag = true;
            b_pmaskChangeFlag = true;
            b_sweepCountChangeFlag = true;
            b_wfmChangeFlag = false;
            b_forceSyncStop = true;
        }

        /* Send RFIO or HD port */
        void RFPortConfigurationSource(int initIndex)
        {
            /* Do source ports */
            foreach (InstIo module in m_wlanSourcePorts[initIndex].ActiveInsts)
            {
                // If this is the Full Duplex TMTTest, we select the RFIO output port.
                if (module.ModuleType == EXMModuleType.FullDuplex && module.IsSourceConfigured)
                {
                    // Walks the active mask one bit per DUT port, starting at port 1. The loop
                    // ends once no set bits remain, so high unset bits cost nothing.
                    int dut_port = 1;
                    int mask = Convert.ToInt32(m_wlanSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        // Ports routed to another module are skipped, and the shift still advances
                        // so dut_port keeps matching the bit being tested.
                        int module_index = m_wlanSourcePorts[initIndex].DutPortToModuleNum(dut_port) + 1;
                        if (module_index != module.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dut_port;
                            continue;
                        }
                        if ((mask & 1) != 0)
                        {
                            int port = m_wlanSourcePorts[initIndex].DutPortToRfioNum(dut_port);
                            // The port name comes from getPortName, which resolves by m_model and
                            // the master's module type, not by this module. Port numbers outside 1
                            // to 4 send nothing.
                            if (port == 1 || port == 2 || port == 3 || port == 4)
                            {
                                // Send "Path Configuration" SCPI commands.
                                module.Write("FEED:RF:PORT:OUTP " + getPortName(port, true));
                            }
                        }
                        mask >>= 1;
                        ++dut_port;
                    }
                }
                // If this is a Half Duplex TMTTest, we send the SCPI commands to Feed the DUT.
                else if (module.ModuleType == EXMModuleType.HalfDuplex && module.IsSourceConfigured)
                {
                    int dut_port = 1;
                    int mask = Convert.ToInt32(m_wlanSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int module_index = m_wlanSourcePorts[initIndex].DutPortToModuleNum(dut_port) + 1;
                        if (module_index != module.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dut_port;
                            continue;
                        }
                        if ((mask & 1) != 0)
                        {
                            // On a HalfDuplex module, ports 3 and 4 first set the RF feed output
                            // to RFO, then choose the port through the HDUP output command. Ports
                            // 1 and 2 use the feed output alone, and other numbers send nothing.
                            int port = m_wlanSourcePorts[initIndex].DutPortToRfioNum(dut_port);
                            // If this is a High Power Module we configure the selected port.
                            if (port == 3 || port == 4)
                            {
                                // Send "Path Configuration" SCPI commands.
                                module.Write("FEED:RF:PORT:OUTP RFO");
                                module.Write("HDUP:PORT:OUTP " + getPortName(port, true));
                            }
                            // If this is Low Power Module we configure the selected port.
                            else if (port == 1 || port == 2)
                            {
                                // Send "Path Configuration" SCPI commands.
                                module.Write("FEED:RF:PORT:OUTP " + getPortName(port, true));
                            }
                        }
                        mask >>= 1;
                        ++dut_port;
                    }
                }
                else if (module.ModuleType == EXMModuleType.VXTHD)
                {
                    int dut_port = 1;
                    int mask = Convert.ToInt32(m_wlanSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int module_index = m_wlanSourcePorts[initIndex].DutPortToModuleNum(dut_port) + 1;
                        if (module_index != module.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dut_port;
                            continue;
                        }
                        if ((mask & 1) != 0)
                        {
                            // On a VXTHD module, ports 3 and 4 set the feed to RFIN and the output
                            // to RFHD. Every other port number, including out-of-range ones, sends
                            // RFO as the output.
                            int port = m_wlanSourcePorts[initIndex].DutPortToRfioNum(dut_port);
                            // If this is a High Power Module we configure the selected port.
                            if (port == 3 || port == 4)
                            {
                                // Send "Path Configuration" SCPI commands.
                                module.Write("FEED:RF:PORT RFIN");
                                module.Write("FEED:RF:PORT:OUTP RFHD");
                            }
                            else
                            {
                                module.Write("FEED:RF:PORT:OUTP RFO");
                            }
                        }
                        mask >>= 1;
                        ++dut_port;
                    }
                }
            }
        }

        /// <summary>
        /// For each active DUT port, switches on the one correction set that
        /// FindCorrectionTableIndex picks for that port and switches off every other set listed for
        /// its module. When two active ports share a module, the later port's pass runs last and
        /// its choice stays on.
        /// </summary>
        void CorrectionTableSwitch(int initIndex, CorrDirection dir)
        {
            if (dir == CorrDirection.SOURCE)
            {
                /* Do source ports */
                int dut_port = 1;
                int mask = Convert.ToInt32(m_wlanSourcePorts[initIndex].ActiveMask);
                while (mask > 0)
                {
                    // module_index is one greater than DutPortToModuleNum. It selects both the
                    // correction-table entry in wlanCorrectTablesForFW and the m_exmInsts target
                    // of the writes.
                    int module_index = m_wlanSourcePorts[initIndex].DutPortToModuleNum(dut_port) + 1;

                    if ((mask & 1) != 0)
                    {
                            int port = m_wlanSourcePorts[initIndex].DutPortToRfioNum(dut_port);
                            int best_corr = wlanCorrectTablesForFW[module_index].FindCorrectionTableIndex(initIndex, dut_port, port, CorrDirection.SOURCE);

                            foreach (int corr in wlanCorrectTablesForFW[module_index].correctionTableForSource)
                            {
                                // Set numbers above m_wlamMaxMimoChannels use the
                                // complex-correction commands when the master is a VXTHD,
                                // FullDuplex or HalfDuplex module, g_fwVersion is above 2100 and
                                // m_wlancomplexcorrection is non-zero. Each such set is selected
                                // by its offset, then switched on or off. Example: with 4
                                // channels, set 6 sends CCOR:CSET:SEL 2.
                                if (corr > m_wlamMaxMimoChannels)
                                {
                                    if ((((m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD) && (g_fwVersion > 2100)) ||
                                         ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex) && (g_fwVersion > 2100))||
                                         (m_exmInsts.MasterInst.ModuleType == EXMModuleType.HalfDuplex) && (g_fwVersion > 2100)) &&
                                         (m_wlancomplexcorrection != 0))
                                    {
                                        int selectIndex = corr - m_wlamMaxMimoChannels;
                                        String strIndex = selectIndex.ToString();
                                        m_exmInsts.Write(module_index, "CCOR:CSET:SEL " + strIndex);
                                        if (corr == best_corr)
                                        {
                                            m_exmInsts.Write(module_index, "CCOR:CSET ON");
                                        }
                                        else
                                        {
                                            m_exmInsts.Write(module_index, "CCOR:CSET OFF"); 
                                        }
                                        continue;
                                    }
                                }
                                // Reached for set numbers up to the channel count, and for higher
                                // numbers when the complex-correction condition fails. The set
                                // number is appended directly, as in CORR:CSET3 ON.
                                if (corr == best_corr) // If we found the corrections
                                {
                                    m_exmInsts.Write(module_index, "CORR:CSET" + corr + " ON");
                                }
                                else
                                {
                                    m_exmInsts.Write(module_index, "CORR:CSET" + corr + " OFF");
                                }
                            }
                        
                    }
                    mask >>= 1;
                    ++dut_port;
                }
            }
            else
            {

                /* Do Analysis ports */
                int dut_port = 1;
                // The sense direction repeats the source steps using the sense ports' active mask
                // and the module's correctionTableForSense list.
                int mask = Convert.ToInt32(m_wlanSensePorts[initIndex].ActiveMask);
                while (mask > 0)
                {
                    int module_index = m_wlanSensePorts[initIndex].DutPortToModuleNum(dut_port) + 1;

                    if ((mask & 1) != 0)
                    {
                            int port = m_wlanSensePorts[initIndex].DutPortToRfioNum(dut_port);
                            int best_corr = wlanCorrectTablesForFW[module_index].FindCorrectionTableIndex(initIndex, dut_port, port, CorrDirection.SENSE);

                            foreach (int corr in wlanCorrectTablesForFW[module_index].correctionTableForSense)
                            {
                                // Same split as the source branch: set numbers above the channel
                                // count use the CCOR commands under the same firmware, module-type
                                // and complex-correction condition, and all others use CORR:CSET
                                // with the set number appended.
                                if (corr > m_wlamMaxMimoChannels)
                                {
                                    if ((((m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD) && (g_fwVersion > 2100)) || 
                                        ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex) && (g_fwVersion > 2100))|| 
                                        (m_exmInsts.MasterInst.ModuleType == EXMModuleType.HalfDuplex)&&(g_fwVersion > 2100)) &&
                                        (m_wlancomplexcorrection != 0))
                                    {
                                        int selectIndex = corr - m_wlamMaxMimoChannels;
                                        String strIndex = selectIndex.ToString();
                                        m_exmInsts.Write(module_index, "CCOR:CSET:SEL " + strIndex);
                                        if (corr == best_corr)
                                        {
                                            m_exmInsts.Write(module_index, "CCOR:CSET ON");
                                        }
                                        else
                                        {
                                            m_exmInsts.Write(module_index, "CCOR:CSET OFF"); 
                                        }
                                        continue;
                                    }
                                }
                                if (corr == best_corr) // If we found the corrections
                                {
                                    m_exmInsts.Write(module_index, "CORR:CSET" + corr + " ON");
                                }
                                else
                                {
                                    m_exmInsts.Write(module_index, "CORR:CSET" + corr + " OFF");
                                }
                            }
                        
                    }
                    mask >>= 1;
                    ++dut_port;
                }
            }
        }
    };
};
