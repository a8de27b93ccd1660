/*
 * Holds Bluetooth transmit analysis values copied from a flat double array at fixed positions. The
 * type shares bitmap 1 << 11 with ResultModulationAccuracy. ResultBase.ResultTypes keeps this type
 * for that bitmap only when resultTechTypeFlag is BT, and the Wlan and Zigbee modes keep
 * ResultModulationAccuracy. ResultBase.CreateResult then creates it, presets Verdict to -1 and
 * calls Fill.
 */
namespace Platform.Ext
{
    /// <summary>
    /// Container class that holds Bluetooth transmit analysis measurment results.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 11)]
    public class ResultBtTransmitAnalysis : ResultBase
    {
        #region Public Properties

        public int VerdictGFSKAvgPower { get; private set; }
        public int VerdictGFSKPeakPower { get; private set; }
        public int VerdictDeltaF1Avg { get; private set; }
        public int VerdictDeltaF2Avg { get; private set; }
        public int VerdictMinDeltaF2Max { get; private set; }
        public int VerdictICFT { get; private set; }

        public double GFSKAvgPower { get; private set; }
        public double GFSKPeakPower { get; private set; }
        public double DeltaF1Avg { get; private set; }
        public double DeltaF2Avg { get; private set; }
        public double MinDeltaF2Max { get; private set; }
        public double ICFT { get; private set; }
        public double MaxFreqDrift { get; private set; }
        public double MaxDriftRate { get; private set; }

        public double EDRRelativePower { get; private set; }
        public double EDRRmsDEVM { get; private set; }
        public double EDRPeakDEVM { get; private set; }
        public double EDR99PctDEVM { get; private set; }
        public double EDRFreqOffsetWi { get; private set; }
        public double EDRFreqOffsetWo { get; private set; }
        public double EDRFreqOffsetWio { get; private set; }
        public double EDRGFSKAvgPower { get; private set; }
        public double EDRDPSKAvgPower { get; private set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Fill reads positions 0 to 4, 7 and 11 to 22 and skips 5, 6 and 8 to 10. The results
        /// array therefore needs at least 23 entries, or indexing throws IndexOutOfRangeException.
        /// </summary>
        internal override void Fill(double[] results)
        {
            // The cast truncates toward zero and replaces the -1 preset by CreateResult.
            Verdict = (int)results[0];
            GFSKAvgPower = results[1];
            GFSKPeakPower = results[2];
            DeltaF1Avg = results[3];
            DeltaF2Avg = results[4];
            MinDeltaF2Max = results[7];
            ICFT = results[11];
            MaxFreqDrift = results[12];
            MaxDriftRate = results[13];
            // Position 22 is the highest one read, although it is assigned before positions 14 to
            // 21.
            EDRRelativePower = results[22];
            // DEVM values are reported in percent
            EDRRmsDEVM = results[17] / 100d;
            // As with the RMS value above, a reported 2.5 becomes 0.025, so all three DEVM
            // properties hold fractions rather than percentages.
            EDRPeakDEVM = results[18] / 100d;
            EDR99PctDEVM = results[19] / 100d;
            EDRFreqOffsetWi = results[14];
            EDRFreqOffsetWo = results[15];
            EDRFreqOffsetWio = results[16];
            EDRGFSKAvgPower = results[20];
            EDRDPSKAvgPower = results[21];
        }

        #endregion
    }
}
