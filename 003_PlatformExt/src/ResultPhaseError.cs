using System;
using Platform.Ext;

namespace Platform.Ext
{
    [MeasurementBitmapAttribute(1 << 1)]
    public class ResultPhaseError : ResultBase
    {
        public override int Verdict { get; protected set; }
        public double PhaseError { get; private set; }
        public double FreqError { get; private set; }
        /// <summary>
        /// Verdict is read from position 0, replacing the -1 preset by CreateResult.
        /// </summary>
        internal override void Fill(double[] results)
        {
            // Verdict is at 0, frequency error is at 1 and phase error at 2.
            Verdict = (int)results[0];
            FreqError = results[1];
            PhaseError = results[2];
        }

        public override string ToString()
        {
            return string.Format("Phase error = {0}deg ({1})", Math.Round(PhaseError, 2), Verdict == VerdictResult.Pass ? "Pass" : "Fail");
        }
    }
}
