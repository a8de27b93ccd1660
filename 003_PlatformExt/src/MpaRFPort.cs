using System;

namespace Platform.Ext
{
    /// <summary>
    /// Controls which of the RF input/output ports will be used for RF I/O transactions. 
    /// </summary>
    [Flags]
    public enum MpaRFPort : byte
    {
        /// <summary>RFIO0</summary>
        [ScpiAttribute( "RFIO0" )]
        MPA_RFIO0 = 1,
        /// <summary>RFIO1</summary>
        [ScpiAttribute( "RFIO1" )]
        MPA_RFIO1 = 2,
        /// <summary>RFIO2</summary>
        [ScpiAttribute( "RFIO2" )]
        MPA_RFIO2 = 4,
        /// <summary>RFIO3</summary>
        [ScpiAttribute( "RFIO3" )]
        MPA_RFIO3 = 8,
        /// <summary>RFIO4</summary>
        [ScpiAttribute( "RFIO4" )]
        MPA_RFIO4 = 16,
        /// <summary>RFIO5</summary>
        [ScpiAttribute( "RFIO5" )]
        MPA_RFIO5 = 32,
        /// <summary>RFIO6</summary>
        [ScpiAttribute( "RFIO6" )]
        MPA_RFIO6 = 64,
        /// <summary>RFIO7</summary>
        [ScpiAttribute( "RFIO7" )]
        MPA_RFIO7 = 128,
    }
}
