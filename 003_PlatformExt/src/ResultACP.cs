
namespace Platform.Ext
{
    /// <summary>
    /// Container class that holds Adjacent Channel Power measurment results.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 8)]
    public class ResultACP : ResultBase
    {
        /// <summary>
        /// Six offset labels, one for each entry of the per-offset verdict and power arrays filled
        /// below.
        /// </summary>
        private char[] offsets;

        /// <summary>
        /// Initializes a new instance of the ResultACP class.
        /// </summary>
        public ResultACP()
        {
            offsets = new char[6] { 'A', 'B', 'C', 'D', 'E', 'F' }; 
        }

        #region Public Properties

        public char[] Offsets { get { return offsets; } }

        public int[] VerdictLowerOffsetRelativeLimitTestResult { get; private set; }
        /// <summary>
        /// Verdict for the measurment of lower offset power relative to test.
        /// </summary>
        public int[] VerdictLowerOffsetAbsoluteLimitTestResult { get; private set; }

        public int[] VerdictUpperOffsetRelativeLimitTestResult { get; private set; }
        /// <summary>
        /// Verdict for the measurment of upper offset power relative to test.
        /// </summary>
        public int[] VerdictUpperOffsetAbsoluteLimitTestResult { get; private set; }

        /// <summary>
        /// TCP Total Carrier Power indicates the RF channel power across the test channel BW.
        /// </summary>
        public double TotalCarrierPower { get; private set; }
        /// <summary>
        /// Reference Carrier Power as defined in the procedure section of the ACP measurement
        /// </summary>
        public double ReferenceCarrierPower { get; private set; }

        /// <summary>
        /// SBPort - Host Channel Power relative to test limit, dBr
        /// </summary>
        public double[] ChannelRelativePower { get; private set; }
        /// <summary>
        /// SB2Port calculation-result - Host Channel Power measurements
        /// </summary>
        public double[] ChannelAbsolutePower { get; private set; }

        /// <summary>
        /// Upper-A: Low Side Mask Offset Test Channel (-1,+1)
        /// Lower-A: Lower-Offset Power relative to the test channel power
        /// </summary>
        public double[] LowerOffsetRelativePower { get; private set; }
        /// <summary>
        /// SB2Port calculation-result - Low Side Mask Offset Absolute Power
        /// </summary>
        public double[] LowerOffsetAbsolutePower { get; private set; }
        /// <summary>
        /// Upper-A: High Side Mask Offset Test Channel Power
        /// Lower-A: Upper-Offset Power relative to the test channel power
        /// </summary>
        public double[] UpperOffsetRelativePower { get; private set; }
        /// <summary>
        /// SB2Port calculation-result - High Side Mask Offset Absolute Power
        /// </summary>
        public double[] UpperOffsetAbsolutePower { get; private set; }

        public int OverallPass_Fail { get; private set; }
        public double AdjChanPowerUpper { get; private set; }
        public double AdjChanPowerLower { get; private set; }
        public int BtTxRefIndex { get; private set; }
        public double BtTxRefPower { get; private set; }
        public int BtNumExceptions { get; private set; }
        public double[] TxPowerResults { get; private set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Fill all results measured in the ACP measurment from the results double[].
        /// The order is determined by the measurment procedure.
        /// </summary>
        /// <param name="results">results double[].</param>
        internal override void Fill(double[] results)
        {
            // Pre-allocate for upper lower channels
            VerdictLowerOffsetRelativeLimitTestResult = new int[6];
            // All four verdict arrays and the offset power arrays hold 6 entries, one per offset,
            // matching the 24 interleaved values read below (24 / 4 = 6).
            VerdictLowerOffsetAbsoluteLimitTestResult = new int[6];
            VerdictUpperOffsetRelativeLimitTestResult = new int[6];
            VerdictUpperOffsetAbsoluteLimitTestResult = new int[6];

            // Channel arrays hold 12 entries because 24 values alternate relative and absolute (24
            // / 2 = 12).
            ChannelRelativePower = new double[12];
            ChannelAbsolutePower = new double[12];

            LowerOffsetRelativePower = new double[6];
            LowerOffsetAbsolutePower = new double[6];
            UpperOffsetRelativePower = new double[6];
            UpperOffsetAbsolutePower = new double[6];

            int index;

            // offset powers
            for (index = 0; index < 24; index++)
            {
                // Values for each offset come in groups of four, lower-relative, lower-absolute,
                // upper-relative, upper-absolute; for example index 9 is offset 2 (9 / 4), lower
                // absolute (9 % 4 = 1).
                switch (index % 4)
                {
                    case 0:
                        VerdictLowerOffsetRelativeLimitTestResult[index / 4] = (int)results[index];
                        break;
                    case 1:
                        VerdictLowerOffsetAbsoluteLimitTestResult[index / 4] = (int)results[index];
                        break;
                    case 2:
                        VerdictUpperOffsetRelativeLimitTestResult[index / 4] = (int)results[index];
                        break;
                    case 3:
                        VerdictUpperOffsetAbsoluteLimitTestResult[index / 4] = (int)results[index];
                        break;
                }
            }
            // Fixed layout: verdicts at 0–23, overall verdict at 24, carrier powers at 25 and 26,
            // channel powers at 27–50, offset powers at 51–74.
            Verdict = (int)results[24]; 
            TotalCarrierPower = results[25]; 
            ReferenceCarrierPower = results[26];
            // Power for active channel
            for (index = 0; index < 24; index++)
            {
                // Channel values alternate relative then absolute from position 27; for example
                // results[30] is index 3, which gives ChannelAbsolutePower[1].
                switch (index % 2)
                {
                    case 0:
                        ChannelRelativePower[index / 2] = results[index+27];
                        break;
                    case 1:
                        ChannelAbsolutePower[index / 2] = results[index+27];
                        break;
                }
            }
            
            // upper and lower offset power for ACI
            for (index = 0; index < 24; index++)
            {
                // Same group of four as the verdict loop, starting at position 51; results[51 +
                // 4k] is the lower relative power for offset k.
                switch (index % 4)
                {
                    case 0:
                        LowerOffsetRelativePower[index / 4] = results[index+51];
                        break;
                    case 1:
                        LowerOffsetAbsolutePower[index / 4] = results[index+51];
                        break;
                    case 2:
                        UpperOffsetRelativePower[index / 4] = results[index+51];
                        break;
                    case 3:
                        UpperOffsetAbsolutePower[index / 4] = results[index+51];
                        break;
                }
            }
            // These Bluetooth fields read the start of the same array again, so they overlap the
            // offset verdicts: OverallPass_Fail repeats the value at position 0 and the others
            // take positions 1–4.
            OverallPass_Fail = (int)results[0];
            //For BT measurement only
            BtTxRefIndex = (int)results[1];
            BtTxRefPower = results[2];
            AdjChanPowerUpper = results[3];
            AdjChanPowerLower = results[4];
            // Reads 79 values from positions 6–84 (index + 6), so the array needs at least 85
            // entries; position 5 is skipped.
            TxPowerResults = new double[79];

            for(index = 0; index < 79; index++)
            {
                TxPowerResults[index] = results[index+6];
            }
        }
        #endregion
    }
}
