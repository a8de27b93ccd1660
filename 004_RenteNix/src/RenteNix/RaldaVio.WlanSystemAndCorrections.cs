using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;


using Agilent.Interceptor.Framework;

using Platform.Ext;

using System.Timers;
using System.Web.Script.Serialization;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        //storage of correction tables.   WLAN path loss tables are actually 
        //a vector of position/value pairs sent by a push from LabVIEW.
        //We translate these first into a WlanCorectTable, along with direction (source/sense), port, DUTport#
        //WLAN analyzers instead expect frequency/value paired 2-d array references.
        //So we will store internally a "trailing" table from the last WLAN table that was sent to us,
        //and for each command translate into analysis-ready CorrectionTable texts.
        //We will track and maintain list of "available" correctiontables, and increment each time we get a new one.
        //tables may be deleted/reused

        
        /**
         * @brief Queries state of QCOM WLAN measurements
         * 
         * Command Set: QCOM
         * Command: SYSTem:OPC?
         * Response: “1” if not measuring or measurement complete, “0” if still measuring
         * 
         * This command use query all instruments to check if still measuring, when all instruments are not measuring, return true.
         * 
         * @return “int” result
         */
        [InterceptAttribute("QCOM:WLAN:SYSTem:OPC?")]
        public int WlanOpc()
        {
            //
            // Check if any instrument has been mode switched, if yes, there are no instruments in the Instrument Repository,
            // return pending so that caller will re-query
            //
            if (bModeSwitchInProgress)
            {
                // Returning 0 makes the caller query again; no instrument is touched while a mode
                // switch is running.
                return 0;
            }

            //
            // Check if calibration is done
            //
            if (bAlignmentInProgress && m_model == InstrumentModel.EXM)
            {
                // For EXM when calibration is in progress and after ~256 seconds, it will mode pre-set EXM
                // As a result, the EXM instrument is removed from the instrument repository. For multiport
                // case, when we are checking if there is any instrument in the repository, there are none
                // as a result we end up having linkerrors.
                // Fix - when cal is in progress, we will just check the state of each instrument to ensure
                // that cal is not in progress
                bool alignDone = true;
                // During an EXM alignment only the alignment bit of each configured instrument is
                // polled, so the query does not depend on measurement state; bit 0 set on any
                // instrument means that instrument is still aligning.
                string[] resp = m_exmInsts.QueryConfigured("STAT:OPER:COND?");
                foreach (string state in resp)
                {
                    // int.Parse throws if an instrument returns non-numeric text, and the
                    // exception propagates to the caller.
                    int stat = int.Parse(state);
                    if ((stat & 0x01) > 0)
                    {
                        alignDone = false;
                        break;
                    }
                }

                // The alignment flag is cleared only when every configured instrument reports bit
                // 0 clear, so later calls fall through to the measurement checks.
                if (alignDone)
                {
                    bAlignmentInProgress = false;
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // Fix sim mode to introduce delays in the OPC check routine
                if (SEQ_STUDIO_DEBUG == 1)
                {
                    Thread.Sleep(5000);
                }

                Output.Log("Information", "", "bTrigArmedOnLastCommand = " + bTrigArmedOnLastCommand, "");

                //If nothing was armed on the last command, we don't expect to have to wait for a measurement,
                //and won't be able to calculate "When" they will be done, anyway.
                if (!bTrigArmedOnLastCommand)
                {
                    // Nothing was armed by the last command, so there is no measurement to wait
                    // for and completion is reported at once.
                    return (1);          //command was not to arm, return finished
                }

                Output.Log("Information", "", "bIsSourceListArmed = " + bIsSourceListArmed, "");

                if (bIsSourceListArmed)
                {
                    bool StillMeasuring = true;

                    //10R2 and onward due to making the instrument repository more thread safe, we can't safely access the m_Instruments of 
                    //that repository, there are now accessors that you can use ourself.   It also looks like calling a SourceListStart
                    //takes a while to activate, so we don't get immediate results. That means we can test on the first run, but 
                    //it needs a delay for opportunity to complete before testing (didn't see this prior to 10R2)  10R3 tested on also
                    DateTime startTime = DateTime.Now;

                    ////////////
                    // PXA
                    if(m_model == InstrumentModel.PXA)
                    {
                        // PXA reports source list progress through bit 3 of the operation
                        // condition register of the instrument at index 1 only.
                        string progStat = m_exmInsts.Inst(1).Query("STAT:OPER:COND?");
                        int wlanMeasStat = int.Parse(progStat);
                        if ((wlanMeasStat & 0x08) > 0)
                        {
                            StillMeasuring = false;
                        }

                    }
                    ////////
                    // MG/EXM/etc
                    else
                    {
                        Output.Log("Information", "", "ActiveInsts = " + m_wlanSourcePorts[1].ActiveInsts.Count, "");
                        // Only the active instruments of source port 1 are polled; other source
                        // ports are not consulted here.
                        foreach (InstIo instSrc in m_wlanSourcePorts[1].ActiveInsts)
                        {
                            int wlanMeasStat;
                            do
                            {
                                // Sleep(0) yields the thread between polls so the busy loop does
                                // not starve other work.
                                Thread.Sleep(0);

                                string progstat = instSrc.Query("STAT:OPER:COND?");
                                wlanMeasStat = int.Parse(progstat);
                                // Bit 9 clear ends the polling of this instrument at once; a set
                                // bit keeps polling until five seconds have passed since
                                // startTime.
                                if ((wlanMeasStat & 0x200) == 0)
                                {
                                    break;
                                }
                                DateTime currentTime = DateTime.Now;
                                TimeSpan timespan = currentTime.Subtract(startTime);
                                // The five second limit is measured from startTime, taken once
                                // before the loop, so it is shared across all instruments rather
                                // than reset per instrument.
                                if (timespan.TotalSeconds > 5)
                                {
                                    break;
                                }
                            } while (true);

                            // After the poll loop, any instrument still showing bit 9 set stops
                            // the scan and makes the call return 0.
                            if ((wlanMeasStat & 0x200) > 0)
                            {
                                StillMeasuring = false;
                                break;
                            }
                        }
                    }

                    // Completion clears both arm flags, so the next OPC query returns 1
                    // immediately without polling until something is armed again.
                    if (StillMeasuring)
                    {
                        bTrigArmedOnLastCommand = false;
                        bIsSourceListArmed = false;
                        return (1);
                    }
                    return (0);


                }
                else
                {
                    bool MeasurementDone = true;
                    //this is ony for 567x/569x and other instruments with two wlan measurements
                    string[] resp = m_exmInsts.QueryConfigured("STAT:OPER:COND?");
                    foreach (string state in resp)
                    {
                        int wlanMeasStat = int.Parse(state);
                        if ((wlanMeasStat & 0x20) == 0)
                        {
                            MeasurementDone = false;
                            break;
                        }
                    }

                    if (MeasurementDone == false)
                    {
                        return (0);

                    }
                    else
                    {


                        return (1);
                    }
                }

            }
        }

        [InterceptAttribute("QCOM:WLAN:ERRor[:NEXT]?")]
        public String WlanERRor()
        {
            //Return no error when switched off
            if (m_wlanErrorCheck == 0)
            {
                // With error checking switched off, no queued or instrument error is ever
                // reported.
                return "0,\"No Error\"";
            }

            if (m_wlanScpiErrors.Count > 0)
            {
                // Pop removes the queued error even when it is filtered out below; a filtered
                // error then falls through to "No Error" without checking the instruments.
                string result = m_wlanScpiErrors.Pop();
                // some QCOM commands cause errors by accident (as they consume dialogs.
                // So you can't rely on this feedback; these errors are bypassed
                if (!(result.Contains("153") || result.Contains("257") || result.Contains("256") || result.Contains("410")))
                {
                    return "-1," + result;
                }
            }
            ////////////
            // Otherwise, handle main instrument errors:
            else
            {
                // Instrument error queues are read only when the translator queue is empty, and
                // the first unfiltered error found ends the scan.
                foreach (InstIo inst in m_exmInsts.ConfiguredInsts)
                {
                    try
                    {
                        string response = inst.Query("SYST:ERR?");
                        string[] resp = response.Split(',');
                        // An error number of 0 means that instrument's queue is empty and the next
                        // instrument is tried.
                        int errorNum = System.Convert.ToInt32(resp[0]);
                        if (errorNum != 0)
                        {
                            if (!response.Contains("153") && !response.Contains("257") && !response.Contains("256") && !response.Contains("410"))
                            {
                                // The quotes around the message are stripped so the reply can
                                // rebuild it as one quoted field, e.g. -100,"Command error"
                                // becomes -1,"-100,Command error".
                                string arg2 = resp[1].Trim(new char[]
                            {
                                '\"'
                            });
                                return "-1" + ",\"" + resp[0] + "," + arg2 + "\"";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A VISA timeout is logged separately, but every exception is returned to
                        // the caller as an error, ending the scan.
                        if (ex.Message.StartsWith("VI_ERROR_TMO"))
                        {
                            Output.Log("Debug", "", "QCOM:WLAN:ERRor TIMEOUT ", "");
                        }
                        Output.Log("Debug", "", "QCOM:WLAN:ERRor:" + ex.Message, "");
                        return "-1," + ex.Message;
                    }
                }
            }

            return "0,\"No Error\"";
        }


        [InterceptAttribute("QCOM:SYSTem:ERRor?")]
        public String QcomERRor()
        {
            // Unlike the WLAN error query, this one disarms the OPC wait and filters only error
            // 153.
            bTrigArmedOnLastCommand = false;

            //Return no error when switched off
            if (m_wlanErrorCheck == 0)
            {
                return "0,\"No error\"";
            }

            if (m_wlanScpiErrors.Count > 0)
            {
                string result = m_wlanScpiErrors.Pop();
                // some QCOM commands cause errors by accident (as they consume dialogs.
                // So you can't rely on this feedback
                if (!result.Contains("153"))
                {
                    return "-1," + result;
                }
            }
            ////////////
            // Otherwise, handle main instrument errors:
            else
            {
                foreach (InstIo inst in m_exmInsts.ConfiguredInsts)
                {
                    // No exception handling here, so an instrument timeout or a non-numeric reply
                    // propagates to the caller.
                    string response = inst.Query("SYST:ERR?");
                    string[] resp = response.Split(',');
                    int errorNum = System.Convert.ToInt32(resp[0]);
                    if (errorNum != 0)
                    {
                        if (!response.Contains("153"))
                        {
                            string arg2 = resp[1].Trim(new char[]
                            {
                                '\"'
                            });
                            return "-1" + ",\"" + resp[0] + "," + arg2 + "\"";
                        }
                    }
                }
            }
            return "0,\"No error\"";
        }

        //////////////////////////
        //
        //       Alignment
        //
        //
        //////////////////////////

        [InterceptAttribute("QCOM:WLAN:SYSTem:CALibration:ALL")]
        public void WlanSystemCalibrateAll()
        {
            bTrigArmedOnLastCommand = false;
            //
            // For 5335, 5515, 5525, 5530, 6302, 6315 instrument does not support cal. So these 
            // EXT modules must not alter the current state.
            // 

            if (m_model == InstrumentModel.EXM || m_model == InstrumentModel.VXT)
            {
                // When the calibration check setting is on, the alignment command is sent only if
                // alignment is reported as required; otherwise it is always sent.
                if (m_iscalCheck != 0)  
                {
                    if (WlanAlignmentRequired())
                    {
                        m_exmInsts.WriteConfigured("CAL:NPEN");
                    }
                }
                else
                    m_exmInsts.WriteConfigured("CAL:NPEN");
            }
            ////////////
            // PXA - needed for PXA to generate the data on it when it takes a mode Pre-set.
            else if (m_model == InstrumentModel.PXA)
            {
                // PXA aligns only the instrument at index 0, and a four minute timer is started
                // alongside it.
                m_exmInsts.Inst(0).Write("CAL:ALL");

                // A new timer is created on each call without disposing the previous one, so an
                // earlier timer can still fire its handler.
                AlignmentTimer = new System.Timers.Timer();
                AlignmentTimer.Elapsed += new ElapsedEventHandler(AlignmentTimer_Elapsed);
                // 240000 ms is four minutes; the other branch uses 40000 ms, i.e. 40 seconds.
                AlignmentTimer.Interval = 240000;
                AlignmentTimer.Enabled = true;

            }
            else
            {
                m_exmInsts.WriteConfigured("CAL:ALL");

                AlignmentTimer = new System.Timers.Timer();
                AlignmentTimer.Elapsed += new ElapsedEventHandler(AlignmentTimer_Elapsed);
                AlignmentTimer.Interval = 40000;
                AlignmentTimer.Enabled = true;
            }
            // This flag is set for every model, but WlanOpc polls the alignment bits only for EXM;
            // other models rely on the timer handler.
            bAlignmentInProgress = true;
        }


        //////////////////////////
        //
        //    WLAN Powerand Time Units
        //
        //
        //////////////////////////

        [InterceptAttribute("QCOM:WLAN:UNIT:POWer:ABSolute")]
        public void WlanUnitPowerAbsolute(string units)
        {
            bTrigArmedOnLastCommand = false;
            // Only DBM is accepted; any other value is ignored silently and the previous unit is
            // kept.
            if (units.ToUpper() == "DBM")
            {
                wlan_absolutePowerUnits = "DBM";
            }
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:POWer:ABSolute?")]
        public string WlanUnitPowerAbsolute()
        {
            bTrigArmedOnLastCommand = false;
            return (wlan_absolutePowerUnits);
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:POWer:RELative")]
        public void WlanUnitPowerRelative(string units)
        {
            bTrigArmedOnLastCommand = false;
            // Only DBC is accepted; other values leave the relative unit unchanged.
            if (units.ToUpper() == "DBC")
            {
                wlan_relativePowerUnits = "DBC";
            }
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:POWer:RELative?")]
        public string WlanUnitPowerRelative()
        {
            bTrigArmedOnLastCommand = false;
            return (wlan_relativePowerUnits);
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:TIME")]
        public void WlanUnitTime(string units)
        {
            bTrigArmedOnLastCommand = false;
            // The multiplier converts a value in the chosen unit to seconds, e.g. 250 US gives 250
            // × 0.000001 = 0.00025 s; unknown units are ignored.
            if (units.ToUpper() == "MS")
            {
                wlan_timeUnits = "MS";
                wlan_timeUnitsMultiplier = 0.001;
            }
            else if (units.ToUpper() == "US")
            {
                wlan_timeUnits = "US";
                wlan_timeUnitsMultiplier = 0.000001;
            }
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:TIME?")]
        public string WlanUnitTime()
        {
            bTrigArmedOnLastCommand = false;
            return (wlan_timeUnits);
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:FREQuency")]
        public void WlanUnitFrequency(string units)
        {
            bTrigArmedOnLastCommand = false;
            // The multiplier converts to hertz, e.g. 2412 MHZ gives 2412 × 1000000 = 2.412e9 Hz;
            // unknown units are ignored.
            if (units.ToUpper() == "HZ")
            {
                wlan_freqUnits = "HZ";
                wlan_freqUnitsMultiplier = 1.0;
            }
            else if (units.ToUpper() == "MHZ")
            {
                wlan_freqUnits = "MHZ";
                wlan_freqUnitsMultiplier = 1000000.0;
            }
        }

        [InterceptAttribute("QCOM:WLAN:UNIT:FREQuency?")]
        public string WlanUnitFrequency()
        {
            bTrigArmedOnLastCommand = false;
            return (wlan_freqUnits);
        }


        //////////////////////////////////////////////////
        //
        //
        //      Path Loss Calibration Mask Storage (Memory/File)
        //
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:MMEMory:STORe:CORRection")]
        public void StoreWlanCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;

            // Storing only creates an empty named table; its offset and loss values arrive later
            // through the ADD command.
            PathLossTable currentPathLossTable = new PathLossTable();
            currentPathLossTable.Name = name;
            wlanPathLossTables.Add(currentPathLossTable);

        }

        [InterceptAttribute("QCOM:WLAN:MMEMory:ADD:CORRection")]
        public void AddWlanCorrection(string name, double[] offsetAndLosslist)
        {
            bTrigArmedOnLastCommand = false;

            // The list holds offset/loss pairs, so an odd count cannot be paired and is rejected
            // before anything is changed.
            if (offsetAndLosslist.Length % 2 != 0)
            {
                throw new ArgumentException("Number of offsets does not match number of frequencies.");
            }

            // Adding replaces the whole list of the named table rather than appending to it.
            wlanPathLossTables[name].OffsetAndLossList.Clear();
            wlanPathLossTables[name].OffsetAndLossList.AddRange(offsetAndLosslist);

        }


        //////////////////////////////////////////////////
        //
        //
        // Exist in Directory
        //
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:MMEMory:DIRectory:CORRection?")]
        public string WlanDirCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;

            string dirExists = "NO";

            if (wlanPathLossTables.Exists(name))
            {
                dirExists = "YES";
            }
            else
            {
                dirExists = "NO";
            }
            return dirExists;
        }

        //////////////////////////////////////////////////
        //
        //
        // Delete Files
        //
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:MMEMory:DELete:CORRection")]
        public void DeleteWlanCorrection(String name)
        {
            bTrigArmedOnLastCommand = false;
            // Deleting a table does not touch the associations or firmware correction sets already
            // built from it.
            wlanPathLossTables.Delete(name);
        }


        //////////////////////////////////////////////////
        //
        //
        // Sense Path Loss Correction
        //
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:SENSe:CORRection[:LOSS]")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CORRection[:LOSS]:DPORt")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CORRection:DPORt")]
        public void WlanSensePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            //
            // Check if the number of params passed in is divisible by 3
            //
            if (parms.Length % 3 != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            // Workaround remove after driver is fixed
            if (parms[0].Contains(" "))
            {
                // Spaces are removed only from the first table name; names in later triplets keep
                // theirs.
                parms[0] = parms[0].Replace(" ", "");
            }


            /////////
            // Argument parsing
            Int32 numChans = parms.Length / 3;
            String[] modNames = new String[numChans];
            Int32[] portByMask = new Int32[numChans];
            Int32[] dutPortNums = new Int32[numChans];      // logical port
            Int32[] rfioNums = new Int32[numChans];

            // A parse failure is swallowed, leaving that triplet and all later ones at default
            // values: a null name and ports of 0.
            try
            {
                var z = 0;
                for (var t = 0; t < parms.Length; t += 3)
                {
                    modNames[z] = parms[t];
                    portByMask[z] = Int32.Parse(parms[t + 1]);
                    dutPortNums[z] = Int32.Parse(parms[t + 2]);
                    z++;
                }
            }
            catch
            {
            }


            //Convert logical port IDs into instrument native port IDs (for position array indexing into external devices)
            for (int n = 0; n < dutPortNums.Length; n++)
            {
                // The RFIO number is the instrument's native port; a value of 0 or less later
                // skips the triplet.
                rfioNums[n] = m_wlanSensePorts[portByMask[n]].DutPortToRfioNum(dutPortNums[n]);     //we need to know the native instrument RFIO port to configure it correctly; else use DUT Port#
            }

            //1 WLAN correction per sense port it is associated to.  Even through combined instruments in combs, 
            // we don't know how the user has their correction set up at the receiver inputs to their DUT.

            String xcsetnum = "";
            String direction = "";
            String cmdName = "CORR:CSET";
            // EXTC instruments take the correction set commands under the MPAD subsystem.
            if (m_model == InstrumentModel.EXTC)
            {
                cmdName = "MPAD:CORR:CSET";
            }
            String cmdNameComplex = "CCOR:CSET";

            int j = 0;
            // Counts corrections per module; its index is a module number plus one, so module
            // numbers must stay below 49.
            int[] nummaskcorrections = new int[50];

            for (int q = 0; q < 50; q++)
            {
                nummaskcorrections[q] = 0;
            }

            //
            // Loop through module names associated to sense ports
            //
            foreach (string mod in modNames)
            {
                //
                // Handle path loss correction setup on the PXA
                //
                if (m_model == InstrumentModel.PXA)
                {
                    //Check if the correction (setname) exists and received ports are within bounds (>0)
                    if (wlanPathLossTables.Exists(mod) && rfioNums[j] > 0)
                    {
                        // The association is recorded before any instrument command, so it remains
                        // even if a later write fails.
                        wlanTableAssociations.Add(portByMask[j], rfioNums[j], mod, CorrDirection.SENSE);

                        //NativePort is port number on that instrument
                        var modnum = m_wlanSensePorts[portByMask[j]].DutPortToModuleNum(dutPortNums[j]) + 1;
                        var corrnum = wlanCorrectTablesForFW[0].FindNextAvailableCorrectionTableIndex(portByMask[j], dutPortNums[j], rfioNums[j], CorrDirection.SENSE); ;
                        xcsetnum = corrnum.ToString();

                        // The CSet and direction are written onto the current triplet's table.
                        wlanPathLossTables[mod].CSet = corrnum;
                        wlanPathLossTables[mod].Direction = CorrDirection.SENSE;

                        // On PXA the firmware correction entry is kept in slot 0, and the index
                        // is taken from the same slot.
                        wlanCorrectTablesForFW[0].Add(corrnum, wlanPathLossTables[mod], CorrDirection.SENSE, portByMask[j], dutPortNums[j], rfioNums[j], mod);

                        direction = " ANAL";

                        //Setting PLT to instrument happens last, so wa can activate everything in a single command
                        if (wlanPathLossTables[mod].OffsetAndLossList.Count >= 2)
                        {
                            var dataStr = String.Join(",", wlanPathLossTables[mod].OffsetAndLossList);
                            m_exmInsts.Inst(0).Write(cmdName + xcsetnum + ":DATA " + dataStr);
                        }
                        // Only correction set 1 is switched on here; every other set is written as
                        // OFF.
                        if (corrnum == 1)
                        {
                            m_exmInsts.Inst(0).Write(cmdName + xcsetnum + " ON");
                        }
                        else
                        {
                            m_exmInsts.Inst(0).Write(cmdName + xcsetnum + " OFF");
                        }

                        //Master Corr'n Switch over-arching setting for HD only;  - the port specific cal set switches are ignored
                        m_exmInsts.Inst(0).Write("CORR:CSET:ALL ON");

                        nummaskcorrections[modnum]++;
                    }
                }
                //
                // Handle Path loss correction setup for interfaces other than PXA
                //
                else
                {

                    //Check if the correction (setname) exists and received ports are within bounds (>0)
                    if (wlanPathLossTables.Exists(mod) && rfioNums[j] > 0)
                    {
                        wlanTableAssociations.Add(portByMask[j], rfioNums[j], mod, CorrDirection.SENSE);

                        var cmodnum = m_wlanSensePorts[portByMask[j]].DutPortToModuleNum(dutPortNums[j]) + 1;
                        var ccorrnum = wlanCorrectTablesForFW[cmodnum].FindNextAvailableCorrectionTableIndex(portByMask[j], dutPortNums[j], rfioNums[j], CorrDirection.SENSE); ;
                        xcsetnum = ccorrnum.ToString();

                        wlanCorrectTablesForFW[cmodnum].Add(ccorrnum, wlanPathLossTables[mod], CorrDirection.SENSE, portByMask[j], dutPortNums[j], rfioNums[j], mod);
                        direction = " ANAL";

                        bool bComplexCorrectionSet = false;

                        // ADD support for channels above 16
                        // Only enable this if complex correction is enabled
                        if (ccorrnum > m_wlamMaxMimoChannels && m_wlancomplexcorrection != 0)
                        {
                            // Firmware version check to see if it accepts complex corrections
                            if ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD && g_fwVersion > 2100) ||
                                (m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex && g_fwVersion > 2100) ||
                                (m_exmInsts.MasterInst.ModuleType == EXMModuleType.HighDynamicRange && g_fwVersion > 2100))    
                            {
                                // IMPORTANT - this uses the cmodnum module port number, not the receiving port num, both are needed for cmd.
                                String corrcsetnum = (ccorrnum - m_wlamMaxMimoChannels).ToString();
                                m_exmInsts.Write(cmodnum, cmdNameComplex + ":SEL " + corrcsetnum);
                                if (wlanPathLossTables[mod].OffsetAndLossList.Count >= 2)
                                {
                                    //the "uploaded" pathloss table values are put in the CCOR set.  
                                    var ccorDataStr = String.Join(",", wlanPathLossTables[mod].OffsetAndLossList);
                                    m_exmInsts.Write(cmodnum, cmdNameComplex + ":DATA " + ccorDataStr);
                                }

                                //Leave complex correction tables off
                                m_exmInsts.Write(cmodnum, cmdNameComplex + " OFF");


                                // When port assignment is skipped, the data is loaded but no port
                                // is bound to the set.
                                if (bSkipPortCorrAssignment == false)
                                {
                                    //This must now be assigned to a port, because PXT HD140 complex fw won't let you set the fix port tables
                                    if (m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD)
                                    {
                                        // RFIO 1 and 2 map to the RF input; higher numbers map to
                                        // the HD port on VXTHD.
                                        if (rfioNums[j] < 3)
                                        {
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":RF:PORT " + "RFIN");
                                        }
                                        else
                                        {
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":PORT " + "RFHD");
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":DIR " + "INP");
                                        }
                                    }
                                    else
                                    {
                                        // Full duplex modules and RFIO 1 and 2 use the named port
                                        // for the RFIO number; other modules with higher numbers
                                        // fall back to RFIN.
                                        if ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex) ||
                                             (rfioNums[j] < 3))
                                        {
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":PORT " + getPortName(rfioNums[j], false));
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":DIR " + "INP");
                                        }
                                        else
                                        {
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":PORT " + "RFIN");
                                            m_exmInsts.Write(cmodnum, cmdNameComplex + ":DIR " + "INP");
                                        }
                                    }
                                }
                                bComplexCorrectionSet = true;
                            }
                        }

                        if (!bComplexCorrectionSet)
                        {
                            //Set it up
                            if (wlanPathLossTables[mod].OffsetAndLossList.Count >= 2)
                            {
                                var dataStr = String.Join(",", wlanPathLossTables[mod].OffsetAndLossList);
                                m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":DATA " + dataStr);
                            }

                            //numbers 3 & higher in HW terms correspond to the SA ports (for VXT, 2nd pass path or HD ports in VXTHD mode)
                            if (ccorrnum == 1)
                            {
                                m_exmInsts.Write(cmodnum, cmdName + xcsetnum + " ON");
                            }
                            else
                            {
                                m_exmInsts.Write(cmodnum, cmdName + xcsetnum + " OFF");
                            }

                            //at this point, the new table has been built with the loss values, now it needs to be assigned to the rf port.
                            if (bSkipPortCorrAssignment == false)
                            {
                                if (m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD)
                                {
                                    if (rfioNums[j] < 3)
                                    {
                                        m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":RF:PORT " + "RFIN");
                                    }
                                    else
                                    {
                                        m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":RF:PORT " + "RFHD");
                                        m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":RF:PORT:RFIOHD" + direction);
                                    }
                                }
                                else
                                {
                                    if ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex) ||
                                        (rfioNums[j] < 3))
                                    {
                                        m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":RF:PORT " + getPortName(rfioNums[j], false));
                                        m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":RF:PORT:" + getPortName(rfioNums[j], false) + direction);
                                    }
                                    else
                                    {
                                        m_exmInsts.Write(cmodnum, cmdName + xcsetnum + ":RF:PORT " + "RFIN");
                                    }
                                }
                            }
                        }

                        //Master Corr'n Switch over-arching setting for HD only;  - the port specific cal set switches are ignored
                        m_exmInsts.Write(cmodnum, "CORR:CSET:ALL ON");

                        nummaskcorrections[cmodnum]++;


                    }//End: if (wlanPathLossTables.Exists(mod) && rfioNums[j] > 0)

                }//End: if (m_model == InstrumentModel.PXA)
                // j must advance for every name, matched or not, so it stays aligned with the port
                // arrays.
                j = j + 1;
            }//End: foreach (string mod in modNames)
        }

        //////////////////////////////////////////////////
        //
        //
        // Source Path Loss Correction
        //
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:SOURce:CORRection[:LOSS]")]
        [InterceptAttribute("QCOM:WLAN:SOURce:CORRection[:LOSS]:DPORt")]
        [InterceptAttribute("QCOM:WLAN:SOURce:CORRection:DPORt")]
        public void WlanSourcePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            //
            // Check the number of paramns passed are divisible by 3
            //
            if (parms.Length % 3 != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            //
            // Workaround remove after driver is fixed
            if (parms[0].Contains(" "))
            {
                parms[0] = parms[0].Replace(" ", "");
            }


            ///
            //Path Loss Correction for PXA

            if (m_model == InstrumentModel.PXA)
            {

                //Setname that user configured
                string toberetrieved = parms[0];

                //Check existance of that correction
                if (wlanPathLossTables.Exists(toberetrieved))
                {
                    if (wlanPathLossTables[toberetrieved].OffsetAndLossList.Count >= 2)
                    {
                        // Pairs are read two at a time as offset, loss; an odd length cannot occur
                        // because ADD rejects it.
                        for (int i = 0; i < wlanPathLossTables[toberetrieved].OffsetAndLossList.Count; i += 2)
                        {
                            // Points are added to the existing MXG table without clearing it, so
                            // repeated commands accumulate entries.
                            mxgPathLossTable.Add(wlanPathLossTables[toberetrieved].OffsetAndLossList[i],
                                                wlanPathLossTables[toberetrieved].OffsetAndLossList[i + 1]);
                        }
                    }
                }
            }

            ///
            //Path Loss Correction for EXM


            else
            {

                Int32 numChans = parms.Length / 3;
                String[] modNames = new String[numChans];
                Int32[] portByMask = new Int32[numChans];
                Int32[] dutPortNums = new Int32[numChans];      // logical port
                Int32[] rfioNums = new Int32[numChans];

                try
                {
                    var z = 0;
                    // As on the sense side, a bad number stops parsing silently and leaves later
                    // triplets at defaults.
                    for (var t = 0; t < parms.Length; t += 3)
                    {
                        modNames[z] = parms[t];
                        portByMask[z] = Int32.Parse(parms[t + 1]);
                        dutPortNums[z] = Int32.Parse(parms[t + 2]);
                        z++;
                    }
                }
                catch
                {
                }

                //Convert logical port IDs into instrument native port IDs (for position array indexing into external devices)
                for (int n = 0; n < dutPortNums.Length; n++)
                {
                    rfioNums[n] = m_wlanSourcePorts[portByMask[n]].DutPortToRfioNum(dutPortNums[n]);     //we need to know the native instrument RFIO port to configure it correctly; else use DUT Port#
                }

                String xcsetnum = "";
                String direction = "";
                String cmdName = "CORR:CSET";
                if (m_model == InstrumentModel.EXTC)
                {
                    cmdName = "MPAD:CORR:CSET";
                }
                String cmdNameComplex = "CCOR:CSET";

                int j = 0;
                int[] nummaskcorrections = new int[50];

                for (int q = 0; q < 50; q++)
                {
                    nummaskcorrections[q] = 0;
                }

                //
                //Loop through module names associated to source ports
                //
                foreach (string mod in modNames)
                {

                    //Check if the correction (setname) exists and received ports are within bounds (>0)
                    if (wlanPathLossTables.Exists(mod) && rfioNums[j] > 0)
                    {
                        wlanTableAssociations.Add(portByMask[j], rfioNums[j], mod, CorrDirection.SOURCE);

                        var modnum = m_wlanSourcePorts[portByMask[j]].DutPortToModuleNum(dutPortNums[j]) + 1;
                        var corrnum = wlanCorrectTablesForFW[modnum].FindNextAvailableCorrectionTableIndex(portByMask[j], dutPortNums[j], rfioNums[j], CorrDirection.SOURCE); ;
                        xcsetnum = corrnum.ToString();

                        wlanPathLossTables[mod].CSet = corrnum;
                        wlanPathLossTables[mod].Direction = CorrDirection.SOURCE;

                        // Unlike the PXA sense path, the source entry is stored in its own module
                        // slot.
                        wlanCorrectTablesForFW[modnum].Add(corrnum, wlanPathLossTables[mod], CorrDirection.SOURCE, portByMask[j], dutPortNums[j], rfioNums[j], mod);

                        direction = " SOUR";

                        bool bComplexCorrectionSet = false;

                        // ADD support for channels above 16
                        // Only enable this if complex correction is enabled
                        if (corrnum > m_wlamMaxMimoChannels && m_wlancomplexcorrection != 0)
                        {
                            // Firmware version check to see if it accepts complex corrections
                            if ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD && g_fwVersion > 2100) ||
                                (m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex && g_fwVersion > 2100) ||
                                (m_exmInsts.MasterInst.ModuleType == EXMModuleType.HighDynamicRange && g_fwVersion > 2100))
                            {
                                // IMPORTANT - this uses the modnum module port number, not the receiving port num, both are needed for cmd.
                                String corrcsetnum = (corrnum - m_wlamMaxMimoChannels).ToString();
                                m_exmInsts.Write(modnum, cmdNameComplex + ":SEL " + corrcsetnum);
                                if (wlanPathLossTables[mod].OffsetAndLossList.Count >= 2)
                                {
                                    //the "uploaded" pathloss table values are put in the CCOR set.  
                                    var ccorDataStr = String.Join(",", wlanPathLossTables[mod].OffsetAndLossList);
                                    m_exmInsts.Write(modnum, cmdNameComplex + ":DATA " + ccorDataStr);
                                }

                                //Leave complex correction tables off
                                m_exmInsts.Write(modnum, cmdNameComplex + " OFF");

                                if (bSkipPortCorrAssignment == false)
                                {
                                    //This must now be assigned to a port, because PXT HD140 FW won't let you set the fix port tables
                                    if (m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD)
                                    {
                                        if (rfioNums[j] < 3)
                                        {
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":PORT " + "RFO");
                                        }
                                        else
                                        {
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":PORT " + "RFHD");
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":DIR " + "OUTP");
                                        }
                                    }
                                    else
                                    {
                                        if ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex) ||
                                             (rfioNums[j] < 3))
                                        {
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":PORT " + getPortName(rfioNums[j], true));
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":DIR " + "OUTP");
                                        }
                                        else
                                        {
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":PORT " + "RFO");
                                            m_exmInsts.Write(modnum, cmdNameComplex + ":DIR " + "OUTP");
                                        }
                                    }
                                }

                                bComplexCorrectionSet = true;
                            }
                        }
                        if (!bComplexCorrectionSet)
                        {
                            if (wlanPathLossTables[mod].OffsetAndLossList.Count >= 2)
                            {
                                var dataStr = String.Join(",", wlanPathLossTables[mod].OffsetAndLossList);
                                m_exmInsts.Write(modnum, cmdName + xcsetnum + ":DATA " + dataStr);
                            }
                            // For source corrections only set 2 is switched on; all others are
                            // written OFF.
                            if (corrnum == 2)
                            {
                                m_exmInsts.Write(modnum, cmdName + xcsetnum + " ON");
                            }
                            else
                            {
                                m_exmInsts.Write(modnum, cmdName + xcsetnum + " OFF");
                            }

                            //at this point, the new table has been built with the loss values, now it needs to be assigned to the rf port.
                            //bSkipPortCorrAssignment is used in conjunction with sweeps during T&M WLAN trace
                            if (bSkipPortCorrAssignment == false)
                            {
                                if (m_exmInsts.MasterInst.ModuleType == EXMModuleType.VXTHD)
                                {
                                    if (rfioNums[j] < 3)
                                    {
                                        m_exmInsts.Write(modnum, cmdName + xcsetnum + ":RF:PORT " + "RFO");
                                    }
                                    else
                                    {
                                        m_exmInsts.Write(modnum, cmdName + xcsetnum + ":RF:PORT " + "RFHD");
                                        m_exmInsts.Write(modnum, cmdName + xcsetnum + ":RF:PORT:RFIOHD" + direction);
                                    }
                                }
                                else
                                {
                                    if ((m_exmInsts.MasterInst.ModuleType == EXMModuleType.FullDuplex) ||
                                        (rfioNums[j] < 3))
                                    {
                                        m_exmInsts.Write(modnum, cmdName + xcsetnum + ":RF:PORT " + getPortName(rfioNums[j], true));
                                        m_exmInsts.Write(modnum, cmdName + xcsetnum + ":RF:PORT:" + getPortName(rfioNums[j], true) + direction);
                                    }
                                    else
                                    {
                                        m_exmInsts.Write(modnum, cmdName + xcsetnum + ":RF:PORT " + "RFO");
                                    }
                                }
                            }
                        }

                        //Master Corr'n Switch over-arching setting for HD only;  - the port specific cal set switches are ignored
                        m_exmInsts.Write(modnum, "CORR:CSET:ALL ON");

                        nummaskcorrections[modnum]++;

                    }//End: if (wlanPathLossTables.Exists(mod) && rfioNums[j] > 0)
                    j = j + 1;
                }//End: foreach (string mod in modNames)

            } //End: if (m_model == InstrumentModel.PXA)
        }

        //////////////////////////////////////////////////
        //
        //
        // Skip Configuration
        //
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:MMEMory:CORRection:IGNore")]
        public void SkipWlanPortCorrAssignment(string val)
        {
            // Only "true" in any case or "1" enables skipping; any other value turns port
            // assignment back on.
            if (val.ToLower() == "true" || val == "1")
            {
                bSkipPortCorrAssignment = true;
            }
            else
            {
                bSkipPortCorrAssignment = false;
            }

        }


        //////////////////////////////////////////////////
        //
        //
        //      CW frequency error setup and results
        //
        /////////////////////////////////////////////////

        [InterceptAttribute("QCOM:WLAN:SENSe:CW:FREQuency:CENTer[:PMASk]")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CW:FREQuency:CENTer:PMASk")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CW:FREQuency:PMASk")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CW:FREQuency[:PMASk]")]
        public void WlanCWFreqErrorFrequency(Int32 dut_port_mask, String[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int dutCount = 0;
            int j = 0;


            try
            {
                // Walks the mask from bit 0 upward; j counts set bits and picks the matching
                // value, e.g. mask 0b101 uses parms[0] for port 0 and parms[1] for port 2.
                while (dut_port_mask > 0)       //While you have a port mask to filter on
                {
                    if ((dut_port_mask & 1) > 0)    //if it had the port set, translate to a parm list position
                    {
                        // A value list shorter than the number of set bits throws, and the catch
                        // reports it as out of range after earlier ports are already set.
                        m_FreqErrorFreqs[j] = double.Parse(parms[j]);

                        // The instrument list is taken from the bit of the original mask that
                        // matches the current port.
                        foreach (InstIo inst in m_wlanSensePorts[1].MaskInsts(1 << dutCount))
                        {
                            inst.SenseSettings.Frequency = double.Parse(parms[j]);
                        }

                        this.m_FreqErrorDutPortIndex = j;
                        j++;
                    }
                    dut_port_mask = dut_port_mask >> 1;
                    dutCount++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:CW:FREQuency[:CENTer][:PMASk] - invalid arguments");
            }

        }


        [InterceptAttribute("QCOM:WLAN:SENSe:CW:POWer:REFerence[:PMASk]")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CW:POWer:REFerence:LEVel:PMASk")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CW:POWer:REFerence:LEVel[:PMASk]")]
        [InterceptAttribute("QCOM:WLAN:SENSe:CW:POWer:REFerence:PMASk")]
        public void WlanCWFreqErrorPower(Int32 dut_port_mask, String[] parms)
        {
            //this one commands the input power to the DUT, frequency error doesn't have a equivalent,
            //we have to infer it by using the measurement results first
            bTrigArmedOnLastCommand = false;
            int dutCount = 0;
            int j = 0;

            try
            {
                while (dut_port_mask > 0)       //While you have a port mask to filter on
                {
                    if ((dut_port_mask & 1) > 0)    //if it had the port set, translate to a parm list position
                    {
                        m_FreqErrorPowers[j] = double.Parse(parms[j]);
                        this.m_FreqErrorDutPortIndex = j;
                        j++;
                    }
                    dut_port_mask >>= 1;
                    dutCount++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:CW:POWer:REFerence[:CENTer][:PMASk] - invalid arguments");
            }

        }


        [InterceptAttribute("QCOM:WLAN:CALCulate:CW:EFRequency:HZ?")]
        public String WlanCalcCWFreqError(string fullText, Int32 freqIndex)
        {
            String ir = "0";


            // For PXA and MXG the stored CW frequency error is reported
            if (InstrumentModel.PXA == m_model || m_model == InstrumentModel.MXG)
            {
                // PXA and MXG report the stored frequency error rather than a sequence result.
                ir = 0 + "," + m_wlanSensePorts[freqIndex].ActiveMask + "," + g_cwFreqError;
            }
            else
            {
                ResultPhaseError resultpe = seq.Acquisitions[0].AnalysisSteps[0].GetSpecificResult<ResultPhaseError>();

                if (resultpe != null)
                {
                    // 9.91E+37 is the SCPI "not a number" value, so it is reported with status -1.
                    if (resultpe.FreqError == 9.91E+37)
                    {
                        String tempir = "-1" + " ,";
                        tempir += m_wlanSensePorts[freqIndex].ActiveMask;

                        ir = tempir + ",9.91e37";
                    }
                    else
                    {
                        ir = 0 + "," + m_wlanSensePorts[freqIndex].ActiveMask + "," + seq.Acquisitions[0].AnalysisSteps[0].GetSpecificResult<ResultPhaseError>().FreqError;
                    }
                }
                else   //Couldn't get a valid result.
                {
                    // A missing phase error result is reported the same way as an invalid one:
                    // status -1 with 9.91e37.
                    String tempir = "-1" + " ,";
                    tempir += m_wlanSensePorts[freqIndex].ActiveMask;

                    ir = tempir + ",9.91e37";
                }
            }

            return ir;
        }

    }
}
