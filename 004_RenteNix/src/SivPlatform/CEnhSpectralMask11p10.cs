/*
 * Builds a seven-part mask whose sloped skirts rise linearly from the outer levels towards 0,
 * around a flat centre band that is kept in the mask but not compared. The left breakpoints are
 * fixed fractions 10/60, 19/60 and 21/60 of the last index, and the right side mirrors them so
 * both halves have equal widths.
 */
using SivPlatform;
namespace SivPlatform
{
    internal class CEnhSpectralMask11p10 : AEnhSpectralMask
    {
        public CEnhSpectralMask11p10(int size) : base(size)
        {
            // default -20dB, -28, -40dB between 15 &  17.5
            BuildMask(size, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0);
        }
        /// <summary>
        /// Levels run from the outermost left to the outermost right; each pair of neighbouring
        /// values forms the two ends of one sloped section.
        /// </summary>
        public CEnhSpectralMask11p10(int size, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30) : base(size)
        {
            BuildMask(size, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30);
        }

        protected void BuildMask(int size, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30)
        {
            // For size 601, index_size is 600 and the breakpoints are 100, 190 and 210, giving
            // left sections 0..100, 101..190 and 191..210. Truncating with (int) keeps each stop
            // at or below its breakpoint, which the slope constructor requires.
            int index_size = size - 1;
            double sec0_x2 = index_size * 10.0 / 60.0;
            double sec1_x2 = index_size * 19.0 / 60.0;
            double sec2_x2 = index_size * 21.0 / 60.0;

            int section0Start = 0;
            int section0Stop = (int)sec0_x2;
            int section1Start = section0Stop + 1;
            int section1Stop = (int)sec1_x2;
            int section2Start = section1Stop + 1;
            int section2Stop = (int)sec2_x2;
            // Mirroring the integer stops gives the right side the same widths as the left. For
            // size 601 the centre is 211..389 and the right sections are 390..409, 410..499 and
            // 500..600, so the counts add up to 601 for CheckMask.
            int section3Start = index_size - section2Stop; // symetric
            int section3Stop = index_size - section1Stop;
            int section4Start = index_size - section0Stop;
            int section4Stop = index_size;

            // The right-side anchors mirror the fractional breakpoints, so each right section runs
            // from 0 back out to the outer levels as the index grows.
            double section2_x2 = index_size - sec2_x2;  // symetric
            double section1_x2 = index_size - sec1_x2;
            double section0_x2 = index_size - sec0_x2;
            AddSectionS("[-15..-10MHz)", section0Start, section0Stop, level_m30, level_m20, 0, sec0_x2);
            AddSectionS("[-10..-5.5MHz)", section1Start, section1Stop, level_m20, level_m11, sec0_x2, sec1_x2);
            // With the defaults this transition climbs from -20 at 190 to 0 at 210, so index 200
            // gets -10.
            AddSectionS("[-5.5.. -4.5MHz)", section2Start, section2Stop, level_m11, 0, sec1_x2, sec2_x2);
            AddSectionC("[ -4.5.. +4.5MHz]", section2Stop + 1, section3Start - 1, 0);
            // Both right sections stop one short of the next start, because section3Stop and
            // section4Start are themselves the starts of the following sections.
            AddSectionS("( +4.5..+5.5MHz]", section3Start, section3Stop - 1, 0, level_p11, section2_x2, section1_x2);
            AddSectionS("(+5.5..+10MHz]", section3Stop, section4Start - 1, level_p11, level_p20, section1_x2, section0_x2);
            AddSectionS("(+10..+15MHz]", section4Start, section4Stop, level_p20, level_p30, section0_x2, index_size);

            CheckMask();
        }

        /// <summary>
        /// Alternate layout in sixths, with flat outer sections and a flat centre at 0. Integer
        /// division sends any remainder into the last section.
        /// </summary>
        protected void BuildMask(int size, double level_m22, double level_m11, double level_p11, double level_p22)
        {
            int range = size / 6;
            int section0Start = 0;
            int section0Stop = range - 1;
            int section1Start = range;
            int section1Stop = 2 * size / 6 - 1;
            int section2Start = section1Stop + 1;
            int section2Stop = 4 * size / 6 - 1;
            int section3Start = section2Stop + 1;
            int section3Stop = 5 * size / 6 - 1;
            int section4Start = section3Stop + 1;
            int section4Stop = size - 1;

            AddSectionF("[-33..-22MHz)", section0Start, section0Stop, level_m22);
            AddSectionF("[-22..-11MHz)", section1Start, section1Stop, level_m11);
            AddSectionC("[-11..+11MHz]", section2Start, section2Stop, 0);
            AddSectionF("(+11..+22MHz]", section3Start, section3Stop, level_p11);
            AddSectionF("(+22..+33MHz]", section4Start, section4Stop, level_p22);

            CheckMask();
        }
    }
}
