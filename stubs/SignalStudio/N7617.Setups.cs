// Plain stand-in (stubs/SignalStudio) for the Agilent.SignalStudio waveform-generation API: the 11n
// and legacy (11a/g/b) setups hold what is set; no waveform is synthesised.
namespace Agilent.SignalStudio.N7617
{
    /// <summary>Channel bandwidth; the value is the bandwidth in MHz. Both spellings mean the same.</summary>
    public enum Bandwidth { BW20 = 20, BW20MHz = 20, BW40 = 40, BW40MHz = 40 }

    public enum CodingMode { BCC, LDPC }

    public enum DsssPreambleType { Long, Short }

    public enum Format { OFDMPacket, DSSSPacket }

    public enum GreenfieldMixed { GreenField }

    public enum SpatialMappingScheme { Direct }

    public class DataRate
    {
        internal DataRate(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class DataRate11a
    {
        public static readonly DataRate OFDM_6 = new DataRate("OFDM_6");
        public static readonly DataRate OFDM_9 = new DataRate("OFDM_9");
        public static readonly DataRate OFDM_12 = new DataRate("OFDM_12");
        public static readonly DataRate OFDM_18 = new DataRate("OFDM_18");
        public static readonly DataRate OFDM_24 = new DataRate("OFDM_24");
        public static readonly DataRate OFDM_36 = new DataRate("OFDM_36");
        public static readonly DataRate OFDM_48 = new DataRate("OFDM_48");
        public static readonly DataRate OFDM_54 = new DataRate("OFDM_54");
    }

    public static class DataRate11b
    {
        public static readonly DataRate DSSS_1 = new DataRate("DSSS_1");
        public static readonly DataRate DSSS_2 = new DataRate("DSSS_2");
        public static readonly DataRate DSSS_5_5 = new DataRate("DSSS_5_5");
        public static readonly DataRate DSSS_11 = new DataRate("DSSS_11");
    }

    public class MacHeaderConfig
    {
        public bool Enable { get; set; }
        public int FrameControlContents { get; set; }
        public int DurationIDContents { get; set; }
        public bool Address1Enable { get; set; }
        public long Address1Contents { get; set; }
        public bool Address2Enable { get; set; }
        public long Address2Contents { get; set; }
        public bool Address3Enable { get; set; }
        public long Address3Contents { get; set; }
        public bool Address4Enable { get; set; }
        public long Address4Contents { get; set; }
        public bool SeqControlEnable { get; set; }
        public int SeqControlContents { get; set; }
    }

    public class PayloadConfig
    {
        public int DataLength { get; set; }
        public MacHeaderConfig MacHeader { get; } = new MacHeaderConfig();
    }

    public class Waveform11n
    {
        public Bandwidth Bandwidth { get; set; } = Bandwidth.BW20;
        public double OversamplingRatio { get; set; } = 1;
        public int WindowingLength { get; set; }
        /// <summary>Idle time between frames, in seconds.</summary>
        public double IdleInterval { get; set; }
        public string Comment { get; set; }
        public Config11n Config { get; } = new Config11n();

        /// <summary>No waveform is synthesised, so there is no burst: 0 s.</summary>
        public double RFBurstLen
        {
            get { return 0; }
        }
    }

    public class Config11n
    {
        public bool ShortGI { get; set; }
        public CodingMode CodingType { get; set; }
        public McsIndex McsIndex { get; } = new McsIndex();
        public int NumTransmitChain { get; set; } = 1;
        public int Nsts { get; set; } = 1;
        public SpatialMappingScheme SpatialMappingScheme { get; set; }
        public GreenfieldMixed OperatingMode { get; set; }
        public bool AggregationMpduEnable { get; set; }
        public bool SmoothingEnabled { get; set; }
        public bool NotSoundingEnabled { get; set; }
        public int NumberOfFrames { get; set; } = 1;
        public PayloadConfig Payload { get; } = new PayloadConfig();
    }

    public class McsIndex
    {
        public int Index { get; set; }
    }

    public class WaveformLegacy
    {
        public CarrierCollection Carrier { get; } = new CarrierCollection();
        public string Comment { get; set; }
        public double OversamplingRatio { get; set; } = 1;

        /// <summary>No waveform is synthesised, so it has no samples: 0.</summary>
        public long TotalSamplePoints
        {
            get { return 0; }
        }
    }

    public class CarrierCollection : SetupCollection<CarrierLegacy>
    {
        public CarrierCollection() : base(1)
        {
        }
    }

    public class CarrierLegacy
    {
        public Format Format { get; set; }
        public Bandwidth Bandwidth { get; set; } = Bandwidth.BW20;
        public DataRate DataRate { get; set; }
        public DsssPreambleType PreambleTypeForDsssMode { get; set; }
        /// <summary>Idle times in seconds.</summary>
        public double HeadIdleInterval { get; set; }
        public double IdleInterval { get; set; }
        public PayloadConfig Payload { get; } = new PayloadConfig();
        public SubCarrierMask SubCarrierMask { get; } = new SubCarrierMask();
    }

    public class SubCarrierMask
    {
    }
}
