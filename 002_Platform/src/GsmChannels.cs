/*
 * Converts GSM channel numbers to carrier frequencies in Hz for the 850, 900, 1800 and 1900 bands,
 * using a static table of band records. Each public call first resolves the band through GetBand,
 * which binary-searches the table and remembers the last band and index in static fields shared by
 * all callers. CheckedChannelToFrequency then has CheckChannel pick the channel range and its
 * offset. ChannelToFrequency computes the mobile (lower) frequency, and the base-station frequency
 * adds the band's fixed duplex offset. An unknown band or channel raises an Exception.
 */
namespace Platform {
    #region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

    #endregion

    /// <summary>
    /// All members are static. The band records, g_channelMult and the range types are protected so
    /// a derived class can read them. g_bands must stay sorted by ascending Band because
    /// BinarySearchBand depends on that order.
    /// </summary>
    public class GsmChannels {

        // parentheses denote overrides
        //
        //   band    F_lowMobile     C_offset | C_lower  C_upper |  F_offset
        //     850    824.200 MHz       128 |    128      251   |     45.0 MHz
        //     900    890.000 MHz         0 |    975      124 ( 1023 ) |  45.0 MHz
        //    1800   1710.200 MHz       512 |    512      885   |     95.0 MHz
        //    1900   1850.200 MHz       512 |    512      810   |     80.0 MHz
        //
        //     C_lower = C_offset
        //
        //     C_upper = C_lower+123            for 850 ( the number of channels )
        //     C_upper = C_lower+124            for 900
        //     C_upper = C_lower+373            for 1800
        //     C_upper = C_lower+298            for 1900 ( 1785-1784+1, where N= 374,374+x, 511-x )

        // 200 KHz channel spacing
        protected static readonly double g_channelMult = 200e3;

        // additional channel range for 900
        private static readonly ChanInfo_t    b900a = new ChanInfo_t() { N_offset = 0x400, N_lower =  0x3cf, N_upper =  0x3ff };

        // 850 : http://www.cellular.co.za/std/gsm_rf_channels.htm
        // 900 : http://www.radio-electronics.com/info/cellulartelecomms/gsm_technical/gsm-channel-numbers-arfcn.php
        //       http://www.node2.com/cellular_dir/structure/base/gsm_band.htm
        //1800 : http://www.radio-electronics.com/info/cellulartelecomms/gsm_technical/900-1800-gsm-channels.php
        //       http://www.node2.com/cellular_dir/structure/base/gsm_band.htm
        //1900 : http://www.electronics-notes.com/articles/connectivity/gsm-global-system-mobile/cellular-structure-arfcns.php
        protected static readonly Band_t[] g_bands = {
            new Band_t { Band = 850,
                         BandInfo = new BandInfo_t { F_lowMobile = 824.2e6, 
                                                     C_info = new ChanInfo_t { N_offset =  128,
                                                                               N_lower  =  128,
                                                                               N_upper  =  251
                                                                             },
                                                     C_infoAdd = null,
                                                     F_offsetLowToHigh = 45.0e6
                                                   }
                       },
            new Band_t { Band = 900,
                         BandInfo = new BandInfo_t { F_lowMobile = 890.0e6, 
                                                     C_info = new ChanInfo_t { N_offset =  0,    
                                                                               N_lower  =  0,    
                                                                               N_upper  =  124   
                                                                             },
                                                     C_infoAdd = new ChanInfo_t?( b900a ),
                                                     F_offsetLowToHigh = 45.0e6
                                                   }
                       },
            new Band_t { Band = 1800,
                         BandInfo = new BandInfo_t { F_lowMobile = 1710.2e6, 
                                                     C_info = new ChanInfo_t { N_offset =  512,
                                                                               N_lower  =  512,
                                                                               N_upper  =  885
                                                                             },
                                                     C_infoAdd = null,
                                                     F_offsetLowToHigh = 95.0e6
                                                   }
                       },
            new Band_t { Band = 1900,
                         BandInfo = new BandInfo_t { F_lowMobile = 1850.2e6, 
                                                     C_info = new ChanInfo_t { N_offset =  512,
                                                                               N_lower  =  512,
                                                                               N_upper  =  810
                                                                             },
                                                     C_infoAdd = null,
                                                     F_offsetLowToHigh = 80.0e6
                                                   }
                       }
        };
        protected static readonly int g_bandCount = g_bands.Length;

        /// <summary>
        /// Both start at −1, so the first call with any real band searches. A call with −1 matches
        /// the cached band, keeps index −1 and throws.
        /// </summary>
        private static int m_cachedBand = -1;
        private static int m_cachedIndex = -1;

        /// <summary>
        /// Pair of frequencies in Hz for one channel, where the base-station value is the mobile
        /// value plus the band's duplex offset.
        /// </summary>
        public struct BsMsFrequencies_t {
            public double BaseStationFrequency;
            public double MobileStationFrequency;
        }

        /// <summary>
        /// Example: band 1800, channel 512 gives 1710.2 MHz + 95.0 MHz = 1805.2 MHz.
        /// </summary>
        public static double ChannelToBaseStationFrequency( int band, int channel ) {
            BandInfo_t  bi = GetBand( band );
            double      f_bas = CheckedChannelToFrequency( bi, false, channel );

            return f_bas;
        }

        public static IEnumerable<double> ChannelsToBaseStationFrequencies( int band, IEnumerable<uint> channels ) {
            // The list is filled eagerly and the first invalid channel throws. channels is
            // enumerated twice, once by Count for the capacity and once by the loop.
            List<double>    freqs = new List<double>( channels.Count() );

            foreach ( uint chan in channels ) {
                // The default unchecked cast turns values above int.MaxValue negative, and
                // CheckChannel then rejects them.
                freqs.Add( ChannelToBaseStationFrequency( band, (int)chan ) );
            }

            return freqs;
        }

        public static double ChannelToMobileStationFrequency( int band, int channel ) {
            BandInfo_t  bi = GetBand( band );
            double      f_mob = CheckedChannelToFrequency( bi, true, channel );

            return f_mob;
        }

        public static BsMsFrequencies_t ChannelToFrequencies( int band, int channel ) {
            BandInfo_t          bi = GetBand( band );
            BsMsFrequencies_t   bm_freqs;

            bm_freqs.MobileStationFrequency = CheckedChannelToFrequency( bi, true, channel );
            // Band 850, channel 190: mobile 824.2 + 0.2 × (190 − 128) = 836.6 MHz, and base 836.6
            // + 45.0 = 881.6 MHz.
            bm_freqs.BaseStationFrequency = bm_freqs.MobileStationFrequency + bi.F_offsetLowToHigh;

            return bm_freqs;
        }

        /// <summary>
        /// When an additional range exists, its lower bound is reported, but high always comes from
        /// the regular range. Band 900 therefore yields 975 and 124, with low above high, because
        /// the valid set wraps from 975 through 1023 and on through 0 to 124.
        /// </summary>
        public static void BandLowHighChannels( int band, out int low_chan, out int high_chan ) {
            BandInfo_t  bi = GetBand( band );
            ChanInfo_t  reg_chan = bi.C_info;
            ChanInfo_t? add_chan = bi.C_infoAdd;

            low_chan = add_chan != null ? ((ChanInfo_t)add_chan).N_lower : reg_chan.N_lower;
            high_chan = reg_chan.N_upper;
        }

        /// <summary>
        /// F_lowMobile is the mobile frequency of the regular range's offset channel. C_infoAdd is
        /// null when the band has a single range. F_offsetLowToHigh is added for the base station.
        /// </summary>
        protected struct BandInfo_t {
            public double       F_lowMobile;
            public ChanInfo_t   C_info;
            public ChanInfo_t?  C_infoAdd;
            public double       F_offsetLowToHigh;
        }

        /// <summary>
        /// Inclusive range N_lower..N_upper. N_offset is the channel that maps to F_lowMobile, so
        /// it can lie outside the range, as 1024 does for the 900 band's 975..1023.
        /// </summary>
        protected struct ChanInfo_t {
            public int N_offset;
            public int N_lower;
            public int N_upper;
        }

        protected struct Band_t {
            public int      Band;
            public BandInfo_t BandInfo;
        }

        /// <summary>
        /// Returns the index or −1. For 1901: m=1 (900) gives l=2, m=2 (1800) gives l=3, and m=3
        /// (1900) gives l=4. Then l &gt; h ends the loop.
        /// </summary>
        protected static int BinarySearchBand( int band ) {
            int l = 0;
            int h = g_bandCount - 1;
            while ( l <= h ) {
                int m = ( l + h ) / 2;

                if ( band > g_bands[ m ].Band ) {
                    l = m + 1;
                } else if ( band < g_bands[ m ].Band ) {
                    h = m - 1;
                } else return m;
            }

            return -1;
        }

        /// <summary>
        /// Searches only when the band differs from the cached one. An unknown band leaves −1
        /// cached, so repeated calls with it throw without searching again.
        /// </summary>
        private static BandInfo_t GetBand( int band ) {
            if ( band != m_cachedBand ) {
                m_cachedIndex = BinarySearchBand( band );
                m_cachedBand = band;
            }

            if ( m_cachedIndex == -1 ) throw new Exception( "GsmChannels::GetBand( " + band + " ) invalid band" );

            // BandInfo_t is a struct, so this is a copy, and changing it leaves the table
            // untouched.
            BandInfo_t  bi = g_bands[ m_cachedIndex ].BandInfo;

            return bi;
        }

        private static double CheckedChannelToFrequency( BandInfo_t bi, bool mobile, int channel ) {
            int c_offset = 0;

            // Throws before any arithmetic if the channel lies outside every range. Otherwise
            // c_offset receives the matching range's N_offset.
            CheckChannel(   bi, channel, ref c_offset );

            double  f = ChannelToFrequency( bi.F_lowMobile, channel, c_offset );
            if ( ! mobile ) {
                f += bi.F_offsetLowToHigh;
            }

            return f;
        }

        /// <summary>
        /// The regular range is tested first, so a channel in both ranges would take the regular
        /// offset. The additional range is consulted only when C_infoAdd has a value.
        /// </summary>
        private static void CheckChannel(   BandInfo_t  bi,
                                            int         channel,
                                            ref int     c_offset ) {

            ChanInfo_t      reg_chan = bi.C_info;
            ChanInfo_t?     add_chan = bi.C_infoAdd;

            if ( ( reg_chan.N_lower <= channel ) && ( channel <= reg_chan.N_upper ) ) {
                c_offset = reg_chan.N_offset;

            } else if ( ( add_chan != null ) &&
                        ( ((ChanInfo_t)add_chan).N_lower <= channel ) && ( channel <= ((ChanInfo_t)add_chan).N_upper ) ) {
                c_offset = ((ChanInfo_t)add_chan).N_offset;

            } else {
                throw new Exception( "GsmChannels::CheckChannel( " + channel + " ) invalid channel" );
            }
        }

        private static double ChannelToFrequency(   double  f_low_mobile,
                                                    int     channel,
                                                    int     c_offset ) {
            // Band 900, channel 1023 from the additional range: 890.0 + 0.2 × (1023 − 1024) =
            // 889.8 MHz. Channel 124 from the regular range: 890.0 + 0.2 × 124 = 914.8 MHz.
            double  f = f_low_mobile + g_channelMult * ( channel - c_offset );
            return f;
        }
    }
}
