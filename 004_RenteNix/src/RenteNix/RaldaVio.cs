/*
 * Runs Bluetooth transmit measurements on analyzer modules, and declares the configuration and
 * state fields this partial class uses for WLAN, Bluetooth, Zigbee and cellular work. The
 * Bluetooth path switches each instrument to a mode, routes its RF ports from a DUT port mask,
 * then either builds and arms a list-sequencer acquisition (Seqan) or configures and starts a
 * front-panel style measurement (Obm). A matching fetch later copies results into per-module
 * result arrays indexed by ModuleIndex. Every initiate and fetch walks the ActiveInsts of the
 * sense port set for one DUT index and advances a counter i into the caller's bool arrays, so
 * those arrays must follow the ActiveInsts order. Path loss looked up at the sense frequency is
 * subtracted from levels sent to the instrument and added back to fetched power values. The Seqan
 * pair shares the seq field: the initiate fills it and the fetch reads it.
 */
using System;
using System.Collections.Generic;
using Agilent.Interceptor.Framework;
using Agilent.SignalStudio.N7617;
using Platform.Ext;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Declarations

        // Waveforms used for captures in execute
        private const string GSM_WAVEFORM = "QC_GSM_DL.wfm";
        private const string C2K_WAVEFORM = "QC_C2K_DL_RC1.wfm";
        private const string WCDMA_WAVEFORM = "QC_WCDMA_DL_ALLUPTPC.wfm";
        private const string WCDMA_WAVEFORM_CPICH_ONLY = "QC_WCDMA_DL_ALLUPTPC_CPICH_Only.wfm";

        /// <summary>
        /// Fixed count of 16, held as a compile-time constant.
        /// </summary>
        private const int m_wlamMaxMimoChannels = 16;
         
        /// <summary>
        /// Public constant of 20, so other classes can size arrays against it without an instance.
        /// </summary>
        public const int USER_INFO_ELEMENT_COUNT = 20;

        //Results for the BT
        private BTSeqsResult[] btSequencesResult;

        //These will be used for syncronizing BT and WLAN
        private int m_btSenseRate;
        private int m_btSourceRate;
        private int m_btFreqErrorDutPortIndex;
        private bool m_btSenseUsedWlanMode = false;

        private VisaDevice xSA;
        private VisaDevice xSG;
        private bool isSASGConfig;
        private int g_fwVersion;
        private string[] m_addresses;

        //Instrument board level parameters
        private int m_AnaylzerRemotesyncDelayMs = 0; // ms ; in ms
        private int m_iscalNeeded;
        private int m_iscalCheck;

        private int m_wlanloopbackTest = 0;
        private int m_wlanevmIqCompensation = 0;
        private int m_wlanevmIqCompensationFromIniFile = 0;
        private int m_wlanevmPilotTracking_Amp = 0;
        private int m_11axTemp = 0;
        private int m_wlanEqUseLLTF = 0;
        private int m_wlanSourceWfmMarkerImprove = 0;
        private int m_wlanSourceS2Marker = 0;
        private int m_wlanCommandsCheck = 0;
        private int m_wlanclipfegain = 0;
        private int m_wlan11bEq = 0;

        private int m_wlanListSourceContTx = 0;
        private int m_simplepowetriggersetup = 0;
        private int m_simplepowermeasureleveloffset = 0;
        private int m_simplepowertriggerleveloffset = 0;
        private int m_wlanCalibrationtriggerholdofftypeseqan = 0;
        private int m_wlantriggerholdoffseqan = 0;
        private int m_wlanVerificationtriggerholdoffseqan = 0;
        private int m_wlanextratriggerdelay = 0;
        private int m_wlantpcretrycount = 0;
        
        /// <summary>
        /// Defaults of 200 and 100; they apply until configuration replaces them.
        /// </summary>
        private int wlan_acqDuration = 200;
        private int wlan_changeMaskSleepTime = 100;

        private int m_wlanwaveformonthefly = 0;
        private int m_wlanwaveformfwgeneration = 0;

        private double m_wlanTpcCaptureOffset;
        private int m_wlanXtalTriggerType = 0;
        private int m_wlanSemSpanOffset160 = 0;

        private int m_completePreset = 0;

        private int m_deleteCorrectionTables = 0;

        private bool sclRateNew = false;
        /// <summary>
        /// Considers if using WLAN MIMO standards for ON-THE-FLY generation or if using WLAN SS/Testmode versions
        /// </summary>
        private bool m_wlanSubCarrierSpacingAdjustRateNew = false;

        private bool evmMeasureError = false;
        
        private int m_wlandiscardwrongmeasurement = 0;

        /// <summary>
        /// Starts at 420 * 4 = 1680, with the unit in microseconds as the _us suffix shows.
        /// </summary>
        private int m_wlanWlanMimoMeasTime_us = 420 * 4;
        private int m_wlanMaskMultipleAcq = 0;
        private int m_wlanMimoMaskMultipleAcq = 0;
        
        private int m_wlancomplexcorrection = 0;
        private int m_wlanListModeAcqMeasOffset_ms = 0;
        private double m_wlanListModeAstEvmMeasOffset_ms = 0;
        private int m_wlanSourceListmodePacketCountAdjust = 0;
        private double m_wlansourcelistmodemeasoffsetbefore_ms = 0.0;
        private double m_wlanlistmodesimulation = 0.0;

        private int m_wlansourcewfmplaytimingforhemcs0_us=0;
        private int m_wlansourcewfmplaytimingforhemcs1_us=0;
        private int m_wlansourcewfmplaytimingforvhtmcs0_us=0;
        private int m_wlansourcewfmplaytimingforvhtmcs1_us = 0;

        private int m_sourceBtPa = 0;
        private double m_sourceBtLosses = 0;

        private int m_PathLossTableResetMethod=0;
        private int m_sourceZigbeePa = 0;
        private int m_setAuxAsDownlink = 0;
        private int m_TestModeEnable_Bt = 0;
        private int m_TestModeEnable_Zigbee = 0;

        private int m_wlanSourceMethodForBlk = 0;
        private int m_wlansempeakmargin;
        private int m_removeFirstSourceStep;
        private int m_offsetAtLowSeqanRanges;
        private int m_offsetPeakPowerMargin;
        private int m_numberSourceStepsLowLevel;

        /// <summary>
        /// Delegate of the base class type; it stays null until assigned, so any caller has to
        /// handle the unset case.
        /// </summary>
        private InterceptorBehavior.CommandHistoryDelegate _GetHistory = null;

        private int SEQ_STUDIO_DEBUG = 0;
        private int IQ_DEBUG=0;
        private int INIT_DEBUG = 0;

        /// <summary>
        /// These timers are static, so one timer of each kind is shared by every instance of this
        /// class, while the in-progress flags below belong to each instance.
        /// </summary>
        private static System.Timers.Timer AlignmentTimer;
        private static System.Timers.Timer ModeSwitchTimer;
        bool bAlignmentInProgress = false;
        bool bModeSwitchInProgress = false;

        private bool bSkipPortCorrAssignment = false;

        private PipedExtInstrument instrument=null;

        private bool m_wlanIsLicensed = false;
        private bool m_bluetoothIsLicensed = false;
        private bool m_zigbeeIsLicensed = false;
        private bool m_cellularIsLicensed = false;

        private bool m_wlanDemodHasPower = false;
        private bool m_wlanDemodHasMimoEnhancements = false;
        private bool m_wlanDemodHasMimoSmask = false;
        /// <summary>
        /// Indicates if the mask PASS/FAIL analysis had multiple bursts
        /// or a single burst.
        /// </summary>
        private bool m_wlanMIMOMultiBurstDetection = false;

        private int m_moduleIndex;

        /// <summary>
        /// Backing field; the initiate methods set the bTrigArmedOnLastCommand member when they arm
        /// once, without averaging.
        /// </summary>
        private bool _bTrigArmedOnLastCommand;

        private bool bIsSourceListArmed = false;
        private bool bIsArbSourceChanged = true;

        /// <summary>
        /// Written by BtSenseInitiateSeqan, which resets it to SingleAcq each time it builds an
        /// acquisition.
        /// </summary>
        private SequenceType sequenceType = SequenceType.SingleAcq;

        bool bUseIntantaneousFreq = false;

        double trigOffset = 0.0;
        double trigLevel = 0.0;

        int IQFormat = 0;

        /// <summary>
        /// Check if the program has a pathloss table to use in Source
        /// </summary>
        private bool g_UseKSSourcePathLoss;
        /// <summary>
        /// Check if the program has a pathloss table to use in Sense
        /// </summary>
        private bool g_UseKSSensePathLoss;

        private int apvtTrigTimeout = 0;
        private double apvtTrigLevel = 0;

        private int m_wlanSenseEvmRangeSearch = 0;
        private int longPktEvmSymbolChainNumber;

        /// <summary>
        /// Per-result OFDMA storage with min and max EVM arrays alongside; the result array starts
        /// null until results are produced.
        /// </summary>
        private RaldaVio.TxModResults[] m_OFDMA_txModResults = null;
        private double[] m_OFDMA_MIMO_EvmChain;
        private double[] m_OFDMA_MIMO_EvmChain_min;
        private double[] m_OFDMA_MIMO_EvmChain_max;

        private SeqsResult[] sequencesResult;

        /// <summary>
        /// Static readonly, so the table is assigned once for the type and shared by every
        /// instance; it maps a byte key to an allocation.
        /// </summary>
        private static readonly Dictionary<byte, RuToneAllocation> RuAllocationTable;

        private int generatorRepeatCount = 0;
        private bool m_useB2HWFix=false;
        private int m_FreqErrorDutPortIndex=0;
        private double m_MinEVM = 0;

        bool m_lastFetchOk = false;
        double g_cwFreqError = 0.0;

        /// <summary>
        /// Check if the waveform needs to be created on the FW
        /// </summary>
        bool b_wfmGenOnFW = false;
    
        /// <summary>
        /// Keeps track of what the DUT mask is for source. This is usefull for DVT issues.
        /// </summary>
        int m_dutPortmask = 0;

        int arbLoadNum = 0;
        bool b_forceSyncStop = false; // this is just for adding a debug command to force a sync stop to train on how to use it

        /// <summary>
        /// Latest port masks and DUT indices are kept so later calls can compare them with a new
        /// request and see whether the setup changed.
        /// </summary>
        int latestArbPmask = 0;

        int latestDutPortMask_Source = 0;
        int latestDutPortMask_Sense = 0;
        int latestPmaskIndex_Sense = 0;
        bool dut_port_mask_sense_change = false;

        private int dutIndex_old = 0;
        private int dut_port_mask_old = 0;
        private int nStreams_old = 0;
        bool senseMimoActive = false;
        bool senseMimoSyncReconf = false;

        bool lastTestRx = false;
        bool lastTestTx = false;

        int latestTxDutIndex = 0;
        int latestRxDutIndex = 0;

        bool newltfTestNode=false;

        private int m_wlanSourceRate = 0;
        private int m_wlanRateForSignalStudio = 0;
        private WlanSourceMethod m_wlanWlanSourceMethod = WlanSourceMethod.StaticWaveform;
        private int m_sourceRUCountAllChains = 0;

        private bool m_wlanSenseUsedWlanMode = false;

        bool m_wlanBwIsConfigured = false;

        int m_WlanSmaskPmask = 0;

        double g_cwPower = 0.0;

        //these vars apply to the RX Module
        private bool m_wlanSenseOFDMA = false;
        private int m_wlanSenseRate = 0;
        private WlanSenseMethod m_wlanWlanSenseMethod = WlanSenseMethod.StaticWaveform;
        private int m_senseRUCountAllChains = 0;

        /// <summary>
        /// Keeps state between: MeasureDone(), and UpdatePowerLevel()
        /// </summary>
        bool bFetchDone = false;

        /// <summary>
        /// Cached flag that is set to true only if discardFirstSegment was set during
        /// the call to RALNOZA API SetupAcquisition().
        /// </summary>
        bool discardFirstSegment = false;

        /// <summary>
        /// List sequences held as an array, apart from the single seq object that the Bluetooth
        /// sequencer methods fill and read.
        /// </summary>
        private ListSequence[] seqs;

        private bool bWlanSourceListSweepCount=false;

        //Zigbee sync variables
        private ZigbeeResult[] zigbeeResult;

        /// <summary>
        /// The Zigbee rate, port index and mode flag mirror the Bluetooth sync fields declared
        /// above.
        /// </summary>
        private int m_zigbeeSenseRate;
        private int m_zigbeeSourceRate;
        private int m_zigbeeFreqErrorDutPortIndex;
        private bool m_zigbeeSenseUsedWlanMode = false;

        #endregion

        /// <summary>
        /// Utility function to set the right mode on trx.
        /// </summary>
        /// <param name="dut_index">DutIndex for the module</param>
        /// <param name="new_mode">New mode to be set</param>
        private void BtSetMode(int dut_index, string new_mode)
        {
            // Holds the last INST:SEL? reply for the instrument being checked.
            string modeCheck;

            // Each active sense instrument of the DUT is queried first. INST:SEL is written only
            // when the reply differs, so an instrument already in the mode is not switched again.
            // The test is an exact string comparison, so any difference in the reply text leads to
            // a write.
            foreach (InstIo btInst in this.m_btSensePorts[dut_index].ActiveInsts)
            {
                modeCheck = btInst.Query("INST:SEL?");

                if (modeCheck != new_mode)
                {
                    btInst.Write("INST:SEL " + new_mode);
                    modeCheck = btInst.Query("INST:SEL?");
                }
            }
        }

        /// <summary>
        /// Utility function to set the right mode on trx.
        /// </summary>
        /// <param name="dut_index">DutIndex for the module</param>
        /// <param name="trx">Index in ExmInstruments</param>
        /// <param name="new_mode">New mode to be set</param>
        private void BtSetMode(int dut_index, int trx, string new_mode)
        {
            // Same check as the other overload, but for a single instrument picked by its trx
            // index in m_exmInsts instead of by looping over the sense ports.
            string modeCheck = this.m_exmInsts.Query(trx, "INST:SEL?");

            if (modeCheck != new_mode)
            {
                this.m_exmInsts.Write(trx, "INST:SEL " + new_mode);
                modeCheck = this.m_exmInsts.Query(trx, "INST:SEL?");
            }
        }

        /// <summary>
        /// Utility method for retrieving BT times helping load the analyzer sequence
        /// </summary>
        /// <param name="std">The current standard - to handle EDR</param>
        /// <param name="rate">The current packet rate</param>
        /// <returns>Burst time in seconds for the analyzer sequence</returns>
        private double BtStdRateToBurstTime(string std, int rate)
        { //get total duration in microseconds for a standard
            // Fixed burst lengths in microseconds, used only by the LE2M case and indexed by rate
            // % 10. For example, rate 13 gives index 3, which is 504 us.
            int[] BtBurstLength = { 1896, 968, 660, 504, 352, 272, 248, 228, 196, 196 };
            // The 800 starting value never survives: every case overwrites it, and an unknown
            // standard throws.
            int us = 800;

            // Each standard string picks a burst-time helper with the value 1500; the two 11n
            // calls differ only in the 20 versus 40 argument. Matching is exact and
            // case-sensitive.
            switch (std)
            {
                case "BT":
                    us = WlanBurstTime11a(rate, 1500);
                    break;
                case "EDR":
                    us = WlanBurstTime11b(rate, 1500, true);
                    break;
                case "LEN":
                    us = WlanBurstTime11n(rate, 20, 1500, true);
                    break;
                case "NULL":
                    us = WlanBurstTime11n(rate, 40, 1500, true);
                    break;
                case "LE2M":
                    us = BtBurstLength[rate % 10];
                    break;
                default:
                    // An unknown standard stops the caller with an exception rather than returning
                    // a default time.
                    throw new Exception("BT Standard not valid");
            }

            // Caps the time at 800 us before converting. For example, 1896 becomes 800, which
            // returns 0.0008 s, while 352 stays as is and returns 0.000352 s.
            us = (us > 800) ? 800 : us;
            double seconds = us * 0.000001;
            return seconds;//convert us to seconds

        }

        /// <summary>
        /// Sets up the source RF ports configuration.
        /// </summary>
        /// <param name="initIndex">Dut Index</param>
        private void BtRFPortConfigurationSource(int initIndex)
        {
            // Handles each active source instrument by module type. A VXTCT or FullDuplex module
            // is changed only when IsSourceConfigured is true, but a VXTHD module is changed
            // without that check.
            foreach (InstIo inst in m_btSourcePorts[initIndex].ActiveInsts)
            {
                if (inst.ModuleType == EXMModuleType.VXTCT && inst.IsSourceConfigured == true)
                {

                    // The active mask is walked bit by bit, with bit 0 standing for DUT port 1 and
                    // j tracking the port number. The loop stops once the remaining mask is 0, so
                    // a zero or negative mask writes nothing.
                    int j = 1;
                    int mask = Convert.ToInt32(this.m_btSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        // Both module numbers are shifted by one, so this is a plain test of
                        // whether port j sits on this instrument's module. Ports on other modules
                        // just shift the mask and move on.
                        int tmp = this.m_btSourcePorts[initIndex].DutPortToModuleNum(j) + 1;
                        if (tmp != inst.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            j++;
                            continue;
                        }
                        // Only ports whose bit is set are routed. For example, mask 0b0101 routes
                        // ports 1 and 3 if they belong to this module.
                        if ((mask & 0x01) > 0)
                        {
                            int tmp2 = this.m_btSourcePorts[initIndex].DutPortToRfioNum(j);
                            // RFIO 3 or 4 is reached by first selecting output RFO and then
                            // choosing the half-duplex output port. 1 or 2 is selected directly,
                            // and any other RFIO number sends nothing.
                            if (tmp2 == 3 || tmp2 == 4 )
                            {
                                inst.Write("FEED:RF:PORT:OUTP RFO");
                                inst.Write("HDUP:PORT:OUTP " + getPortName(tmp2, true));
                            }
                            else if ( tmp2 == 1 || tmp2 == 2)
                            {
                                inst.Write("FEED:RF:PORT:OUTP " + getPortName(tmp2, true));
                            }
                        }

                        // Shifting on every path is what moves j and the mask bit forward
                        // together.
                        mask >>= 1;
                        j++;
                    }
                }
                else if (inst.ModuleType == EXMModuleType.FullDuplex &&
                         inst.IsSourceConfigured == true)
                {
                    int j = 1;
                    int mask = Convert.ToInt32(this.m_btSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int tmp = this.m_btSourcePorts[initIndex].DutPortToModuleNum(j) + 1;

                        if (tmp != inst.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            j++;
                            continue;
                        }
                        if ((mask & 0x01) > 0)
                        {
                            int tmp2 = this.m_btSourcePorts[initIndex].DutPortToRfioNum(j);
                            // A FullDuplex module selects RFIO 1 to 4 straight through
                            // FEED:RF:PORT:OUTP with no half-duplex step.
                            if (tmp2 == 1 || tmp2 == 2 || tmp2 == 3 || tmp2 == 4)
                            {
                                inst.Write("FEED:RF:PORT:OUTP " + getPortName(tmp2, true));
                            }
                        }

                        mask >>= 1;
                        j++;
                    }
                }
                else if (inst.ModuleType == EXMModuleType.VXTHD  )
                {
                    int j = 1;
                    int mask = Convert.ToInt32(this.m_btSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int tmp = this.m_btSourcePorts[initIndex].DutPortToModuleNum(j) + 1;
                        if (tmp != inst.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            j++;
                            continue;
                        }
                        if ((mask & 0x01) > 0)
                        {
                            int tmp2 = this.m_btSourcePorts[initIndex].DutPortToRfioNum(j);
                            // On VXTHD, RFIO 3 or 4 sets input RFIN and output RFHD. Any other
                            // RFIO number, including values outside 1 to 4, falls to output RFO.
                            if (tmp2 == 3 || tmp2 == 4)
                            {
                                inst.Write("FEED:RF:PORT RFIN");
                                inst.Write("FEED:RF:PORT:OUTP RFHD");
                            }
                            else 
                            inst.Write("FEED:RF:PORT:OUTP RFO");
                        }

                        mask >>= 1;
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the sense RF ports configuration.
        /// </summary>
        /// <param name="initIndex">Dut Index</param>
        private void BtRFPortConfigurationSense(int initIndex)
        {
            // Mirrors the source routing for the sense side. Here no module type checks
            // IsSourceConfigured, and the port names come from getPortName with false.
            foreach (InstIo inst in this.m_btSensePorts[initIndex].ActiveInsts)
            {
                if (inst.ModuleType == EXMModuleType.VXTCT )
                {
                    int j = 1;
                    int mask = Convert.ToInt32(this.m_btSensePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int tmp = this.m_btSensePorts[initIndex].DutPortToModuleNum(j) + 1;
                        if (tmp != inst.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            j++;
                            continue;
                        }
                        if ((mask & 0x01) > 0)
                        {
                            int tmp2 = this.m_btSensePorts[initIndex].DutPortToRfioNum(j);
                            // On VXTCT, RFIO 3 or 4 selects input RFIN and then the half-duplex
                            // input port, while 1 or 2 is chosen directly as the input.
                            if (tmp2 == 3 || tmp2 == 4)
                            {
                                inst.Write("FEED:RF:PORT RFIN");
                                inst.Write("HDUP:PORT:INP " + getPortName(tmp2, false)); 

                            }
                            else if (tmp2 == 1 || tmp2 == 2)
                            {
                                inst.Write("FEED:RF:PORT " + getPortName(tmp2,false));
                            }
                        }

                        mask >>= 1;
                        j++;
                    }
                }
                else if (inst.ModuleType == EXMModuleType.FullDuplex)
                {
                    int j = 1;
                    int mask = Convert.ToInt32(this.m_btSensePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int tmp = this.m_btSensePorts[initIndex].DutPortToModuleNum(j) + 1;
                        if (tmp != inst.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            j++;
                            continue;
                        }
                        if ((mask & 0x01) > 0)
                        {
                            int tmp2 = this.m_btSensePorts[initIndex].DutPortToRfioNum(j);
                            // FullDuplex takes any RFIO from 1 to 4 directly as the input port.
                            if (tmp2 == 1 || tmp2 == 2 || tmp2 == 3 || tmp2 == 4)
                            {
                                inst.Write("FEED:RF:PORT " + getPortName(tmp2, false)); 
                            }
                        }

                        mask >>= 1;
                        j++;
                    }
                }
                else if (inst.ModuleType == EXMModuleType.VXTHD ) 
                {
                    int j = 1;
                    int mask = Convert.ToInt32(this.m_btSensePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int tmp = this.m_btSensePorts[initIndex].DutPortToModuleNum(j) + 1;
                        if (tmp != inst.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            j++;
                            continue;
                        }
                        if ((mask & 0x01) > 0)
                        {
                            int tmp2 = this.m_btSensePorts[initIndex].DutPortToRfioNum(j);
                            // On VXTHD, RFIO 3 or 4 makes RFHD the input. The output is queried
                            // first and moved to RFO if it is on RFHD, so RFHD is not left as the
                            // output when it becomes the input. Other RFIO numbers use RFIN.
                            if (tmp2 == 3 || tmp2 == 4)
                            {
                                if (inst.Query("FEED:RF:PORT:OUTP?").Contains("RFHD") == true)
                                {
                                    inst.Write("FEED:RF:PORT:OUTP RFO");
                                }
                                inst.Write("FEED:RF:PORT RFHD");
                            }
                            else 
                                inst.Write("FEED:RF:PORT RFIN"); 
                              
                           }
                        mask >>= 1;
                        j++;
                    }
                }
            }
        }


        /// <summary>
        /// Initiates the sense acquisition for sequencing mode
        /// </summary>
        /// <param name="dut_index">The DUT index</param>
        /// <param name="do_modulation">A value indicating if modulation tests are done</param>
        /// <param name="do_pow">A value indicating if power is measured</param>
        /// <param name="do_spectrum">A value indicating if spectrum is measured</param>
        private void BtSenseInitiateSeqan(int dut_index, bool[] do_modulation, bool[] do_pow, bool[] do_spectrum)
        {
            // i indexes the do_modulation, do_pow and do_spectrum arrays in step with ActiveInsts,
            // so each array needs one entry per active instrument.
            int i = 0;

            foreach (InstIo btInst in this.m_btSensePorts[dut_index].ActiveInsts)
            {
                ExtInstrument inst = btInst.PlatformInst;
                InstIo.SenseSettings_t ss = btInst.SenseSettings;
                // Path loss is looked up at the sense frequency and subtracted from the reference
                // and trigger levels, so the instrument sees levels at its own port. For example,
                // a reference level of 10 with a path loss of 3 gives an acquisition peak of 7.
                double pl = this.BtSensePathLossTable[ss.Frequency];

                double acqPeakPower = ss.ReferenceLevel - pl;
                Output.Log("Information", "BtSenseInitiateSeqan", "pathLoss: " + pl, "");

                List <int> portsForModule = m_btSensePorts[dut_index].ModuleIndexToDutPorts(btInst.ModuleIndex);
                if (portsForModule != null)
                {
                    int nothing = portsForModule[0];
                }
                // delaybefore is negative, so the trigger delay starts the capture 0.1 before the
                // trigger. Taking it away twice makes the analysis span longer than the capture.
                // For example, DwellTime 0.002 gives acqDuration 2 + 0.1 = 2.1 and port_duration
                // 2.2.
                double delaybefore = -0.1;
                double acqDuration = ss.DwellTime * 1000 - delaybefore;
                double port_duration= acqDuration-delaybefore;
                double acqDelay = 0.25;
                double acqPeak = acqPeakPower;
                
                Output.Log("Information", "BtSenseInitiateSeqan", "acqPeakPower: " + acqPeakPower, "");

                double acqScaFre = ss.Frequency;
                // Frequency in hertz becomes a string in megahertz, so 2.44e9 becomes "2440".
                string acqFreChan = (acqScaFre * 1e-6).ToString();
                #region capture
                double acqRefLev = ss.TriggerLevel - pl;
                Output.Log("Information", "BtSenseInitiateSeqan", "acqTriggerLevel: " + acqRefLev, "");
                string inputTrigType = "RFBurst";
                sequenceType = SequenceType.SingleAcq;

                // Auto RF level rules are set to None, so the Power and trigger levels given below
                // are used as they are.
                inst.SequencerSettings.RFLevelAutoRules = SequencerSetup.RFLevelAutoRuleType.None;

                // seq is a single shared object cleared for each instrument, so each instrument
                // loads its own one- or two-acquisition sequence. After the loop, seq holds only
                // what was built for the last instrument.
                seq.Acquisitions.Clear();


                Acquisition acquisition;
                acquisition = new Acquisition
                {
                    Number = 1,
                    Standard = "BLUETOOTH",
                    Power = acqPeak,
                    FreqChan = acqFreChan,
                    DelayAfter = acqDelay,
                    Duration = acqDuration,
                    InputTriggerType = inputTrigType,
                    InputTriggerLevel = acqRefLev,
                    OutputTrigger = "NONe",
                    InputTriggerDelay = delaybefore
                };

                seq.Acquisitions.Add(acquisition);
                #region analysis
                // The measurement bitmap starts at 0, and a bit is added only when modulation is
                // wanted. The center frequency is stored for later analysis at the same time.
                int acqMeas = 0;
                if (do_modulation[i] == true)
                {
                    acqMeas = acqMeas + 0x00000800;

                    m_btTxAnalysisResults.InitCenterFreq = acqScaFre;
                }

                // The analysis level is set 10 below the acquisition peak, and the analysis
                // duration is port_duration.
                AnalysisStep analysis = new AnalysisStep(acquisition)
                                            {
                                                Number = 1,
                                                Power = (acqPeak - 10),
                                                AbsoluteOffset = 0.0,
                                                Duration = port_duration,
                                                MeasurementBitmap = acqMeas
                                            };
                acquisition.AnalysisSteps.Add(analysis);

                //Second acq - for spectrum calc
                if (do_spectrum[i] == true)
                {
                    // The spectrum acquisition uses its own bitmap, which replaces the value and
                    // is not combined with it, and it has no trigger delay. It is added second
                    // because BtFetchSeqan reads spectrum results from Acquisitions[1].
                    acqMeas = 0x0000500;
                    acquisition = new Acquisition
                    {
                        Number = 2,
                        Standard = "BLUETOOTH",
                        Power = acqPeak,
                        FreqChan = acqFreChan,
                        DelayAfter = acqDelay,
                        Duration = acqDuration,
                        InputTriggerType = inputTrigType,
                        InputTriggerLevel = acqRefLev,
                        OutputTrigger = "NONe",
                        InputTriggerDelay = 0.0
                    };

                    seq.Acquisitions.Add(acquisition);

                    analysis = new AnalysisStep(acquisition)
                    {
                        Number = 1,
                        Power = acqPeak - 10,
                        AbsoluteOffset = 0.0,
                        Duration = port_duration,
                        MeasurementBitmap = acqMeas
                    };
                    acquisition.AnalysisSteps.Add(analysis);
                }
                #endregion
                #endregion

                // The glitch mask is applied before loading, so it is in effect when the sequence
                // runs.
                inst.SetGlitchMask("LOW", 0.00001);

                //Load and Arm sequence
                string errMsg = "";
                // Loads the sequence built above, with m_destFilenameSuffix; errMsg is passed by
                // reference and the call's own result is not checked here.
                inst.LoadAnalyzerSequence(seq, ref errMsg, m_destFilenameSuffix);

                // Sets the list-sequencer trigger timing with the value 5 and then turns that
                // state on.
                btInst.Write(":LSEQ:TIM:TRIG 5");
                btInst.Write(":LSEQ:TIM:TRIG:STAT 1");

                // Averaging count comes from m_btSenseAverageCount for this module. With more than
                // one average, each pass arms and then fetches at once with a 1-based average
                // number, using the m_btConf arrays at i rather than the parameters. Otherwise the
                // instrument is armed once and the armed flag is set for a later fetch.
                int avgCount = m_btSenseAverageCount[btInst.ModuleIndex];
                if (avgCount > 1)
                {
                    for (int j = 1; j <= avgCount; j++)
                    {
                        btInst.PlatformInst.ArmTrigger(ref errMsg, false, 5000);
                        this.BtFetchSeqanSingleModule(btInst, j, m_btConfModulation[i], m_btConfigPower[i], m_btConfigSpectrum[i]);
                    }
                }
                else
                {
                    btInst.PlatformInst.ArmTrigger(ref errMsg, false, 5000);
                    this.bTrigArmedOnLastCommand = true;
                }

                // Advances the array index once per instrument, whichever branch ran.
                i++;
            }
        }

        /// <summary>
        /// Initiates all the measurements and syncronizes the instruments.
        /// </summary>
        /// <param name="dut_index">The DUT index</param>
        /// <param name="do_modulation">A value indicating if modulation tests are done</param>
        /// <param name="do_pow">A value indicating if power is measured</param>
        /// <param name="do_spectrum">A value indicating if spectrum is measured</param>
        private void BtSenseInitiateObm(int dut_index, bool[] do_modulation, bool[] do_pow, bool[] do_spectrum)
        {
            int i = 0;

            foreach (InstIo btInst in this.m_btSensePorts[dut_index].ActiveInsts)
            {
                InstIo.SenseSettings_t ss = btInst.SenseSettings;
                double pl = this.BtSensePathLossTable[ss.Frequency];

                // Trigger level is sent with path loss already taken away, in the same way as the
                // sequencer path.
                btInst.Write("TRIG:RFB:LEV:ABS " + (ss.TriggerLevel - pl));
                Output.Log("Information", "BtSenseInitiateObm", "pathLoss: " + pl, "");
                Output.Log("Information", "BtSenseInitiateObm", "Trigger level: " + (ss.TriggerLevel - pl), "");

                // Spectrum measurement runs ACP by FFT with the center fixed at 2441000000 and the
                // channel given as the offset in MHz from 2402. For example, 2440 MHz gives
                // channel 38. Without spectrum, the TX measurement is centered on the sense
                // frequency.
                if (do_spectrum[i] == true)
                {
                    btInst.Write("CONF:ACP");
                    btInst.Write("ACP:METH FFT");

                    double chan = (ss.Frequency * 1e-6 - 2402);

                    btInst.Write("FREQ:CENT " + 2441000000);
                    btInst.Write("CHAN " + chan);
                }
                else
                {
                    btInst.Write("CONF:TX");
                    btInst.Write("FREQ:CENT " + ss.Frequency);
                }

                // Continuous mode is turned off before the settings and INIT, so each INIT starts
                // a single measurement.
                btInst.Write("INIT:CONT OFF");
                btInst.Write("TX:PACKet:TYPE AUTO");
                btInst.Write("ACQuisition:TIME 20 ms");

                // With averaging, INIT is sent avgCount times with no fetch between them, unlike
                // the sequencer path. A single INIT sets the armed flag instead.
                int avgCount = m_btSenseAverageCount[btInst.ModuleIndex];
                if (avgCount > 1)
                {
                    for (int j = 1; j <= avgCount; j++)
                    {
                        btInst.Write("INIT");
                    }
                }
                else
                {
                    btInst.Write("INIT");
                    this.bTrigArmedOnLastCommand = true;
                }

                i++;
            }
        }

        /// <summary>
        /// Fetch all measurement values
        /// </summary>
        /// <param name="dut_index">The DUT index</param>
        /// <param name="get_modulation">A value indicating if modulation tests are done</param>
        /// <param name="get_pow">A value indicating if power is measured</param>
        /// <param name="get_spectrum">A value indicating if spectrum is measured</param>
        private void BtFetchSeqan(int dut_index, bool[] get_modulation, bool[] get_pow, bool[] get_spectrum)
        {
            int moduleIndex = 0;
            int i = 0;

            ExtInstrument inst;
            string errMsg;

            foreach (InstIo btInst in this.m_btSensePorts[dut_index].ActiveInsts)
            {
                InstIo.SenseSettings_t ss = btInst.SenseSettings;
                double pl = this.BtSensePathLossTable[ss.Frequency];
                Output.Log("Information", "BtFetchSeqan", "pathLoss: " + pl, "");

                inst = btInst.PlatformInst;
                moduleIndex = btInst.ModuleIndex;
                // Results are read only when m_senseAverageCount for the module is 1. Other
                // modules keep their old results, skip the sequencer reset below, and still
                // advance i.
                if (m_senseAverageCount[moduleIndex] == 1)
                {
                    errMsg = "";
                    // The fetch outcome is kept in m_lastFetchOk. On failure nothing is copied, so
                    // the result arrays keep their earlier values.
                    m_lastFetchOk = inst.GetListSequencerResults(this.seq, ref errMsg, 5, false);
                    if (m_lastFetchOk == true)
                    {
                        Acquisition acq = this.seq.Acquisitions[0];
                        var acqIntegrity = acq.Integrity;
                        var btTxIntegrity = acq.AnalysisSteps[0].Integrity;
                        AnalysisStep btTx = acq.AnalysisSteps[0];

                        if (get_modulation[i] == true)
                        {
                            // Modulation results come from the first analysis step of the first
                            // acquisition.
                            ResultBtTransmitAnalysis btTxModResults = btTx.GetSpecificResult<ResultBtTransmitAnalysis>();

                            this.m_btTxAnalysisResults.Integrity[moduleIndex] = btTxModResults.IntegrityValue;
                            // BurstGood is true only when the integrity indicator is None.
                            this.m_btTxAnalysisResults.BurstGood[moduleIndex] = (btTxModResults.IntegrityValue == ResultBase.IntegrityIndicator.None);

                            // Path loss is added back only to power values; frequency deviations,
                            // drift and DEVM are copied unchanged.
                            this.m_btTxAnalysisResults.GFSKAvgPower[moduleIndex] = btTxModResults.GFSKAvgPower + pl;
                            this.m_btTxAnalysisResults.GFSKPeakPower[moduleIndex] = btTxModResults.GFSKPeakPower + pl;

                            this.m_btTxAnalysisResults.DeltaF1Avg[moduleIndex] = btTxModResults.DeltaF1Avg;
                            this.m_btTxAnalysisResults.DeltaF2Avg[moduleIndex] = btTxModResults.DeltaF2Avg;
                            this.m_btTxAnalysisResults.MinDeltaF2Max[moduleIndex] = btTxModResults.MinDeltaF2Max;
                            this.m_btTxAnalysisResults.ICFT[moduleIndex] = btTxModResults.ICFT;
                            this.m_btTxAnalysisResults.MaxFreqDrift[moduleIndex] = btTxModResults.MaxFreqDrift;
                            // Drift rate is stored as a magnitude.
                            this.m_btTxAnalysisResults.MaxDriftRate[moduleIndex] = Math.Abs(btTxModResults.MaxDriftRate);

                            this.m_btTxAnalysisResults.EDRRelativePower[moduleIndex] = btTxModResults.EDRRelativePower;
                            this.m_btTxAnalysisResults.EDRRmsDEVM[moduleIndex] = btTxModResults.EDRRmsDEVM;
                            this.m_btTxAnalysisResults.EDRPeakDEVM[moduleIndex] = btTxModResults.EDRPeakDEVM;
                            // Stored as (100 - value) / 100, so 98 becomes 0.02.
                            this.m_btTxAnalysisResults.EDR99PctDEVM[moduleIndex] = (100 - (btTxModResults.EDR99PctDEVM)) / 100;

                            this.m_btTxAnalysisResults.EDRFreqOffsetWi[moduleIndex] = btTxModResults.EDRFreqOffsetWi;
                            this.m_btTxAnalysisResults.EDRFreqOffsetWo[moduleIndex] = btTxModResults.EDRFreqOffsetWo;
                            this.m_btTxAnalysisResults.EDRFreqOffsetWio[moduleIndex] = btTxModResults.EDRFreqOffsetWio;

                            this.m_btTxAnalysisResults.EDRGFSKAvgPower[moduleIndex] = btTxModResults.EDRGFSKAvgPower + pl;
                            this.m_btTxAnalysisResults.EDRDPSKAvgPower[moduleIndex] = btTxModResults.EDRDPSKAvgPower + pl;
                        }

                        if (get_spectrum[i] == true)
                        {
                            // Spectrum results are read from the second acquisition. get_spectrum
                            // should therefore be true only when the initiate call built that
                            // acquisition, or Acquisitions[1] will not exist.
                            btTx = this.seq.Acquisitions[1].AnalysisSteps[0];

                            ResultOccupiedBandwith btSpecResults = btTx.GetSpecificResult<ResultOccupiedBandwith>();
                            this.m_btObwResults.Obw[moduleIndex] = btSpecResults.OccupiedBandwidth;
                            this.m_btObwResults.FreqError[moduleIndex] = btSpecResults.TransmitFrequencyError;
                            this.m_btObwResults.dBBandwidth[moduleIndex] = btSpecResults.dBBandwidth;

                            ResultACP btPwrResults = btTx.GetSpecificResult<ResultACP>();
                            this.m_btAcpwResults.BtTxRefIndex[moduleIndex] = btPwrResults.BtTxRefIndex;
                            this.m_btAcpwResults.BtTxRefPower[moduleIndex] = btPwrResults.BtTxRefPower + pl;
                            this.m_btAcpwResults.AdjChanPowerLower[moduleIndex] = btPwrResults.AdjChanPowerLower + pl;
                            this.m_btAcpwResults.AdjChanPowerUpper[moduleIndex] = btPwrResults.AdjChanPowerUpper + pl;
                            this.m_btAcpwResults.BtNumExceptions[moduleIndex] = btPwrResults.BtNumExceptions;
                            int i_tmp = 0;
                            int offset = 0;

                            // LE2M keeps 13 channel powers (reference ±6) and every other standard
                            // keeps 7 (reference ±3).
                            if (m_btSenseStd == "LE2M")
                            {
                                i_tmp = 13;
                                offset = 6; 
                            }
                            else
                            {
                                i_tmp = 7;
                                offset = 3;
                            }
                            double[] powArray = new double[i_tmp];
                            int loopindex = 0;

                            // The window is centered on the reference channel index, and positions
                            // outside 0 to 78 are filled with -999. For example, reference 1 with
                            // offset 3 covers j = -2 to 4, so the first two entries are -999 and
                            // the rest are TxPowerResults[0..4] plus path loss.
                            for (int j = btPwrResults.BtTxRefIndex - offset; j <= btPwrResults.BtTxRefIndex + offset; j++)
                            {
                                if ((j < 0) || (j > 78))
                                {
                                    powArray[loopindex] = -999;
                                }
                                else
                                {
                                    powArray[loopindex] = btPwrResults.TxPowerResults[j] + pl;
                                }
                                loopindex++;
                            }
                            this.m_btAcpwResults.BtPwrResults[moduleIndex] = powArray;
                        }

                    }
                    // Turns off the source list sequencer after each fetch attempt, whether or not
                    // it succeeded.
                    inst.SetSourceListSequencer(false);
                }
                i++;
            }
        }

        /// <summary>
        /// Fetches the data for sequencing mode for one module
        /// </summary>
        /// <param name="inst">The instrument for which the results will be fetched</param>
        /// <param name="curAvg">Current average number we fetch data for</param>
        /// <param name="get_modulation">A value indicating if modulation tests are done</param>
        /// <param name="get_pow">A value indicating if power is measured</param>
        /// <param name="get_spectrum">A value indicating if spectrum is measured</param>
        private void BtFetchSeqanSingleModule(InstIo inst, int curAvg, bool get_modulation, bool get_pow, bool get_spectrum)
        {
        }

        /// <summary>
        /// Fetch all measurement values
        /// </summary>
        /// <param name="dut_index">The DUT index</param>
        /// <param name="get_modulation">A value indicating if modulation tests are done</param>
        /// <param name="get_pow">A value indicating if power is measured</param>
        /// <param name="get_spectrum">A value indicating if spectrum is measured</param>
        private void BtFetchObm(int dut_index, bool[] get_modulation, bool[] get_pow, bool[] get_spectrum)
        {

            int moduleIndex = 0;
            int i = 0;

            foreach (InstIo btInst in this.m_btSensePorts[dut_index].ActiveInsts)
            {
                InstIo.SenseSettings_t ss = btInst.SenseSettings;
                double pl = this.BtSensePathLossTable[ss.Frequency];
                Output.Log("Information", "BtFetchObm", "pathLoss: " + pl, "");

                ExtInstrument inst = btInst.PlatformInst;
                moduleIndex = btInst.ModuleIndex;
                // As in the sequencer fetch, a module whose average count is not 1 is skipped
                // entirely apart from advancing i.
                if (m_senseAverageCount[moduleIndex] == 1)
                {

                    // Spectrum takes precedence over the other results: when get_spectrum is set,
                    // modulation and power are not fetched for this module in this call.
                    if (get_spectrum[i] == true)
                    {
                        // Both ACP replies are comma-separated lists converted to doubles. ACP2
                        // holds the summary values and ACP1 holds the per-channel powers.
                        string[] tmp = btInst.Query("FETCh:ACP1?").Split(',');
                        string[] tmp2 = btInst.Query("FETCh:ACP2?").Split(',');

                        double[] acp1 = this.StringArrayToDoubleArray(tmp);
                        double[] acp2 = this.StringArrayToDoubleArray(tmp2);

                        // Positions in ACP2 are read as reference index, reference power, upper
                        // adjacent power, lower adjacent power and exception count, in that order,
                        // and path loss is added to the three powers.
                        this.m_btAcpwResults.BtTxRefIndex[moduleIndex] = Convert.ToInt32(acp2[0]);
                        this.m_btAcpwResults.BtTxRefPower[moduleIndex] = acp2[1] + pl;
                        this.m_btAcpwResults.AdjChanPowerUpper[moduleIndex] = acp2[2] + pl;
                        this.m_btAcpwResults.AdjChanPowerLower[moduleIndex] = acp2[3] + pl;
                        this.m_btAcpwResults.BtNumExceptions[moduleIndex] = Convert.ToInt32(acp2[4]);
                        int i_tmp = 0;
                        int offset = 0;

                        if (m_btSenseStd == "LE2M")
                        {
                            i_tmp = 13;
                            offset = 6;
                        }
                        else
                        {
                            i_tmp = 7;
                            offset = 3;
                        }

                        double[] powArray = new double[i_tmp];
                        int loopindex = 0;

                        // Builds the same reference-centered window as the sequencer fetch, but
                        // reads from acp1. That reply therefore needs at least index 78 for every
                        // in-range position.
                        for (int j = this.m_btAcpwResults.BtTxRefIndex[moduleIndex] - offset; j <= this.m_btAcpwResults.BtTxRefIndex[moduleIndex] + offset; j++)
                        {
                            if ((j < 0) || (j > 78))
                            {
                                powArray[loopindex] = -999;
                            }
                            else
                            {
                                powArray[loopindex] = acp1[j] + pl;
                            }
                            loopindex++;
                        }
                        this.m_btAcpwResults.BtPwrResults[moduleIndex] = powArray;
                    }
                    else if ((get_modulation[i] == true) || (get_pow[i] == true))
                    {
                        // The TX6 reply is split into doubles, and fixed positions 4, 2, 10, 13,
                        // 17, 26, 29 and 32 supply average power, peak power, deviations, ICFT and
                        // drift.
                        string tmp = btInst.Query("FETCh:TX6?");
                        string[] tmp2 = tmp.Split(',');

                        double[] d_tmp = this.StringArrayToDoubleArray(tmp2);

                        // No integrity is read on this path, so integrity is set to None and the
                        // burst is marked good whatever the reply held.
                        this.m_btTxAnalysisResults.Integrity[moduleIndex] = ResultBase.IntegrityIndicator.None;
                        this.m_btTxAnalysisResults.BurstGood[moduleIndex] = true;
                        this.m_btTxAnalysisResults.GFSKAvgPower[moduleIndex] = d_tmp[4] + pl;
                        this.m_btTxAnalysisResults.GFSKPeakPower[moduleIndex] = d_tmp[2] + pl;
                        this.m_btTxAnalysisResults.DeltaF1Avg[moduleIndex] = d_tmp[10];
                        this.m_btTxAnalysisResults.DeltaF2Avg[moduleIndex] = d_tmp[13];
                        this.m_btTxAnalysisResults.MinDeltaF2Max[moduleIndex] = d_tmp[17];
                        this.m_btTxAnalysisResults.ICFT[moduleIndex] = d_tmp[26];
                        this.m_btTxAnalysisResults.MaxFreqDrift[moduleIndex] = d_tmp[29];
                        this.m_btTxAnalysisResults.MaxDriftRate[moduleIndex] = Math.Abs(d_tmp[32]);


                    }


                    // Turns off the source list sequencer after each fetched module, as the
                    // sequencer fetch does.
                    inst.SetSourceListSequencer(false);

                }

                i++;
            }
        }
    }
}
