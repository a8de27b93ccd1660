/*
 * Holds one command argument's raw text, plus a value and unit as specified and the same value
 * converted to a base unit. The constructor sets only RawText; the other members are filled in
 * through their setters.
 */
using System;

namespace Agilent.Interceptor.Framework
{
    public class CommandArgInfo
    {
        private string _BaseUnit = "";
        /// <summary>
        /// NaN marks a value that has not been set. Test it with double.IsNaN, because NaN never
        /// equals itself.
        /// </summary>
        private double _BaseValue = Double.NaN;
        private string _SpecifiedUnit = "";
        private double _SpecifiedValue = Double.NaN;
        private string _RawText = "";
        
        public CommandArgInfo(string argumentText)
        {
            _RawText = argumentText;
        }
        
        public string BaseUnit
        {
            get { return _BaseUnit; }
            set { _BaseUnit = value; }
        }
        
        public double BaseValue
        {
            get { return _BaseValue; }
            set { _BaseValue = value; }
        }
        
        public string SpecifiedUnit
        {
            get { return _SpecifiedUnit; }
            set { _SpecifiedUnit = value; }
        }
        
        public double SpecifiedValue
        {
            get { return _SpecifiedValue; }
            set { _SpecifiedValue = value; }
        }
        
        public string RawText
        {
            get { return _RawText; }
            set { _RawText = value; }
        }
    }
}
