/*
 * Class attribute that names a target device, with an optional description, for a behavior class.
 * AllowMultiple lets one class list several devices. The one-argument constructor sets Description
 * to an empty string, not null.
 */
using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Defines a target instrument to use with behavior
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class VisaConnectionAttribute : Attribute
    {
        private string _DeviceName = "";
        private string _Description = "";
        
        public VisaConnectionAttribute(string deviceName, string description)
        {
            _DeviceName = deviceName;
            _Description = description;
        }
        
        public VisaConnectionAttribute(string deviceName)
        {
            _DeviceName = deviceName;
            _Description = "";
        }
        
        public string DeviceName
        {
            get { return _DeviceName; }
            set { _DeviceName = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
    }
}
