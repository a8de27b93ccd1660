/*
 * Tags enum members with the standards they apply to, and GetStandards reads the tag back by
 * reflection.
 */
namespace Platform.Ext
{
    internal class SupportedInStandardAttribute : System.Attribute
    {
        public System.Collections.Generic.IEnumerable<string> Standards { get; set; }

        public SupportedInStandardAttribute(params string[] standards)
        {
            Standards = standards;
        }

        /// <summary>
        /// Gets the valid standards for an enum
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetStandards(System.Enum value)
        {
            // The field is looked up by the value's name, so a value that names no single member
            // finds no field.
            System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());

            SupportedInStandardAttribute[] attribs = (SupportedInStandardAttribute[])field.GetCustomAttributes(typeof(SupportedInStandardAttribute), false);

            // Only the first tag counts, and a member without a tag gives null rather than an
            // empty list.
            if (attribs.Length > 0)
            {
                return attribs[0].Standards;
            }

            return null;
        }
    }
}
