using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Defines argument or return value detail for documentation on the
    /// vendor-specific header page (SCPI-specific).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter|AttributeTargets.ReturnValue)]
    public sealed class ArgDetailAttribute : System.Attribute
    {
        private ArgDetailFormat _format;
        private string _detail;
        private bool _repeated;

        /// <summary>
        /// Specifies an argument containing EnumCharacter or EnumString (underlying class).
        /// </summary>
        /// <param name="underlyingClass">The class containing the character or string constants for this parameter.</param>
        public ArgDetailAttribute(string underlyingClass)
            : this(ArgDetailFormat.EnumString)
        {
            _detail = underlyingClass;
        }

        /// <summary>
        /// Specifies a parameter for other forms of <see cref="ArgDetailFormat"/>.
        /// </summary>
        /// <param name="format">A format other than EnumCharacter or ArbitraryAscii</param>
        public ArgDetailAttribute(ArgDetailFormat format)
        {
            _format = format;
            _detail = "";
            _repeated = false;
        }

        /// <summary>
        /// Get the ultimate class containing an enumeration for this form of parameter.
        /// </summary>
        public string UnderlyingClass
        {
            get
            {
                // Only the enum formats require a class name. Other formats return "" or whatever
                // was set.
                if (Format == ArgDetailFormat.EnumCharacter || Format == ArgDetailFormat.EnumString)
                    if (string.IsNullOrWhiteSpace(_detail))
                        throw new InvalidOperationException("UnderlyingClass must be specified for EnumCharacter or EnumString formats.");

                return _detail;
            }
            set
            {
                _detail = value;
            }
        }

        /// <summary>
        /// Gets the argument format of this parameter.
        /// </summary>
        public ArgDetailFormat Format { get { return _format; } }

        /// <summary>
        /// Get or set a value indicating if the parameter is a multipart or delimited parameter.
        /// </summary>
        /// <remarks>Repetition is not valid for the <see cref="ArgDetailFormat.ArbitraryAscii"/>.</remarks>
        public bool Repeated
        {
            get { return _repeated; }
            set
            {
                // Rejected here because ArbitraryAscii cannot be repeated. Setting false is always
                // allowed.
                if (value && Format == ArgDetailFormat.ArbitraryAscii)
                    throw new InvalidOperationException("Repeated cannot be set to True when using a Format of ArbitraryAscii.");
                _repeated = value;
            }
        }
    }
}
