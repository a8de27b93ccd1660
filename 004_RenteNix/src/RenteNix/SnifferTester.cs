/*
 * Holds the shared enums for WLAN sense and source setup, and a per-user result store called
 * UserInfoSummarySnapshot. That store keeps its analysis values in parallel arrays of 80 slots
 * each, all sized alike so one index reaches the same slot in every array. The constructor and
 * Clear both build fresh arrays and fill the string slots with empty strings, so no slot reads as
 * null. Callers then fill the slots and set UserNumber and RUNumber. Three helpers turn raw
 * numbers into display data: a modulation code into its name, a bandwidth into an RU count, and a
 * range of doubles into a digit string.
 */
using System;
using System.Windows;
using SivPlatform;

using Ivi.Visa.Interop;
using System.Numerics;
using System.Web;
using System.Web.Script.Serialization;

namespace RenteNix
{
#region Common Enum definition
    /// <summary>
    /// The sense and source enums share values only for NONE (0) and ParamStd (2). Value 1 is Param
    /// here but ARBLoad in WlanSourceMethod, so casting between the two enums by number changes the
    /// meaning.
    /// </summary>
    public enum WlanSenseMethod
    {
        NONE,
        Param,
        ParamStd,
        /// <summary>
        /// Other names of NONE: the start value, which INITiate rejects as not configured.
        /// </summary>
        NotConfigured = NONE,
        /// <summary>
        /// NONE, NotConfigured and StaticWaveform are all 0, so a switch can carry only one of
        /// these labels. ToString on the value may return any of the three names, and a stored
        /// value cannot tell a static waveform from an unconfigured one.
        /// </summary>
        StaticWaveform = NONE,
    }

    public enum WlanSourceMethod
    {
        NONE,
        ARBLoad,
        ParamStd,
        /// <summary>
        /// Other names of NONE: the start value, which INITiate rejects as not configured.
        /// </summary>
        UNCONF = NONE,
        /// <summary>
        /// As in WlanSenseMethod, these three names are one value, so once the value is stored
        /// nothing tells them apart.
        /// </summary>
        StaticWaveform = NONE,
    }

    /// <summary>
    /// Cast to int, these give 0 for 2.4 GHz, 1 for 5 GHz and 2 for 6 GHz; inserting a member
    /// shifts the numbers of those after it.
    /// </summary>
    public enum WlanFreqChannelBand
    {
        WlanFreqChannelBand_2P4GHz,
        WlanFreqChannelBand_5GHz,
        WlanFreqChannelBand_6GHz,
    }

    public enum mimoTestType
    {
        SISO,
        Two80,
        Two80M22,
        M22,
        M33,
        M44
    }


    public enum EXMModuleType
    {
        HalfDuplex,
        FullDuplex,
        VXTHD,
        VXTCT,
        CombinedTRx,
        HighDynamicRange,
        PXA,
    }
    #endregion

    #region Sensing Data structure

    #region Sensing enum
    /// <summary>
    /// These sensing enums have no access modifier, so they are internal to the assembly, unlike
    /// the public enums above.
    /// </summary>
    enum PortName
    {
        RFIO1,
        RFIO2,
        RFIn, //# EXM HD Mode
        RFOut //# EXM HD Mode
    }


    enum TrigType
    {
        SING,
        CONT,
        /// <summary>
        /// The zero value under the name the Zigbee source code uses; the WLAN code tests it as 0.
        /// </summary>
        None = SING
    }
    enum CorrDirection
    {
        SENSE,
        SOURCE,
        BOTH
    }


    enum SequenceType
    {
        SingleAcq,
        MultipleAcq,
    }


    #endregion

    #endregion



    /// <summary>
    /// Holds per-user and per-RU results in fixed 80-slot arrays; the public setters let a caller
    /// swap in an array of another length, which breaks the equal-size layout.
    /// </summary>
    public class UserInfoSummarySnapshot
    {
        #region Wlan UserInfo structure
        /// <summary>
        /// Nested copy of the namespace-level UserInfoElementUI with the same members in the same
        /// order. Inside this class the plain name binds to this nested type, so mixing it with the
        /// outer enum needs a cast through int.
        /// </summary>
        public enum UserInfoElementUI
        {
            STAID,
            Nsts,
            TxBeamforming,
            MCS,
            ModulationFormat,
            DCM,
            Coding,
            RuSize,
            StartSubCarrierIndex,
            StopSubCarrierIndex,
            Power,
            Evm,
            EvmFailStatus,
            DataRate,
            RUIndex,
            IQGainImbalance,
            IQQuadratureError,
            IQTimingSkewError,
            PowerMax,
            PowerMin
        };
        /// <summary>
        /// Values run 0 to 5 in this order; GetModType tests some of them by name and others by
        /// bare number.
        /// </summary>
        public enum WlanModFormat
        {
            BPSK,
            QPSK,
            QAM16,
            QAM64,
            QAM256,
            QAM1024
        };
        #endregion

        public int UserNumber { get; set; }               // the number of users in the PPDU

        public string[] UserName { get; set; }

        public int[] RUIndex { get; set; }                // the indices of RUs

        public int[] RUSize { get; set; }                 // the size of each RU

        public int[] SubCarrierStartIndex { get; set; }   // the starting subcarrier index for each RU

        public int[] SubCarrierStopIndex { get; set; }    // the stopping subcarrier index for each RU

        public string[] SubCarrierIndices { get; set; }    // the subcarrier indices for each RU

        public int[] MCS { get; set; }                  // the MCS values for each RU            

        public string[] ModFormat { get; set; }          // the modulation types for each RU

        public double[] PowerindBm { get; set; }          // the average power in dBm for each RU

        public double[] PowerMax { get; set; }

        public double[] EvmindB { get; set; }             // the RMS EVM values in dB for each RU

        public string[] CFOHz { get; set; }               // the center frequency offset values in Hz for each RU

        public string[] PassFail { get; set; }          // the pass flags for each RU

        public double[] DataRateinMbps { get; set; }

        public double[] IQGainImbalanceindB { set; get; }

        public double[] IQQuadratureErrorindeg { get; set; }

        public double[] IQTimeSkewErrorinps { get; set; }

        public int[] StaId { get; set; }

        public int[] Nsts { get; set; }

        public int[] TxBeamforming { get; set; }

        public int[] Dcm { get; set; }

        public int[] CodingType { get; set; }

        /// <summary>
        /// Kept apart from UserNumber; neither count is checked in this class against the 80-slot
        /// arrays.
        /// </summary>
        public int RUNumber { get; set; }

        public string[] RUUserName { get; set; }

        public string[] RUAllocation { get; set; }

        public string[] Center26ToneRU { get; set; }

        public string[] Crc { get; set; }

        public string[] Tailing { get; set; }

        public string[] RuAllocCsvFile { get; set; }

        /// <summary>
        /// New numeric arrays already start at zero, but new string arrays start with null, so the
        /// string loops are what make every text slot an empty string.
        /// </summary>
        public UserInfoSummarySnapshot()
        {
            UserNumber = 0; //Default to 0
            UserName = new string[80];
            for (int i = 0; i < 80; i++)
                UserName[i] = string.Empty;
            RUIndex = new int[80];
            for (int i = 0; i < 80; i++)
                RUIndex[i] = 0;
            RUSize = new int[80];
            for (int i = 0; i < 80; i++)
                RUSize[i] = 0;
            SubCarrierStartIndex = new int[80];
            for (int i = 0; i < 80; i++)
                SubCarrierStartIndex[i] = 0;
            SubCarrierStopIndex = new int[80];
            for (int i = 0; i < 80; i++)
                SubCarrierStopIndex[i] = 0;
            SubCarrierIndices = new string[80];
            for (int i = 0; i < 80; i++)
                SubCarrierIndices[i] = string.Empty;
            MCS = new int[80];
            for (int i = 0; i < 80; i++)
                MCS[i] = 0;
            ModFormat = new string[80];
            for (int i = 0; i < 80; i++)
                ModFormat[i] = string.Empty;
            PowerindBm = new double[80];
            for (int i = 0; i < 80; i++)
                PowerindBm[i] = 0.0;
            PowerMax = new double[80];
            for (int i = 0; i < 80; i++)
                PowerMax[i] = 0.0;
            CFOHz = new string[80];
            for (int i = 0; i < 80; i++)
                CFOHz[i] = string.Empty;
            EvmindB = new double[80];
            for (int i = 0; i < 80; i++)
                EvmindB[i] = 0.0;
            PassFail = new string[80];
            for (int i = 0; i < 80; i++)
                PassFail[i] = string.Empty;
            DataRateinMbps = new double[80];
            for (int i = 0; i < 80; i++)
                DataRateinMbps[i] = 0.0;
            IQGainImbalanceindB = new double[80];
            for (int i = 0; i < 80; i++)
                IQGainImbalanceindB[i] = 0.0;
            IQQuadratureErrorindeg = new double[80];
            for (int i = 0; i < 80; i++)
                IQQuadratureErrorindeg[i] = 0.0;
            IQTimeSkewErrorinps = new double[80];
            for (int i = 0; i < 80; i++)
                IQTimeSkewErrorinps[i] = 0.0;
            // StaId starts at -1 here, unlike the other integer arrays, which start at 0.
            StaId = new int[80];
            for (int i = 0; i < 80; i++)
                StaId[i] = -1;
            Nsts = new int[80];
            for (int i = 0; i < 80; i++)
                Nsts[i] = 0;
            TxBeamforming = new int[80];
            for (int i = 0; i < 80; i++)
                TxBeamforming[i] = 0;
            Dcm = new int[80];
            for (int i = 0; i < 80; i++)
                Dcm[i] = 0;
            CodingType = new int[80];
            for (int i = 0; i < 80; i++)
                CodingType[i] = 0;
            RUUserName = new string[80];
            for (int i = 0; i < 80; i++)
                RUUserName[i] = string.Empty;
            RUAllocation = new string[80];
            for (int i = 0; i < 80; i++)
                RUAllocation[i] = string.Empty;
            Center26ToneRU = new string[80];
            for (int i = 0; i < 80; i++)
                Center26ToneRU[i] = string.Empty;
            Crc = new string[80];
            for (int i = 0; i < 80; i++)
                Crc[i] = string.Empty;
            Tailing = new string[80];
            for (int i = 0; i < 80; i++)
                Tailing[i] = string.Empty;
            RuAllocCsvFile = new string[80];
            for (int i = 0; i < 80; i++)
                RuAllocCsvFile[i] = string.Empty;
            RUNumber = 0;

        }

        /// <summary>
        /// Replaces each array with a new 80-slot one instead of clearing it in place. Any array
        /// reference a caller kept still holds the old results, and both counts return to 0.
        /// </summary>
        public void Clear()
        {
            UserNumber = 0; //Default to 0
            UserName = new string[80];
            for (int i = 0; i < 80; i++)
                UserName[i] = string.Empty;
            RUIndex = new int[80];
            for (int i = 0; i < 80; i++)
                RUIndex[i] = 0;
            RUSize = new int[80];
            for (int i = 0; i < 80; i++)
                RUSize[i] = 0;

            SubCarrierStartIndex = new int[80];
            for (int i = 0; i < 80; i++)
                SubCarrierStartIndex[i] = 0;
            SubCarrierStopIndex = new int[80];
            for (int i = 0; i < 80; i++)
                SubCarrierStopIndex[i] = 0;
            SubCarrierIndices = new string[80];
            for (int i = 0; i < 80; i++)
                SubCarrierIndices[i] = string.Empty;

            MCS = new int[80];
            for (int i = 0; i < 80; i++)
                MCS[i] = 0;
            ModFormat = new string[80];
            for (int i = 0; i < 80; i++)
                ModFormat[i] = string.Empty;

            PowerindBm = new double[80];
            for (int i = 0; i < 80; i++)
                PowerindBm[i] = 0.0;
            PowerMax = new double[80];
            for (int i = 0; i < 80; i++)
                PowerMax[i] = 0.0;
            CFOHz = new string[80];
            for (int i = 0; i < 80; i++)
                CFOHz[i] = string.Empty;

            EvmindB = new double[80];
            for (int i = 0; i < 80; i++)
                EvmindB[i] = 0.0;
            PassFail = new string[80];
            for (int i = 0; i < 80; i++)
                PassFail[i] = string.Empty;
            DataRateinMbps = new double[80];
            for (int i = 0; i < 80; i++)
                DataRateinMbps[i] = 0.0;
            IQGainImbalanceindB = new double[80];
            for (int i = 0; i < 80; i++)
                IQGainImbalanceindB[i] = 0.0;
            IQQuadratureErrorindeg = new double[80];
            for (int i = 0; i < 80; i++)
                IQQuadratureErrorindeg[i] = 0.0;
            IQTimeSkewErrorinps = new double[80];
            for (int i = 0; i < 80; i++)
                IQTimeSkewErrorinps[i] = 0.0;
            StaId = new int[80];
            for (int i = 0; i < 80; i++)
                StaId[i] = 0;
            Nsts = new int[80];
            for (int i = 0; i < 80; i++)
                Nsts[i] = 0;
            TxBeamforming = new int[80];
            for (int i = 0; i < 80; i++)
                TxBeamforming[i] = 0;
            Dcm = new int[80];
            for (int i = 0; i < 80; i++)
                Dcm[i] = 0;
            CodingType = new int[80];
            for (int i = 0; i < 80; i++)
                CodingType[i] = 0;
            RUUserName = new string[80];
            for (int i = 0; i < 80; i++)
                RUUserName[i] = string.Empty;
            RUAllocation = new string[80];
            for (int i = 0; i < 80; i++)
                RUAllocation[i] = string.Empty;
            Center26ToneRU = new string[80];
            for (int i = 0; i < 80; i++)
                Center26ToneRU[i] = string.Empty;
            Crc = new string[80];
            for (int i = 0; i < 80; i++)
                Crc[i] = string.Empty;
            Tailing = new string[80];
            for (int i = 0; i < 80; i++)
                Tailing[i] = string.Empty;
            RuAllocCsvFile = new string[80];
            for (int i = 0; i < 80; i++)
                RuAllocCsvFile[i] = string.Empty;
            RUNumber = 0;

        }


        #region Wlan VSA settings

        /// <summary>
        /// The input is a numeric code, matched partly against WlanModFormat values and partly
        /// against bare numbers. 0 or 5 gives BPSK, 1 gives QPSK, 2 gives 16QAM, 3 gives 64QAM, 4
        /// gives 256QAM and 6 gives 1024QAM. Any other value, negatives included, leaves "---".
        /// </summary>
        public string GetModType(int modFormat)
        {
            string sModulationFormat = "---";
            if (modFormat == (int)WlanModFormat.BPSK || modFormat == 5)
            {
                sModulationFormat = "BPSK";
            }
            else if (modFormat == (int)WlanModFormat.QPSK)
            {
                sModulationFormat = "QPSK";
            }
            else if (modFormat == (int)WlanModFormat.QAM16)
            {
                sModulationFormat = "16QAM";
            }
            else if (modFormat == (int)WlanModFormat.QAM64)
            {
                sModulationFormat = "64QAM";
            }
            else if (modFormat == (int)WlanModFormat.QAM256)
            {
                sModulationFormat = "256QAM";
            }
            else if (modFormat == 6)
            {
                sModulationFormat = "1024QAM";
            }

            return sModulationFormat;
        }

        /// <summary>
        /// Picks the count from the first threshold the bandwidth falls below. 20e6 gives 1, 40e6
        /// gives 2, 80e6 gives 4, and 160e6 or more gives 8. Zero and negative values give 1, while
        /// NaN fails every comparison and gives 8. The ref argument is only read, so the caller's
        /// variable is never changed, but a literal cannot be passed.
        /// </summary>
        public int GetRuCountFromSIGB(ref double m_bandwidthFromSigA)
        {
            int ruCount = 0;
            if (m_bandwidthFromSigA < 40E6)
            {
                ruCount = 1;
            }
            else if (m_bandwidthFromSigA < 80E6)
            {
                ruCount = 2;
            }
            else if (m_bandwidthFromSigA < 160E6)
            {
                ruCount = 4;
            }
            else
            {
                ruCount = 8;
            }

            return ruCount;
        }


        /// <summary>
        /// Builds a digit string from an inclusive index range, one element at a time. For example,
        /// {1, 0, 1, 1} with start 1 and stop 3 gives "011". A null array throws once a
        /// non-negative start reaches the Length check.
        /// </summary>
        public string ArrayElementsToBin(double[] elementsArray, int startIndex, int stopIndex)
        {
            string binString = string.Empty;
            // A negative start, a stop past the last index or a stop before the start returns an
            // empty string instead of throwing.
            if ((startIndex < 0) || (stopIndex >= elementsArray.Length) || (stopIndex < startIndex))
                return binString;

            for (int i = startIndex; i <= stopIndex; i++)
            {
                // The cast truncates toward zero, so 1.7 adds "1" and -0.5 adds "0". Values are
                // not limited to 0 and 1, so 2.0 adds "2" and -1.0 adds "-1".
                binString = binString + ((int)elementsArray[i]).ToString();
            }

            return binString;
        }


        #endregion
    }
}
