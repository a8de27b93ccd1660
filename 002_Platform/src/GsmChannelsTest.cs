/*
 * Exercises the GsmChannels table through a derived class, which gives it access to the protected
 * band records and BinarySearchBand. Its helpers print band lookups, write an HTML table of each
 * band's channel formulas, and compare channel bounds and converted frequencies with expected
 * values. test_assert throws on a mismatch, and main reports any exception message instead of
 * letting it escape.
 */
namespace Platform {
    #region Using Directives

using System;

    #endregion

    class GsmChannelsTest: GsmChannels {
        /// <summary>
        /// 849 and 1901 are not in g_bands, so they take the −1 path of BinarySearchBand next to
        /// the four real bands.
        /// </summary>
        private static readonly int[]       g_testBands = { 849, 850, 900, 1800, 1900, 1901 };
        private static readonly uint        g_numTestBands = (uint)g_testBands.Length;

        /// <summary>
        /// Str is a String.Format pattern, so literal braces in the output must be doubled, as the
        /// {{ and }} in SearchTest and GenTable are.
        /// </summary>
        private void test_print( string Str, params object[] vals ) {
            Console.Write( String.Format( Str, vals ) );
        }

        /// <summary>
        /// A plain Exception ends the current sequence of checks at the first mismatch.
        /// </summary>
        private void test_assert( bool cond ) {
            if ( ! cond ) throw new Exception( "Failed assert" );
        }

        /// <summary>
        /// Each test band prints its index. A found band also prints its record between braces,
        /// with frequencies divided by 1e6 to show MHz, while an unknown band prints only [-1].
        /// </summary>
        void SearchTest() {
            for ( int b = 0; b < g_numTestBands; ++b ) {
                int     b_search = g_testBands[ b ];
                int     b_index = BinarySearchBand( b_search );
                this.test_print( "{0} : [{1}]", b_search, b_index );

                if ( b_index != -1 ) {
                    Band_t      band_node = g_bands[ b_index ];

                    this.test_print( " = {{ {0}, ", band_node.Band );

                    BandInfo_t  band = band_node.BandInfo;

                    this.test_print( "{{ {0} MHz, {1} MHz, ", band.F_lowMobile / 1e6, g_channelMult / 1e6 );

                    ChanInfo_t  reg_chan = band.C_info;
                    this.test_print( "{{ {0}, {1}, {2} }}, ", reg_chan.N_offset, reg_chan.N_lower, reg_chan.N_upper );

                    ChanInfo_t? add_chan = band.C_infoAdd;
                    if ( add_chan != null ) {
                        this.test_print( "{{ {0}, {1}, {2} }}, ", ((ChanInfo_t)add_chan).N_offset, ((ChanInfo_t)add_chan).N_lower, ((ChanInfo_t)add_chan).N_upper );
                    }

                    this.test_print( "{0} MHz }} }}\n", band.F_offsetLowToHigh / 1e6 );
                }

                this.test_print( "\n" );
            }

            this.test_print( "\n" );
        }

        /// <summary>
        /// Writes one table row per found band: the lower formula Fl(n), its valid channel range,
        /// and Fu(n) as Fl(n) plus the duplex offset. A band with an additional range gets a second
        /// formula and a second range in the same cells.
        /// </summary>
        void GenTable() {
            this.test_print( "<html>\n<body>\n" );
            this.test_print( "<table border='1' cellpadding='5'>\n<tr><th colspan='4'>Fixed designation of ARFCN</th></tr>\n" );

            for ( int b = 0; b < g_numTestBands; ++b ) {
                int     b_search = g_testBands[ b ];
                int     b_index = BinarySearchBand( b_search );

                if ( b_index != -1 ) {
                    Band_t      band_node = g_bands[ b_index ];
                    BandInfo_t  band = band_node.BandInfo;
                    ChanInfo_t  reg_chan = band.C_info;
                    ChanInfo_t? add_chan = band.C_infoAdd;

                    this.test_print( "<tr><td> {0} </td><td> Fl(n) = {1} +  {2}*", band_node.Band, band.F_lowMobile / 1e6, g_channelMult / 1e6 );

                    // A zero offset prints a bare n, so the 900 row reads 890 + 0.2*n instead of
                    // (n-0).
                    if ( reg_chan.N_offset != 0 ) {
                        this.test_print( "(n-{0})", reg_chan.N_offset );
                    } else {
                        this.test_print( "n" );
                    }

                    if ( add_chan != null ) {
                        this.test_print( " <br> Fl(n) = {0} + {1}*", band.F_lowMobile / 1e6, g_channelMult / 1e6 );
                    if ( ((ChanInfo_t)add_chan).N_offset != 0 ) {
                        this.test_print( "(n-{0})", ((ChanInfo_t)add_chan).N_offset );
                    } else {
                        this.test_print( "n" );
                    }

                    }

                            this.test_print( " </td><td> {0} &le; n &le {1}", reg_chan.N_lower, reg_chan.N_upper );

                    if ( add_chan != null ) {
                            this.test_print( " <br> {0} &le; n &le {1} ", ((ChanInfo_t)add_chan).N_lower, ((ChanInfo_t)add_chan).N_upper );
                    }

                    this.test_print( " </td><td> Fu(n) = Fl(n) + {0} </td></tr>\n", band.F_offsetLowToHigh / 1e6 );
                }
            }

            this.test_print( "</table>\n" );
            this.test_print( "</body>\n</html>\n" );
        }
        
        void TestLowHighChan( int band, int lo_check, int hi_check ) {
            int     low_chan, high_chan;

            BandLowHighChannels( band, out low_chan, out high_chan );

            // Expected and actual values are printed before the asserts, so the failing band is
            // visible before test_assert throws.
            this.test_print( "TestLowHighChan( {0}, {1}, {2} ) = {3}, {4}\n", band, lo_check, hi_check, low_chan, high_chan );

            this.test_assert( low_chan == lo_check );
            this.test_assert( high_chan == hi_check );
        }

        void TestLowHighChans() {
            this.TestLowHighChan( 850, 128, 251 );
            // The expected low of 975 is above the high of 124 because BandLowHighChannels reports
            // the additional range's lower bound.
            this.TestLowHighChan( 900, 975, 124 );
            this.TestLowHighChan( 1800, 512, 885 );
            this.TestLowHighChan( 1900, 512, 810 );
        }

        /// <summary>
        /// A tolerance of under 1 Hz absorbs floating-point error from the 200 kHz multiplication
        /// and the additions.
        /// </summary>
        void TestChanToFreq( int band, int channel, double mob_freq_check, double bas_freq_check ) {
            BsMsFrequencies_t   freqs = ChannelToFrequencies( band, channel );

            this.test_print( "TestChanToFreq( {0}, {1}, {2}, {3} ) = {4}, {5}\n", band, channel, mob_freq_check / 1e6, bas_freq_check / 1e6, freqs.MobileStationFrequency / 1e6, freqs.BaseStationFrequency / 1e6 );

            this.test_assert( Math.Abs( freqs.MobileStationFrequency - mob_freq_check ) < 1 );
            this.test_assert( Math.Abs( freqs.BaseStationFrequency - bas_freq_check ) < 1 );
        }

        void ConversionTest() {
            // 850
            this.TestChanToFreq( 850, 128, 824.2e6, 869.2e6 );
            this.TestChanToFreq( 850, 190, 836.6e6, 881.6e6 );
            this.TestChanToFreq( 850, 251, 848.8e6, 893.8e6 );
            // 900
            this.TestChanToFreq( 900,   0, 890.0e6, 935.0e6 );
            this.TestChanToFreq( 900, 124, 914.8e6, 959.8e6 );
            // 975 and 1023 fall in the additional range with offset 1024: 890.0 + 0.2 × (975 −
            // 1024) = 880.2 MHz, and the base is 880.2 + 45.0 = 925.2 MHz.
            this.TestChanToFreq( 900, 975, 880.2e6, 925.2e6 );
            this.TestChanToFreq( 900, 1023, 889.8e6, 934.8e6 );
            // 1800
            this.TestChanToFreq( 1800, 512, 1710.2e6, 1805.2e6 );
            this.TestChanToFreq( 1800, 885, 1784.8e6, 1879.8e6 );
            // 1900
            this.TestChanToFreq( 1900, 512, 1850.2e6, 1930.2e6 );
            this.TestChanToFreq( 1900, 810, 1909.8e6, 1989.8e6 );
        }

        /// <summary>
        /// An exception from a failed assert or an invalid band is caught and its message printed,
        /// so main returns normally.
        /// </summary>
        public void main() {
            try {
                this.TestLowHighChans();
            } catch ( Exception ex ) {
                this.test_print( "Caught exception: {0}\n", ex.Message );
            }
        }
    }
}
