/*
 * Lays out a symmetric mask over size trace points from eight levels, with left edges at -60, -40,
 * -21 and -19 from the centre and their mirror images on the right. The constructor's arguments
 * choose either the fixed 130-wide layout or the span-based one. Each BuildMask turns the edges
 * into fractional positions and truncated indices and mirrors both for the right half. It then
 * registers eight edge sections through AddSectionS and a zero-level centre through AddSectionC
 * before calling CheckMask.
 */
namespace SivPlatform
{
    #region CEnhSpectralMaskOfdm40

    class CEnhSpectralMaskOfdm40 : AEnhSpectralMask
    {
        /// <summary>
        /// Eight levels and no span select the fixed 130-wide layout.
        /// </summary>
        public CEnhSpectralMaskOfdm40(int size, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
            : base(size)
        {
            BuildMask(size, level_m80, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p80);
        }

        /// <summary>
        /// Span followed by eight levels selects the span-based layout.
        /// </summary>
        public CEnhSpectralMaskOfdm40(int size, double span, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
            : base(size)
        {
            BuildMask(size, span, level_m80, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p80);
        }

        /// <summary>
        /// Fixed layout over a 130-wide trace, as the span-based layout at its smallest span, with
        /// edges at 5, 25, 44 and 46. Example: size 131 gives 5, 25, 44, 46, and mirrored 125, 105,
        /// 86, 84.
        /// </summary>
        protected void BuildMask(int size, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
        {
            int span_m1 = size - 1;

            double pos_m60 = span_m1 * 5.0e0 / 130;
            double pos_m40 = span_m1 * 25.0e0 / 130;
            double pos_m20 = span_m1 * 44.0e0 / 130;
            double pos_m19 = span_m1 * 46.0e0 / 130;
            int m80 = 0;
            int m60 = (int)pos_m60;
            int m40 = (int)pos_m40;
            int m20 = (int)pos_m20;
            int m19 = (int)pos_m19;
            // Right indices mirror the truncated left ones, so both sides get equal section
            // widths.
            int p80 = size - 1 - (int)pos_m60;
            int p60 = size - 1 - (int)pos_m40;
            int p40 = size - 1 - (int)pos_m20;
            int p20 = size - 1 - (int)pos_m19;
            double pos_p20 = span_m1 - pos_m19;
            double pos_p40 = span_m1 - pos_m20;
            double pos_p60 = span_m1 - pos_m40;
            double pos_p80 = span_m1 - pos_m60;

            // For size 131 the sections cover [0,5], [6,25], [26,44], [45,46], centre [47,83],
            // [84,85], [86,104], [105,124] and [125,130].
            AddSectionS("[-80..-60MHz)", m80, m60, level_m80, level_m60, 0, pos_m60);
            AddSectionS("[-60..-40MHz)", m60 + 1, m40, level_m60, level_m40, pos_m60, pos_m40);
            AddSectionS("[-40..-21MHz)", m40 + 1, m20, level_m40, level_m21, pos_m40, pos_m20);
            AddSectionS("[-21..-19MHz)", m20 + 1, m19, level_m21, 0, pos_m20, pos_m19);
            AddSectionC("[-19..+19MHz]", m19 + 1, p20 - 1, 0);
            AddSectionS("(+19..+21MHz]", p20, p40 - 1, 0, level_p21, pos_p20, pos_p40);
            AddSectionS("(+21..+40MHz]", p40, p60 - 1, level_p21, level_p40, pos_p40, pos_p60);
            AddSectionS("(+40..+60MHz]", p60, p80 - 1, level_p40, level_p60, pos_p60, pos_p80);
            AddSectionS("(+60..+80MHz]", p80, size - 1, level_p60, level_p80, pos_p80, size - 1);
            CheckMask();
        }

        protected void BuildMask(int size, double span40, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
        {
            // The floor of 130 keeps (span/2 - 60) at 5 or more, so the first edge never lands
            // before index 0.
            double span = span40 > 130 ? span40 : 130;
            int span_m1 = size - 1;

            // Span 200 with size 201 gives left edges at 40, 60, 79 and 81, mirrored on the right
            // to 160, 140, 121 and 119.
            double pos_m60 = span_m1 * ((span / 2 - 60) / span);
            double pos_m40 = span_m1 * ((span / 2 - 60) + 20) / span;
            double pos_m21 = span_m1 * ((span / 2 - 60) + 39) / span;
            double pos_m19 = span_m1 * ((span / 2 - 60) + 41) / span;
            int m80 = 0;
            int m60 = (int)pos_m60;
            int m40 = (int)pos_m40;
            int m21 = (int)pos_m21;
            int m19 = (int)pos_m19;
            int p80 = size - (int)pos_m60 - 1;
            int p60 = size - (int)pos_m40 - 1;
            int p40 = size - (int)pos_m21 - 1;
            int p21 = size - (int)pos_m19 - 1;
            double pos_p21 = span_m1 - pos_m19;
            double pos_p40 = span_m1 - pos_m21;
            double pos_p60 = span_m1 - pos_m40;
            double pos_p80 = span_m1 - pos_m60;

            // For span 200 and size 201 the sections cover [0,40], [41,60], [61,79], [80,81],
            // centre [82,118], [119,120], [121,139], [140,159] and [160,200].
            AddSectionS("[-80..-60MHz)", m80, m60, level_m80, level_m60, 0, pos_m60);
            AddSectionS("[-60..-40MHz)", m60 + 1, m40, level_m60, level_m40, pos_m60, pos_m40);
            AddSectionS("[-40..-21MHz)", m40 + 1, m21, level_m40, level_m21, pos_m40, pos_m21);
            AddSectionS("[-21..-19MHz)", m21 + 1, m19, level_m21, 0, pos_m21, pos_m19);
            AddSectionC("[-19..+19MHz]", m19 + 1, p21 - 1, 0);
            AddSectionS("(+19..+21MHz]", p21, p40 - 1, 0, level_p21, pos_p21, pos_p40);
            AddSectionS("(+21..+40MHz]", p40, p60 - 1, level_p21, level_p40, pos_p40, pos_p60);
            AddSectionS("(+40..+60MHz]", p60, p80 - 1, level_p40, level_p60, pos_p60, pos_p80);
            AddSectionS("(+60..+80MHz]", p80, size - 1, level_p60, level_p80, pos_p80, size - 1);
            CheckMask();
        }
    }

    #endregion
}
