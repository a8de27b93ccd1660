/*
 * Holds a verdict and a frequency error taken from positions 0 and 1 of a result array.
 */
using System;

namespace Platform.Ext
{
    internal class ResultFrequencyError : ResultBase
    {
        public override int Verdict { get; protected set; }
        public double FrequencyError { get; private set; }
        internal override void Fill(double[] results)
        {
            Verdict = (int)results[0];
            FrequencyError = results[1];
        }

        public override string ToString()
        {
            // Rounds to whole hertz, so 12.6 gives 13, and any verdict other than 0 prints Fail.
            return string.Format("Freq error = {0}Hz ({1})", Math.Round(FrequencyError, 0), Verdict == VerdictResult.Pass ? "Pass" : "Fail");
        }
    }
}
