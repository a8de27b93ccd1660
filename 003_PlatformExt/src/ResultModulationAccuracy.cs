
namespace Platform.Ext
{
    /// <summary>
    /// Container class that holds IEEE 802.11B Modulation Accuracy measurment results.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 11)]
    public class ResultModulationAccuracy : ResultBase
    {
        #region Public Properties

        /// <summary>
        /// SB2Port - RMS EVM Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictRmsEvm { get; private set; }

        /// <summary>
        /// SB2Port - Peak EVM Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictPeakEvm { get; private set; }

        /// <summary>
        /// SB2Port - Frequency error Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictFrequencyError { get; private set; }

        /// <summary>
        /// SB2Port - RHO Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictRho { get; private set; }

        /// <summary>
        /// SB2Port - Code Domain Error Peak Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictPeakCodeDomainError { get; private set; }

        /// <summary>
        /// SB2Port - Symbol Clock Error Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictSymbolClockError { get; private set; }

        /// <summary>
        /// SB2Port - Chip Clock Error Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictChipClockError { get; private set; }

        /// <summary>
        /// SB2Port - Carrier Suppression Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictCarrierSuppression { get; private set; }

        /// <summary>
        /// SB2Port - IQ Origin Offset Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictIqOffset { get; private set; }

        /// <summary>
        /// SB2Port - Peak EVM over 1000 chips Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int Verdict1000ChipsPeakEvm { get; private set; }

        /// <summary>
        /// SB2Port - Spectral Flatness Pass/Fail verdict (True = PASS, False = FAIL).
        /// </summary>
        public int VerdictSpectralFlatness { get; private set; }

        /// <summary>
        /// SB2Port - Symbol Clock error (PPM)
        /// </summary>
        public double SymbolClockError { get; private set; }

        /// <summary>
        /// SB2Port - Chip Clock error (PPM)
        /// </summary>
        public double ChipClockError { get; private set; }

        /// <summary>
        /// SB2Port - Carrier Suppression (dB)
        /// </summary>
        public double CarrierSuppression { get; private set; }

        /// <summary>
        /// SB2Port - Average Peak EVM over 1000 Chips.
        /// </summary>
        public double EvmPeak11b1000Chips { get; private set; }

        /// <summary>
        /// SB2Port - IQ Gain Imbalance (%)
        /// </summary>
        public double IqGainImbalance { get; private set; }

        /// <summary>
        /// SB2Port - IQ Quadrature Error (degrees)
        /// </summary>
        public double IqQuadratureError { get; private set; }

        /// <summary>
        /// SB2Port - Data rate as estimated by 802.11b modulation analysis.
        /// </summary>
        public double DataRate { get; private set; }

        /// <summary>
        /// SB2Port - Average burst power as calculated by in the modulation analysis.
        /// </summary>
        public double BurstPowerAverage { get; private set; }

        /// <summary>
        /// SB2Port - Peak burst power as calculated by in the modulation analysis.
        /// </summary>
        public double BurstPowerPeak { get; private set; }
        #region fields marked as not for UI display

        /// <summary>
        /// SB2Port - Actual EVM_RMS.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double EvmRms { get; set; }

        /// <summary>
        /// SB2Port - Actual EVM_PEAK.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double EvmPeak { get; set; }

        /// <summary>
        /// SB2Port - Actual Magnitude error
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double MagnitudeError { get; set; }
        /// <summary>
        /// SB2Port - Actual Phase error
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double PhaseError { get; set; }

        /// <summary>
        /// SB2Port - Actual IQ Origin Offset
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double IqOriginOffset { get; set; }

        /// <summary>
        /// SB2Port - Actual Frequency error
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double FrequencyError { get; set; }

        /// <summary>
        /// SB2Port - Actual RHO
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double Rho { get; set; }

        /// <summary>
        /// SB2Port - Actual Code domain error
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double CodeDomainErrorPeak { get; set; }

        /// <summary>
        /// SB2Port - Actual Code domain error channel 
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double CodeDomainErrorPeakChannelNumber { get; set; }

        /// <summary>
        /// SB2Port - Number of active channels as reported by output of ModAccScope Batch-mode.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double ActiveChannelCount { get; set; }

        /// <summary>
        /// SB2Port - Time offset of burst as reported by output of ModAccScope Batch-mode.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double TimeOffset { get; set; }

        /// <summary>
        /// SB2Port - Number of Slots as reported by output of ModAccScope Batch-mode.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double TotalPowerOverSlot { get; set; }

        /// <summary>
        /// SB2Port - Slot used for analysis as reported by output of ModAccScope Batch-mode.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double FirstSlot { get; set; }

        /// <summary>
        /// SB2Port - DPCCH Slot Format as reported by output of ModAccScope Batch-mode.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double DpcchSlotFormat { get; set; }

        /// <summary>
        /// SB2Port - Preamble Signature (in UW mode) as reported by output of ModAccScope Batch-mode.
        /// Not for UI display. Kept for backwards compatibility.
        /// </summary>
        public double PreambleSignature { get; set; }
        #endregion
        #endregion

        #region Internal Methods

        /// <summary>
        /// Two result types share bitmap 1 &lt;&lt; 11; this one is built only when ResultTechType
        /// selects it (Wlan by default).
        /// </summary>
        internal override void Fill(double[] results)
        {
            
            // order is dependent on MW command /waitTx/waitRx/Analyze? modAccScope
            Verdict = (int)results[0];
            // Positions 1–8 are verdicts; peak EVM, RHO and peak code domain error have no verdict
            // position and stay 0.
            VerdictRmsEvm = (int)results[1];
            VerdictFrequencyError = (int)results[2];
            VerdictSymbolClockError = (int)results[3];
            VerdictChipClockError = (int)results[4];
            VerdictCarrierSuppression = (int)results[5];
            VerdictIqOffset = (int)results[6];
            Verdict1000ChipsPeakEvm = (int)results[7];
            VerdictSpectralFlatness = (int)results[8];

            EvmRms = results[9];
            EvmPeak = results[10];
            FrequencyError = results[11];
            SymbolClockError = results[12];
            ChipClockError = results[13];
            CarrierSuppression = results[14];
            IqOriginOffset = results[15];
            EvmPeak11b1000Chips = results[16];
            IqGainImbalance = results[17];
            IqQuadratureError = results[18];

            // The last three values are optional; each is read only when the reply holds it.
            if (results.Length > 19)
                DataRate = results[19];
            if (results.Length > 20)
                BurstPowerAverage = results[20];
            if (results.Length > 21)
                BurstPowerPeak = results[21];
        }

        #endregion
    }
}
