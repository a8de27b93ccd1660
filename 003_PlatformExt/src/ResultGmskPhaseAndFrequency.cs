using System;

namespace Platform.Ext
{
    //if no mode is specified the default measmap of 32768 is used (all input/multi-slot analysis bits are set)
    /// <summary>
    /// Type of result that is returned by a GMSK Phase and Frequency measurement. This measurement is also know as Phase Error and Frequency Error (PVFE).
    /// </summary>
    [MeasurementBitmapAttribute(1 << 6)]
    public class ResultGmskPhaseAndFrequency : ResultBase
    {
        #region Public Properties

        /// <summary>
        /// SB1Port/SB2Port calculation-result - Pass/Fail Verdict.
        /// For GSM the Verdict is equal to the OverallPass_Fail
        /// </summary>
        public override int Verdict { get; protected set; }
        /// <summary>
        /// SBPort - RMS Phase Error test pass/fail 
        /// </summary>
        public int VerdictRMSPhaseError { get; private set; }

        /// <summary>
        /// SBPort - Peak Phase Error test pass/fail 
        /// </summary>
        public int VerdictPeakPhaseError { get; private set; }

        /// <summary>
        /// SBPort - Frequency Error test pass/fail 
        /// </summary>
        public int VerdictFrequencyError { get; private set; }

        /// <summary>
        /// SB1Port - Average RMS Phase Error for useful part of burst (8-150).
        /// </summary>
        public double AverageRMSPhaseError { get; private set; }
        /// <summary>
        /// SB1Port - Maximum RMS Phase Error for useful part of burst (8-150).
        /// </summary>
        public double MaximumRMSPhaseError { get; private set; }
        /// <summary>
        /// SB1Port - Average Peak Phase Error (8-150).
        /// </summary>
        public double AveragePeakPhaseError { get; private set; }
        /// <summary>
        /// SB1Port - Maximum Peak Phase Error (8-150).
        /// </summary>
        public double MaximumPeakPhaseError { get; private set; }
        /// <summary>
        /// SB1Port - Symbol position of Peak Phase Error (8-150).
        /// </summary>
        public double PeakPhaseErrorSymbolPosition { get; private set; }
        /// <summary>
        /// SB1Port - Maximum Symbol position of Peak Phase Error (8-150).
        /// </summary>
        public double MaxPeakPhaseErrorSymbolPosition { get; private set; }
        /// <summary>
        /// SB1Port - Average Frequency Error.
        /// </summary>
        public double AverageFrequencyError { get; private set; }
        /// <summary>
        /// SB1Port - Maximum Frequency Error.
        /// </summary>
        public double MaximumFrequencyError { get; private set; }
        /// <summary>
        /// SB1Port - Average IQ Origin Offset.
        /// </summary>
        public double AverageIQOriginOffset { get; private set; }
        /// <summary>
        /// SB1Port - Maximum IQ Origin Offset.
        /// </summary>
        public double MaximumIQOriginOffset { get; private set; }
        /// <summary>
        /// SB1Port - Average T0 Offset.
        /// </summary>
        public double AverageT0Offset { get; private set; }
        /// <summary>
        /// SB1Port - Maximum T0 Offset.
        /// </summary>
        public double MaximumT0Offset { get; private set; }
        /// <summary>
        /// SB1Port - TSC found in the measured burst.
        /// </summary>
        public double DetectedTSC { get; private set; }
        #endregion
        #region internal methods

        /// <summary>
        /// Expects at least 17 values: four verdicts at positions 0–3, then measurements at 4–16.
        /// Unlike the EVM result, the marker value is not changed to NaN here.
        /// </summary>
        internal override void Fill(double[] results)
        {
            Verdict = (int)results[0];
            VerdictRMSPhaseError = (int)results[1];
            VerdictPeakPhaseError = (int)results[2];
            VerdictFrequencyError = (int)results[3];
            AverageRMSPhaseError = results[4];
            MaximumRMSPhaseError = results[5];
            AveragePeakPhaseError = results[6];
            MaximumPeakPhaseError = results[7];
            PeakPhaseErrorSymbolPosition = results[8];
            MaxPeakPhaseErrorSymbolPosition = results[9];
            AverageFrequencyError = results[10];
            MaximumFrequencyError = results[11];
            AverageIQOriginOffset = results[12];
            MaximumIQOriginOffset = results[13];
            AverageT0Offset = results[14];
            MaximumT0Offset = results[15];
            DetectedTSC = results[16];
        }

        #endregion
    }
}
