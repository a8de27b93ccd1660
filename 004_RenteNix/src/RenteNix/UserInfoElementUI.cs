/*
 * Declares the namespace-level UserInfoElementUI enum, with the same members in the same order as
 * the enum nested in UserInfoSummarySnapshot. Because they are separate types, converting between
 * them needs a cast through int.
 */
using System.Runtime.ExceptionServices;
using System.Windows;
using SivPlatform;

using Ivi.Visa.Interop;
using System.Numerics;
using System.Web;
using System.Web.Script.Serialization;



namespace RenteNix
{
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

}
