/*
 * Builds nine-section masks whose labels run from -60 to +60 MHz, with sloped skirts on both sides
 * and a flat centre that is kept in the mask but not compared. The breakpoints sit at fixed
 * distances from the centre of the index range, either as fixed fractions of a 68-part span or
 * scaled from a span given by the caller. The right side mirrors the left. Most derived classes
 * only supply default levels; CEnhSpectralMask11ax20 repeats the layout with its own stored span
 * and a narrower inner transition.
 */
using SivPlatform;
namespace SivPlatform
{
    /// <summary>
    /// The eight levels are listed from the outermost left to the outermost right. Each inner level
    /// is a slope endpoint shared by two neighbouring sections, and the innermost pair slopes to 0
    /// at the centre.
    /// </summary>
    internal class CEnhSpectralMaskOfdm20 : AEnhSpectralMask
    {
        // ofdm20 mask base. Should not be exposed to users to avoid mistantiating to generic ofdm20
        public CEnhSpectralMaskOfdm20(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size)
        {
            BuildMask(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60);
        }
        public CEnhSpectralMaskOfdm20(int size, double span, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size)
        {
            BuildMask(size, span, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60);
        }

        /// <summary>
        /// Fixed layout that gives the same breakpoints as the span overload with a span of 68.
        /// </summary>
        protected void BuildMask(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60)
        {
            int index_size = size - 1;
            // Breakpoints are fixed fractions of a 68-part span; with size 681 they are 40, 140,
            // 230 and 250.
            double sec0_x2 = index_size * 4.0 / 68.0;
            double sec1_x2 = index_size * 14.0 / 68.0;
            double sec2_x2 = index_size * 23.0 / 68.0;
            double sec3_x2 = index_size * 25.0 / 68.0;

            int section0Start = 0;
            // Truncation keeps each stop at or below its fractional breakpoint, which
            // CEnhSmaskSectionSlope checks, and the next section starts one index past it.
            int section0Stop = (int)sec0_x2;
            int section1Start = section0Stop + 1;
            int section1Stop = (int)sec1_x2;
            int section2Start = section1Stop + 1;
            int section2Stop = (int)sec2_x2;
            int section3Start = section2Stop + 1;
            int section3Stop = (int)sec3_x2;
            // Right side mirrors the left: for index_size 680 and section3Stop 250, section4Start
            // is 430.
            int section4Start = index_size - section3Stop;  // symetric
            // For size 681 the right sections are 430..449, 450..539, 540..639 and 640..680,
            // widths 20, 90, 100 and 41 that match the left. The centre 251..429 brings the total
            // to 681.
            int section4Stop = index_size - section2Stop;
            int section5Start = index_size - section1Stop;
            int section5Stop = index_size - section0Stop;
            // section6Start equals section5Stop, so sections 4, 5 and the one after are passed
            // with stop - 1 to avoid overlapping the section that follows.
            int section6Start = index_size - section0Stop;
            int section6Stop = index_size;

            // Fractional mirror anchors keep the right slopes exact when breakpoints are not whole
            // numbers, and each right start still sits at or above its x1.
            double section3_x2 = index_size - sec3_x2;  // symetric
            double section2_x2 = index_size - sec2_x2;
            double section1_x2 = index_size - sec1_x2;
            double section0_x2 = index_size - sec0_x2;
            AddSectionS("[-60..-30MHz)", section0Start, section0Stop, level_m60, level_m30, 0, sec0_x2);
            AddSectionS("[-30..-20MHz)", section1Start, section1Stop, level_m30, level_m20, sec0_x2, sec1_x2);
            // With the CEnhSpectralMask11a5G defaults and size 681, this section runs from -28 at
            // 140 to -20 at 230, so index 185 gets -24.
            AddSectionS("[-20..-10.25MHz)", section2Start, section2Stop, level_m20, level_m11, sec1_x2, sec2_x2);
            // The narrow transition climbs from level_m11 to 0 over 20 points for size 681: -20 at
            // 230 reaches -10 at 240.
            AddSectionS("[-10.25.. -9.75MHz)", section3Start, section3Stop, level_m11, 0, sec2_x2, sec3_x2);
            // The centre band at 0 is stored only for Mask(); no result row is produced for it.
            AddSectionC("[ -9.75.. +9.75MHz]", section3Stop + 1, section4Start - 1, 0);
            AddSectionS("( +9.75..+10.25MHz]", section4Start, section4Stop - 1, 0, level_p11, section3_x2, section2_x2);
            AddSectionS("(+10.25..+20MHz]", section4Stop, section5Start - 1, level_p11, level_p20, section2_x2, section1_x2);
            AddSectionS("(+20..+30MHz]", section5Start, section5Stop - 1, level_p20, level_p30, section1_x2, section0_x2);
            AddSectionS("(+30..+60MHz]", section6Start, section6Stop, level_p30, level_p60, section0_x2, index_size);

            CheckMask();
        }

        /// <summary>
        /// Span-scaled layout. The index range covers fSpan units centred on 0, so a breakpoint at
        /// distance d from the centre sits at index_size * (fSpan/2 - d) / fSpan, with d equal to
        /// 30, 20, 11 and 9.
        /// </summary>
        protected void BuildMask(int size, double span20, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60)
        {
            // Spans below 68 are raised to 68, which keeps sec0_x2 positive; at exactly 68 the
            // breakpoints equal those of the fixed overload.
            double fSpan = span20 > 68.0 ? span20 : 68.0;
            int index_size = size - 1;
            // For span 120 and size 1201 the breakpoints are 300, 400, 490 and 510, so section 0
            // covers 0..300 and the centre runs 511..689.
            double sec0_x2 = index_size * ((fSpan / 2.0 - 30) / fSpan);
            double sec1_x2 = index_size * (fSpan / 2.0 - 30 + 10.0) / fSpan;
            double sec2_x2 = index_size * (fSpan / 2.0 - 30 + 19.0) / fSpan;
            double sec3_x2 = index_size * (fSpan / 2.0 - 30 + 21.0) / fSpan;

            int section0Start = 0;
            int section0Stop = (int)sec0_x2;
            int section1Start = section0Stop + 1;
            int section1Stop = (int)sec1_x2;
            int section2Start = section1Stop + 1;
            int section2Stop = (int)sec2_x2;
            int section3Start = section2Stop + 1;
            int section3Stop = (int)sec3_x2;
            // Mirrored as in the fixed layout, so the nine ranges add up to exactly size points.
            int section4Start = index_size - section3Stop;  // symetric
            int section4Stop = index_size - section2Stop;
            int section5Start = index_size - section1Stop;
            int section5Stop = index_size - section0Stop;
            int section6Start = index_size - section0Stop;
            int section6Stop = index_size;

            double section3_x2 = index_size - sec3_x2;  // symetric
            double section2_x2 = index_size - sec2_x2;
            double section1_x2 = index_size - sec1_x2;
            double section0_x2 = index_size - sec0_x2;
            AddSectionS("[-60..-30MHz)", section0Start, section0Stop, level_m60, level_m30, 0, sec0_x2);
            AddSectionS("[-30..-20MHz)", section1Start, section1Stop, level_m30, level_m20, sec0_x2, sec1_x2);
            AddSectionS("[-20..-10.25MHz)", section2Start, section2Stop, level_m20, level_m11, sec1_x2, sec2_x2);
            AddSectionS("[-10.25.. -9.75MHz)", section3Start, section3Stop, level_m11, 0, sec2_x2, sec3_x2);
            AddSectionC("[ -9.75.. +9.75MHz]", section3Stop + 1, section4Start - 1, 0);
            AddSectionS("( +9.75..+10.25MHz]", section4Start, section4Stop - 1, 0, level_p11, section3_x2, section2_x2);
            AddSectionS("(+10.25..+20MHz]", section4Stop, section5Start - 1, level_p11, level_p20, section2_x2, section1_x2);
            AddSectionS("(+20..+30MHz]", section5Start, section5Stop - 1, level_p20, level_p30, section1_x2, section0_x2);
            AddSectionS("(+30..+60MHz]", section6Start, section6Stop, level_p30, level_p60, section0_x2, index_size);

            CheckMask();
        }
    }

    /// <summary>
    /// Defaults: -45 across the outermost sections, -28 at the ±20 breakpoints and -20 at the inner
    /// slope ends. The span constructor uses the scaled layout and the level constructor uses the
    /// fixed one.
    /// </summary>
    internal class CEnhSpectralMask11a2G : CEnhSpectralMaskOfdm20
    {
    public CEnhSpectralMask11a2G( int size) : base(size, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11a2G(int size, double span) : base(size, span, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11a2G(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }

    /// <summary>
    /// Same layout as CEnhSpectralMask11a2G, but the outermost sections sit at -40.
    /// </summary>
    internal class CEnhSpectralMask11a5G : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11a5G(int size) : base(size, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0)
        {
        }
        public CEnhSpectralMask11a5G(int size, double span) : base(size, span, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0)
        {
        }
        public CEnhSpectralMask11a5G(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }

    /// <summary>
    /// Levels match CEnhSpectralMask11a2G.
    /// </summary>
    internal class CEnhSpectralMask11n202G : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11n202G(int size) : base(size, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11n202G(int size, double span) : base(size, span, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11n202G(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }

    /// <summary>
    /// Levels match CEnhSpectralMask11a5G.
    /// </summary>
    internal class CEnhSpectralMask11n205G : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11n205G(int size) : base(size, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0)
        {
        }
        public CEnhSpectralMask11n205G(int size, double span) : base(size, span, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0)
        {
        }
        public CEnhSpectralMask11n205G(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }

    /// <summary>
    /// Levels match CEnhSpectralMask11a2G.
    /// </summary>
    internal class CEnhSpectralMask11ac202G : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11ac202G(int size) : base(size, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11ac202G(int size, double span) : base(size, span, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11ac202G(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }

    /// <summary>
    /// Levels match CEnhSpectralMask11a5G.
    /// </summary>
    internal class CEnhSpectralMask11ac205G : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11ac205G(int size) : base(size, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0)
        {
        }
        public CEnhSpectralMask11ac205G(int size, double span) : base(size, span, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0)
        {
        }
        public CEnhSpectralMask11ac205G(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }

    /// <summary>
    /// Keeps its own span field rather than deriving from CEnhSpectralMaskOfdm20. The field
    /// initialiser sets 68 before any constructor body runs, so only the span constructor changes
    /// it.
    /// </summary>
    internal class CEnhSpectralMask11ax20 : AEnhSpectralMask
    {
        double span20 = 68.0;
        public CEnhSpectralMask11ax20(int size) : base(size)
        {
            BuildMask(size, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0);
        }
        public CEnhSpectralMask11ax20(int size, double span) : base(size)
        {
            // The span is stored before BuildMask runs, because BuildMask reads span20 instead of
            // taking it as a parameter; smaller spans are raised to 68.
            span20 = span > 68.0 ? span : 68.0;
            BuildMask(size, -40.0, -40.0, -28.0, -20.0, -20.0, -28.0, -40.0, -40.0);
        }
        /// <summary>
        /// This constructor leaves span20 at 68.
        /// </summary>
        public CEnhSpectralMask11ax20(int size, double level_m60, double level_m30, double level_m20, double level_m10, double level_p10, double level_p20, double level_p30, double level_p60) : base(size)
        {
            BuildMask(size, level_m60, level_m30, level_m20, level_m10, level_p10, level_p20, level_p30, level_p60);
        }

        protected void BuildMask(int size, double level_m60, double level_m30, double level_m20, double level_m10, double level_p10, double level_p20, double level_p30, double level_p60)
        {
            double fSpan = span20;
            int index_size = size - 1;
            // Same distances from the centre as the OFDM layout, except the inner transition,
            // which sits at 10.25 and 9.75 units (fSpan/2 - 30 + 19.75 and + 20.25).
            double sec0_x2 = index_size * ((fSpan / 2.0 - 30.0) / fSpan);
            double sec1_x2 = index_size * (fSpan / 2.0 - 30.0 + 10.0) / fSpan;
            double sec2_x2 = index_size * (fSpan / 2.0 - 30.0 + 19.75) / fSpan;
            // With span 68 and size 681 the inner breakpoints are 237.5 and 242.5, so section 3
            // covers 238..242 and its mirror covers 438..442.
            double sec3_x2 = index_size * (fSpan / 2.0 - 30.0 + 20.25) / fSpan;

            int section0Start = 0;
            int section0Stop = (int)sec0_x2;
            int section1Start = section0Stop + 1;
            int section1Stop = (int)sec1_x2;
            int section2Start = section1Stop + 1;
            int section2Stop = (int)sec2_x2;
            int section3Start = section2Stop + 1;
            int section3Stop = (int)sec3_x2;
            // For size 681, x1 of the first right section is 680 - 242.5 = 437.5, so its start of
            // 438 passes the slope check.
            int section4Start = index_size - section3Stop;  // symmetric
            int section4Stop = index_size - section2Stop;
            int section5Start = index_size - section1Stop;
            int section5Stop = index_size - section0Stop;
            int section6Start = index_size - section0Stop;
            int section6Stop = index_size;

            double section3_x2 = index_size - sec3_x2;  // symmetric
            double section2_x2 = index_size - sec2_x2;
            double section1_x2 = index_size - sec1_x2;
            double section0_x2 = index_size - sec0_x2;
            AddSectionS("[-60..-30MHz)", section0Start, section0Stop, level_m60, level_m30, 0, sec0_x2);
            AddSectionS("[-30..-20MHz)", section1Start, section1Stop, level_m30, level_m20, sec0_x2, sec1_x2);
            AddSectionS("[-20..-10.25MHz)", section2Start, section2Stop, level_m20, level_m10, sec1_x2, sec2_x2);
            AddSectionS("[-10.25.. -9.75MHz)", section3Start, section3Stop, level_m10, 0, sec2_x2, sec3_x2);
            AddSectionC("[ -9.75.. +9.75MHz]", section3Stop + 1, section4Start - 1, 0);
            AddSectionS("( +9.75..+10.25MHz]", section4Start, section4Stop - 1, 0, level_p10, section3_x2, section2_x2);
            AddSectionS("(+10.25..+20MHz]", section4Stop, section5Start - 1, level_p10, level_p20, section2_x2, section1_x2);
            AddSectionS("(+20..+30MHz]", section5Start, section5Stop - 1, level_p20, level_p30, section1_x2, section0_x2);
            AddSectionS("(+30..+60MHz]", section6Start, section6Stop, level_p30, level_p60, section0_x2, index_size);

            CheckMask();
        }
    }

    /// <summary>
    /// Uses only the fixed 68-part layout, with the same defaults as CEnhSpectralMask11a2G.
    /// </summary>
    internal class CEnhSpectralMask11p20 : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11p20(int size) : base(size, -45.0, -45.0, -28.0, -20.0, -20.0, -28.0, -45.0, -45.0)
        {
        }
        public CEnhSpectralMask11p20(int size, double level_m60, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30, double level_p60) : base(size, level_m60, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p60)
        {
        }
    }
}
