using Platform.Ext;

namespace RenteNix
{
    /// <summary>
    /// HE PPDU format sent to the firmware as HePpdu, in the 802.11ax order SU, ER SU, MU, TB.
    /// </summary>
    enum Ppdu_Type
    {
        SU,
        EXT_SU,
        MU,
        TB,
        NDP,
        TRIGGER
    }

    /// <summary>
    /// Numeric codes of OBVIRO:APVT:TRIG:TYPE.
    /// </summary>
    enum AnalyzerTrigType
    {
        IMM,
        VID,
        EXT1,
        SEQ
    }

    /// <summary>
    /// Reply codes of OBVIRO:APVT:MEAS:STAT?.
    /// </summary>
    enum AnalyzerState
    {
        ANALYZER_OK,
        ANALYZER_INIT,
        ANALYZER_ERR
    }

    /// <summary>
    /// Reply codes of OBVIRO:APVT:TRIG:STAT?.
    /// </summary>
    enum ApvtTrigStatus
    {
        TRIG_OK,
        TRIG_ERROR,
        TRIG_TIMEOUT
    }

    /// <summary>
    /// Positions in the WLAN do_modulation flags.
    /// </summary>
    enum Measurement1
    {
        EVM,
        FEVM,
        MaxIq,
        SymbolClockError
    }

    /// <summary>
    /// Values of m_wlanevmFreqSync: 1 syncs on pilots (PPIL), 2 on the full packet (PPD).
    /// </summary>
    enum EvmmModes
    {
        PerPreLeg = 1,
        PerPacket = 2
    }

    /// <summary>
    /// Measurement bitmap parts of a WLAN analysis step, each the bits of the results read back.
    /// </summary>
    static class WlanMeasurementFilterType
    {
        public const int EvmFilter = (int)MeasurementType.ModAccuracy;
        public const int SpectrumFilter = (int)(MeasurementType.SEM | MeasurementType.OccupiedBW);
        public const int DifferentialEvmFilter = (int)MeasurementType.IQData;
        public const int OmitPowerAvgWarning = (int)MeasurementType.TxPower;
    }
}
