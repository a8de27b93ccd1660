using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Various data types (formats) that can represent command arguments.  These do not include things like AARD (asynchronous auto read), etc.
    /// </summary>
    public enum ArgDetailFormat
    {
        /// <summary>
        /// The values are explicit, so the numbers stay fixed if members are reordered. Insert new
        /// formats without renumbering the existing ones.
        /// </summary>
        EnumString = 0,         // Usually upper-case or CamelCase denotes and enumeration string name will come in as a string
        EnumCharacter = 1,      // Same as for EnumString
        String = 2,             // Surrounded by either single or double quotes
        Character = 3,          // same as a string in most SCPI parsing engines
        ArbitraryAscii = 4,     // Surrounded by curly brackets
        NR1Numeric = 5,         // Integer format
        NR2Numeric = 6,         // Decimal format
        NR3Numeric = 7,         // Exponential format
        HexadecimalNumeric = 8, // For this, the node is "#H"
        BinaryNumeric = 9,      // For this, the node is "#B"
        /// <summary>
        /// Real is for output argument details only. Input parsing should not produce it.
        /// </summary>
        Real = 10,              // No type given (only used for output argument details, not input argument details)
    }
}
