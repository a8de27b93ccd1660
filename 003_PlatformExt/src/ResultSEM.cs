using System.Linq;

namespace Platform.Ext
{
    /// <summary>
    /// Provides access to measurement results for a Spectrum Emission measurement.
    /// </summary>
    [MeasurementBitmap( (int)MeasurementType.SEM )]
    public class ResultSEM : ResultBase
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ResultSEM"/> class.
        /// </summary>
        public ResultSEM()
        {
            // One label per offset, in the same order as the per-offset arrays that Fill builds,
            // so Offsets[k] names element k of each array.
            offsets = new[] { 'A', 'B', 'C', 'D', 'E', 'F' };
        }

        private char[] offsets;


        /// <summary>
        /// Gets the list of measured offsets.
        /// </summary>
        /// <value>The offsets.</value>
        public char[] Offsets
        {
            get
            {
                return offsets;
            }
        }

        /// <summary>
        /// Gets the verdict value.
        /// </summary>
        /// <value>The verdict.</value>
        public override int Verdict { get; protected set; }

        /// <summary>
        /// Gets the absolute power in the centre frequency.
        /// </summary>
        /// <value>absolute power in dBm.</value>
        public double ReferenceAbsolutePowerCentreFrequency { get; private set; }

        /// <summary>
        /// Get the frequency of peak in center frequency.
        /// </summary>
        /// <value>Frequency of peak in center frequency.</value>
        public double ReferencePeakFrequencyInCenterFrequency { get; private set; }

        /// <summary>
        /// Gets the negative offset relative integrated power.
        /// <para />
        /// Units: dBc.
        /// </summary>
        /// <value>The negative offset relative integrated power.</value>
        public double[] NegOffsetRelativeIntegratedPower { get; private set; }

        /// <summary>
        /// Gets the negative offset absolute integrated power.
        /// </summary>
        /// <value>The negative offset absolute integrated power.</value>
        public double[] NegOffsetAbsoluteIntegratedPower { get; private set; }

        /// <summary>
        /// Gets the negative offset relative peak power.
        /// <para />
        /// Units: dBc.
        /// </summary>
        /// <value>The negative offset relative peak power.</value>
        public double[] NegOffsetRelativePeakPower { get; private set; }

        /// <summary>
        /// Gets the negative offset absolute peak power.
        /// </summary>
        /// <value>The negative offset absolute peak power.</value>
        public double[] NegOffsetAbsolutePeakPower { get; private set; }

        /// <summary>
        /// Gets the negative offset peak frequency offset from the centre frequency.
        /// </summary>
        /// <value>The negative offset peak frequency offset from the centre frequency.</value>
        public double[] NegOffsetPeakOffsetFrequencyFromCentreFrequency { get; private set; }

        /// <summary>
        /// Gets the positive offset relative integrated power.
        /// <para />
        /// Units: dBc.
        /// </summary>
        /// <value>The positive offset relative integrated power.</value>
        public double[] PosOffsetRelativeIntegratedPower { get; private set; }

        /// <summary>
        /// Gets the positive offset absolute integrated power.
        /// </summary>
        /// <value>The positive offset absolute integrated power.</value>
        public double[] PosOffsetAbsoluteIntegratedPower { get; private set; }

        /// <summary>
        /// Gets the positive offset relative peak power.
        /// </summary>
        /// <value>The positive offset relative peak power.</value>
        public double[] PosOffsetRelativePeakPower { get; private set; }

        /// <summary>
        /// Gets the positive offset absolute peak power.
        /// </summary>
        /// <value>The positive offset absolute peak power.</value>
        public double[] PosOffsetAbsolutePeakPower { get; private set; }

        /// <summary>
        /// Gets the positive offset peak frequency offset from the centre frequency.
        /// </summary>
        /// <value>The positive offset peak frequency offset from the centre frequency.</value>
        public double[] PosOffsetPeakOffsetFrequencyFromCentreFrequency { get; private set; }

        /// <summary>
        /// Gets the negative offset minimum margin limit line.
        /// <para />
        /// Units: dBc.
        /// </summary>
        /// <value>The negative offset minimum margin limit line.</value>
        public double[] NegOffsetMinimumMarginLimitLine { get; private set; }

        /// <summary>
        /// Gets the positive offset minimum margin limit line.
        /// <para />
        /// Units: dBc.
        /// </summary>
        /// <value>The positive offset minimum margin limit line.</value>
        public double[] PosOffsetMinimumMarginLimitLine { get; private set; }

        /// <summary>
        /// Expects a flat block of at least 75 values: index 0 is the verdict, 1 and 2 are the
        /// reference power and peak frequency, 3 to 62 are six 10-value groups, and 63 to 74 are
        /// six Neg/Pos limit-line pairs. A shorter array throws IndexOutOfRangeException partway
        /// through, after some properties have already been replaced.
        /// </summary>
        internal override void Fill( double[] results )
        {
            Verdict = ( int ) results[ 0 ];

            // Fresh arrays on every call, so a second Fill never leaves values from the earlier
            // result in place.
            NegOffsetRelativeIntegratedPower = new double[ 6 ];
            NegOffsetAbsoluteIntegratedPower = new double[ 6 ];
            NegOffsetRelativePeakPower = new double[ 6 ];
            NegOffsetAbsolutePeakPower = new double[ 6 ];
            NegOffsetPeakOffsetFrequencyFromCentreFrequency = new double[ 6 ];

            PosOffsetRelativeIntegratedPower = new double[ 6 ];
            PosOffsetAbsoluteIntegratedPower = new double[ 6 ];
            PosOffsetRelativePeakPower = new double[ 6 ];
            PosOffsetAbsolutePeakPower = new double[ 6 ];
            PosOffsetPeakOffsetFrequencyFromCentreFrequency = new double[ 6 ];

            NegOffsetMinimumMarginLimitLine = new double[ 6 ];
            PosOffsetMinimumMarginLimitLine = new double[ 6 ];

            ReferenceAbsolutePowerCentreFrequency = results[ 1 ];
            ReferencePeakFrequencyInCenterFrequency = results[ 2 ];

            // The values are grouped by offset and not by quantity: i / 10 is the offset index and
            // i % 10 picks the quantity. For example, i = 23 gives offset 2 (C), quantity 3
            // (negative absolute peak power), which is read from results[26].
            for ( var i = 0; i < 10 * 6; i++ )
                switch ( i % 10 )
                {
                    case 0:
                        // The +3 skips the verdict and the two reference values that precede the
                        // offset groups.
                        NegOffsetRelativeIntegratedPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 1:
                        NegOffsetAbsoluteIntegratedPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 2:
                        NegOffsetRelativePeakPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 3:
                        NegOffsetAbsolutePeakPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 4:
                        NegOffsetPeakOffsetFrequencyFromCentreFrequency[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 5:
                        PosOffsetRelativeIntegratedPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 6:
                        PosOffsetAbsoluteIntegratedPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 7:
                        PosOffsetRelativePeakPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 8:
                        PosOffsetAbsolutePeakPower[ i / 10 ] = results[ i + 3 ];
                        break;
                    case 9:
                        PosOffsetPeakOffsetFrequencyFromCentreFrequency[ i / 10 ] = results[ i + 3 ];
                        break;
                }

            // The limit lines alternate Neg and Pos for each offset. For example, i = 5 writes
            // PosOffsetMinimumMarginLimitLine[2] from results[68].
            for ( var i = 0; i < 2 * 6; i++ )
                switch ( i % 2 )
                {
                    case 0:
                        // The offset groups end at index 62 (3 + 60 - 1), so the limit-line pairs
                        // start at 63.
                        NegOffsetMinimumMarginLimitLine[ i / 2 ] = results[ i + 63 ];
                        break;
                    case 1:
                        PosOffsetMinimumMarginLimitLine[ i / 2 ] = results[ i + 63 ];
                        break;
                }
        }
    }
}
