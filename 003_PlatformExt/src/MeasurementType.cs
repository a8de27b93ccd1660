namespace Platform.Ext
{
    /// <summary>
    /// Types of Measurement which can be carried out by some instruments but not others.
    /// </summary>
    public enum MeasurementType
    {
        /// <summary>
        /// A Tx Power measurement, supported both for GSM/EDGE and 3G/WCDMA.
        /// </summary>
        [SupportedInStandard("GSM", "EDGE", "WCDMA", "C2K", "C1X", "LTE")]
        TxPower = 1,
        /// <summary>
        /// A phase measurement. Supported for GSM, EDGE, WCDMA, C2K, C1X and LTE.
        /// </summary>
        [SupportedInStandard("GSM", "EDGE", "WCDMA", "C2K", "C1X", "LTE")]
        Phase = 2,
        /// <summary>
        /// A frequency measurement. Supported for GSM, EDGE, WCDMA, C2K, C1X and LTE.
        /// </summary>
        [SupportedInStandard("GSM", "EDGE", "WCDMA", "C2K", "C1X", "LTE")]
        Frequency = 4,
        /// <summary>
        /// Read the IQ data from the transmitter. This measurement is available for GSM, EDGE, WCDMA, C2K, C1X and LTE packages.
        /// </summary>
        [SupportedInStandard("GSM", "EDGE", "WCDMA", "C2K", "C1X", "LTE")]
        IQData = 8,
        /// <summary>
        /// The trace measurement for timing of certain regions of an EDGE burst (i.e. Power vs Time).
        /// </summary>
        [SupportedInStandard("EDGE")]
        PVT = 16,
        /// <summary>
        /// Output RF Spectrum (ORFS) measurement. A set of integrated power levels at certain offsets with respect to the 
        /// current center frequency.
        /// </summary>
        [SupportedInStandard("EDGE")]
        ORFS = 32,
        /// <summary>
        /// EDGE modulation measurement, gives access to GMSK IQ, phase, frequency and GMSK phase frequency error traces.
        /// </summary>
        [SupportedInStandard("EDGE")]
        GmskPhaseFreq = 64,
        /// <summary>
        /// EDGE modulation measurement, gives access to 8-PSK IQ and EVM measurements and traces.
        /// </summary>
        [SupportedInStandard("EDGE")]
        EdgeEvm = 128,
        /// <summary>
        /// WCDMA Adjacent Channel power measurements
        /// </summary>
        [SupportedInStandard("WCDMA", "LTE")]
        ACP = 256,
        /// <summary>
        /// WCDMA Spectrum Emission measurements
        /// </summary>
		[SupportedInStandard("WCDMA","LTE")]
        SEM = 512,
        /// <summary>
        /// WCDMA, LTE and BT occupied bandwidth measurements
        /// </summary>
		[SupportedInStandard("WCDMA","LTE","BT")]
        OccupiedBW = 1024,
        /// <summary>
        /// WCDMA, LTE and BT modulation accuracy measurements
        /// </summary>
		[SupportedInStandard("WCDMA","LTE","BT")]
        ModAccuracy = 2048,
        /// <summary>
        /// WCDMA QPSK Evm Measurements
        /// </summary>
		[SupportedInStandard("WCDMA")]
        QpskEvm = 4096,
        /// <summary>
        /// CDP Measurement
        /// </summary>
        [SupportedInStandard( "WCDMA" )]
        WcdmaCDP = 8192,
        /// <summary>
        /// ZigBee EVM Measurement
        /// </summary>
        [SupportedInStandard( "ZIGBEE" )]
        ZigbeeEvm = 524288,
        /// <summary>
        /// ZigBee PSD Measurement
        /// </summary>
        [SupportedInStandard( "ZIGBEE" )]
        ZigbeePsd = 1048576,
    };
}
