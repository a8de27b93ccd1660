/*
 * Defines the contract for a single mask section and a base class that stores its name, inclusive
 * index range and mask values. Compare checks the bounds, resets the outputs, lets the subclass
 * scan its range, and then derives the violation percentage from the section width.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SivPlatform
{
    // section compare, assumes that amplitudes and mask are of equal size
    internal interface IEnhSmaskSection
    {
        // return margin (smallest difference) and num of violations
        void Compare(List<double> amplitudes, ref double margin, ref int num_violations, ref double pct_violations);
        string Name();
        List<double> Mask();
    }

    internal abstract class AEnhSmaskSection : IEnhSmaskSection
    {
        protected string m_name;
        protected int m_start;
        protected int m_stop;
        protected int m_size;
        protected abstract void CompareImpl(List<double> amplitudes, ref double margin, ref int num_violations);
        protected List<double> m_mask = new List<double>();

        public AEnhSmaskSection(string name, int start, int stop)
        {
            m_name = name;
            m_start = start;
            m_stop = stop;
            // The width counts both ends: start 100 and stop 199 give 100 points.
            m_size = 1 + stop - start;
            if (start > stop)
            {
                throw new Exception("AEnhSmaskSection " + name + " - start > stop");
            }
        }
        public void Compare(List<double> amplitudes, ref double margin, ref int num_violations, ref double pct_violations)
        {
            // check bounds
            if (amplitudes.Count <= m_stop)
            {
                // Amplitudes are indexed by global position, so the list must reach at least
                // m_stop. A list as long as the whole mask satisfies every section.
                throw new Exception("AEnhSmaskSection::Compare - amplitudes.Count < m_stop");
            }
            // The margin starts high so that the first real difference replaces it; any value
            // passed in by the caller is discarded.
            margin = 999.9;
            num_violations = 0;
            CompareImpl(amplitudes, ref margin, ref num_violations);
            // For example, 5 violations in a 20-point section give 25 percent.
            pct_violations = 100.0 * num_violations / m_size;
        }
        public string Name()
        {
            return m_name;
        }
        public List<double> Mask()
        {
            return m_mask;
        }

    }
}
