using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Platform.Ext
{
    /// <summary>
    /// Provides extensions to the <see cref="RFPort"/> and <see cref="MpaRFPort"/> enumerations
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    public static class PortEnumExtensions
    {
        /// <summary>
        /// Converts a <see cref="RFPort"/> to a <see cref="MpaRFPort"/>.
        /// </summary>
        /// <param name="rfPort">The <see cref="RFPort"/>.</param>
        /// <returns>The <see cref="MpaRFPort"/> corresponding to the specified <paramref name="rfPort"/>.</returns>
        public static MpaRFPort ToMpaRFPort( this RFPort rfPort )
        {
            // Only the single-bit MPA_RFIO0..7 values have a counterpart. EXT_ ports and combined
            // flag values throw an exception.
            switch ( rfPort )
            {
                case RFPort.MPA_RFIO0:
                    return MpaRFPort.MPA_RFIO0;
                case RFPort.MPA_RFIO1:
                    return MpaRFPort.MPA_RFIO1;
                case RFPort.MPA_RFIO2:
                    return MpaRFPort.MPA_RFIO2;
                case RFPort.MPA_RFIO3:
                    return MpaRFPort.MPA_RFIO3;
                case RFPort.MPA_RFIO4:
                    return MpaRFPort.MPA_RFIO4;
                case RFPort.MPA_RFIO5:
                    return MpaRFPort.MPA_RFIO5;
                case RFPort.MPA_RFIO6:
                    return MpaRFPort.MPA_RFIO6;
                case RFPort.MPA_RFIO7:
                    return MpaRFPort.MPA_RFIO7;
                default:
                    throw new ArgumentException( string.Format( "Cannot convert {0} to a MpaRFPort", rfPort ) );
            }
        }

        /// <summary>
        /// Converts a <see cref="MpaRFPort"/> to a <see cref="RFPort"/>.
        /// </summary>
        /// <param name="rfPort">The <see cref="MpaRFPort"/>.</param>
        /// <returns>The <see cref="RFPort"/> corresponding to the specified <paramref name="rfPort"/>.</returns>
        public static RFPort ToRFPort( this MpaRFPort rfPort )
        {
            // Combined flag values such as MPA_RFIO0 | MPA_RFIO1 match no case, so they throw an
            // exception and are not split into their parts.
            switch ( rfPort )
            {
                case MpaRFPort.MPA_RFIO0:
                    return RFPort.MPA_RFIO0;
                case MpaRFPort.MPA_RFIO1:
                    return RFPort.MPA_RFIO1;
                case MpaRFPort.MPA_RFIO2:
                    return RFPort.MPA_RFIO2;
                case MpaRFPort.MPA_RFIO3:
                    return RFPort.MPA_RFIO3;
                case MpaRFPort.MPA_RFIO4:
                    return RFPort.MPA_RFIO4;
                case MpaRFPort.MPA_RFIO5:
                    return RFPort.MPA_RFIO5;
                case MpaRFPort.MPA_RFIO6:
                    return RFPort.MPA_RFIO6;
                case MpaRFPort.MPA_RFIO7:
                    return RFPort.MPA_RFIO7;
                default:
                    throw new ArgumentException( string.Format( "Cannot convert {0} to a RFInputPortType", rfPort ) );
            }
        }

        /// <summary>
        /// Gets the SCPI string associated with a particular RF port.
        /// </summary>
        /// <param name="rfPort">The RF port.</param>
        /// <returns>The associated SCPI string.</returns>
        /// <exception cref="NotImplementedException">Missing SCPIAttribute.</exception>
        public static string ToScpiString( this RFPort rfPort )
        {
            // The member is looked up by enum name, so a combined flag value or an undefined
            // number finds no member. The result is then null, and line 342 throws
            // NullReferenceException instead of the NotImplementedException below.
            var member = typeof (RFPort).GetMember( rfPort.ToString() ).FirstOrDefault();
            // Takes the first ScpiAttribute when a member has several. Note that EXT_RFIO1 and
            // MPA_RFIO1 both yield "RFIO1", so the string alone does not identify the port.
            var scpiAttr = (ScpiAttribute) member.GetCustomAttributes( typeof (ScpiAttribute), false ).FirstOrDefault();

            if ( scpiAttr == null )
            {
                throw new NotImplementedException( String.Format( "{0} does not have a ScpiAttribute.", member.Name ) );
            }

            return scpiAttr.ScpiString;
        }
    }
}
