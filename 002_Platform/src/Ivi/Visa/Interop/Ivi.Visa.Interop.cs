/*
 * Declares by hand the VISA COM enumerations and interfaces that InstrumentBase uses to open a
 * session, exchange SCPI strings and IEEE 488.2 binary blocks, and receive service-request events.
 * The interfaces are imported by their interface ids and bound through the vtable rather than
 * IDispatch, and enum values are passed to the library unchanged. IResourceManager3.Open returns a
 * session that InstrumentBase casts to IMessage and IEventManager; IFormattedIO488 works on top of
 * an IMessage assigned to its IO property.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ivi.Visa.Interop
{
    #region ENUMS

    /// <summary>
    /// The values must match the type library. These declarations carry no TypeIdentifier: a
    /// compiler hides such local types from the assemblies that reference this one.
    /// </summary>
    public enum AccessMode
    {
        NO_LOCK = 0,
        EXCLUSIVE_LOCK = 1,
        SHARED_LOCK = 2,
        LOAD_CONFIG = 4
    }

    public enum EventMechanism
    {
        EVENT_QUEUE = 1,
        /// <summary>
        /// Implicitly 2, one more than EVENT_QUEUE. InstrumentBase enables handler delivery with it
        /// and disables events with EVENT_ALL_MECH.
        /// </summary>
        EVENT_HNDLR,
        EVENT_SUSPEND_HNDLR = 4,
        EVENT_ALL_MECH = -1
    }

    public enum EventType
    {
        EVENT_IO_COMPLETION = 1073684489,
        EVENT_TRIG = -1073799158,
        EVENT_SERVICE_REQ = 1073684491,
        EVENT_CLEAR = 1073684493,
        EVENT_EXCEPTION = -1073799154,

        // GPIB Specific Events
        EVENT_GPIB_CIC = 1073684498,
        EVENT_GPIB_TALK = 1073684499,
        EVENT_GPIB_LISTEN = 1073684500,

        // VXI Specific Events
        EVENT_VXI_VME_SYSFAIL = 1073684509,
        EVENT_VXI_VME_SYSRESET = 1073684510,
        EVENT_VXI_SIGP = 1073684512,
        EVENT_VXI_VME_INTR = -1073799135,

        // Interface Specific Events
        EVENT_TCPIP_CONNECT = 1073684534,
        EVENT_USB_INTR = 1073684535,

        // Events
        ALL_ENABLED_EVENTS = 1073709055,
        CUSTOM_EVENT_TYPE = -1,
    }

    public enum IEEEBinaryType
    {
        BinaryType_I2 = 2,
        BinaryType_I4 = 3,
        BinaryType_R4 = 4,
        BinaryType_R8 = 5,
        /// <summary>
        /// InstrumentBase reads blocks with this type and casts the result to a byte array.
        /// </summary>
        BinaryType_UI1 = 0x11
    }

    #endregion ENUMS

    #region INTERFACES

    /// <summary>
    /// Implemented in managed code by InstrumentBase's handler class; the library calls HandleEvent
    /// for each enabled event it delivers to that handler.
    /// </summary>
    [ComImport, Guid("DB8CBF13-D6D3-11D4-AA51-00A024EE30BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEventHandler
    {
        void HandleEvent([In, MarshalAs(UnmanagedType.Interface)] IEventManager vi, [In, MarshalAs(UnmanagedType.Interface)] IEvent @event, [In] int userHandle);
    }

    [ComImport, Guid("DB8CBF14-D6D3-11D4-AA51-00A024EE30BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEventManager : IVisaSession
    {
        /// <summary>
        /// Zero defaults mean no user handle or custom event type. DisableEvent with no arguments
        /// targets all enabled events through all mechanisms.
        /// </summary>
        void EnableEvent([In] EventType type, [In] EventMechanism mech, [In] int customEventType = 0);
        void DisableEvent([In] EventType type = EventType.ALL_ENABLED_EVENTS, [In] EventMechanism mech = EventMechanism.EVENT_ALL_MECH, [In] int customEventType = 0);
        void InstallHandler([In] EventType type, [In, MarshalAs(UnmanagedType.Interface)] IEventHandler handler, [In] int userHandle = 0, [In] int customEventType = 0);
        void UninstallHandler([In] EventType type, [In] int userHandle = 0, [In] int customEventType = 0);
    }

    [ComImport, Guid("DB8CBF1A-D6D3-11D4-AA51-00A024EE30BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFormattedIO488
    {
        IMessage IO
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
        void WriteString([In, MarshalAs(UnmanagedType.BStr)] string data, [In] bool flushAndEND = true);
        /// <summary>
        /// UnmanagedType.Struct marshals the object as a VARIANT, so the data must be something a
        /// VARIANT can carry, such as a byte array.
        /// </summary>
        void WriteIEEEBlock([In, MarshalAs(UnmanagedType.BStr)] string Command, [In, MarshalAs(UnmanagedType.Struct)] object data, [In] bool flushAndEND = true);
        [return: MarshalAs(UnmanagedType.BStr)]
        string ReadString();
        [return: MarshalAs(UnmanagedType.Struct)]
        object ReadIEEEBlock([In] IEEEBinaryType type, [In] bool seekToBlock = false, [In] bool flushToEND = true);
    }

    [ComImport, Guid("DB8CBF05-D6D3-11D4-AA51-00A024EE30BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessage : IBaseMessage, IVisaSession
    {
        /// <summary>
        /// In milliseconds; InstrumentBase exposes it as IoTimeout.
        /// </summary>
        int Timeout { get; [param: In] set; }
        void Close();
        short ReadSTB();
        int WriteString([In, MarshalAs(UnmanagedType.BStr)] string buffer);
    }

    [ComImport, Guid("DB8CBF20-D6D3-11D4-AA51-00A024EE30BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IResourceManager3 : IResourceManager
    {
        /// <summary>
        /// Without further arguments the session opens unlocked with a 0x7d0 (2000 ms) open
        /// timeout; InstrumentBase passes 10000 explicitly.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IVisaSession Open([In, MarshalAs(UnmanagedType.BStr)] string ResourceName, [In] AccessMode mode = AccessMode.NO_LOCK, [In] int openTimeout = 0x7d0, [In, MarshalAs(UnmanagedType.BStr)] string OptionString = "");
    }
    #endregion INTERFACES
}
