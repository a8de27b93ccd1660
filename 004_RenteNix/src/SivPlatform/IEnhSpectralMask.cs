/*
 * Defines the whole-mask comparison API and its shared builder. Subclass constructors call
 * AddSectionC, AddSectionF or AddSectionS in ascending index order; each call appends that
 * section's values to m_mask so the mask lines up with the measured amplitudes. CheckMask then
 * confirms that the total equals size. Compare runs every registered section against one amplitude
 * list and yields one result per section, in the order the sections were added.
 */
using System;
using System.Collections.Generic;

namespace SivPlatform
{
    // impelmentations of IEnhSpectralMask are meant to be immutable (not expensive to create)

    // compares a input spectrum to a mask, break mask in sections and compare per section
    internal abstract class IEnhSpectralMask
    {
        /// <summary>
        /// One row of a comparison: the lowest mask-minus-amplitude margin, plus the count and
        /// percentage of points above the mask.
        /// </summary>
        public struct SectionRes_t
        {
            public string Name;
            public double Margin;
            public int NumViolations;
            public double PctViolations;
        }
        public abstract void Compare(List<double> amplitudes, ref List<SectionRes_t> result);
        public abstract List<SectionRes_t> Compare(List<double> amplitudes);
        public abstract List<double> Mask();
    }

    internal abstract class AEnhSpectralMask : IEnhSpectralMask
    {
        protected int m_size;
        protected List<IEnhSmaskSection> m_sections = new List<IEnhSmaskSection>();
        /// <summary>
        /// Reused by the one-argument Compare, so the list it returns is the same object on every
        /// call and is cleared by the next call.
        /// </summary>
        protected List<SectionRes_t> m_result = new List<SectionRes_t>();
        protected List<double> m_mask = new List<double>();
        public AEnhSpectralMask(int size)
        {
            m_size = size;
        }
        public override List<SectionRes_t>  Compare(List<double> amplitudes)
        {
            Compare(amplitudes, ref m_result);
            return m_result;
        }
        public override void Compare(List<double> amplitudes, ref List<SectionRes_t> result)
        {
            int numsections = m_sections.Count;
            // Fills the caller's list in place: it must not be null, and its previous contents are
            // removed.
            List<SectionRes_t> results = result;
            results.Clear();
            results.Capacity = numsections;

            m_sections.ForEach((section) =>
            {
                SectionRes_t temp = new SectionRes_t();
                temp.Name = section.Name();
                // The struct copy's fields are filled by ref before the copy is added, so the
                // stored entry carries the results.
                section.Compare(amplitudes, ref temp.Margin, ref temp.NumViolations, ref temp.PctViolations);
                results.Add(temp);
            });
        }
        public override List<double> Mask()
        {
            return m_mask;
        }
        /// <summary>
        /// Because this section never enters m_sections, Compare produces no result row for it.
        /// </summary>
        protected void AddSectionC(string name, int start, int stop, double amp)
        {
            IEnhSmaskSection temp = new CEnhSmaskSectionFlat(name, start, stop, amp);
            // do not compare (C for compare)
            m_mask.AddRange(temp.Mask());
        }
        protected void AddSectionF(string name, int start, int stop, double amp)
        {
            IEnhSmaskSection temp = new CEnhSmaskSectionFlat(name, start, stop, amp);
            m_sections.Add(temp);
            m_mask.AddRange(temp.Mask());
        }
        protected void AddSectionS(string name, int start, int stop,double amp1,double amp2, double x1, double x2)
        {
            IEnhSmaskSection temp = new CEnhSmaskSectionSlope(name, start, stop, amp1, amp2, x1, x2);
            m_sections.Add(temp);
            m_mask.AddRange(temp.Mask());
        }
        /// <summary>
        /// A mismatch means the section ranges did not cover exactly 0..size-1; the exception
        /// surfaces from the subclass constructor.
        /// </summary>
        protected void CheckMask()
        {
            if (m_mask.Count != m_size)
            {
                throw new Exception("AEnhSpectralMask::CheckMask() m_mask.Count != m_size");
            }
        }
    }
}
