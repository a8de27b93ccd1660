// Plain stand-in (stubs/SignalStudio) for the Agilent.SignalStudio waveform-generation API: the
// 802.11ac setups hold what is set; no waveform is synthesised.
using Agilent.SignalStudio.N7617;

namespace Agilent.SignalStudio.Wlan11ac
{
    /// <summary>Channel bandwidth. Both spellings of a bandwidth have the same value and mean the same.</summary>
    public enum Bandwidth
    {
        BW20 = 0, BW_20MHz = 0,
        BW40 = 1, BW_40MHz = 1,
        BW80 = 2, BW_80MHz = 2,
        BW160 = 3, BW_160MHz = 3,
        BW80_80 = 4, BW_80_80MHz = 4
    }

    public enum CodingType { BCC, LDPC }

    public enum SpatialMappingScheme { Direct_Mapping, Custom }

    public class Waveform11ac
    {
        public string Comment { get; set; }
        public Bandwidth Bandwidth { get; set; }
        public double OversamplingRatio { get; set; } = 1;
        public int WindowingLength { get; set; }
        /// <summary>Idle times in seconds.</summary>
        public double HeadIdleInterval { get; set; }
        public double FrameIdleInterval { get; set; }
        public CarrierSetup CarrierConfig { get; } = new CarrierSetup();

        /// <summary>No waveform is synthesised, so there is no burst: 0 s.</summary>
        public double RFBurstLen
        {
            get { return 0; }
        }
    }

    public class CarrierSetup
    {
        public int NumOfTransmitChains { get; set; } = 1;
        public bool ShortGuardInterval { get; set; }
        public SpatialMappingScheme SpatialMappingScheme { get; set; }
        public SetupCollection<UserSetup> UserSetups { get; } = new SetupCollection<UserSetup>(1);

        /// <summary>
        /// The mapping for the current transmit chain and stream counts. The stand-in keeps no
        /// custom matrix, so both schemes give the direct mapping.
        /// </summary>
        public ComplexMatrix SpatialMappingMatrix
        {
            get { return ComplexMatrix.Direct(NumOfTransmitChains, UserSetups[0].NumOfSpatialStreams); }
        }

        public string SpatialMappingMatrixGui
        {
            get { return SpatialMappingMatrix.ToString(); }
        }
    }

    public class UserSetup
    {
        public int McsIndex { get; set; }
        public int NumOfSpatialStreams { get; set; } = 1;
        public CodingType CodingType { get; set; }
        public SetupCollection<MpduSetup> MpduSetups { get; } = new SetupCollection<MpduSetup>(1);
    }

    public class MpduSetup
    {
        public int DataLength { get; set; }
        public MacHeaderConfig MacHeader { get; } = new MacHeaderConfig();
    }
}
