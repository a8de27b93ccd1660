// Plain stand-in (stubs/SignalStudio) for the Agilent.SignalStudio waveform-generation API: the
// 802.11ax setups hold what is set; no waveform is synthesised.
using Agilent.SignalStudio.N7617;

namespace Agilent.SignalStudio.Wlan11ax
{
    /// <summary>Channel bandwidth. Both spellings of a bandwidth have the same value and mean the same.</summary>
    public enum Bandwidth
    {
        BW20 = 0, BW20MHz = 0,
        BW40 = 1, BW40MHz = 1,
        BW80 = 2, BW80MHz = 2,
        BW160 = 3, BW160MHz = 3,
        BW80_80 = 4, BW80_80MHz = 4
    }

    public enum CodingType { BCC, LDPC }

    public enum GenerationMode { Single_User, OFDMA_User, CustomMappingMatrix }

    public enum DataType { random, fixed_pattern }

    public enum HELTFSymbolIntervalMode
    {
        _1x_HELTF, _2x_HELTF, _4x_HELTF,
        _1x_HELTF_Plus_0_point8us_HELTFGI, _2x_HELTF_Plus_0_point8us_HELTFGI, _4x_HELTF_Plus_0_point8us_HELTFGI
    }

    public class Waveform11ax
    {
        public string WaveformName { get; set; }
        public string Comment { get; set; }
        public GenerationMode GenerationMode { get; set; }
        public Bandwidth Bandwidth { get; set; }
        public double OversamplingRatio { get; set; } = 1;
        public int WindowingLength { get; set; }
        /// <summary>Idle times in seconds.</summary>
        public double HeadIdleInterval { get; set; }
        public double FrameIdleInterval { get; set; }
        public CarrierSetup CarrierConfig { get; } = new CarrierSetup();
        public OfdmaCarrierSetup OfdmaCarrierConfig { get; } = new OfdmaCarrierSetup();

        /// <summary>No waveform is synthesised, so there is no burst: 0 s.</summary>
        public double RFBurstLen
        {
            get { return 0; }
        }
    }

    public class CarrierSetup
    {
        public int NumOfTransmitChains { get; set; } = 1;
        public HELTFSymbolIntervalMode HELTFType { get; set; }
        public ComplexMatrix SpatialMappingMatrix { get; set; }
        public string SpatialMappingMatrixGui { get; set; }
        public SetupCollection<UserSetup> UserSetups { get; } = new SetupCollection<UserSetup>(1);
    }

    public class OfdmaCarrierSetup
    {
        public bool CompressionSigB { get; set; }
        public bool STBC { get; set; }
        /// <summary>RU allocation (tone plan) entries.</summary>
        public string A1_Value { get; set; }
        public string B1_Value { get; set; }
        public string C1_Value { get; set; }
        public string D1_Value { get; set; }
        public string A2_Value { get; set; }
        public string B2_Value { get; set; }
        public string C2_Value { get; set; }
        public string D2_Value { get; set; }
        public SetupCollection<RUSetup> RUSetups { get; } = new SetupCollection<RUSetup>(1);
    }

    public class RUSetup
    {
        /// <summary>The number of user setups; the stand-in does not decode the tone plan, so an RU starts with one user.</summary>
        public int UserNumber
        {
            get { return UserSetups.Count; }
        }

        public SetupCollection<UserSetup> UserSetups { get; } = new SetupCollection<UserSetup>(1);
    }

    public class UserSetup
    {
        public int STAID { get; set; }
        public int McsIndex { get; set; }
        public int NumOfSpatialStreams { get; set; } = 1;
        public CodingType CodingType { get; set; }
        public int ScramblerInit { get; set; }
        public bool AggregatedMpdu { get; set; }
        public MpduSetup non_AMPDU { get; } = new MpduSetup();
        public SetupCollection<MpduSetup> MpduSetups { get; } = new SetupCollection<MpduSetup>(1);

        public void AddMpdu()
        {
            MpduSetups.Add(new MpduSetup());
        }
    }

    public class MpduSetup
    {
        public int DataLength { get; set; }
        public DataType DataType { get; set; }
        public MacHeaderConfig MacHeader { get; } = new MacHeaderConfig();
    }
}
