/*
 * Handles intercepted WLAN SCPI commands for a translator: each method marked with Intercept
 * serves one or more command patterns. Handlers either write SCPI straight to the source
 * instruments, store per-port values in this class's arrays for later use, or answer queries with
 * stored or fixed values. Masked commands walk the DUT port mask from its lowest bit and take
 * parameters one after another only for set bits. The parameter index therefore counts selected
 * ports, not port numbers. Many handlers clear bTrigArmedOnLastCommand before doing anything else.
 * The rest of the code controls translator processes by id, wait and start, builds and exports an
 * 802.11ax waveform through the Signal Studio API, writes RU settings as comma-separated text, and
 * loads a settings file into an instrument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Agilent.Interceptor.Framework;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using Agilent.Interceptor.Framework.Feed;
namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Functions Implemented in C#

        #region WLAN Source Realted "functions implemented in C#" 

        /// <summary>
        /// KSWlanSourcePower
        /// Sets the output power of each source instrument selected by the DUT port mask.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:POWer[:LEVel][:PORT]")]
        public void KSWlanSourcePower(string fullText, int pmasIndex, int dut_port_mask, double[] parms)
        {
            // Like many handlers here, this one clears bTrigArmedOnLastCommand before any other
            // step, so the flag is false even if a later line throws.
            bTrigArmedOnLastCommand = false;
            // index walks parms in step with the masked instruments, so the Nth selected
            // instrument takes parms[N]; parms needs at least as many values as there are selected
            // instruments, or the array lookup throws.
            int index = 0;
            string powerText;
            foreach (InstIo inst in m_wlanSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
            {
                powerText = parms[index].ToString();
                // On PXA every selected port writes to the first EXM instrument instead of its
                // own, so with several ports the last value in parms is the one left set.
                if (m_model == InstrumentModel.PXA)
                {
                    m_exmInsts.Inst(1).Write("SOUR:POW " + powerText);
                    m_exmInsts.Inst(1).SourceSettings.OutputPower = parms[index];
                }
                else
                {
                    // Other models cache the power in the instrument's settings and then send the
                    // same value to that instrument.
                    inst.SourceSettings.OutputPower = parms[index];
                    inst.Write("SOUR:POW " + powerText);
                }
                index++;
            }
        }

        /// <summary>
        /// KSWlanSourceFrequencyCenter
        /// Sets the center frequency of each source instrument selected by the DUT port mask
        /// and flags when a frequency has changed.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:FREQuency[:CENTer][:PORT]")]
        [Intercept("KS:WLAN:SOURce:FREQuency[:CENTer]:PMASk")]
        [Intercept("KS:WLAN:SOURce:FREQuency[:CENTer][:PMASk]")]
        public void KSWlanSourceFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
        {
            bTrigArmedOnLastCommand = false;
            int freqIndex = 0;
            // Reset on every call, so the flag reports only whether this call moved a center
            // frequency, and only the non-PXA branch can set it.
            b_freqchangeFlag = false;
            int i = 0;
            // The instrument is looked up by port number, while frequencies and m_sourceCenterFreq
            // are indexed by position among the selected ports; freqIndex and i advance together.
            foreach (int portNumber in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
                InstIo inst = m_wlanSourcePorts[pmasIndex].Inst(portNumber);
                // freqUnitsMultiplier scales the command value to Hz; for example, if the
                // multiplier is 1e6, a value of 2412 becomes 2.412e9, which goes to SOUR:FREQ and
                // to the cached settings.
                double freqHz = freqUnitsMultiplier * frequencies[freqIndex++];
                if (m_model == InstrumentModel.PXA)
                {
                    // As with power, PXA sends every selected port's frequency to the first EXM
                    // instrument, so the last port's value is the one that stays.
                    m_exmInsts.Inst(1).Write("SOUR:FREQ " + freqHz.ToString());
                    m_exmInsts.Inst(1).SourceSettings.Frequency = freqHz;
                }
                else
                {
                    inst.Write("SOUR:FREQ " + freqHz.ToString());
                    // The comparison uses the unscaled value, and m_sourceCenterFreq also stores
                    // the unscaled value, so the stored centers are in the command's units rather
                    // than Hz.
                    if (m_sourceCenterFreq[i] != frequencies[i])
                    {
                        b_freqchangeFlag = true;
                    }
                    inst.SourceSettings.Frequency = freqHz;
                }
                // Stored on both branches, so after a PXA call the next non-PXA call compares
                // against these values.
                m_sourceCenterFreq[i] = frequencies[i];
                i++;
            }
        }

        /// <summary>
        /// KSWlanSourceCorrCsetAllOper
        /// Switches all correction sets of the active source instruments on or off.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:CORR:ALL")]
        public void KSWlanSourceCorrCsetAllOper(string fullText, string operation)
        {
            // Only source port group 1 is used here, and every active instrument in it gets the
            // same command.
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                // The text is upper-cased before the comparison, so "on" and "On" switch
                // corrections on; any other text switches them off.
                if (operation.ToUpper() == "ON")
                {
                    inst.Write(":CORR:CSET:ALL ON");
                }
                else
                {
                    inst.Write(":CORR:CSET:ALL OFF");
                }
            }
        }

        /// <summary>
        /// WlanSourcePrimaryChannel
        /// FAKE Translate for compliance purposes.
        /// </summary>
        [Intercept(":QCOM:WLAN:SOURce:CPRimary[:PMASk]")]
        [Intercept(":QCOM:WLAN:SOURce:CPRimary:PMASk")]
        public void WlanSourcePrimaryChannel(string fullText, int pmasIndex, int dut_port_mask, string[] enum_pch_parameters)
        {
            bTrigArmedOnLastCommand = false;
            // Called before any parameter is parsed, so it runs even when the command later fails
            // on an incompatible primary channel.
            WlanQueryAndStopSourceSync(pmasIndex);
            int istream = 1;
            int I = 0;//Index to the parameter list
            int bw = 0;
            int BurstChan = 0;
            int primaryChanNum = 0;

            // The mask is consumed one bit per pass from the lowest bit; a zero mask, or a
            // negative one with the top bit set, skips the loop and leaves every offset unchanged.
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x01) > 0)
                {
                    string val = enum_pch_parameters[I].Trim();
                    // Fills bw, BurstChan and primaryChanNum by reference from the trimmed
                    // parameter text.
                    WlanPrimChanToValues( val, ref bw, ref BurstChan, ref primaryChanNum);

                    //For 20 MHz the Primary Channel should be NONE
                    if (m_wlanSourceStdOld == "AC" + bw.ToString())
                    {

                        // The stored standard must equal "AC" plus the parsed bandwidth, for
                        // example "AC40" when bw is 40. A 20 MHz entry zeroes the offset. A 40 MHz
                        // entry zeroes it only for "none" in any letter case. Any other bandwidth
                        // leaves the offset as it was.
                        switch (bw) 
                        {
                            case 20:  PrimaryChannelFreqOffsetsHz[I] = 0.0;
                                break;
                            case 40:
                                if (val.ToLower() == "none")
                                {
                                    PrimaryChannelFreqOffsetsHz[I] = 0.0;
                                }
                                break;
                        }  
                        
                         
                    }
                    else
                    {
                        // The error is pushed and the method returns at the first incompatible
                        // port, so ports handled earlier in this call keep their new offsets and
                        // later ports are not touched.
                        m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:CPRimary[:PMASk], Primary Channel parameter not compatible with current source standard\"");
                        return; // Error should terminate stream
                    }
                    istream++;

                    I++;
                }
                dut_port_mask >>= 1;  

            }
        }


	    /// <summary>
        /// KS:WLAN:SOURce:RUNit:SID. Override to the BURStdet
	    /// This command was originally planned for EXM but was deemed too complex to verify for only the EXM at this time.
        /// The arguments in the original dll where transposed so that now the first index is the DUT and the second the RU.
        /// This is more consistent with the UserDefaultConfig.xml that it is loosely based on and actually the same for some commands.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:RUNit:SID[:PMASk]")]
        [Intercept("KS:WLAN:SOURce:RUNit:SID:PMASk")] // EXM
		public void WlanSourceResourceUnitSID(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int k = 0;
            // Nothing is stored unless the check accepts the active mask, the requested mask and
            // the count of values supplied.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "KS:WLAN:SOURce:RUNit:SID[:PMASk]"))
            {
                // i is the position among selected ports and k the position in the flat parms
                // list. Each port takes m_sourceRUCount[i] consecutive values: counts 2 and 3 give
                // parms[0..1] to the first port and parms[2..4] to the second.
                foreach (int portNumber in  m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // The loop bound is the stored RU count for this position, set elsewhere, so
                    // parms must be laid out to match those counts.
                    for(int j=0; j<m_sourceRUCount[i];j++)
                    {
                        m_sourceRUSID[i][j] = parms[k];
                        k++;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// WlanSourceResourceUnitAID. Override to the BURStdet
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:RUNit:AID:PMASk")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:AID[:PMASk]")]
        public void WlanSourceResourceUnitAID(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int k = 0;
            // Uses the same flat layout as the SID handler, filling m_sourceRUAID per selected
            // port after the mask and count check passes.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "KS:WLAN:SOURce:RUNit:AID[:PMASk]"))
            {
                foreach (int portNumber in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int j = 0; j < m_sourceRUCount[i]; j++)
                    {
                        m_sourceRUAID[i][j] = parms[k];
                        k++;
                    }
                    i++;
                }
            }
        }
        /// <summary>
        /// WlanSourceResourceUnitPLLength. Override to the BURStdet
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:RUNit:PLLength[:PMASk]")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:PLLength:PMASk")]
        public void WlanSourceResourceUnitPLLength(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int k = 0;
            // Uses the same flat layout as the SID handler, filling m_sourceRUPLLength per
            // selected port from consecutive parms values.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "KS:WLAN:SOURce:RUNit:PLL[:PMASk]"))
            {
                foreach (int portNumber in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int j = 0; j < m_sourceRUCount[i]; j++)
                    {
                        m_sourceRUPLLength[i][j] = parms[k];
                        k++;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// QcomRch. Accepted and ignored.
        /// This was part of the QCRatelq.dll in the 89600 app.
        /// </summary>
        [Intercept("QCOM:RCH")]
        public void QcomRch(string dummy_value)
        {
        }

        /// <summary>
        /// WlanSourcePlaying.
        /// Returns 1 while any active source instrument has not completed playing its list, otherwise 0.
        /// This was part of the QCRatelq.dll in the 89600 app.
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:SWEeping?")]
        public int WlanSourcePlaying()
        {
            // Starts at 0, so with no active instruments the query reports that nothing is
            // playing.
            int nRetVal = 0;

            // Only source port group 1 is polled, in the order its active instruments are listed.
            foreach ( InstIo inst in m_wlanSourcePorts[1].ActiveInsts )
            {
                // A reply of 0 marks that instrument's list as not complete; the loop stops at the
                // first such instrument, so later instruments are not queried.
                int playingState = inst.QueryInt("SOUR:LIST:PLAY:COMP?");
                if (playingState == 0)
                {
                    nRetVal = 1;
                    break;
                }
            }
            return nRetVal;
        }


	    /// <summary>
	    /// WlanSourceArbSampleRate
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
	    /// </summary>
	    [Intercept(":QCOM:WLAN:SOURce:ARB:SRATe")]
	    public void WlanSourceArbSampleRate( double rate )
	    {
	    }

	    /// <summary>
        /// WlanSourceArbPercentOfScale
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
	    /// </summary>
	    [Intercept(":QCOM:WLAN:SOURce:ARB:PSCale")]
	    public void WlanSourceArbPercentOfScale( double percentage )
        {
        }

	    #endregion 

        #region Translator Process Functions

        /// <summary>
        /// KsTranaltorPID. Returns the process id of this translator.
        /// </summary>
        [Intercept("KS:TRANslator:PROCess:ID?")]
        public int KsTranaltorPID(string fullText)
        {
            // Stays 0 if reading the current process fails, so a reply of 0 means no id was
            // obtained.
            int pid = 0;
            try
            {
                pid = Process.GetCurrentProcess().Id;
            }
            catch (Exception ex)
            {
                Output.Log("Warning", "", "KS:TRANslator:PROCess:ID? ex: " + ex.Message, "");
            }
            return pid;
        }

        /// <summary>
        /// KsTranaltorKillByPID. Ends the translator process with the given id.
        /// </summary>
        [Intercept("KS:TRANslator:PROCess:KILL")]
        public void KsTranaltorKillByPID(string fullText, int pid)
        {
            try
            {
                // GetProcessById throws for an id with no running process; that exception lands in
                // the catch and is only logged.
                Process process = Process.GetProcessById(pid);
                // Only a process whose name matches this process's name, ignoring case, is killed;
                // any other id is logged as a warning and left running.
                if (!string.Equals(process.ProcessName, Process.GetCurrentProcess().ProcessName, StringComparison.OrdinalIgnoreCase))
                {
                    Output.Log("Warning", "", "KS:TRANslator:PROCess:KILL: process " + pid + " is not a translator process", "");
                    return;
                }
                process.Kill();
            }
            catch (Exception ex)
            {
                Output.Log("Warning", "", "KS:TRANslator:PROCess:KILL ex: " + ex.Message, "");
            }
        }

        /// <summary>
        /// KsTranaltorStartWait. Waits about the given number of seconds.
        /// </summary>
        [Intercept("KS:TRANslator:PROCess:STARt:WAIT")]
        public void KsTranaltorStartWait(string fullText, int waitTime = 240)
        {
            try
            {
                Cmd cmd = new Cmd();
                // ping -n sends the given number of echo requests to the loopback address about
                // one second apart, so the wait is roughly waitTime minus one seconds, about four
                // minutes with the default of 240; output is discarded by >nul.
                cmd.RunCmdandWait("ping -n " + waitTime + " 127.0.0.1 >nul");
            }
            catch (Exception ex)
            {
                Output.Log("Warning", "", "KS:TRANslator:PROCess:STARt:WAIT: " + ex.Message, "");
            }
        }

        /// <summary>
        /// KsTranaltorStartByModuleNumber. Starts another translator with the configuration of the given module.
        /// </summary>
        [Intercept("KS:TRANslator:PROCess:STARt:MODule")]
        public void KsTranaltorStartByModuleNumber(string fullText, int moduleNumb)
        {
            try
            {
                Cmd cmd = new Cmd();
                // The config file name is built by appending the number, so module 3 loads
                // UserDefaultConfig3.xml; the /r and /multiple switches are passed along
                // unchanged.
                cmd.RunCmd("Start Agilent.Translator.exe /r /multiple /load:UserDefaultConfig" + moduleNumb + ".xml");
            }
            catch (Exception ex)
            {
                // A failure to start is only logged, and the command returns nothing to the
                // caller.
                Output.Log("Warning", "", "KS:TRANslator:PROCess:STARt:MODule: " + ex.Message, "");
            }
        }

        #endregion
    	
	    #region WLAN Sense Functions

        /// <summary>
        /// WlanSenseLoopback. Switches the loopback test on (1) or off.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:LOOPback")]
        public void WlanSenseLoopback(string fullText, int loopback)
        {
            // Only the value 1 turns loopback on; 0 or any other integer turns it off.
            if (loopback == 1)
            {
                m_wlanloopbackTest = 1;
                return;
            }
            m_wlanloopbackTest = 0;
        }

	    /// <summary>
	    /// WlanSenseListMaxDuration.
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
	    /// </summary>
	    [Intercept("QCOM:WLAN:SENSe:LIST:MAXDuration?")]
	    public double WlanSenseListMaxduration()
        {
            bTrigArmedOnLastCommand = false;
            // A fixed maximum of 1000.0 is reported whatever the instrument state.
            return 1000.0;
        }

	    /// <summary>
	    /// WlanSenseListMaxCount. 
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
	    /// </summary>
	    [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:MAXCount?")]
	    public string WlanSenseListMaxcount()
        {
            bTrigArmedOnLastCommand = false;
            // The count is returned as text, unlike the numeric duration query above.
            return "1000";
        }
	    /// <summary>
	    /// WlanSenseListCount. Return number of lists that were sent to the SA
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
	    /// </summary>
	    [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:COUNT?")]
	    public int WlanSenseListCount()
        {
            bTrigArmedOnLastCommand = false;
            // Returns m_wlanSenseListSegmentCount as it was last set elsewhere; this query does
            // not change it.
            return m_wlanSenseListSegmentCount;
		    
	    }
	    /// <summary>
	    /// WLanSenseListTest
	    /// </summary>
        [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:TEST")]
        public void WLanSenseListTest(int dut_port_mask,string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            // Walks the mask as the primary channel handler does: parms[i] and
            // m_wlanConfModulation[i] use the position among set bits, not the port number.
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x01) > 0)
                {
                    // When Str2Bool rejects the text, a data-out-of-range error is pushed and the
                    // walk continues with the next selected port.
                    if (!Str2Bool(parms[i], ref m_wlanConfModulation[i]))
                        m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:CONFigure:MODulation " + parms[i]);
                    i++;
                }
                dut_port_mask >>= 1;
            }
        }
        /// <summary>
	    /// WlanRxStart
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// </summary>
        [Intercept("QCOM:WLAN:RX:STARt")]
	    public void WlanRxStart(string fullText)
	    {
            // Only the flag changes; no instrument is written.
            b_wlanRxIndicator = true;
	    }
   	    /// <summary>
	    /// WlanRxStop
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// </summary>
        [Intercept("QCOM:WLAN:RX:STOP")]
	    public void WlanRxStop(string fullText)
	    {
            // Cleared here and set again by QCOM:WLAN:RX:STARt.
            b_wlanRxIndicator = false;
	    }

        #endregion

        #region areas for validation etc.

        #region WLAN Source Modulated Region

        /// <summary>
        /// WlanSourcePPDUExtended.
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:PPDU:EXTended[:PMASk]")]
        [Intercept("QCOM:WLAN:SOURce:PPDU:EXTended:PMASk")]
        public void WlanSourcePPDUExtended(string fullText, int pmasIndex, int dut_port_mask, int port_mask, string[] ppduExtended)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            // Values are stored only when the check on the active mask, the requested mask and the
            // value count passes.
            if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, ppduExtended.Length, "QCOM:WLAN:SOURce:PPDU:EXTended[:PMASk]"))
            {
                foreach (int portNumber in  m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // "0" and "1" become "OFF" and "ON"; any other text, such as "none", is stored
                    // as given; i is the position among selected ports.
                    if (ppduExtended[i] == "0") m_sourcePPDUExtended[i] = "OFF";
                    else if (ppduExtended[i] == "1") m_sourcePPDUExtended[i] = "ON";

                    else m_sourcePPDUExtended[i] = ppduExtended[i];
                    i++;
                }
            }
        }

        #endregion

        #region WLAN Sense Functions

        /// <summary>
        /// WlanSensePPDUExtended.
        /// Transalates this driver command QCOM:WLAN:SENSe:PPDU:EXTended <std802ac_ext>
        /// std802ac_ext = none, ON or OFF
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:PPDU:EXTended[:PMASk]")]
        [Intercept("QCOM:WLAN:SENSe:PPDU:EXTended:PMASk")]
        public void WlanSensePPDUExtended(string fullText, int pmasIndex, int dut_port_mask, int port_mask, string[] ppduExtended)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            // Same check and mapping as the source handler, applied to the sense port group and
            // stored in m_sensePPDUExtended.
            if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask,ppduExtended.Length, "QCOM:WLAN:SENSe:PPDU:EXTended[:PMASk]"))
            {
                foreach (int portNumber in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    if (ppduExtended[i] == "0") m_sensePPDUExtended[i] = "OFF";
                    else if (ppduExtended[i] == "1") m_sensePPDUExtended[i] = "ON";
                    else m_sensePPDUExtended[i] = ppduExtended[i];
                    i++;
                }
            }
        }

        /// <summary>
        /// WLanSenseConfigureTraining. 
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:CONFigure:TRAining:PMASk")]
        [Intercept("QCOM:WLAN:SENSe:CONFigure:TRAining[:PMASk]")]
        public void WLanSenseConfigureTraining(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int portMask = 1;
            int i = 0;
            // Walks the mask from the lowest bit, converting each selected entry with Str2Bool
            // into m_wlanConfigTraining at the same positional index.
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x01) > 0)
                {
                    // A rejected value pushes a data-out-of-range error, and the walk goes on to
                    // the next selected port.
                    if (!Str2Bool(parms[i], ref m_wlanConfigTraining[i])) 
                        m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:CONFigure:TRAining: " + parms[i]); 
                    i++;
                }
                dut_port_mask >>= 1;
                portMask++;
            }
        }
        /// <summary>
        /// WLanSenseParameters. 
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:PARameters?")]
        public string WLanSenseParameters()
        {
            bTrigArmedOnLastCommand = false;
            // Returns the stored parameter text as it is; this query does not build or change it.
            return m_wlanSenseParameters;
        }

	    #endregion

        #region Read from driver and check if different now.
        /// <summary>
        /// Stores per-RU power for the selected source ports in m_sourceRUPower, using the same
        /// flat layout as the SID handler: after the mask and count check passes, each selected
        /// port takes m_sourceRUCount[i] consecutive values from parms; no instrument is written.
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:RUNit:POWer[:LEVel]:PMASk")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:POWer[:LEVel][:PMASk]")]
        public void WlanSourceResourceUnitPower(string fullText, int pmasIndex, int dut_port_mask, int ruCount, double[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int k = 0;
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:POWer[:LEVel][:PMASk]"))
            {
                foreach (int portNumber in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // For example, counts 1 and 2 with parms {-10, -12, -14} give -10 to the first
                    // port and -12 and -14 to the second.
                    for (int j = 0; j < m_sourceRUCount[i]; j++)
                    {
                        m_sourceRUPower[i][j] = parms[k];
                        k++;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// WlanSenseResourceUnitPower. 
        /// QCOM:WLAN:SENSe:RUNit:POWer:TARGet[:LEVel] <power>{,<power>}
        /// Receiver part of EXM does nothing right now but this validation check is necessary for the translator.
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:RUNit:POWer:TARGet[:LEVel]:PMASk")]
        [Intercept("QCOM:WLAN:SENSe:RUNit:POWer:TARGet[:LEVel][:PMASk]")]
        public void WlanSenseResourceUnitPower(string fullText, int pmasIndex, int dut_port_mask, int ruCount, double[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int k = 0;
            // Uses the sense check and m_senseRUCount, so the sense RU layout per port can differ
            // from the source one.
            if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:POWer:TARGet[:LEVel][:PMASk]"))
            {
                // Take advantage of foreach counter to just count the enumerables of the collection
                foreach (int portNumber in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int j = 0; j < m_senseRUCount[i]; j++)
                    {
                        // Values are only stored; nothing is sent to the receiver here.
                        m_senseRUPower[i][j] = parms[k];
                        k++;
                    }
                    i++;
                }
            }

        }

        #endregion

	    /// <summary>
	    /// WlanCalculateObw returns the Obw value as a string. This is because the Ratelq string format is returned.
	    /// There are 'N' number of active instruments and true to 89600 mimo operation, only the result for the active port that was asked for in the 
	    /// command is returned.
	    /// </summary>
	    [Intercept("QCOM:WLAN:CALCulate:OBW?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:OBW?")]
        public string WlanCalculateObw(string fullText,int obwIndex)
        {
            bTrigArmedOnLastCommand = false;
            // Only element 0 of BurstGood and Obw is passed, together with obwIndex, and the
            // string that ActivePortResultSeqan returns is the reply.
            return ActivePortResultSeqan( obwIndex,m_obwResults.BurstGood[0],m_obwResults.Obw[0]);
        }

        #region WLAN List Sense Functions
        /// <summary>
	    /// WlanSenseListParameters. 
	    /// Translator -Shell- function to pass having to add this to all drivers
	    /// The test is optional now and is only applied if it exists. 
	    /// </summary>
        [Intercept(":QCOM:WLAN:SENSe:LIST:SEGMent:PARameters")]
        public void WlanSenseListParameters(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            // The sense method and the MIMO reconfigure flag are set before the parameters are
            // checked, so they change even when the list turns out to be malformed.
            m_wlanWlanSenseMethod = WlanSenseMethod.Param;
            senseMimoSyncReconf = true;

            // parms alternates parameter text and stream count, so {"A","2","B","1"} gives two
            // segments: A with 2 streams and B with 1.
            int nSegments = parms.Length / 2; // Parameter and Stream count per each List point is in the sequence
            // Both arrays are replaced before validation. On an error they hold the segments
            // parsed before the failure and default values after it.
            m_wlanSenseListParameter = new string[nSegments];
            m_wlanSenseListStreamCount = new int[nSegments];
            int i = 0;
            try
            {
                // An odd number of entries throws at once, and because i has not moved, the catch
                // reports index 0.
                if (parms.Length - 2 * nSegments > 0) throw new Exception();
                for (int j = 0; j < nSegments; j++)
                {
                    m_wlanSenseListParameter[j] = parms[i];
                    i++;
                    // Int32.Parse throws on a non-numeric count; i then points at that count
                    // entry, so {"A","x"} reports index 1.
                    m_wlanSenseListStreamCount[j] = Int32.Parse(parms[i]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SENSe:LIST:SEGMent:PARameters at index " + i.ToString());
            }
        }

	    #endregion


        #endregion

        /// <summary>
        /// Generates and exports an 11ax waveform. An 11ac setup is built first only to take its
        /// custom spatial mapping matrix for the requested chains and streams, and that matrix
        /// seeds an 11ax setup. Returns false without generating anything when BCC is requested at
        /// a width other than 20 MHz; otherwise returns true after the settings and waveform files
        /// are written.
        /// </summary>
        public static bool axWfmGenerationOnTheFly(Agilent.SignalStudio.Wlan11ax.Bandwidth bw, int numtxChain, int Nss, double gi, int mcs, string coding, string waveformname, int para_wfm11axLTF, bool macAddressMulticast)
        {
            string macAddress = "0x010000C0FFEE";
            // The multicast flag picks one of two fixed address strings, and the chosen string
            // fills all four MAC header addresses below.
            if (!macAddressMulticast)
                macAddress = "0x000000C0FFEE";
            Agilent.SignalStudio.N7617.Wlan11acAPI waveformAPI_11ac = new Agilent.SignalStudio.N7617.Wlan11acAPI();

            waveformAPI_11ac.New();
            waveformAPI_11ac.SetWlan11acFunction(Agilent.SignalStudio.N7617.Mimo11acFunction.Advanced);

            // 160 is divided by the channel width in MHz to give the oversampling ratio: 40 MHz
            // gives 4, and 20 MHz gives 8. 80+80 divides by 80 and gets 2, and any unlisted width
            // falls back to the 20 MHz settings. The windowing length is 6 in every case.
            double samplerate = 160.0;
            switch (bw)
            {
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20MHz:
                    {
                        waveformAPI_11ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW_20MHz;
                        waveformAPI_11ac.WaveformSetup.OversamplingRatio = samplerate / 20;
                        waveformAPI_11ac.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40MHz:
                    {
                        waveformAPI_11ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW_40MHz;
                        waveformAPI_11ac.WaveformSetup.OversamplingRatio = samplerate / 40;
                        waveformAPI_11ac.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80MHz:
                    {
                        waveformAPI_11ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW_80MHz;
                        waveformAPI_11ac.WaveformSetup.OversamplingRatio = samplerate / 80;
                        waveformAPI_11ac.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160MHz:
                    {
                        waveformAPI_11ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW_160MHz;
                        waveformAPI_11ac.WaveformSetup.OversamplingRatio = samplerate / 160;
                        waveformAPI_11ac.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80MHz:
                    {
                        waveformAPI_11ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW_80_80MHz;
                        waveformAPI_11ac.WaveformSetup.OversamplingRatio = samplerate / 80;
                        waveformAPI_11ac.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                default:
                    {
                        waveformAPI_11ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW_20MHz;
                        waveformAPI_11ac.WaveformSetup.OversamplingRatio = samplerate / 20;
                        waveformAPI_11ac.WaveformSetup.WindowingLength = System.Convert.ToInt32(6);
                        break;
                    }
            }


            waveformAPI_11ac.WaveformSetup.Comment = System.DateTime.Now.ToString();

            Agilent.SignalStudio.Wlan11ac.CarrierSetup carrierConfig_11ac = waveformAPI_11ac.WaveformSetup.CarrierConfig;

            Agilent.SignalStudio.Wlan11ac.UserSetup userSetup = carrierConfig_11ac.UserSetups[0];
            userSetup.NumOfSpatialStreams = 1;
            carrierConfig_11ac.NumOfTransmitChains = numtxChain;
            userSetup.NumOfSpatialStreams = Nss;
            carrierConfig_11ac.SpatialMappingScheme = Agilent.SignalStudio.Wlan11ac.SpatialMappingScheme.Custom;
            // The matrix is read before the 11ac API reference is dropped and is the only thing
            // carried over into the 11ax setup.
            Agilent.SignalStudio.Complex[,] spatialMappingMatrix=carrierConfig_11ac.SpatialMappingMatrix.Data;
            waveformAPI_11ac = null;

            Agilent.SignalStudio.N7617.Wlan11axAPI waveformAPI_11ax = new Agilent.SignalStudio.N7617.Wlan11axAPI();

            waveformAPI_11ax.New();
            waveformAPI_11ax.SetWlan11axFunction(Agilent.SignalStudio.N7617.Mimo11axFunction.Advanced);

            // The generation mode is set to the custom-matrix option before the 11ac matrix is
            // assigned at the carrier level further down.
            waveformAPI_11ax.WaveformSetup.GenerationMode = Agilent.SignalStudio.Wlan11ax.GenerationMode.CustomMappingMatrix;

            samplerate = 160.0;

            // Same width-to-ratio mapping as the 11ac switch above, applied to the 11ax setup.
            switch (bw)
            {
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20MHz:
                    {
                        waveformAPI_11ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20MHz;
                        waveformAPI_11ax.WaveformSetup.OversamplingRatio = samplerate / 20;
                        waveformAPI_11ax.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40MHz:
                    {
                        waveformAPI_11ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40MHz;
                        waveformAPI_11ax.WaveformSetup.OversamplingRatio = samplerate / 40;
                        waveformAPI_11ax.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80MHz:
                    {
                        waveformAPI_11ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80MHz;
                        waveformAPI_11ax.WaveformSetup.OversamplingRatio = samplerate / 80;
                        waveformAPI_11ax.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160MHz:
                    {
                        waveformAPI_11ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160MHz;
                        waveformAPI_11ax.WaveformSetup.OversamplingRatio = samplerate / 160;
                        waveformAPI_11ax.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80MHz:
                    {
                        waveformAPI_11ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80MHz;
                        waveformAPI_11ax.WaveformSetup.OversamplingRatio = samplerate / 80;
                        waveformAPI_11ax.WaveformSetup.WindowingLength = 6;
                        break;
                    }
                default:
                    {
                        waveformAPI_11ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20MHz;
                        waveformAPI_11ax.WaveformSetup.OversamplingRatio = samplerate / 20;
                        waveformAPI_11ax.WaveformSetup.WindowingLength = System.Convert.ToInt32(6);
                        break;
                    }
            }

            waveformAPI_11ax.WaveformSetup.Comment = System.DateTime.Now.ToString();

            Agilent.SignalStudio.Wlan11ax.CarrierSetup carrierConfig_11ax = waveformAPI_11ax.WaveformSetup.CarrierConfig;

            Agilent.SignalStudio.Wlan11ax.UserSetup userSetup_11ax = carrierConfig_11ax.UserSetups[0];
            // Streams are set to 1 before the chain count changes and to Nss afterwards, in the
            // same order as the 11ac setup.
            userSetup_11ax.NumOfSpatialStreams = 1;
            carrierConfig_11ax.NumOfTransmitChains = numtxChain;
            userSetup_11ax.NumOfSpatialStreams = Nss;
            carrierConfig_11ax.SpatialMappingMatrix = new Agilent.SignalStudio.N7617.ComplexMatrix(spatialMappingMatrix);

            // The coding text is lower-cased and matched as a substring, so any text containing
            // "bcc" in any case selects BCC.
            if (coding.ToLower().Contains("bcc"))
            {
                // BCC is accepted only at 20 MHz; other widths return false before any file is
                // saved or generated.
                if (bw != Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20MHz)
                    return false;
                userSetup_11ax.CodingType = Agilent.SignalStudio.Wlan11ax.CodingType.BCC;
            }
            else
            {
                // For non-BCC text, LDPC is set explicitly only at 20 MHz; wider channels keep the
                // coding type the new setup already had.
                if (bw == Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20MHz)
                    userSetup_11ax.CodingType = Agilent.SignalStudio.Wlan11ax.CodingType.LDPC;
            }
            userSetup_11ax.McsIndex = mcs;

            Agilent.SignalStudio.Wlan11ax.MpduSetup mpduSetup1 = userSetup_11ax.MpduSetups[0];

            mpduSetup1.MacHeader.Enable = true;
            mpduSetup1.MacHeader.FrameControlContents = (int)Convert.ToInt16("0x0800", m_wlamMaxMimoChannels);
            // Address 1
            mpduSetup1.MacHeader.Address1Enable = true;
            mpduSetup1.MacHeader.Address1Contents = Convert.ToInt64(macAddress, m_wlamMaxMimoChannels);
            // Address 2
            mpduSetup1.MacHeader.Address2Enable = true;
            mpduSetup1.MacHeader.Address2Contents = Convert.ToInt64(macAddress, m_wlamMaxMimoChannels);
            // Address 3
            mpduSetup1.MacHeader.Address3Enable = true;
            mpduSetup1.MacHeader.Address3Contents = Convert.ToInt64(macAddress, m_wlamMaxMimoChannels);
            // Address 4
            mpduSetup1.MacHeader.Address4Enable = true;
            mpduSetup1.MacHeader.Address4Contents = Convert.ToInt64(macAddress, m_wlamMaxMimoChannels);
            // Sequence Control
            mpduSetup1.MacHeader.SeqControlEnable = true;
            mpduSetup1.MacHeader.SeqControlContents = (int)Convert.ToInt16("0x0000", m_wlamMaxMimoChannels);

            ((Agilent.SignalStudio.N7617.SigGenConfig)waveformAPI_11ax.Hardware.SGArray[0]).MarkerRoutingPulse = Agilent.SignalStudio.N7617.MarkerRouting.B;
            ((Agilent.SignalStudio.N7617.SigGenConfig)waveformAPI_11ax.Hardware.SGArray[0]).MarkerRoutingAlcHold = Agilent.SignalStudio.N7617.MarkerRouting.B;

            // Gap and Idle Time - PPDU to PPDU
            waveformAPI_11ax.WaveformSetup.HeadIdleInterval = System.Convert.ToDouble(2) * 0.000001;
            // Both intervals are in seconds: 100 microseconds between frames, after the 2
            // microsecond head idle set just above.
            waveformAPI_11ax.WaveformSetup.FrameIdleInterval = System.Convert.ToDouble(100) * 0.000001;
            // The settings file is saved under C:\NVARB\scp and named after waveformname before
            // Generate runs.
            waveformAPI_11ax.SaveSettingsFile("C:\\NVARB\\scp\\" + waveformname + ".scp");
            waveformAPI_11ax.Generate();
            string[] waveformFileName = new string[numtxChain];
            // One file name per transmit chain: with 2 chains and the name w, the files are
            // w_0.wfm and w_1.wfm in C:\NVARB\temp, while a single chain gets w.wfm with no
            // suffix.
            for (int i = 0; i < numtxChain; i++)
            {
                if (numtxChain > 1)
                    waveformFileName[i] = "C:\\NVARB\\temp\\" + waveformname + "_" + (i).ToString() + ".wfm";
                else
                    waveformFileName[i] = "C:\\NVARB\\temp\\" + waveformname + ".wfm";
            }
            waveformAPI_11ax.ExportWaveform(waveformFileName);
            waveformAPI_11ax = null;
            return true;
        }

        /// <summary>
        /// Writes RU settings as comma-separated text, one line per array: a label followed by the
        /// first RUCount values. Every array must hold at least RUCount entries, and
        /// File.WriteAllText replaces any existing file at filePath.
        /// </summary>
        private void GenerateExcel(string filePath, int RUCount, int nSigbSymbols, int[] RUSize, int[] RUState, int[] RUUsers, int[] STS, string[] Modulation, int[] MCS)
        {
            StringBuilder sb = new StringBuilder();
            string headerLine = "";
            string detailLine = "";

            headerLine = "SIG-B Symbols";
            // A value of 2 SIG-B symbols gives the line "SIG-B Symbols,2".
            detailLine = string.Format("{0},{1}", headerLine, nSigbSymbols);
            sb.AppendLine(detailLine);

            headerLine = "Vector-RU Size";
            detailLine = string.Format("{0}", headerLine);
            // Each value is appended after a comma, so RUCount 2 and RUSize {26, 52} give
            // "Vector-RU Size,26,52"; RUCount 0 leaves only the label.
            for (int i = 0; i < RUCount; i++) detailLine = string.Format("{0},{1}", detailLine, RUSize[i]);
            sb.AppendLine(detailLine);

            headerLine = "Vector-RU State";
            detailLine = string.Format("{0}", headerLine);
            for (int i = 0; i < RUCount; i++) detailLine = string.Format("{0},{1}", detailLine, RUState[i]);
            sb.AppendLine(detailLine);

            headerLine = "Vector-Number of Users Per each RU";
            detailLine = string.Format("{0}", headerLine);
            for (int i = 0; i < RUCount; i++) detailLine = string.Format("{0},{1}", detailLine, RUUsers[i]);
            sb.AppendLine(detailLine);

            headerLine = "Vector-Number of STS Per each user in each RU";
            detailLine = string.Format("{0}", headerLine);
            for (int i = 0; i < RUCount; i++) detailLine = string.Format("{0},{1}", detailLine, STS[i]);
            sb.AppendLine(detailLine);

            headerLine = "Vector-Modulation Format Per each user in each RU";
            detailLine = string.Format("{0}", headerLine);
            for (int i = 0; i < RUCount; i++) detailLine = string.Format("{0},{1}", detailLine, Modulation[i]);
            sb.AppendLine(detailLine);

            headerLine = "Vector-MCS Per each user in each RU";
            detailLine = string.Format("{0}", headerLine);
            for (int i = 0; i < RUCount; i++)
            {
                // An MCS of 999 is written as 0 and every other value as it is, so {999, 7} gives
                // ",0,7" after the label.
                if (MCS[i] == 999)
                    detailLine = string.Format("{0},{1}", detailLine, 0);
                else
                    detailLine = string.Format("{0},{1}", detailLine, MCS[i]);
            }

            sb.AppendLine(detailLine);
            File.WriteAllText(filePath, sb.ToString());
        }

        /// <summary>
        /// Loads a file on the instrument by path. One-button mode sends :CONFigure:EVM and then
        /// the AXC load form, in that order. Otherwise only the WLAN settings load form is sent.
        /// </summary>
        public void LoadCSVFile(InstIo inst, string filePath, bool oneButtonMode)
        {
            // A null path becomes an empty one, and each single quote is doubled so the path stays
            // one SCPI quoted string: a'b is sent as 'a''b'.
            string scpiPath = (filePath ?? "").Replace("'", "''");
            if (oneButtonMode)
            {
                inst.Write(":CONFigure:EVM");
                inst.Write(":MMEM:LOAD:AXC '" + scpiPath + "'");
                // Returns here so the WLAN settings load below is not sent as well.
                return;
            }
            inst.Write(":MMEM:LOAD:SET:WLAN '" + scpiPath + "'");
        }

       #endregion
    }
}
