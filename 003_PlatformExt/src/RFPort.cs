using System;
using System.Reflection;

namespace Platform.Ext
{
    /// <summary>
    /// A port which can be read-from/written-to on an instrument physically or functionally.
    /// </summary>
    [Flags]
    [Obfuscation( Exclude = true )]
    public enum RFPort
    {
        /// <summary>
        /// I/O for the MPA Port 0
        /// </summary>
        [Scpi( "RFIO0" )]
        MPA_RFIO0 = 1 << 0,
        /// <summary>
        /// I/O for the MPA Port 1
        /// </summary>
        [Scpi( "RFIO1" )]
        MPA_RFIO1 = 1 << 1,
        /// <summary>
        /// I/O for the MPA Port 2
        /// </summary>
        [Scpi( "RFIO2" )]
        MPA_RFIO2 = 1 << 2,
        /// <summary>
        /// I/O for the MPA Port 3
        /// </summary>
        [Scpi( "RFIO3" )]
        MPA_RFIO3 = 1 << 3,
        /// <summary>
        /// I/O for the MPA Port 4
        /// </summary>
        [Scpi( "RFIO4" )]
        MPA_RFIO4 = 1 << 4,
        /// <summary>
        /// I/O for the MPA Port 5
        /// </summary>
        [Scpi( "RFIO5" )]
        MPA_RFIO5 = 1 << 5,
        /// <summary>
        /// I/O for the MPA Port 6
        /// </summary>
        [Scpi( "RFIO6" )]
        MPA_RFIO6 = 1 << 6,
        /// <summary>
        /// I/O for the MPA Port 7
        /// </summary>
        [Scpi( "RFIO7" )]
        MPA_RFIO7 = 1 << 7,
        /// <summary>
        /// RFIn Output of PA (if required)
        /// </summary>
        [Scpi( "RFIn" )]
        EXT_RFIn = 1 << 8,
        /// <summary>
        /// RFOut Input to PA (if required)
        /// </summary>
        [Scpi( "RFOut" )]
        EXT_RFOut = 1 << 9,
        /// <summary>
        /// RFIO1 Output of PA (if required), typically connected to MPA Port 2
        /// </summary>
        [Scpi( "RFIO1" )]
        EXT_RFIO1 = 1 << 10,
        /// <summary>
        /// RFIO2 Output of PA (if required), typically connected to MPA Port 1
        /// </summary>
        [Scpi( "RFIO2" )]
        EXT_RFIO2 = 1 << 11,
    };
}
