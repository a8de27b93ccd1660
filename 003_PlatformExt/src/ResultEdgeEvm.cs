using System;
using Platform.Ext;

namespace Platform.Ext
{
    //if no mode is specified the default measmap of 32768 is used (all input/multi-slot analysis bits are set)
    /// <summary>
    /// Type of result that is returned by an Error Vector Magnitude measurement.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 7)]
    public class ResultEdgeEvm : ResultBase
    {
        #region Public Properties

        /// <summary>
        /// SB1Port/SB2Port calculation-result - Pass/Fail Verdict.
        /// For GSM the Verdict is equal to the OverallPass_Fail
        /// </summary>
        public override int Verdict { get; protected set; }

        /// <summary>
        /// SBPort - RMS EVM test pass/fail 
        /// </summary>
        public int VerdictRmsEVM { get; private set; }

        /// <summary>
        /// SBPort - Peak EVM test pass/fail 
        /// </summary>
        public int VerdictPeakEVM { get; private set; }

        /// <summary>
        /// SBPort - Percentage EVM test pass/fail 
        /// </summary>
        public int VerdictPercentEVM { get; private set; }

        /// <summary>
        /// SBPort - IQ Origin Offset test pass/fail 
        /// </summary>
        public int VerdictIQOriginOffset { get; private set; }

        /// <summary>
        /// SBPort - Frequency Error test pass/fail 
        /// </summary>
        public int VerdictFrequencyError { get; private set; }

        /// <summary>
        /// SB1Port/SB2Port calculation-result - Average RMS EVM values.(Percent)
        /// </summary>
        public double RmsPercentEVM { get; private set; }

        /// <summary>
        /// SB1Port - Average RMS EVM Values
        /// </summary>
        public double AverageRmsEVM { get; private set; }

        /// <summary>
        /// SB1Port - Maximum EVM values.
        /// </summary>
        public double MaximumRmsEVM { get; private set; }

        /// <summary>
        /// SB1Port - Average Peak EVM Values
        /// </summary>
        public double AveragePeakEVM { get; private set; }

        /// <summary>
        /// Maximum peak EVM.
        /// </summary>
        public double MaximumPeakEVM { get; private set; }

        /// <summary>
        /// Symbol Position of Peak EVM
        /// </summary>
        public double SymbolPositionPeakEVM { get; private set; }

        /// <summary>
        /// SB1Port - Average Magnitude Error (for 8PSK only)
        /// </summary>
        public double AverageMagnitudeError { get; private set; }
        /// <summary>
        /// SB1Port - Maximum Magnitude Error (for 8PSK only)
        /// </summary>
        public double MaximumMagnitudeError { get; private set; }
        /// <summary>
        /// SB1Port - Average Phase Error (for 8PSK only)
        /// </summary>
        public double AveragePhaseError { get; private set; }
        /// <summary>
        /// SB1Port - Maximum Phase Error (for 8PSK only)
        /// </summary>
        public double MaximumPhaseError { get; private set; }
        /// <summary>
        /// SB1Port - Average Frequency Error (for GSK only)
        /// </summary>
        public double AverageFrequencyError { get; private set; }
        /// <summary>
        /// SB1Port - Maximum Frequency Error (for GSK only)
        /// </summary>
        public double MaximumFrequencyError { get; private set; }
        /// <summary>
        /// SB1Port - IQ Origin Offset
        /// </summary>
        public double IQOriginOffset { get; private set; }
        /// <summary>
        /// SB1Port - Amplitude Droop Error
        /// Can return "99.99" or "Undefined" if fewer than 74 symbols are found in the measured burst
        /// </summary>
        public double AmplitudeDroopError { get; private set; }
        /// <summary>
        /// SB1Port - Detected T0 Offset.
        /// Returns Undefined if insufficient number of symbols are found
        /// </summary>
        public double TriggerT0 { get; private set; }
        /// <summary>
        /// SB1Port - Detected Timing Offset
        /// </summary>
        public double TimingOffsetAMPM { get; private set; }
        /// <summary>
        /// SB1Port - Detected TSC
        /// </summary>
        public double DetectedTSC { get; private set; }
        /// <summary>
        /// SB1Port - Detected Modulation Scheme
        /// </summary>
        public double DetectedModScheme { get; private set; }
        #endregion
        #region internal methods

        internal override void Fill(double[] results)
        {
            // The first six positions are verdicts; every measured value from position 6 passes
            // through FormatDouble, so the not-available marker is returned as NaN.
            Verdict = (int)results[0];
            VerdictRmsEVM = (int)results[1];
            VerdictPeakEVM = (int)results[2];
            VerdictPercentEVM = (int)results[3];
            VerdictIQOriginOffset = (int)results[4];
            VerdictFrequencyError = (int)results[5];
            RmsPercentEVM = FormatDouble(results[6]);
            AverageRmsEVM = FormatDouble(results[7]);
            MaximumRmsEVM = FormatDouble(results[8]);
            AveragePeakEVM = FormatDouble(results[9]);
            MaximumPeakEVM = FormatDouble(results[10]);
            SymbolPositionPeakEVM = FormatDouble(results[11]);
            AverageMagnitudeError = FormatDouble(results[12]);
            MaximumMagnitudeError = FormatDouble(results[13]);
            AveragePhaseError = FormatDouble(results[14]);
            MaximumPhaseError = FormatDouble(results[15]);
            AverageFrequencyError = FormatDouble(results[16]);
            MaximumFrequencyError = FormatDouble(results[17]);
            IQOriginOffset = FormatDouble(results[18]);
            // This value and TriggerT0 can be reported as undefined for short bursts; after
            // FormatDouble that shows up as NaN.
            AmplitudeDroopError = FormatDouble(results[19]);
            TriggerT0 = FormatDouble(results[20]);
            TimingOffsetAMPM = FormatDouble(results[21]);
            DetectedTSC = FormatDouble(results[22]);
            DetectedModScheme = FormatDouble(results[23]);
        }

        public override string ToString()
        {
            // Shows the raw Verdict number (0, 1 or -1), not a Pass/Fail word.
            return string.Format("EVM avg = {0}% ({1})", RmsPercentEVM, Verdict);
        }

        #endregion
    }
}
