using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Class identifing the instrument this behavior module belongs to
    /// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BehaviorInstrumentAttribute : Attribute
    {
        /// <summary>
        /// Read-only after construction. The identifier and the number are fixed per behavior
        /// class.
        /// </summary>
        private readonly string _identifier;
        private readonly int _identifierNumber;

        /// <summary>
        /// Creates a new instance of the behavior instrument attribute.
        /// </summary>
        /// <param name="identifier">Identifier used for matching against commands http://en.wikipedia.org/wiki/Service_request</param>
        /// <param name="identifierNumber">IdentifierNumber to use to receive call back notification to set the Service Request Enable Mask. http://en.wikipedia.org/wiki/Service_request</param>
        public BehaviorInstrumentAttribute(string identifier, int identifierNumber)
        {
            _identifier = identifier;
            _identifierNumber = identifierNumber;
        }

        public string Identifier
        {
            get { return _identifier; }
		}

        /// <summary>
        /// The number under which this module gets the callback to set the Service Request Enable
        /// mask.
        /// </summary>
        public int IdentifierNumber
        {
            get { return _identifierNumber; }
        } 
    }
}
