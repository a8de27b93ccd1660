/*
 * Defines mask layouts for the 40, 80 and 160-wide variants, plus a factory that caches masks by
 * trace size. Each layout picks edge offsets from the centre, maps them to fractional trace
 * positions and truncated indices, and mirrors both onto the right half. It then registers nine
 * sections in left-to-right order, eight through AddSectionS and a zero-level centre through
 * AddSectionC, and finally calls CheckMask. Constructors call BuildMask themselves, so a mask is
 * fully built once constructed. EnhSpectralMaskFactory hands out one shared object whose Get
 * methods build a mask on the first request for a size and return the stored one afterwards.
 */
using System.Collections.Generic;

namespace SivPlatform
{
    #region CEnhSpectralMask11n402G

    /// <summary>
    /// Preset levels are -45 at the two outer sections, -28 and -20 nearer the centre, with the
    /// same values mirrored on the right.
    /// </summary>
    class CEnhSpectralMask11n402G : CEnhSpectralMaskOfdm40
    {
        /// <summary>
        /// Passing eight levels and no span resolves to the fixed 130-wide base layout; the integer
        /// literals convert to double.
        /// </summary>
        public CEnhSpectralMask11n402G(int size)
            : base(size, -45, -45, -28, -20, -20, -28, -45, -45)
        {

        }

        /// <summary>
        /// The extra span double selects the span-based base constructor, which raises any span
        /// below 130 to 130.
        /// </summary>
        public CEnhSpectralMask11n402G(int size, double span)
            : base(size, span, -45, -45, -28, -20, -20, -28, -45, -45)
        {

        }

        /// <summary>
        /// Levels run from the far left edge inward, then from the inner right edge outward, and
        /// use the fixed base layout.
        /// </summary>
        public CEnhSpectralMask11n402G(int size, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
            : base(size, level_m80, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p80)
        {
        }
    }
    #endregion

    #region CEnhSpectralMask11n405G

    /// <summary>
    /// Same layout as CEnhSpectralMask11n402G, but with -40 instead of -45 at the outer sections.
    /// </summary>
    class CEnhSpectralMask11n405G : CEnhSpectralMaskOfdm40
    {
        public CEnhSpectralMask11n405G(int size)
            : base(size, -40, -40, -28, -20, -20, -28, -40, -40)
        {

        }

        public CEnhSpectralMask11n405G(int size, double span)
            : base(size, span, -40, -40, -28, -20, -20, -28, -40, -40)
        {

        }

        public CEnhSpectralMask11n405G(int size, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
            : base(size, level_m80, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p80)
        {
        }
    }
    #endregion

    #region CEnhSpectralMask11ac402G

    /// <summary>
    /// Same presets and base layouts as CEnhSpectralMask11n402G, with -45 at the outer sections.
    /// </summary>
    class CEnhSpectralMask11ac402G : CEnhSpectralMaskOfdm40
    {
        public CEnhSpectralMask11ac402G(int size)
            : base(size, -45, -45, -28, -20, -20, -28, -45, -45)
        {

        }

        public CEnhSpectralMask11ac402G(int size, double span)
            : base(size, span, -45, -45, -28, -20, -20, -28, -45, -45)
        {

        }

        public CEnhSpectralMask11ac402G(int size, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
            : base(size, level_m80, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p80)
        {
        }

    }
    #endregion

    #region CEnhSpectralMask11ac405G

    /// <summary>
    /// Same presets and base layouts as CEnhSpectralMask11n405G, with -40 at the outer sections.
    /// </summary>
    class CEnhSpectralMask11ac405G : CEnhSpectralMaskOfdm40
    {
        public CEnhSpectralMask11ac405G(int size)
            : base(size, -40, -40, -28, -20, -20, -28, -40, -40)
        {

        }

        public CEnhSpectralMask11ac405G(int size, double span)
            : base(size, span, -40, -40, -28, -20, -20, -28, -40, -40)
        {

        }

        public CEnhSpectralMask11ac405G(int size, double level_m80, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60, double level_p80)
            : base(size, level_m80, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p80)
        {
        }
    }
    #endregion

    #region CEnhSpectralMask11ax40

    /// <summary>
    /// Builds its own 40-wide layout with left edges at -60, -40, -20.5 and -19.5 from the centre,
    /// so its inner transition is one unit wide where CEnhSpectralMaskOfdm40 uses two (-21 to -19).
    /// </summary>
    class CEnhSpectralMask11ax40 : AEnhSpectralMask
    {
        /// <summary>
        /// Span read by BuildMask. The initializer sets 130 before any constructor body runs, so
        /// the size-only and level constructors build with 130.
        /// </summary>
        double span40 = 130;

        public CEnhSpectralMask11ax40(int size)
            : base(size)
        {
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ax40(int size, double span)
            : base(size)
        {
            // Raising spans below 130 to 130 keeps (span/2 - 60) at 5 or more, so the first edge
            // never falls before index 0.
            span40 = (span > 130) ? span : 130;
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        /// <summary>
        /// No span is taken here, so the layout uses the initial span40 of 130.
        /// </summary>
        public CEnhSpectralMask11ax40(int size, double level_m80, double level_m60, double level_m40, double level_m20, double level_p20, double level_p40, double level_p60, double level_p80)
            : base(size)
        {
            BuildMask(size, level_m80, level_m60, level_m40, level_m20, level_p20, level_p40, level_p60, level_p80);
        }

        protected void BuildMask(int size, double level_m80, double level_m60, double level_m40, double level_m20, double level_p20, double level_p40, double level_p60, double level_p80)
        {
            double span = span40;
            // Indices run from 0 to size-1. An offset f from the centre maps to the fractional
            // index span_m1 * (span/2 + f) / span, which puts offset 0 at the middle of the trace.
            int span_m1 = size - 1;

            // Example: span 130 with size 131 puts the four left edges at 5, 25, 44.5 and 45.5,
            // truncated to 5, 25, 44 and 45.
            double pos_m60 = span_m1 * (((span / 2) - 60) / span); // [-80..-60MHz): from -80 to -60
            double pos_m40 = span_m1 * (((span / 2) - 60) + 20) / span; //[-60..-40MHz): from -60 to -40
            double pos_m20p5 = span_m1 * (((span / 2) - 60) + 39.5) / span;
            double pos_m19p5 = span_m1 * (((span / 2) - 60) + 40.5) / span; //[-40..-19.5MHz): from -40 to -19.5
            int m80 = 0;
            int m60 = (int)pos_m60;
            int m40 = (int)pos_m40;
            int m20p5 = (int)pos_m20p5;
            int m19p5 = (int)pos_m19p5;
            // Right indices mirror the truncated left ones as size-1-(int)pos, which keeps section
            // widths equal on both sides. Size 131 gives 125, 105, 86 and 85.
            int p80 = size - (int)pos_m60 - 1;
            int p60 = size - (int)pos_m40 - 1;
            int p40 = size - (int)pos_m20p5 - 1;
            int p20 = size - (int)pos_m19p5 - 1;
            // Fractional right positions mirror as span_m1 - pos. For size 131 they are 84.5,
            // 85.5, 105 and 125.
            double pos_p20 = span_m1 - pos_m19p5;
            double pos_p40 = span_m1 - pos_m20p5;
            double pos_p60 = span_m1 - pos_m40;
            double pos_p80 = span_m1 - pos_m60;

            // Left sections end inclusively at their edge index and the next one starts one past
            // it. Right sections start at their edge index and stop one before the next. Size 131
            // gives [0,5], [6,25], [26,44], [45,45], centre [46,84], [85,85], [86,104], [105,124]
            // and [125,130], which covers every index exactly once.
            AddSectionS("[-80..-60MHz)", m80, m60, level_m80, level_m60, 0, pos_m60);
            AddSectionS("[-60..-40MHz)", m60 + 1, m40, level_m60, level_m40, pos_m60, pos_m40);
            AddSectionS("[-40..-20.5MHz)", m40 + 1, m20p5, level_m40, level_m20, pos_m40, pos_m20p5);
            // The inner left transition runs from level_m20 down to 0, where it meets the
            // zero-level centre.
            AddSectionS("[-20.5..-19.5MHz)", m20p5 + 1, m19p5, level_m20, 0, pos_m20p5, pos_m19p5);
            AddSectionC("[-19.5..+19.5MHz]", m19p5 + 1, p20 - 1, 0);
            AddSectionS("(+19.5..+20.5MHz]", p20, p40 - 1, 0, level_p20, pos_p20, pos_p40);
            AddSectionS("(+20.5..+40MHz]", p40, p60 - 1, level_p20, level_p40, pos_p40, pos_p60);
            AddSectionS("(+40..+60MHz]", p60, p80 - 1, level_p40, level_p60, pos_p60, pos_p80);
            // The outermost right section ends at size-1 both as an index and as a fractional
            // position.
            AddSectionS("(+60..+80MHz]", p80, size - 1, level_p60, level_p80, pos_p80, size - 1);
            CheckMask();
        }
    }

    #endregion

    #region CEnhSpectralMask11ac805G

    /// <summary>
    /// Has two layouts. The size-only and level constructors use fixed fractions of 300. The span
    /// constructor places the edges at offsets -120, -80, -41 and -39 on a span of at least 250.
    /// </summary>
    class CEnhSpectralMask11ac805G : AEnhSpectralMask
    {
        public CEnhSpectralMask11ac805G(int size)
            : base(size)
        {
            // Eight doubles after size select the fixed BuildMask overload.
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ac805G(int size, double span)
            : base(size)
        {
            // Passing span as a ninth double selects the span-based BuildMask overload.
            BuildMask(size, span, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        /// <summary>
        /// Levels run from the far left edge inward, then from the inner right edge outward, and
        /// use the fixed layout.
        /// </summary>
        public CEnhSpectralMask11ac805G(int size, double level_m150, double level_m120, double level_m80, double level_m41, double level_p41, double level_p80, double level_p120, double level_p150)
            : base(size)
        {
            BuildMask(size, level_m150, level_m120, level_m80, level_m41, level_p41, level_p80, level_p120, level_p150);
        }

        protected void BuildMask(int size, double level_m150, double level_m120, double level_m80, double level_m41, double level_p41, double level_p80, double level_p120, double level_p150)
        {
            int span_m1 = size - 1;

            // The fixed edges sit at 5, 45, 84 and 86 parts of 300 of span_m1. Size 301 gives 5,
            // 45, 84 and 86.
            double pos_m120 = span_m1 * 5 / 300e0;
            double pos_m80 = span_m1 * 45 / 300e0;
            double pos_m40 = span_m1 * 84 / 300e0;
            double pos_m39 = span_m1 * 86 / 300e0;

            int m150 = 0;
            int m120 = (int)pos_m120;
            int m80 = (int)pos_m80;
            int m40 = (int)pos_m40;
            int m39 = (int)pos_m39;
            // The right indices mirror the left ones. Size 301 gives 295, 255, 216 and 214, and
            // p150 is the last index, 300.
            int p150 = size - 1;
            int p120 = size - 1 - (int)pos_m120;
            int p80 = size - 1 - (int)pos_m80;
            int p40 = size - 1 - (int)pos_m40;
            int p39 = size - 1 - (int)pos_m39;
            // The fractional right positions mirror as span_m1 - pos, pairing pos_m39 with the
            // innermost right edge.
            double pos_p41 = span_m1 - pos_m39;
            double pos_p80 = span_m1 - pos_m40;
            double pos_p120 = span_m1 - pos_m80;
            double pos_p150 = span_m1 - pos_m120;

            // For size 301 the sections cover [0,5], [6,45], [46,84], [85,86], centre [87,213],
            // [214,215], [216,254], [255,294] and [295,300].
            AddSectionS("[-150..-120MHz)", m150, m120, level_m150, level_m120, 0, pos_m120);
            AddSectionS("[-120..-80MHz)", m120 + 1, m80, level_m120, level_m80, pos_m120, pos_m80);
            AddSectionS("[-80..-41MHz)", m80 + 1, m40, level_m80, level_m41, pos_m80, pos_m40);
            AddSectionS("[-41..-39MHz)", m40 + 1, m39, level_m41, 0, pos_m40, pos_m39);
            AddSectionC("[-39..+39MHz]", m39 + 1, p39 - 1, 0);
            AddSectionS("(+39..+41MHz]", p39, p40 - 1, 0, level_p41, pos_p41, pos_p80);
            AddSectionS("(+41..+80MHz]", p40, p80 - 1, level_p41, level_p80, pos_p80, pos_p120);
            AddSectionS("(+80..+120MHz]", p80, p120 - 1, level_p80, level_p120, pos_p120, pos_p150);
            AddSectionS("(+120..+150MHz]", p120, p150, level_p120, level_p150, pos_p150, size - 1);
            CheckMask();
        }

        protected void BuildMask(int size, double span80, double level_m150, double level_m120, double level_m80, double level_m41, double level_p41, double level_p80, double level_p120, double level_p150)
        {
            // A floor of 250 keeps (span/2 - 120) at 5 or more, so the first edge stays inside the
            // trace.
            double span = span80 > 250 ? span80 : 250;
            int span_m1 = size - 1;

            // The edges sit at offsets -120, -80, -41 and -39 from the centre. Span 250 with size
            // 251 gives 5, 45, 84 and 86; span 500 with size 501 gives 130, 170, 209 and 211.
            double pos_m120 = span_m1 * ((span / 2 - 120) / span);
            double pos_m80 = span_m1 * ((span / 2 - 120) + 40) / span;
            double pos_m41 = span_m1 * ((span / 2 - 120) + 79) / span;
            double pos_m39 = span_m1 * ((span / 2 - 120) + 81) / span;

            int m150 = 0;
            int m120 = (int)pos_m120;
            int m80 = (int)pos_m80;
            int m41 = (int)pos_m41;
            int m39 = (int)pos_m39;
            int p150 = size - 1;
            // Mirrored right indices for span 250 and size 251 are 245, 205, 166 and 164.
            int p120 = size - (int)pos_m120 - 1;
            int p80 = size - (int)pos_m80 - 1;
            int p41 = size - (int)pos_m41 - 1;
            int p39 = size - (int)pos_m39 - 1;
            double pos_p41 = span_m1 - pos_m39;
            double pos_p80 = span_m1 - pos_m41;
            double pos_p120 = span_m1 - pos_m80;
            double pos_p150 = span_m1 - pos_m120;

            // For span 250 and size 251 the sections cover [0,5], [6,45], [46,84], [85,86], centre
            // [87,163], [164,165], [166,204], [205,244] and [245,250].
            AddSectionS("[-150..-120MHz)", m150, m120, level_m150, level_m120, 0, pos_m120);
            AddSectionS("[-120..-80MHz)", m120 + 1, m80, level_m120, level_m80, pos_m120, pos_m80);
            AddSectionS("[-80..-41MHz)", m80 + 1, m41, level_m80, level_m41, pos_m80, pos_m41);
            AddSectionS("[-41..-39MHz)", m41 + 1, m39, level_m41, 0, pos_m41, pos_m39);
            AddSectionC("[-39..+39MHz]", m39 + 1, p39 - 1, 0);
            AddSectionS("(+39..+41MHz]", p39, p41 - 1, 0, level_p41, pos_p41, pos_p80);
            AddSectionS("(+41..+80MHz]", p41, p80 - 1, level_p41, level_p80, pos_p80, pos_p120);
            AddSectionS("(+80..+120MHz]", p80, p120 - 1, level_p80, level_p120, pos_p120, pos_p150);
            AddSectionS("(+120..+150MHz]", p120, p150, level_p120, level_p150, pos_p150, size - 1);
            CheckMask();
        }
    }

    #endregion

    #region CEnhSpectralMask11ax80

    /// <summary>
    /// 80-wide layout with the same outer edges as the span-based CEnhSpectralMask11ac805G layout,
    /// but with inner edges at -40.5 and -39.5. The span is kept in a field, so every constructor
    /// goes through a single BuildMask.
    /// </summary>
    class CEnhSpectralMask11ax80 : AEnhSpectralMask
    {
        /// <summary>
        /// Span read by BuildMask. It stays at 250 unless the span constructor sets it.
        /// </summary>
        double span80 = 250;


        public CEnhSpectralMask11ax80(int size)
            : base(size)
        {
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ax80(int size, double span)
            : base(size)
        {
            // Spans below 250 are raised to 250, which keeps the first edge at index 0 or beyond.
            span80 = (span > 250) ? span : 250;
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ax80(int size, double level_m150, double level_m120, double level_m80, double level_m40, double level_p40, double level_p80, double level_p120, double level_p150)
            : base(size)
        {
            BuildMask(size, level_m150, level_m120, level_m80, level_m40, level_p40, level_p80, level_p120, level_p150);
        }

        protected void BuildMask(int size, double level_m150, double level_m120, double level_m80, double level_m40, double level_p40, double level_p80, double level_p120, double level_p150)
        {
            // Applies the 250 floor again to the field value before use.
            double span = span80 > 250 ? span80 : 250;
            int span_m1 = size - 1;

            // Span 250 with size 251 gives left edges at 5, 45, 84.5 and 85.5, truncated to 5, 45,
            // 84 and 85.
            double pos_m120 = span_m1 * ((span / 2 - 120) / span);
            double pos_m80 = span_m1 * ((span / 2 - 120) + 40) / span;
            double pos_m40p5 = span_m1 * ((span / 2 - 120) + 79.5) / span;
            double pos_m39p5 = span_m1 * ((span / 2 - 120) + 80.5) / span;

            int m150 = 0;  //[-150..-120MHz): start at 0 to -120
            int m120 = (int)pos_m120;  //[-120..-80MHz): start at -120 to -80
            int m80 = (int)pos_m80;  //[-80..-40.5MHz): start at -80 to -40.5
            int m40p5 = (int)pos_m40p5;  //[-40.5..-39.5MHz): start at -40.5 to -39.5
            int m39p5 = (int)pos_m39p5;  //[-39.5..+39.5MHz]: start at -39.5 to +39.5
            int p150 = size - 1;
            // Mirrored right indices for size 251 are 245, 205, 166 and 165.
            int p120 = size - (int)pos_m120 - 1;
            int p80 = size - (int)pos_m80 - 1;
            int p40p5 = size - (int)pos_m40p5 - 1;
            int p39p5 = size - (int)pos_m39p5 - 1;

            // Fractional right positions for size 251 are 164.5, 165.5, 205 and 245.
            double pos_p40 = span_m1 - pos_m39p5;
            double pos_p80 = span_m1 - pos_m40p5;
            double pos_p120 = span_m1 - pos_m80;
            double pos_p150 = span_m1 - pos_m120;

            // For size 251 the sections cover [0,5], [6,45], [46,84], [85,85], centre [86,164],
            // [165,165], [166,204], [205,244] and [245,250].
            AddSectionS("[-150..-120MHz)", m150, m120, level_m150, level_m120, 0, pos_m120);
            AddSectionS("[-120..-80MHz)", m120 + 1, m80, level_m120, level_m80, pos_m120, pos_m80);
            AddSectionS("[-80..-40.5MHz)", m80 + 1, m40p5, level_m80, level_m40, pos_m80, pos_m40p5);
            AddSectionS("[-40.5..-39.5MHz)", m40p5 + 1, m39p5, level_m40, 0, pos_m40p5, pos_m39p5);
            AddSectionC("[-39.5..+39.5MHz]", m39p5 + 1, p39p5 - 1, 0);
            AddSectionS("(+39.5..+40.5MHz]", p39p5, p40p5 - 1, 0, level_p40, pos_p40, pos_p80);
            AddSectionS("(+40.5..+80MHz]", p40p5, p80 - 1, level_p40, level_p80, pos_p80, pos_p120);
            AddSectionS("(+80..+120MHz]", p80, p120 - 1, level_p80, level_p120, pos_p120, pos_p150);
            AddSectionS("(+120..+150MHz]", p120, p150, level_p120, level_p150, pos_p150, size - 1);

            CheckMask();
        }

    }

    #endregion

    #region CEnhSpectralMask11ac1605G

    /// <summary>
    /// The fixed layout uses parts of 500 (10, 90, 169 and 171). These equal the span-based edges
    /// at its 500 floor, so both overloads agree for span 500.
    /// </summary>
    class CEnhSpectralMask11ac1605G : AEnhSpectralMask
    {

        public CEnhSpectralMask11ac1605G(int size)
            : base(size)
        {
            // Eight doubles after size select the fixed BuildMask overload.
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ac1605G(int size, double span)
            : base(size)
        {
            // Passing span as a ninth double selects the span-based BuildMask overload.
            BuildMask(size, span, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ac1605G(int size, double level_m250, double level_m240, double level_m160, double level_m81, double level_p81, double level_p160, double level_p240, double level_p250)
            : base(size)
        {
            BuildMask(size, level_m250, level_m240, level_m160, level_m81, level_p81, level_p160, level_p240, level_p250);
        }

        protected void BuildMask(int size, double level_m250, double level_m240, double level_m160, double level_m81, double level_p81, double level_p160, double level_p240, double level_p250)
        {
            int span_m1 = size - 1;

            // Size 501 gives left edges at 10, 90, 169 and 171, mirrored on the right to 490, 410,
            // 331 and 329.
            double pos_m240 = span_m1 * 10 / 500e0;
            double pos_m160 = span_m1 * 90 / 500e0;
            double pos_m80 = span_m1 * 169 / 500e0;
            double pos_m79 = span_m1 * 171 / 500e0;

            int m250 = 0;
            int m240 = (int)pos_m240;
            int m160 = (int)pos_m160;
            int m80 = (int)pos_m80;
            int m79 = (int)pos_m79;
            int p250 = size - 1;
            int p240 = size - 1 - (int)pos_m240;
            int p160 = size - 1 - (int)pos_m160;
            int p80 = size - 1 - (int)pos_m80;
            int p79 = size - 1 - (int)pos_m79;
            double pos_p81 = span_m1 - pos_m79;
            double pos_p160 = span_m1 - pos_m80;
            double pos_p240 = span_m1 - pos_m160;
            double pos_p250 = span_m1 - pos_m240;

            // For size 501 the sections cover [0,10], [11,90], [91,169], [170,171], centre
            // [172,328], [329,330], [331,409], [410,489] and [490,500].
            AddSectionS("[-250..-240MHz)", m250, m240, level_m250, level_m240, 0, pos_m240);
            AddSectionS("[-240..-160MHz)", m240 + 1, m160, level_m240, level_m160, pos_m240, pos_m160);
            AddSectionS("[-160..-81MHz)", m160 + 1, m80, level_m160, level_m81, pos_m160, pos_m80);
            AddSectionS("[-81..-79MHz)", m80 + 1, m79, level_m81, 0, pos_m80, pos_m79);
            AddSectionC("[-79..+79MHz]", m79 + 1, p79 - 1, 0);
            AddSectionS("(+79..+81MHz]", p79, p80 - 1, 0, level_p81, pos_p81, pos_p160);
            AddSectionS("(+81..+160MHz]", p80, p160 - 1, level_p81, level_p160, pos_p160, pos_p240);
            AddSectionS("(+160..+240MHz]", p160, p240 - 1, level_p160, level_p240, pos_p240, pos_p250);
            AddSectionS("(+240..+250MHz]", p240, p250, level_p240, level_p250, pos_p250, size - 1);
            CheckMask();
        }

        protected void BuildMask(int size, double span160, double level_m250, double level_m240, double level_m160, double level_m81, double level_p81, double level_p160, double level_p240, double level_p250)
        {
            // A floor of 500 keeps (span/2 - 240) at 10 or more, so the first edge stays inside
            // the trace.
            double span = span160 > 500 ? span160 : 500;
            int span_m1 = size - 1;

            // The edges sit at offsets -240, -160, -81 and -79 from the centre. Span 1000 with
            // size 1001 gives 260, 340, 419 and 421.
            double pos_m240 = span_m1 * ((span / 2 - 240) / span);
            double pos_m160 = span_m1 * ((span / 2 - 240) + 80) / span;
            double pos_m81 = span_m1 * ((span / 2 - 240) + 159) / span;
            double pos_m79 = span_m1 * ((span / 2 - 240) + 161) / span;

            int m250 = 0;
            int m240 = (int)pos_m240;
            int m160 = (int)pos_m160;
            int m81 = (int)pos_m81;
            int m79 = (int)pos_m79;
            int p250 = size - 1;
            // The right indices mirror the left ones. Span 500 with size 501 gives 490, 410, 331
            // and 329.
            int p240 = size - (int)pos_m240 - 1;
            int p160 = size - (int)pos_m160 - 1;
            int p81 = size - (int)pos_m81 - 1;
            int p79 = size - (int)pos_m79 - 1;
            double pos_p81 = span_m1 - pos_m79;
            double pos_p160 = span_m1 - pos_m81;
            double pos_p240 = span_m1 - pos_m160;
            double pos_p250 = span_m1 - pos_m240;

            AddSectionS("[-250..-240MHz)", m250, m240, level_m250, level_m240, 0, pos_m240);
            AddSectionS("[-240..-160MHz)", m240 + 1, m160, level_m240, level_m160, pos_m240, pos_m160);
            AddSectionS("[-160..-81MHz)", m160 + 1, m81, level_m160, level_m81, pos_m160, pos_m81);
            AddSectionS("[-81..-79MHz)", m81 + 1, m79, level_m81, 0, pos_m81, pos_m79);
            AddSectionC("[-79..+79MHz]", m79 + 1, p79 - 1, 0);
            AddSectionS("(+79..+81MHz]", p79, p81 - 1, 0, level_p81, pos_p81, pos_p160);
            AddSectionS("(+81..+160MHz]", p81, p160 - 1, level_p81, level_p160, pos_p160, pos_p240);
            AddSectionS("(+160..+240MHz]", p160, p240 - 1, level_p160, level_p240, pos_p240, pos_p250);
            AddSectionS("(+240..+250MHz]", p240, p250, level_p240, level_p250, pos_p250, size - 1);
            CheckMask();
        }
    }

    #endregion

    #region CEnhSpectralMask11ax160

    /// <summary>
    /// 160-wide layout with the same outer edges as CEnhSpectralMask11ac1605G, but with inner edges
    /// at -80.5 and -79.5. The span is held in a field that BuildMask reads.
    /// </summary>
    class CEnhSpectralMask11ax160 : AEnhSpectralMask
    {
        /// <summary>
        /// Span read by BuildMask. It stays at 500 unless the span constructor sets it.
        /// </summary>
        double span160 = 500;


        public CEnhSpectralMask11ax160(int size)
            : base(size)
        {
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ax160(int size, double span)
            : base(size)
        {
            // Spans below 500 are raised to 500, which keeps the first edge inside the trace.
            span160 = (span > 500) ? span : 500;
            BuildMask(size, -40, -40, -28, -20, -20, -28, -40, -40);
        }
        public CEnhSpectralMask11ax160(int size, double level_m250, double level_m240, double level_m160, double level_m80, double level_p80, double level_p160, double level_p240, double level_p250)
            : base(size)
        {
            BuildMask(size, level_m250, level_m240, level_m160, level_m80, level_p80, level_p160, level_p240, level_p250);
        }

        protected void BuildMask(int size, double level_m250, double level_m240, double level_m160, double level_m80, double level_p80, double level_p160, double level_p240, double level_p250)
        {
            double span = span160 > 500 ? span160 : 500;
            int span_m1 = size - 1;

            // Span 500 with size 501 gives left edges at 10, 90, 169.5 and 170.5, truncated to 10,
            // 90, 169 and 170.
            double pos_m240 = span_m1 * ((span / 2 - 240) / span);
            double pos_m160 = span_m1 * ((span / 2 - 240) + 80) / span;
            double pos_m80p5 = span_m1 * ((span / 2 - 240) + 159.5) / span;
            double pos_m79p5 = span_m1 * ((span / 2 - 240) + 160.5) / span;

            int m250 = 0;  //[-250..-240MHz): start at 0 to -240
            int m240 = (int)pos_m240;  //[-240..-160MHz): start at -240 to -160
            int m160 = (int)pos_m160;  //[-160..-80.5MHz): start at -160 to -80.5
            int m80p5 = (int)pos_m80p5;  //[-80.5..-79.5MHz): start at -80.5 to -79.5
            int m79p5 = (int)pos_m79p5;  //[-79.5..+79.5MHz]: start at -79.5 to +79.5
            int p250 = size - 1;
            // Mirrored right indices for size 501 are 490, 410, 331 and 330.
            int p240 = size - (int)pos_m240 - 1;
            int p160 = size - (int)pos_m160 - 1;
            int p80p5 = size - (int)pos_m80p5 - 1;
            int p79p5 = size - (int)pos_m79p5 - 1;

            double pos_p80 = span_m1 - pos_m79p5;
            double pos_p160 = span_m1 - pos_m80p5;
            double pos_p240 = span_m1 - pos_m160;
            double pos_p250 = span_m1 - pos_m240;

            // For size 501 the sections cover [0,10], [11,90], [91,169], [170,170], centre
            // [171,329], [330,330], [331,409], [410,489] and [490,500].
            AddSectionS("[-250..-240MHz)", m250, m240, level_m250, level_m240, 0, pos_m240);
            AddSectionS("[-240..-160MHz)", m240 + 1, m160, level_m240, level_m160, pos_m240, pos_m160);
            AddSectionS("[-160..-80.5MHz)", m160 + 1, m80p5, level_m160, level_m80, pos_m160, pos_m80p5);
            AddSectionS("[-80.5..-79.5MHz)", m80p5 + 1, m79p5, level_m80, 0, pos_m80p5, pos_m79p5);
            AddSectionC("[-79.5..+79.5MHz]", m79p5 + 1, p79p5 - 1, 0);
            AddSectionS("(+79.5..+80.5MHz]", p79p5, p80p5 - 1, 0, level_p80, pos_p80, pos_p160);
            AddSectionS("(+80.5..+160MHz]", p80p5, p160 - 1, level_p80, level_p160, pos_p160, pos_p240);
            AddSectionS("(+160..+240MHz]", p160, p240 - 1, level_p160, level_p240, pos_p240, pos_p250);
            AddSectionS("(+240..+250MHz]", p240, p250, level_p240, level_p250, pos_p250, size - 1);

            CheckMask();
        }

    }

    #endregion

    #region CEnhSpectralMaskFactory

    /// <summary>
    /// Lazily created singleton that caches one mask per trace size per standard family and band. The cache
    /// key is the size only, so the span passed on the first call for a size is the one kept.
    /// </summary>
    internal class EnhSpectralMaskFactory
    {
        /// <summary>
        /// Protected, so code outside this class and its subclasses obtains the factory through
        /// Instance.
        /// </summary>
        protected EnhSpectralMaskFactory() { }

        public static EnhSpectralMaskFactory Instance()
        {
            // The factory is created on the first call, and that same object is returned on every
            // later call.
            if (m_instance == null) m_instance = new EnhSpectralMaskFactory();
            return m_instance;
        }

        /// <summary>
        /// The default span is 68, in MHz like the section offsets. On a cache hit for the size the
        /// span argument is ignored.
        /// </summary>
        public IEnhSpectralMask Get11a2G(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            // On a miss TryGetValue leaves mask null. The new mask is then stored under size, so
            // later calls with the same size return that object.
            if (!m_11a2G.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11a2G(size, span);
                m_11a2G[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// The default span is used only when a mask for this size is first built; it is cached in
        /// m_11a.
        /// </summary>
        public IEnhSpectralMask Get11a5G(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            if (!m_11a.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11a5G(size, span);
                m_11a[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Takes no span, so the mask depends on size alone.
        /// </summary>
        public IEnhSpectralMask Get11b(int size)
        {
            IEnhSpectralMask mask = null;
            if (!m_11b.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11b(size);
                m_11b[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Cached separately from Get11n205G, so both variants can coexist for the same size.
        /// </summary>
        public IEnhSpectralMask Get11n202G(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            if (!m_11n202G.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11n202G(size, span);
                m_11n202G[size] = mask;
            }
            return mask;
        }
        public IEnhSpectralMask Get11n205G(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            if (!m_11n20.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11n205G(size, span);
                m_11n20[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// The default span of 130 goes to the span-based CEnhSpectralMaskOfdm40 layout, which at
        /// 130 gives the same edges as the fixed layout.
        /// </summary>
        public IEnhSpectralMask Get11n402G(int size, double span = 130)
        {
            IEnhSpectralMask mask = null;
            if (!m_11n402G.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11n402G(size, span);
                m_11n402G[size] = mask;
            }
            return mask;
        }
        public IEnhSpectralMask Get11n405G(int size, double span = 130)
        {
            IEnhSpectralMask mask = null;
            if (!m_11n40.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11n405G(size, span);
                m_11n40[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Has its own cache, separate from Get11n202G, even though the mask is built the same way.
        /// </summary>
        public IEnhSpectralMask Get11ac202G(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ac202G.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ac202G(size, span);
                m_11ac202G[size] = mask;
            }
            return mask;
        }
        public IEnhSpectralMask Get11ac205G(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ac20.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ac205G(size, span);
                m_11ac20[size] = mask;
            }
            return mask;
        }

        public IEnhSpectralMask Get11ac402G(int size, double span = 130)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ac402G.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ac402G(size, span);
                m_11ac402G[size] = mask;
            }
            return mask;
        }
        public IEnhSpectralMask Get11ac405G(int size, double span = 130)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ac40.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ac405G(size, span);
                m_11ac40[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Passing span selects the span-based layout. The default 250 puts the left edges at 5,
        /// 45, 84 and 86 parts of 250 of the trace.
        /// </summary>
        public IEnhSpectralMask Get11ac805G(int size, double span = 250)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ac80.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ac805G(size, span);
                m_11ac80[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// The default 500 is the span layout's floor, giving edges at 10, 90, 169 and 171 parts of
        /// 500.
        /// </summary>
        public IEnhSpectralMask Get11ac1605G(int size, double span = 500)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ac160.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ac1605G(size, span);
                m_11ac160[size] = mask;
            }
            return mask;
        }

        public IEnhSpectralMask Get11ax20(int size, double span = 68)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ax20.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ax20(size, span);
                m_11ax20[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Any span below 130 is raised to 130 by CEnhSpectralMask11ax40.
        /// </summary>
        public IEnhSpectralMask Get11ax40(int size, double span = 130)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ax40.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ax40(size, span);
                m_11ax40[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Any span below 250 is raised to 250 by CEnhSpectralMask11ax80.
        /// </summary>
        public IEnhSpectralMask Get11ax80(int size, double span = 250)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ax80.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ax80(size, span);
                m_11ax80[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Any span below 500 is raised to 500 by CEnhSpectralMask11ax160.
        /// </summary>
        public IEnhSpectralMask Get11ax160(int size, double span = 500)
        {
            IEnhSpectralMask mask = null;
            if (!m_11ax160.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11ax160(size, span);
                m_11ax160[size] = mask;
            }
            return mask;
        }

        /// <summary>
        /// Takes no span; each of the three Get11p methods has its own cache.
        /// </summary>
        public IEnhSpectralMask Get11p5(int size)
        {
            IEnhSpectralMask mask = null;
            if (!m_11p5.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11p5(size);
                m_11p5[size] = mask;
            }
            return mask;
        }

        public IEnhSpectralMask Get11p10(int size)
        {
            IEnhSpectralMask mask = null;
            if (!m_11p10.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11p10(size);
                m_11p10[size] = mask;
            }
            return mask;
        }

        public IEnhSpectralMask Get11p20(int size)
        {
            IEnhSpectralMask mask = null;
            if (!m_11p20.TryGetValue(size, out mask))
            {
                mask = new CEnhSpectralMask11p20(size);
                m_11p20[size] = mask;
            }
            return mask;
        }

        #region members

        /// <summary>
        /// Shared factory object, null until Instance is first called.
        /// </summary>
        static EnhSpectralMaskFactory m_instance = null;

        /// <summary>
        /// Each Get method has its own dictionary, keyed by trace size. Nothing in this class
        /// removes entries, so every mask built stays cached.
        /// </summary>
        Dictionary<int, IEnhSpectralMask> m_11a = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11b = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11n20 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11n40 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ac20 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ac40 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ac80 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ac160 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ax20 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ax40 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ax80 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ax160 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11p5 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11p10 = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11p20 = new Dictionary<int, IEnhSpectralMask>();
        /// <summary>
        /// These caches back the 2G Get methods and are declared together, but each still belongs
        /// to exactly one method.
        /// </summary>
        Dictionary<int, IEnhSpectralMask> m_11a2G = new Dictionary<int, IEnhSpectralMask>(), m_11n202G = new Dictionary<int, IEnhSpectralMask>(), m_11n402G = new Dictionary<int, IEnhSpectralMask>();
        Dictionary<int, IEnhSpectralMask> m_11ac202G = new Dictionary<int, IEnhSpectralMask>(), m_11ac402G = new Dictionary<int, IEnhSpectralMask>();
        #endregion
    }

    #endregion
}
