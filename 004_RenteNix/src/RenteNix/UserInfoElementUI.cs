using System.Runtime.ExceptionServices;
using System.Windows;
using Interceptor;
using LinkConnector;
using TerminalConnector;
using SivPlatform;

using Agilent.SignalStudio.N7617b.Interceptor;
using Agilent.SignalStudio.N7617b.Interceptor.Hardware;
using Agilent.SignalStudio.Infrastructure;
using Ivi.Visa.Interop;
using System.Numerics;
using System.Web;
using System.Web.Script.Serialization;
using Agilent.Signalstudio.Common;
using Agilent.Signalstudio.Common.Generic;
using Agilent.SignalStudio.N6841A.Interceptor;
using Platform.ParametricList;



namespace RenteNix
{
    /// <summary>
    /// Namespace-level copy of UserInfoSummarySnapshot.UserInfoElementUI. Keep both in the same
    /// order, because code that maps between them by integer value depends on it.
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

}
