using System.Collections.Generic;

namespace Platform.Ext
{
    //if no mode is specified the default measmap of 32768 is used (all input/multi-slot analysis bits are set)
    /// <summary>
    /// Container class that holds IQ Data measurment results.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 3)]
    public class ResultIQData : ResultBase
    {
        #region Public Properties

        /// <summary>
        /// In-phase transient data points.
        /// </summary>
        public List<float> IData { get; set; }
        /// <summary>
        /// Quadrature transient data points.
        /// </summary>
        public List<float> QData { get; set; }
        /// <summary>
        /// SB1Port/SB2Port calculation-result - demodulated burst power
        /// </summary>
        public double Power { get; private set; }
        #endregion

        #region internal methods
        /// <summary>
        /// Only positions 0 and 4 are read; IData and QData are not filled here and stay null
        /// unless set from outside.
        /// </summary>
        internal override void Fill(double[] results)
        {
            Verdict = (int)results[0];
            Power = results[4];
        }
        #endregion
    }
}
