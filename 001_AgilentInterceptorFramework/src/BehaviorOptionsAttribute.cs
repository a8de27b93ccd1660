/*
 * Class attribute that picks a SearchMode for matching intercepts in a behavior class. The mode
 * comes from the constructor and can be changed later through the property. AllowMultiple is
 * false, so a class carries at most one.
 */
using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Class attribute to indicate mocking options for this class
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BehaviorOptionsAttribute : Attribute
    {
        public enum SearchMode
        {
            Default,
            ScpiMatchOnly
        }
        
        private BehaviorOptionsAttribute.SearchMode _InterceptMatchMethod;
        
        public BehaviorOptionsAttribute(BehaviorOptionsAttribute.SearchMode interceptMatchMethod)
        {
            _InterceptMatchMethod = interceptMatchMethod;
        }
        
        public BehaviorOptionsAttribute.SearchMode InterceptMatchMethod
        {
            get { return _InterceptMatchMethod; }
            set { _InterceptMatchMethod = value; }
        }
    }
}
