using System;

namespace Platform.Ext
{
    /// <summary>
    /// Result class for Transmit Power measurements
    /// </summary>
    [MeasurementBitmap( (int)MeasurementType.TxPower )]
    public class ResultTxPower : ResultBase
    {
        /// <summary>
        /// Gets the verdict value.
        /// </summary>
        /// <value>The verdict.</value>
        public override int Verdict { get; protected set; }

        /// <summary>
        /// Gets the verdict upper limit.
        /// </summary>
        /// <value>The verdict upper limit.</value>
        public int VerdictUpperLimit { get; private set; }

        /// <summary>
        /// Gets the verdict lower limit.
        /// </summary>
        /// <value>The verdict lower limit.</value>
        public int VerdictLowerLimit { get; private set; }

        /// <summary>
        /// Gets the power measured in dBm
        /// </summary>
        /// <value>The power.</value>
        public double Power { get; private set; }

        /// <summary>
        /// Expects at least 4 values in the order verdict, upper limit, lower limit and power. The
        /// casts truncate the three limit and verdict values toward zero.
        /// </summary>
        internal override void Fill( double[] results )
        {
            Verdict = ( int ) results[ 0 ];
            VerdictUpperLimit = ( int ) results[ 1 ];
            VerdictLowerLimit = ( int ) results[ 2 ];
            Power = results[ 3 ];
        }

        public override string ToString()
        {
            // Only a verdict of 0 is shown as Pass, and any other value prints Fail. The power is
            // rounded to 2 decimal places for display only.
            return string.Format( "Power = {0}dBm ({1})", Math.Round( Power, 2 ), Verdict == VerdictResult.Pass ? "Pass" : "Fail" );
        }
    }
}
