namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Enumerations of various interface types
    /// </summary>
    public enum ListenerType
    {
        /// <summary>
        /// None is -1 so that the real listener types still number from 0, with GPIB as 0.
        /// Reordering the members after it changes their values.
        /// </summary>
        None = -1,      // Special case for none, used for error conditions
        GPIB,           // GPIB/HPIB only
        USB,            // USB Only
        /// <summary>
        /// LAN covers all LAN listeners for one hostname, while Socket, Telnet and HiSlip each
        /// select a single protocol on any hostname.
        /// </summary>
        LAN,            // All LAN (hostname dependent)
        Socket,         // Explicitly raw sockets only (any hostname)
        Telnet,         // Explicitly telnet only (any hostname)
        HiSlip,         // Explicitly HiSlip only (any hostname)
    }
}
