
namespace Platform.Ext
{
    /// <summary>
    /// Container class that holds Power vs Time measurment results.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 4)]
    public class ResultPVT : ResultBase
    {
        #region Public Properties

        /// <summary>
        /// SB1Port - Pass/Fail Verdict.
        /// </summary>
        public override int Verdict { get; protected set; }

        /// <summary>
        /// SB1Port - Power of single burst.
        /// </summary>
        public double PowerSingleBurst { get; private set; }

        /// <summary>
        /// SB1Port - Power of burst averaged over number of bursts analyzed
        /// </summary>
        public double PowerAverage { get; private set; }

        /// <summary>
        /// SB1Port - The Starting data point of burst being analysed
        /// </summary>
        public double DataPointStart { get; private set; }

        /// <summary>
        /// SB1Port - The Stopping data point of burst being analysed
        /// </summary>
        public double DataPointStop { get; private set; }

        /// <summary>
        /// T0 offset of the Training Sequence
        /// </summary>
        public double TZeroData { get; private set; }

        /// <summary>
        /// SB1Port - Measured burst width of the data point
        /// </summary>
        public double BurstWidth { get; private set; }

        /// <summary>
        /// SB1Port - Maximum Power of the measured burst
        /// </summary>
        public double MaximumValue { get; private set; }

        /// <summary>
        /// SB1Port - Minimum Power of the measured burst
        /// </summary>
        public double MinimumValue { get; private set; }

        /// <summary>
        /// SB1Port - Power threshold used for burst search
        /// </summary>
        public double BurstSearchThreshold { get; private set; }

        /// <summary>
        /// SB1Port - Point at which analysis shows an error
        /// </summary>
        public double FirstErrorPoint { get; private set; }

        /// <summary>
        /// SB1Port -Detected TCS of the measured burst
        /// </summary>
        public double DetectedTCS { get; private set; }

        /// <summary>
        /// SB1Port - Detected Modulation model for the measured burst
        /// </summary>
        public double DetectedModScheme { get; private set; }

        /// <summary>
        /// SB1Port - estimated carrier power during the measured burst of the detected data point from MXA
        /// </summary>
        public double EstimatedCarrierPower { get; private set; }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Fill all results measured in the PVT measurment from the results double.
        /// The order is determined by the measurment procedure.
        /// </summary>
        /// <param name="results"></param>
        internal override void Fill(double[] results)
        {
            // Fourteen values in fixed order, positions 0–13; there is no marker-to-NaN conversion
            // here.
            Verdict = (int)results[0];
            PowerSingleBurst = results[1];
            PowerAverage = results[2];
            DataPointStart = results[3];
            DataPointStop = results[4];
            TZeroData = results[5];
            BurstWidth = results[6];
            MaximumValue = results[7];
            MinimumValue = results[8];
            BurstSearchThreshold = results[9];
            FirstErrorPoint = results[10];
            DetectedTCS = results[11];
            DetectedModScheme = results[12];
            EstimatedCarrierPower = results[13];
        }
        #endregion
    }
}
