/*
 * Declares the instance state of the partial class RaldaVio, which the class's other methods read
 * and write: the instrument connection, port groups per technology, settings taken from the
 * options file, unit strings, the generic, WLAN, BT and Zigbee list setups, path-loss and
 * correction tables, and result holders. Each initializer runs when a RaldaVio is constructed,
 * before its constructor body, so every new instance starts from these values and later calls
 * overwrite them. The initializers read only static members such as m_wlamMaxMimoChannels, the
 * waveform-name constants and InitializeArray, because C# does not let a field initializer read
 * another instance field.
 */
using System.Collections.Generic;
using System.Linq;
using Platform.Ext;
using SivPlatform;

namespace RenteNix
{
    public partial class RaldaVio
    {
        #region Declarations
        // Instruments and connection (SessionOpen)
        private ExmInstruments m_exmInsts = new ExmInstruments();
        private InstrumentModel m_model;
        private string m_licenses = ""; // SYST:LIC:EXT:LIST? reply; the N90x path reads it without a query
        /// <summary>
        /// Starts as an empty list rather than null, so Count is 0 and a foreach over it runs zero
        /// times before any name is added.
        /// </summary>
        private List<string> visaList = new List<string>();
        /// <summary>
        /// Fields without an initializer hold the language default until assigned: false here, and
        /// 0 for m_wlanMaxMimoLicensed below.
        /// </summary>
        private bool m_isMasterFirstModule;
        private string m_destFilenameSuffix = ""; // "_TRX<n>", "_VXT<n>" or "_UXM<n>"; none for the other models
        private int m_wlanMaxMimoLicensed;
        private int m_TalvavanPort; // 0 until a sense port was chosen
        private string m_TDSCDMA_SCPIVersion = "2.0"; // no option sets it; the version WLAN reports

        // Port groups, indexed by the PMASk/DUT index counted from 1 (index 0 is unused but reset too)
        private WlanPorts[] m_wlanSensePorts = InitializeArray<WlanPorts>(m_wlamMaxMimoChannels + 1);
        /// <summary>
        /// Sense and source groups are separate arrays, so writing the source group at index n
        /// leaves the sense group at the same index unchanged.
        /// </summary>
        private WlanPorts[] m_wlanSourcePorts = InitializeArray<WlanPorts>(m_wlamMaxMimoChannels + 1);
        private BtPorts[] m_btSensePorts = InitializeArray<BtPorts>(m_wlamMaxMimoChannels + 1);
        private BtPorts[] m_btSourcePorts = InitializeArray<BtPorts>(m_wlamMaxMimoChannels + 1);
        private ZigbeePorts[] m_zigbeeSensePorts = InitializeArray<ZigbeePorts>(m_wlamMaxMimoChannels + 1);
        private ZigbeePorts[] m_zigbeeSourcePorts = InitializeArray<ZigbeePorts>(m_wlamMaxMimoChannels + 1);

        // SCPI error queues
        private WlanScpiErrors m_wlanScpiErrors = new WlanScpiErrors();
        private BtScpiErrors m_btScpiErrors = new BtScpiErrors();
        private ZigbeeScpiErrors m_zigbeeScpiErrors = new ZigbeeScpiErrors();

        // Settings from RenteNixOptions.ini (ParseOptionsFile); a key that is missing keeps the value here
        private Dictionary<string, SettingsOverride> optionalSettings = new Dictionary<string, SettingsOverride>();
        private int m_arbSourceSettlingDelayMs = 0;
        private int m_syncSourceSettlingDelayMs = 0;
        private int m_wlanArbSourceSettlingDelayMs = 0;
        private int m_wlanevmaveragenum = 0;
        private int m_resultDisplay = 0;
        /// <summary>
        /// Has no initializer, so it is null until set, unlike m_TDSCDMA_SCPIVersion, which starts
        /// as "2.0". Code that reads it first gets null, not an empty string.
        /// </summary>
        private string m_SCPIVersion;
        private int m_numTrxMaxLimit = 16; // all 16 ExmInstruments slots (ExmMaxModules); 0 would connect no module
        /// <summary>
        /// m_wlan11axHeLTF and m_wlan11axGI start as empty strings while m_wlan11axEvalMode starts
        /// as null, so a test for "" alone does not catch an unset eval mode.
        /// </summary>
        private string m_wlan11axHeLTF = "";
        private string m_wlan11axGI = "";
        private string m_wlan11axEvalMode;
        private int m_wlanevmFreqSync = 0;
        private int m_wlanevmPilotTracking_Phase = 0;
        private int m_wlanevmPilotTracking_Timing = 0;
        private int m_wlanRangeSearch = 0;
        private int m_wlanEqSmoothing = 0;
        private int m_wlanEqSmoothinglen = 0;
        private int m_wlanActAntThreshold = 0;
        private int m_wlanSymbolClockComp = 0;
        private int m_wlan11axsteamcount = 0;
        /// <summary>
        /// Has no initializer and stays null until assigned, like m_wlanlistmodesimulationResult
        /// further down.
        /// </summary>
        private string m_wlanMaskStandard;
        private int m_wlanRFblanckingModeSwitch = 0;
        private int m_wlanErrorCheck = 0;
        private int m_wlanEvmMultiBurstFilter = 0;
        private int m_wlanEvmMultiBurstDetection = 0;
        private double m_wlan11bfilterAlpha = 0;
        private string m_wlan11bFilterType = "";
        private string m_wlan11bEvmStandard = "";
        private int m_wlanSequenceTriggerSetup = 0;
        private int m_wlanSequenceSemTriggerSetup = 0;
        private int m_wlanMimoEvmTriggerSetup = 0;
        private int m_wlanMimoSemTriggerSetup = 0;
        private int m_wlanSequenceRFBTriggerUseThreshold = 0;
        private int m_wlandutPayloadLen = 0;
        private int m_wlansflenable = 0;
        private int m_wlantriggertimeoutlen = 0;
        private int m_wlanMimoResync = 0;
        private int m_wlanMimoSpeedOpt = 0;
        private int m_wlanTriggerLevelFromXtt = 0;
        private int m_wlanVerificationFor11agtriggerholdoffseqan = 0;
        private int m_wlanVerificationFor11btriggerholdoffseqan = 0;
        private int m_wlantriggerholdofftypeseqan = 0;
        private int m_wlanTpcSpeedup = 0;
        private double m_wlanTpcCaptureLen = 0;
        private int m_wlanXtalTriggerLevelOffset = 0;
        private int m_wlantpcTriggerLevelOffset = 0;
        private double m_wlanFtmSemTriggerDelaySiso = -999;     // -999: not set
        private double m_wlanFtmSemAcquisitionTimeSiso = -999;
        /// <summary>
        /// The acquisition count starts at 0, not -999, so for this field 0 is the initial value,
        /// unlike the delay and time fields around it.
        /// </summary>
        private int m_wlanFtmSemAcquisitionNumberSiso = 0;
        private double m_wlanFtmSemTriggerDelayMimo = -999;
        private double m_wlanFtmSemAcquisitionTimeMimo = -999;
        private int m_wlanSemSpanOffset20 = 0;
        private int m_wlanSemSpanOffset40 = 0;
        private int m_wlanSemSpanOffset80 = 0;
        private int m_wlanSeqAcqTime_us = 0;
        private int m_wlanSeqMeasTime_us = 0;
        private int m_wlantpcbeforedelay_ms = 0;
        private int m_wlantpcafterdelay_ms = 0;
        private int m_wlanTrigTypeForSeqMaskOffsetNumb = 0;
        private int m_wlan11axOfdmaSisoTriggerType = 0;
        private int m_wlan11axOfdmaSisoTriggerLevelOffset = 0;
        private int m_wlanMimoInitMethod = 0;
        private int m_wlanListModetriggertimeoutlen = 0;
        private int m_wlanListModetriggerLevelOffset = 0;
        private double m_wlanListModeAstSemMeasOffset_ms = 0;
        private double m_wlanListModeMeasLength_ms = 0;
        private string m_wlanlistmodesimulationResult;
        private int m_wlanwfmgenheadidlelength = 0;
        private int m_wlansourcewfmloadingmethod = 0;
        private int m_wlanSourceMethodForSingleChain = 0;
        private int m_wlansourcewfmidletime_us = 0;
        /// <summary>
        /// One timing per HE MCS from 2 to 11, each 0 until set; no field exists for MCS 0 or 1.
        /// </summary>
        private int m_wlansourcewfmplaytimingforhemcs2_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs3_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs4_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs5_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs6_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs7_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs8_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs9_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs10_us = 0;
        private int m_wlansourcewfmplaytimingforhemcs11_us = 0;
        /// <summary>
        /// The same MCS 2 to 11 range for VHT, followed by a single timing for legacy rates.
        /// </summary>
        private int m_wlansourcewfmplaytimingforvhtmcs2_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs3_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs4_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs5_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs6_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs7_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs8_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs9_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs10_us = 0;
        private int m_wlansourcewfmplaytimingforvhtmcs11_us = 0;
        private int m_wlansourcewfmplaytimingforlegacy_us = 0;
        private int m_wlansourcewfmplaytimingforhepowerlevel = 0;
        private int m_TestModeEnable_Wlan = 0;
        private int m_uxmSourcePort = 0;
        /// <summary>
        /// Has no initializer, so it is 0 until assigned.
        /// </summary>
        private int m_wlansourcewfmgensamplerate_mhz;

        // Units (QCOM:UNIT:...); the values are those SystemPreset sets, "default value from SEQAN"
        private string timeUnits = "MS";
        private double timeUnitsMultiplier = 1e-3;
        private string freqUnits = "HZ";
        private double freqUnitsMultiplier = 1;
        private string relativePowerUnits = "DBC";
        private string absolutePowerUnits = "DBM";
        /// <summary>
        /// BT, WLAN and Zigbee keep their own copies of the same unit pairs, so a unit change for
        /// one technology leaves the generic fields and the other technologies as they are. The
        /// literals 1.0e-3, 0.001 and 1e-3 are the same double.
        /// </summary>
        private string bt_timeUnits = "MS";
        private double bt_timeUnitsMultiplier = 1.0e-3;
        private string bt_freqUnits = "HZ";
        private double bt_freqUnitsMultiplier = 1.0;
        private string bt_relativePowerUnits = "DBC";
        private string bt_absolutePowerUnits = "DBM";
        private string wlan_timeUnits = "MS";
        private double wlan_timeUnitsMultiplier = 0.001;
        private string wlan_freqUnits = "HZ";
        private double wlan_freqUnitsMultiplier = 1.0;
        private string wlan_relativePowerUnits = "DBC";
        private string wlan_absolutePowerUnits = "DBM";
        private string zigbee_timeUnits = "MS";
        private double zigbee_timeUnitsMultiplier = 0.001;
        private string zigbee_freqUnits = "HZ";
        private double zigbee_freqUnitsMultiplier = 1.0;
        private string zigbee_relativePowerUnits = "DBC";
        private string zigbee_absolutePowerUnits = "DBM";

        // Generic analyzer and generator settings; the values are those SystemPreset sets
        private double centerFreq = 1000.0e6;
        private double refLevel = 30.0;
        private double dwellTime = 500.0e-6;
        private int measSampleCount = 1;
        private double bandWidth = 10e6;
        /// <summary>
        /// Both strings are stored with their exact case and the space in "FREE run"; string
        /// equality in C# is case-sensitive, so "FREE RUN" would not match.
        /// </summary>
        private string Waveform = "CW";
        private string trigType = "FREE run";
        private string filterType = ""; // an empty filter type gives the default settling time
        /// <summary>
        /// Read as a sample rate and a sample count, 20000 samples at 10000000 per second span
        /// 20000 / 10000000 = 0.002 s, that is 2 ms. Being ulong, neither can hold a negative
        /// value.
        /// </summary>
        private ulong iqRate = 10000000;
        private ulong iqCount = 20000;
        private double srcPowerOffset = 0.01; // *IDN? alternates the source power by +/-0.01 dB
        private string SourcePowerAttenMode = "AUTO"; // QCOM:SOURce:POWer:ATTenuation:MODE, "AUTO" or "MAN"
        /// <summary>
        /// Both dictionaries start empty. Their indexer throws KeyNotFoundException for a waveform
        /// name that was never added, while TryGetValue returns false instead.
        /// </summary>
        private Dictionary<string, double> waveformSampleRate = new Dictionary<string, double>();
        private Dictionary<string, int> waveformSampleSize = new Dictionary<string, int>();
        private string[] QCWaveformNames = new string[] { "CDMA2000", "WCDMA_R99", "WCDMA_R99_CPICH", "GMSK" }; // the source list's names
        /// <summary>
        /// Both name arrays have four entries in the same order: CDMA2000 beside C2K_WAVEFORM,
        /// WCDMA_R99 beside WCDMA_WAVEFORM, WCDMA_R99_CPICH beside WCDMA_WAVEFORM_CPICH_ONLY and
        /// GMSK beside GSM_WAVEFORM. Adding a name to one array and not the other shifts that
        /// pairing by index.
        /// </summary>
        private string[] AgilentWaveformNames = new string[] { C2K_WAVEFORM, WCDMA_WAVEFORM, WCDMA_WAVEFORM_CPICH_ONLY, GSM_WAVEFORM };
        /// <summary>
        /// Path.Combine joins the current temp directory with "RuAllocation" once, when the
        /// instance is built; the stored path does not follow later changes of the temp directory.
        /// </summary>
        private string CSV_filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RuAllocation"); // "_<n>.csv" follows; the instrument loads it by this path
        /// <summary>
        /// Starts as "" rather than null, so comparing it with a string standard is a plain string
        /// comparison from the first call.
        /// </summary>
        private string std_old = "";
        /// <summary>
        /// maskCombined and all five change flags start false.
        /// </summary>
        private bool maskCombined;
        private bool b_freqchangeFlag;
        private bool b_fecChangeFlag;
        private bool b_pmaskChangeFlag;
        private bool b_sweepCountChangeFlag;
        private bool b_wfmChangeFlag;

        // Generic list (QCOM:LIST:...), one segment as SystemPreset sets it
        private int listSegmentCount = 1;
        private double[] listSegmentDuration = new double[] { 1.0e-3 };
        private double[] listSegmentRLevl = new double[0];
        private int[] listSegmentOperation = new int[] { 1 };
        private double[] listMeasOffset = new double[] { 250.0e-6 };
        private double[] listMeasDuration = new double[] { 500.0e-6 };
        private double[] listSegmentFrequencyCenter = new double[] { 1000.0e6 };

        // Source list (QCOM:SOURce:LIST:...), empty until configured
        private int sourceListSegmentCount;
        private double[] sourceListSegmentDuration = new double[0];
        private string[] sourceListSegmentState = new string[0];
        private double[] sourceListSegmentFrequencyCenter = new double[0];
        private double[] sourceListSegmentPower = new double[0];
        private string[] sourceListSegmentWaveform = new string[0];

        // APvT
        private int apvtSegmentListCount;
        private string apvtSegmentType;
        private string[] apvtSegmentTypeList;
        private double[] apvtSegmentLengthList;
        private double[] apvtSegmentMeasLengthList;
        private double[] apvtSegmentOffsetList;
        private string apvtTriggerType;

        // Path-loss and correction tables
        private PathLossTableStore pathLossTables = new PathLossTableStore();
        private PathLossTableStore wlanPathLossTables = new PathLossTableStore();
        private PathLossTableStore btPathLossTables = new PathLossTableStore();
        private PathLossTableStore zigbeePathLossTables = new PathLossTableStore();
        private MXGPathLossTable mxgPathLossTable = new MXGPathLossTable();
        private BTSensePathLossTable BtSensePathLossTable = new BTSensePathLossTable();
        private BTSourcePathLossTable BtSourcePathLossTable = new BTSourcePathLossTable();
        private ZigbeeSensePathLossTable ZbSensePathLossTable = new ZigbeeSensePathLossTable();
        private ZigbeeSourcePathLossTable ZbSourcePathLossTable = new ZigbeeSourcePathLossTable();
        private CorrectionTableStore[] wlanCorrectTablesForFW = InitializeArray<CorrectionTableStore>(17); // module numbers 1..16; the preset resets 17 stores
        private WlanTableStore wlanTableAssociations = new WlanTableStore();
        private CustomMaskStore customMaskTables = new CustomMaskStore();
        /// <summary>
        /// Instance() is called each time a RaldaVio is constructed, and the field keeps whatever
        /// object that call returns.
        /// </summary>
        private EnhSpectralMaskFactory m_wlanSmaskFactory = EnhSpectralMaskFactory.Instance();

        // Results
        private ListSequence seq = new ListSequence();
        private TxModResults m_txModResults = new TxModResults();
        private SmaskResults m_smaskResults = new SmaskResults();
        private ObwResults m_obwResults = new ObwResults();
        private TxEvmSymbolResults m_txEvmSymbolResults = new TxEvmSymbolResults();
        private WlanSavedEvmFetches m_wlanSavedEvmmFetches = new WlanSavedEvmFetches();
        /// <summary>
        /// These three arrays are sized m_wlamMaxMimoChannels, one slot fewer than the port-group
        /// arrays, so their valid indexes run from 0 to m_wlamMaxMimoChannels - 1.
        /// </summary>
        private int[] m_ofdma_pilot_positions = new int[m_wlamMaxMimoChannels];
        private double[] m_FreqErrorFreqs = new double[m_wlamMaxMimoChannels];
        private double[] m_FreqErrorPowers = new double[m_wlamMaxMimoChannels];
        private double m_wlantpcRefDelay;
        private bool b_wlanRxIndicator;

        // WLAN sense, one entry per port in mask order (index 0 is the first port of the mask)
        private int[] m_SenseStreamCounts = new int[m_wlamMaxMimoChannels];
        private int[] m_PreviousSenseStreamCounts = new int[m_wlamMaxMimoChannels];
        private int[] m_senseNSS = new int[m_wlamMaxMimoChannels];
        private int[] m_senseMCS = new int[m_wlamMaxMimoChannels];
        private double[] m_senseCenterFreq = new double[m_wlamMaxMimoChannels];
        private double[] m_senseFreqBw = new double[m_wlamMaxMimoChannels];
        private double[] m_senseTrigLevel = new double[m_wlamMaxMimoChannels];
        private string[] m_senseTriggerType = new string[m_wlamMaxMimoChannels];
        private int[] m_sensePortBond = new int[m_wlamMaxMimoChannels];
        private string[] m_senseParameterStd = new string[m_wlamMaxMimoChannels];
        private string[] m_wlanSenseStd = new string[m_wlamMaxMimoChannels];
        private bool[] m_senseOFDMA = new bool[m_wlamMaxMimoChannels];
        private double[] m_senseGInterval = new double[m_wlamMaxMimoChannels];
        private int[] m_senseLTFType = new int[m_wlamMaxMimoChannels];
        private string[] m_senseFecTypes = new string[m_wlamMaxMimoChannels];
        private string[] m_senseDCM = new string[m_wlamMaxMimoChannels];
        private string[] m_senseLink = new string[m_wlamMaxMimoChannels];
        private string[] m_sensePPDU = new string[m_wlamMaxMimoChannels];
        private string[] m_sensePPDUExtended = new string[m_wlamMaxMimoChannels];
        private string[] m_sensePowerClass = new string[m_wlamMaxMimoChannels];
        private WlanFreqChannelBand[] m_WlanFreqChannelBand = new WlanFreqChannelBand[m_wlamMaxMimoChannels];
        private string[] m_wlanCFOMethod = Enumerable.Repeat("PRE", m_wlamMaxMimoChannels).ToArray(); // preamble, as m_wlanevmFreqSync 0
        private string[] m_wlanEvmChanEstMethod = Enumerable.Repeat("PRE", m_wlamMaxMimoChannels).ToArray();
        private bool[] m_wlanConfModulation = new bool[m_wlamMaxMimoChannels];
        private bool[] m_wlanConfigPower = new bool[m_wlamMaxMimoChannels];
        private bool[] m_wlanConfigSmask = new bool[m_wlamMaxMimoChannels];
        private bool[] m_wlanConfigObw = new bool[m_wlamMaxMimoChannels];
        private bool[] m_wlanConfigTraining = new bool[m_wlamMaxMimoChannels];
        private string[] m_wlanConfigSmaskTables = new string[m_wlamMaxMimoChannels];
        /// <summary>
        /// Sixteen literal entries regardless of m_wlamMaxMimoChannels, so the length of this array
        /// stays 16 whatever that value is.
        /// </summary>
        private int[] m_senseAverageCount = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }; // indexed by module, as SystemPreset sets it
        private string[] m_senseRUTonePlan = new string[m_wlamMaxMimoChannels];
        private int[] m_senseRUCount = new int[m_wlamMaxMimoChannels];
        private bool[] m_senseCompression = new bool[m_wlamMaxMimoChannels];
        /// <summary>
        /// Only the outer arrays of these jagged arrays are created; each inner array is null until
        /// assigned, so m_senseRUPower[i].Length throws for a port whose RU values were never set.
        /// </summary>
        private double[][] m_senseRUPower = new double[m_wlamMaxMimoChannels][];
        private int[][] m_senseRUMCS = new int[m_wlamMaxMimoChannels][];
        private string[][] m_senseRUDCM = new string[m_wlamMaxMimoChannels][];
        private string[][] m_senseRUFEC = new string[m_wlamMaxMimoChannels][];
        private double[][] m_senseRUPowerBoost = new double[m_wlamMaxMimoChannels][];
        private int[][] m_senseRUNSS = new int[m_wlamMaxMimoChannels][];
        private string[][] m_senseRUMacAddress = new string[m_wlamMaxMimoChannels][];
        private string m_wlanSenseStdOld;
        private string m_wlanSenseParameters = ""; // key of optionalSettings, "" after a preset
        private bool m_wlanevmFreqSync_setting_active;

        // WLAN source, one entry per port in mask order
        private double[] m_sourceCenterFreq = new double[m_wlamMaxMimoChannels];
        private double[] m_sourceFreqBw = new double[m_wlamMaxMimoChannels];
        private string[] m_sourceParameterStd = new string[m_wlamMaxMimoChannels];
        private string[] m_wlanSourceStd = new string[m_wlamMaxMimoChannels];
        private int[] m_sourceMCS = new int[m_wlamMaxMimoChannels];
        private int[] m_sourceNSS = Enumerable.Repeat(1, m_wlamMaxMimoChannels).ToArray(); // 1, 0.8 and 4: what WlanSourceInitiate restores
        private double[] m_sourceGInterval = Enumerable.Repeat(0.8, m_wlamMaxMimoChannels).ToArray();
        private int[] m_sourceLTFType = Enumerable.Repeat(4, m_wlamMaxMimoChannels).ToArray();
        private string[] m_sourceFecTypes = new string[m_wlamMaxMimoChannels];
        private string[] m_sourceDCM = new string[m_wlamMaxMimoChannels];
        private string[] m_sourceLink = new string[m_wlamMaxMimoChannels];
        private string[] m_sourcePPDU = new string[m_wlamMaxMimoChannels];
        private string[] m_sourcePPDUExtended = new string[m_wlamMaxMimoChannels];
        private int[] m_sourceStbcTypes = new int[m_wlamMaxMimoChannels];
        private bool[] m_sourceMIGroup = new bool[m_wlamMaxMimoChannels];
        private int[] m_sourcePortBond = new int[m_wlamMaxMimoChannels];
        private string[] m_sourceTriggerType = new string[m_wlamMaxMimoChannels];
        private bool[] m_sourceState = new bool[m_wlamMaxMimoChannels];
        private bool[] m_sourceArbOutputState = new bool[m_wlamMaxMimoChannels];
        private int[] m_wlanRepeatCount = new int[m_wlamMaxMimoChannels];
        private TrigType[] m_wlanTrigTypes = new TrigType[m_wlamMaxMimoChannels];
        private double[] PrimaryChannelFreqOffsetsHz = new double[m_wlamMaxMimoChannels];
        private string[] wfmNameStorageForMIMO = new string[m_wlamMaxMimoChannels];
        private string[] m_sourceRUTonePlan = new string[m_wlamMaxMimoChannels];
        private int[] m_sourceRUCount = new int[m_wlamMaxMimoChannels];
        private bool[] m_sourceCompression = new bool[m_wlamMaxMimoChannels];
        /// <summary>
        /// The same null-inner-array rule holds here. The source side also keeps RU SID, AID and
        /// payload-length arrays, which the sense side lacks.
        /// </summary>
        private double[][] m_sourceRUPower = new double[m_wlamMaxMimoChannels][];
        private int[][] m_sourceRUMCS = new int[m_wlamMaxMimoChannels][];
        private int[][] m_sourceRUSID = new int[m_wlamMaxMimoChannels][];
        private string[][] m_sourceRUDCM = new string[m_wlamMaxMimoChannels][];
        private string[][] m_sourceRUFEC = new string[m_wlamMaxMimoChannels][];
        private double[][] m_sourceRUPowerBoost = new double[m_wlamMaxMimoChannels][];
        private int[][] m_sourceRUNSS = new int[m_wlamMaxMimoChannels][];
        private string[][] m_sourceRUMacAddress = new string[m_wlamMaxMimoChannels][];
        private int[][] m_sourceRUAID = new int[m_wlamMaxMimoChannels][];
        private int[][] m_sourceRUPLLength = new int[m_wlamMaxMimoChannels][];
        private string m_wlanSourceStdOld;
        private string m_wlanSourceArbEnumWfmParameter = "";
        /// <summary>
        /// Starts at 1, while m_allSourceSISO starts false; the two are separate fields and are set
        /// independently.
        /// </summary>
        private int m_sourceStreamCount = 1;
        private bool m_allSourceSISO;
        private bool bWlanSourceListCW;
        /// <summary>
        /// The generator object is created per instance, so two RaldaVio instances never share one.
        /// </summary>
        private WlanWaveformGenerator wlanGenerator = new WlanWaveformGenerator();

        // WLAN sense list (QCOM:WLAN:SENSe:LIST:...)
        private int m_wlanSenseListSegmentCount;
        private int m_wlanSenseListFullCount;
        private double[] m_wlanSenseListDuration = new double[0];
        private double[] m_wlanSenseListMOffset = new double[0];
        private double[] m_wlanSenseListMDuration = new double[0];
        private double[] m_wlanSenseListRefLevel = new double[0];
        private double[] m_wlanSenseListFrequency = new double[0];
        private bool[] m_wlanSenseListConfModulation = new bool[0];
        private bool[] m_wlanSenseListConfPower = new bool[0];
        private bool[] m_wlanSenseListConfSmask = new bool[0];
        private int[] m_wlanSenseListAverageCount = new int[0];
        private int[] m_wlanSenseListSegmentOperation = new int[0];
        private int[] m_wlanSenseListSegmentPortMask;
        private int[] m_wlanSenseListSegmentPortCount;
        private double[] m_wlanSenseListBandwidth;
        private double[] m_wlanSenseListTriggerLevel;
        private double[] m_wlanSenseListTriggerOffset;
        private bool[] m_wlanSenseListConfEFreq;
        private string[] m_wlanSenseListParameterStd;
        private string[] m_wlanSenseListParameter;
        private int[] m_wlanSenseListStreamCount;
        private int[] m_wlanSenseListMCS;
        private int[] m_wlanSenseListNSS;
        private int[] m_wlanSenseListPBond;
        private int[] m_wlanSenseListSegmentDCM;
        private string[] m_wlanSenseListSegmentFEC;
        private string[] m_wlanSenseListSegmentLink;
        private string[] m_wlanSenseListSegmentPPDU;
        /// <summary>
        /// 1000 entries, each "PRE", allocated whatever m_wlanSenseListSegmentCount is; an index of
        /// 1000 or more is outside the array and throws.
        /// </summary>
        private string[] m_wlanSenseListSegmentEvmOcem = Enumerable.Repeat("PRE", 1000).ToArray(); // as the single sense, up to MAXCount? segments
        private string[] m_wlanSenseListSegmentCfoOem = Enumerable.Repeat("PRE", 1000).ToArray();
        private string[] m_wlanSenseListSegmentSemPowerClass;
        private int[] m_wlanSenseListDutIndex = new int[m_wlamMaxMimoChannels]; // DINDex writes in place
        /// <summary>
        /// Both lists start empty, so Count is 0 until entries are added.
        /// </summary>
        private List<int> m_wlanSenseListAcqIndexPerSegment = new List<int>();
        private List<int> dummyAcqPresent = new List<int>();
        /// <summary>
        /// Add throws ArgumentException on a key already present, while assigning through the
        /// indexer replaces its value.
        /// </summary>
        private Dictionary<int, int> m_wlanSenseListModeSequenceConfigWithSegModeDic = new Dictionary<int, int>();

        // WLAN source list (QCOM:WLAN:SOURce:LIST:...)
        private int m_wlanSourceListSegmentCount;
        private int m_wlanSourceListFullCount;
        private double[] m_wlanSourceListPowLevel = new double[0];
        private double[] m_wlanSourceListFrequency = new double[0];
        private double[] m_wlanSourceListDuration = new double[0];
        private int[] m_wlanSourceListSegmentOperation = new int[0];
        private double[] m_wlanSourceListMOffset;
        private double[] m_wlanSourceListMDuration;
        private int[] m_wlanSourceListSegmentPortMask;
        private int[] m_wlanSourceListSegmentPortCount;
        private string[] m_wlanSourceListParameterStd;
        private bool[] m_wlanSourceListConfGeneration;
        private double[] m_wlanSourceListBandwidth;
        private int[] m_wlanSourceListPBond;
        private int[] m_wlanSourceListMCS;
        private int[] m_wlanSourceListNSS;
        private string[] m_wlanSourceListTriggerType;
        private int[] m_wlanSourceListSweepCount;
        private double[] m_wlanSourceListGInterval;
        private int[] m_wlanSourceListAverageCount;
        private string[] m_wlanSourceListSegmentLink;
        private string[] m_wlanSourceListSegmentPPDU;
        private string[] m_wlanSourceListSegmentFEC;
        private bool[] m_wlanSourceListSegmentMIGroup;
        private int[] m_wlanSourceListSegmentDCM;
        private int[] m_wlanSourceListDutIndex = new int[m_wlamMaxMimoChannels]; // DINDex writes in place
        /// <summary>
        /// Starts empty, so a foreach over the waveforms to load does nothing until names are
        /// added.
        /// </summary>
        private List<string> m_wlanSourceListWaveforms2Load = new List<string>();

        // BT
        private string m_btSenseStd;
        private string m_btSourceStd;
        private string m_btSenseParameters;
        private string m_btSourceArbEnumWfmParameter;
        private int[] m_btSenseAverageCount = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }; // 1 where no count was given, as the setter does
        /// <summary>
        /// The per-port BT arrays are sized m_wlamMaxMimoChannels, while the average-count array
        /// above is fixed at 16 entries.
        /// </summary>
        private double[] m_btSenseTrigLevel = new double[m_wlamMaxMimoChannels];
        private double[] m_btSenseTrigTimeout = new double[m_wlamMaxMimoChannels];
        private double[] m_btSenseTrigOffset = new double[m_wlamMaxMimoChannels];
        private string[] m_btSenseBDaddress = new string[m_wlamMaxMimoChannels];
        private bool[] m_btConfigPower = new bool[m_wlamMaxMimoChannels];
        private bool[] m_btConfModulation = new bool[m_wlamMaxMimoChannels];
        private bool[] m_btConfigSpectrum = new bool[m_wlamMaxMimoChannels];
        private int[] m_btRepeatCount = new int[m_wlamMaxMimoChannels];
        private TrigType[] m_btTrigTypes = new TrigType[m_wlamMaxMimoChannels];
        private BtTxAnalysisResults m_btTxAnalysisResults = new BtTxAnalysisResults();
        private BtAcpResults m_btAcpwResults = new BtAcpResults();
        private BtObwResults m_btObwResults = new BtObwResults();
        /// <summary>
        /// Both counts start at 0; the duration and operation arrays start empty, and the arrays
        /// from m_btSenseListSegmentPortMask on are null until assigned.
        /// </summary>
        private int m_btSenseListSegmentCount;
        private int m_btSenseListFullCount;
        private double[] m_btSenseListDuration = new double[0];
        private int[] m_btSenseListSegmentOperation = new int[0];
        private int[] m_btSenseListSegmentPortMask;
        private int[] m_btSenseListSegmentPortCount;
        private bool[] m_btSenseListConfModulation;
        private bool[] m_btSenseListConfPower;
        private bool[] m_btSenseListConfSmask;
        private string[] m_btSenseListParameter;
        private int[] m_btSenseListStreamCount;
        private double[] m_btSenseListMOffset;
        private double[] m_btSenseListMDuration;
        private double[] m_btSenseListFrequency;
        private double[] m_btSenseListRefLevel;
        private double[] m_btSenseListTriggerLevel;
        private double[] m_btSenseListTriggerOffset;
        private int[] m_btSenseListAverageCount;
        private string[] m_btSenseListSegmentTest;
        private int[] m_btSenseListSegmentTestBitmap;

        // Zigbee
        private string m_zigbeeSenseStd;
        private string m_zigbeeSensePayloadType;
        private string m_zigbeeSourceStd;
        private string m_zigbeeSenseParameters;
        private string m_zigbeeSourceArbEnumWfmParameter;
        private int[] m_zigbeeSenseAverageCount = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }; // 1 where no count was given, as the setter does
        private double[] m_zigbeeSenseTrigLevel = new double[m_wlamMaxMimoChannels];
        private double[] m_zigbeeSenseTrigTimeout = new double[m_wlamMaxMimoChannels];
        private double[] m_zigbeeSenseTrigOffset = new double[m_wlamMaxMimoChannels];
        private bool[] m_zigbeeConfModulation = new bool[m_wlamMaxMimoChannels];
        private bool[] m_zigbeeConfigPower = new bool[m_wlamMaxMimoChannels];
        private bool[] m_zigbeeConfigSmask = new bool[m_wlamMaxMimoChannels];
        private int[] m_zigbeeRepeatCount = new int[m_wlamMaxMimoChannels];
        private TrigType[] m_zigbeeTrigTypes = new TrigType[m_wlamMaxMimoChannels];
        /// <summary>
        /// The analysis result and the two saved-fetch holders are created with the instance, so
        /// they are not null before the first Zigbee measurement.
        /// </summary>
        private ZigbeeTxAnalysisResults m_zigbeeTxAnalysisResults = new ZigbeeTxAnalysisResults();
        private ZigbeeSavedEvmFetches m_zigbeeSavedEvmFetches = new ZigbeeSavedEvmFetches();
        private ZigbeeSavedSeqFetches m_zigbeeSavedSeqFetches = new ZigbeeSavedSeqFetches();

        #endregion
    }
}
