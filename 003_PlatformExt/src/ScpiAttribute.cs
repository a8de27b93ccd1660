using System;
using System.Linq;

namespace Platform.Ext
{
    /// <summary>
    /// Several attributes are allowed on one member, but both lookups in this code read only the
    /// first one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ScpiAttribute : Attribute
    {
        public string ScpiString { get; set; }

        public ScpiAttribute( string scpiString )
        {
            ScpiString = scpiString;
        }

        /// <summary>
        /// Retrieves a SCPI string where, if necessary, substitutions as described below have been made.
        /// </summary>
        /// <remarks>
        /// If the SCPI string contains a % character, this is replaced by the stringified value of the property:
        /// - If the property is of type bool, it is replaced with ON or OFF
        /// - If the property is an enumeration, its ScpiAttribute is substituted except in the case where it is not specified
        ///   when its name is used
        /// </remarks>
        public string GetUnescapedScpi( object settings, System.Reflection.PropertyInfo property )
        {
            // Every '%' in the string is replaced, not just the first one.
            if ( ScpiString.Contains( "%" ) )
            {
                string replacement;

                object propertyValue = property.GetValue( settings, null );
                // A null property value leaves the '%' in the returned string unsubstituted.
                if ( propertyValue == null )
                    return ScpiString;

                // The check uses the declared type, so a bool? property goes through the ToString
                // branch and yields "True" or "False", not ON or OFF.
                if ( ( property.PropertyType == typeof(bool) ) )
                    replacement = ( ( bool ) propertyValue ) ? "ON" : "OFF";

                else if ( property.PropertyType.IsEnum )
                {
                    replacement = propertyValue.ToString();
                    // Enum values with no named member, such as combined flags, fall back to their
                    // ToString text.
                    System.Reflection.MemberInfo member = property.PropertyType.GetMember(replacement.ToString()).FirstOrDefault();
                    if (member != null)
                    {
                        var scpiAttr = (ScpiAttribute)member.GetCustomAttributes(typeof(ScpiAttribute), false).FirstOrDefault();
                        if (scpiAttr != null)
                            replacement = scpiAttr.ScpiString;
                    }
                }

                else
                    replacement = propertyValue.ToString();

                return ScpiString.Replace( "%", replacement );
            }
            else
                return ScpiString;
        }
    }
}
