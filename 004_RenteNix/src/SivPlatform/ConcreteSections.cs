/*
 * Provides the two section shapes that masks are assembled from: a constant level, and a straight
 * line between two anchor points. Each constructor fills the section's own list of mask values
 * from its first index onward. CompareImpl walks the global indices m_start..m_stop of the
 * measured amplitudes, keeps the smallest mask-minus-amplitude difference and counts the points
 * where the amplitude lies above the mask.
 */
using SivPlatform;
using System;
using System.Collections.Generic;

namespace SivPlatform
{
    /// <summary>
    /// Fills one value per point only so the list can be spliced into a whole mask; the comparison
    /// reads m_amp directly.
    /// </summary>
    internal class CEnhSmaskSectionFlat : AEnhSmaskSection
    {
        double m_amp;
        public CEnhSmaskSectionFlat(string name, int start, int stop, double amp) : base(name, start, stop)
        {
            m_amp = amp;
            for (int i = 0; i < m_size; ++i)
            {
                m_mask.Add(amp);
            }
        }

        protected override void CompareImpl(List<double> amplitudes, ref double margin, ref int num_violations)
        {
            for(int i = m_start; i <= m_stop; ++i)
            {
                // A positive diff is headroom below the mask. The lowest diff becomes the margin
                // and any negative one counts as a violation; for example, mask -30 against an
                // amplitude of -27 gives -3.
                double diff = m_amp - amplitudes[i];
                if (diff < margin)
                {
                    margin = diff;
                }
                if (diff < 0)
                {
                    ++num_violations;
                }
            }
        }
    }

    internal class CEnhSmaskSectionSlope : AEnhSmaskSection
    {
        // 0 maps to amp1, m_size-1 maps to amp2
        public CEnhSmaskSectionSlope(string name, int start, int stop, double amp1, double amp2, double x1, double x2) : base(name, start, stop)
        {
            // The anchors are in global index units, so the section range must lie within [x1,
            // x2].
            if (start < x1)
            {
                throw new Exception("CEnhSmaskSectionSlope " + name + " start < x1");
            }
            if (stop > x2)
            {
                throw new Exception("CEnhSmaskSectionSlope " + name + " stop > x2");
            }
            CreateMask(amp1, amp2, x1, x2);
        }
        protected override void CompareImpl(List<double> amplitudes, ref double margin, ref int num_violations)
        {
            // Mask entries line up one-to-one with the indices from m_start, so the enumerator
            // advances once per amplitude.
            List<double>.Enumerator maskIter = m_mask.GetEnumerator();
            int i = m_start;
            while(i <= m_stop)
            {
                maskIter.MoveNext();
                double diff = maskIter.Current - amplitudes[i];
                if (diff < margin)
                {
                    margin = diff;
                }
                if (diff < 0)
                {
                    ++num_violations;
                }
                ++i;
            }
        }
        void CreateMask(double amp1, double amp2, double x1, double x2)
        {
            m_mask.Capacity = m_size;
            // The line passes through (x1, amp1) and (x2, amp2) and is evaluated at each global
            // index. For example, x1 100, x2 190, amp1 -28 and amp2 -20 give -24 at index 145.
            double slope = (amp2 - amp1) / (x2 - x1);
            for (int i = m_start; i <= m_stop; ++i)
            {
                double x = i - x1;
                double y = slope * x + amp1;
                m_mask.Add(y);
            }
        }
    }
}
