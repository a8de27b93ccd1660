/*
 * Builds spectral emission masks for 802.11 OFDM channel widths, with levels in dBr relative to
 * the in-band level. The 20 and 40 MHz types only choose a level set and pass it to shared base
 * classes as eight values, with the outermost level repeated on each side. The 80 and 160 MHz
 * types lay out their own piecewise mask over an index axis that spans the full mask width. They
 * fill that axis left to right in contiguous sections and finish with CheckMask.
 */
namespace SivPlatform
{
    // 802.11a spectral mask: -20dBr at 11MHz offset, -28dBr at 20MHz offset, -40dBr at 30MHz offset
    internal class CEnhSpectralMask11a : CEnhSpectralMaskOfdm20
    {
        /// <summary>
        /// Default levels for this standard; the first two and last two arguments are both the
        /// far-edge level.
        /// </summary>
        public CEnhSpectralMask11a(int size)
            : base(size, -40, -40, -28, -20, -20, -28, -40, -40)
        {
        }

        /// <summary>
        /// Custom levels, listed left to right; level_m30 and level_p30 are each passed twice so
        /// the base class gets its eight-value form.
        /// </summary>
        public CEnhSpectralMask11a(int size, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30)
            : base(size, level_m30, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p30)
        {
        }
    }

    // 802.11n 20MHz BW - spectral mask: -20dBr at 11MHz offset, -28dBr at 20MHz offset, -45dBr at 30MHz offset
    internal class CEnhSpectralMask11n20 : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11n20(int size)
            : base(size, -45, -45, -28, -20, -20, -28, -45, -45)
        {
        }

        public CEnhSpectralMask11n20(int size, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30)
            : base(size, level_m30, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p30)
        {
        }
    }

    // 802.11ac 20MHz BW - spectral mask: -20dBr at 11MHz offset, -28dBr at 20MHz offset, -40dBr at 30MHz offset
    internal class CEnhSpectralMask11ac20 : CEnhSpectralMaskOfdm20
    {
        public CEnhSpectralMask11ac20(int size)
            : base(size, -40, -40, -28, -20, -20, -28, -40, -40)
        {
        }

        public CEnhSpectralMask11ac20(int size, double level_m30, double level_m20, double level_m11, double level_p11, double level_p20, double level_p30)
            : base(size, level_m30, level_m30, level_m20, level_m11, level_p11, level_p20, level_p30, level_p30)
        {
        }
    }

    // 802.11n 40MHz BW - spectral mask: -20dBr at 21MHz offset, -28dBr at 40MHz offset, -45dBr at 60MHz offset
    internal class CEnhSpectralMask11n40 : CEnhSpectralMaskOfdm40
    {
        public CEnhSpectralMask11n40(int size)
            : base(size, -45, -45, -28, -20, -20, -28, -45, -45)
        {
        }

        /// <summary>
        /// Same mapping as the 20 MHz types, but at 21, 40 and 60 MHz offsets; the far-edge levels
        /// are again duplicated.
        /// </summary>
        public CEnhSpectralMask11n40(int size, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60)
            : base(size, level_m60, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p60)
        {
        }

    }

    // 802.11AC 40MHz BW - spectral mask: -20dBr at 21MHz offset, -28dBr at 40MHz offset, -40dBr at 60MHz offset
    internal class CEnhSpectralMask11ac40 : CEnhSpectralMaskOfdm40
    {
        public CEnhSpectralMask11ac40(int size)
            : base(size, -40, -40, -28, -20, -20, -28, -40, -40)
        {
        }

        public CEnhSpectralMask11ac40(int size, double level_m60, double level_m40, double level_m21, double level_p21, double level_p40, double level_p60)
            : base(size, level_m60, level_m60, level_m40, level_m21, level_p21, level_p40, level_p60, level_p60)
        {
        }

    }

    // 802.11AC 80MHz BW - spectral mask with PSD 0 [-39..+39MHz], -20dBr at 41MHz, -28dBr at 80MHz, -40dBr at 120MHz offset
    internal class CEnhSpectralMask11ac80 : AEnhSpectralMask
    {
        /// <summary>
        /// Uses the default 80 MHz levels, which are symmetric about the channel centre.
        /// </summary>
        public CEnhSpectralMask11ac80(int size)
            : base(size)
        {
            BuildMask(size, -40, -28, -20, -20, -28, -40);
        }

        public CEnhSpectralMask11ac80(int size, double level_m120, double level_m80, double level_m41, double level_p41, double level_p80, double level_p120)
            : base(size)
        {
            BuildMask(size, level_m120, level_m80, level_m41, level_p41, level_p80, level_p120);
        }

        /// <summary>
        /// Maps a 240 MHz span (-120..+120 MHz) onto indices 0..size-1, so each MHz of offset from
        /// the left edge is last/240 index steps.
        /// </summary>
        protected void BuildMask(int size, double level_m120, double level_m80, double level_m41, double level_p41, double level_p80, double level_p120)
        {
            int last = size - 1;
            // Despite the variable names, these are the fractional positions of the -80, -41 and
            // -39 MHz points (40, 79 and 81 MHz from the left edge); they are truncated below to
            // get integer section boundaries.
            double d80 = (last * 40) / 240.0;
            double d79 = (last * 79) / 240.0;
            double d81 = (last * 81) / 240.0;
            int p080 = (int)d80;
            int p079 = (int)d79;
            int p081 = (int)d81;
            // The right-hand boundaries mirror the left ones about the centre: i80 is +39 MHz, i79
            // is +41 MHz and i_80 is +80 MHz.
            int i80 = last - p081;
            int i79 = last - p079;
            int i_80 = last - p080;
            // Mirrored fractional positions are passed to the sloped sections so their ends use
            // exact points rather than truncated indices.
            double q81 = last - d81;
            double q79 = last - d79;
            double q80 = last - d80;

            // With size 241 (last 240), the sections cover indices 0-40, 41-79, 80-81, 82-158,
            // 159-160, 161-199 and 200-240, so each index falls in exactly one section.
            AddSectionS("[-120..-80MHz)", 0, p080, level_m120, level_m80, 0, d80);
            AddSectionS("[-80..-41MHz)", p080 + 1, p079, level_m80, level_m41, d80, d79);
            // This inner transition runs from the -41 MHz level up to 0 dBr at -39 MHz.
            AddSectionS("[-41..-39MHz)", p079 + 1, p081, level_m41, 0, d79, d81);

            // A flat 0 dBr passband lies between the two transition regions.
            AddSectionC("[-39..+39MHz]", p081 + 1, i80 - 1, 0);

            AddSectionS("(+39..+41MHz]", i80, i79 - 1, 0, level_p41, q81, q79);
            AddSectionS("(+41..+80MHz]", i79, i_80 - 1, level_p41, level_p80, q79, q80);
            AddSectionS("(+80..+120MHz]", i_80, last, level_p80, level_p120, q80, last);
            // It is called only after all seven sections have been added.
            CheckMask();
        }
    }

    // 802.11AC 160MHz BW - spectral mask with PSD 0 [-79..+79MHz], -20dBr at 81MHz, -28dBr at 160MHz, -40dBr at 240MHz offset
    internal class CEnhSpectralMask11ac160 : AEnhSpectralMask
    {
        public CEnhSpectralMask11ac160(int size)
            : base(size)
        {
            BuildMask(size, -40, -28, -20, -20, -28, -40);
        }

        public CEnhSpectralMask11ac160(int size, double level_m240, double level_m160, double level_m81, double level_p81, double level_p160, double level_p240)
            : base(size)
        {
            BuildMask(size, level_m240, level_m160, level_m81, level_p81, level_p160, level_p240);
        }

        /// <summary>
        /// Uses the same layout as the 80 MHz mask on a 480 MHz span (-240..+240 MHz); the ratios
        /// 80, 159 and 161 over 480 mark -160, -81 and -79 MHz.
        /// </summary>
        protected void BuildMask(int size, double level_m240, double level_m160, double level_m81, double level_p81, double level_p160, double level_p240)
        {
            int last = size - 1;
            double d80 = (last * 80) / 480.0;
            double d79 = (last * 159) / 480.0;
            double d81 = (last * 161) / 480.0;
            int p080 = (int)d80;
            int p079 = (int)d79;
            int p081 = (int)d81;
            // With size 481 (last 480), p080 is 80, p079 is 159 and p081 is 161, giving i80 319,
            // i79 321 and i_80 400.
            int i80 = last - p081;
            int i79 = last - p079;
            int i_80 = last - p080;
            double q81 = last - d81;
            double q79 = last - d79;
            double q80 = last - d80;
            AddSectionS("[-240..-160MHz)", 0, p080, level_m240, level_m160, 0, d80);
            AddSectionS("[-160..-81MHz)", p080 + 1, p079, level_m160, level_m81, d80, d79);
            AddSectionS("[-81..-79MHz)", p079 + 1, p081, level_m81, 0, d79, d81);

            // The flat 0 dBr region runs from index p081+1 to i80-1, for example 162-318 when size
            // is 481.
            AddSectionC("[-79..+79MHz]", p081 + 1, i80 - 1, 0);

            AddSectionS("(+79..+81MHz]", i80, i79 - 1, 0, level_p81, q81, q79);
            AddSectionS("(+81..+160MHz]", i79, i_80 - 1, level_p81, level_p160, q79, q80);
            AddSectionS("(+160..+240MHz]", i_80, last, level_p160, level_p240, q80, last);
            CheckMask();
        }
    }
}
