/*
 * Builds a mask over `size` spectrum points from sixths of the index range: two flat sections on
 * each side and a centre band covering the middle two sixths. The four outer sections are
 * registered for comparison; the centre only adds mask values at level 0.
 */
using SivPlatform;
namespace SivPlatform
{
    internal class CEnhSpectralMask11b : AEnhSpectralMask
    {
        public CEnhSpectralMask11b(int size) : base(size)
        {
            BuildMask(size, -50.0, -30.0, -30.0, -50.0);
        }
        public CEnhSpectralMask11b(int size, double level_m22, double level_m11, double level_p11, double level_p22) : base(size)
        {
            BuildMask(size, level_m22, level_m11, level_p11, level_p22);
        }

        protected void BuildMask(int size, double level_m22, double level_m11, double level_p11, double level_p22)
        {
            // Integer division puts any remainder into the last section; for size 601 the stops
            // are 99, 199, 399, 499 and 600. A size below 6 makes section 0 run from 0 to -1,
            // which the section constructor rejects.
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
