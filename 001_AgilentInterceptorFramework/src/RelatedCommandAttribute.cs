/*
 * Method attribute that pairs a related command string with a detail string. Both come from the
 * constructor and can be changed later. AllowMultiple is not set, so a method takes at most one.
 */
using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Sets UML activity line command to be painted
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RelatedCommandAttribute : Attribute
    {
        private string _RelatedCommand;
        private string _Detail;
        
        public RelatedCommandAttribute(string relatedCommand, string detail)
        {
            _RelatedCommand = relatedCommand;
            _Detail = detail;
        }
        
        public string RelatedCommand
        {
            get { return _RelatedCommand; }
            set { _RelatedCommand = value; }
        }
        
        public string Detail
        {
            get { return _Detail; }
            set { _Detail = value; }
        }
    }
}
