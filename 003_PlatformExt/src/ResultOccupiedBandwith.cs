
namespace Platform.Ext
{
    /// <summary>
    /// Fill skips position 0, so Verdict keeps the -1 that CreateResult presets.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 10)]
    public class ResultOccupiedBandwith : ResultBase
    {
        /// <summary>
        /// SB1Port/SB2Port - Occupied bandwidth
        /// </summary>
        public double OccupiedBandwidth
        {
            get;
            private set;
        }
        /// <summary>
        /// SB1Port/SB2Port - Test transmit frequency minus channel center frequency.
        /// </summary>
        public double TransmitFrequencyError
        {
            get;
            private set;
        }
        /// <summary>
        /// SB1Port/SB2Port - Bandwidth in dB
        /// </summary>
        public double dBBandwidth
        {
            get;
            private set;
        }

        internal override void Fill(double[] results)
        {
            OccupiedBandwidth = results[1];
            TransmitFrequencyError = results[2];
            dBBandwidth = results[3];
        }
    }
}
