/*
 * Method attribute that marks a method to run in place of sending a matching command to the
 * instrument. CommandPattern is stored with a FilterMode and RegExOptions, and AllowMultiple lets
 * one method carry several patterns.
 */
using System;
using System.Text.RegularExpressions;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Method attribute to indicate that the associated method should 
    /// be invoked instead of sending the command to the target instrument
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class InterceptAttribute : Attribute
    {
        /// <summary>
        /// ScpiMatch unless a constructor or the setter gives another mode.
        /// </summary>
        private FilterType _FilterMode = FilterType.ScpiMatch;
        private string _CommandPattern = "";
        /// <summary>
        /// Zero, which is RegexOptions.None, unless passed to the three-argument constructor or set
        /// later.
        /// </summary>
        private RegexOptions _RegExOptions;
        
        public InterceptAttribute(string commandPattern)
        {
            _CommandPattern = commandPattern;
        }
        
        public InterceptAttribute(string commandPattern, FilterType filterMode)
        {
            _CommandPattern = commandPattern;
            _FilterMode = filterMode;
        }
        
        public InterceptAttribute(string commandPattern, 
            FilterType filterMode,
            RegexOptions regExOptions)
        {
            _CommandPattern = commandPattern;
            _FilterMode = filterMode;
            _RegExOptions = regExOptions;
        }
        
        public FilterType FilterMode
        {
            get { return _FilterMode; }
            set { _FilterMode = value; }
        }
        
        public RegexOptions RegExOptions
        {
            get { return _RegExOptions; }
            set { _RegExOptions = value; }
        }
        
        public string CommandPattern
        {
            get { return _CommandPattern; }
            set { _CommandPattern = value; }
        }
    }
}
