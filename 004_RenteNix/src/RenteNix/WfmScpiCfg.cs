/*
 * Plain holders for waveform settings, with public fields only and no behaviour. There is one
 * class of debug switches and one class each for Legacy, AxSU, AxMU and AxTB waveforms. Value
 * fields are nullable and start null, and strings and arrays also start null, so a consumer can
 * tell a field that was never set from one set to zero or empty. The classes share field names
 * such as Idle, Std and UsrMcs but have no common base type, so code that handles several of them
 * must treat each one on its own.
 */
using Ivi.Visa.Interop;

namespace RenteNix
{
    class WlanWfmGenDbgScpiConfig
    {
        public int? ScpEn = null;
        public int? CfgEn = null;
        public int? LogEn = null;
    }

    class WlanLegacyWfmScpiConfig
    {
        //Cmn
        public double? Idle = null;
        public double? HdIdle = null;
        public int? Pulse = null;
        //LEGM
        public string Std;
        public string WfmDsc;
        public string DataRate;
        public int? UsrNum = null;
        /// <summary>
        /// These are jagged arrays: each inner array may have its own length, and each stays null
        /// until it is assigned.
        /// </summary>
        public int[][] UsrDatType;
        public int[][] UsrDatLen;
        public string[][] UsrMac1;
        public string[][] UsrMac2;
        public string[][] UsrMac3;
        public string[][] UsrMac4;
    }

    class WlanAxSUWfmScpiConfig
    {
        //Cmn
        public double? Idle = null;
        public double? HdIdle = null;
        public int? Pulse = null;
        public int? UsrNum;
        //HEWF
        public string Std;
        public string WfmDsc;
        public double? Osr = null;
        public int? HePpdu = null;
        /// <summary>
        /// GiLtf is a string in the AxSU and AxMU classes but an int? in AxTB, so the value cannot
        /// be copied directly from one to the other.
        /// </summary>
        public string GiLtf;
        public int? Ntx = null;
        public int? BssId = null;
        public int? Stbc = null;
        public int[] UsrAid;
        public int[] UsrNss;
        public int[] UsrMcs;
        public int[] UsrFec;
        public int[] UsrDcm;
        public int[][] UsrDatType;
        public int[][] UsrDatLen;
        public string[][] UsrMac1;
        public string[][] UsrMac2;
        public string[][] UsrMac3;
        public string[][] UsrMac4;
    }

    class WlanAxMUWfmScpiConfig
    {
        //Cmn
        public double? Idle = null;
        public double? HdIdle = null;
        public int? Pulse = null;
        public int? RuNum;
        public int? UsrNum;
        //HEWF
        public string Std;
        public string WfmDsc;
        public double? Osr = null;
        public int? HePpdu = null;
        public string GiLtf;
        public int? Ntx = null;
        public int? BssId = null;
        public int? SigbDcm = null;
        public int? SigbMcs = null;
        public int? Stbc = null;
        /// <summary>
        /// RuHex and RuPbf appear only in this class.
        /// </summary>
        public string RuHex;
        public double[] RuPbf;
        public int[] UsrRuIdx;
        public int[] UsrAid;
        public int[] UsrNss;
        public int[] UsrMcs;
        public int[] UsrFec;
        public int[] UsrDcm;
        public int[][] UsrDatType;
        public int[][] UsrDatLen;
        public string[][] UsrMac1;
        public string[][] UsrMac2;
        public string[][] UsrMac3;
        public string[][] UsrMac4;
    }

    class WlanAxTBWfmScpiConfig
    {
        //Cmn
        public double? Idle = null;
        public double? HdIdle = null;
        public int? Pulse = null;
        public int? RuNum;
        public int? UsrNum;
        //HETB
        public string Std;
        public string WfmDsc;
        public double? Osr = null;
        public int? HePpdu = null;
        public int? GiLtf = null;
        public int? Ntx = null;
        public int? BssId = null;
        public int? Stbc = null;

        /// <summary>
        /// The Tb-prefixed fields and the per-user UsrCfo and UsrSfo arrays appear only in this
        /// class.
        /// </summary>
        public int? TbUsm = null;
        public int? TbSigLen = null;
        public int? TbLdpcExtSymb = null;
        public int? TbPeDisam = null;
        public int? TbAFactor = null;
        public int[] UsrRuIdx;
        public int[] UsrAid;
        public int[] UsrNss;
        public int[] UsrMcs;
        public int[] UsrFec;
        public int[] UsrDcm;
        public double[] UsrCfo;
        public int[][] UsrDatType;
        public int[][] UsrDatLen;
        public string[][] UsrMac1;
        public string[][] UsrMac2;
        public string[][] UsrMac3;
        public string[][] UsrMac4;
        public double[] UsrSfo;

    }
}
