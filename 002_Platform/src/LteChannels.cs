/*
 * Converts between LTE E-UTRA channel numbers and carrier frequencies in hertz, for the uplink and
 * downlink sides of a band, using the band table g_bands. Each public method resolves its band
 * through GetBand, checks the input channel or frequency against that side of the band, and then
 * maps linearly. A frequency is F_low plus 100 kHz per channel above N_offset, and the other
 * side's channel keeps the same distance from its own N_offset. GetBand keeps the last band and
 * its table index in two static fields shared by every call, so repeated conversions in one band
 * skip the search. Unknown bands, out-of-range channels and off-raster or out-of-range frequencies
 * raise argument exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/*
   Calculate downlink and uplink parameters based on 3GPP TS 36.101 v10.1.0

   Table 5.7.3-1: E-UTRA channel number    [FDD]
   -----------------------------------------------------------------------------
   E-UTRA     Uplink[_low|_high]        Downlink[_low|_high]    Duplex    Range
   Band       FUL_low [MHz]   NUL_offs  FDL_low [MHz]    NDL_offs   Mode      of
              FUL_high[MHz]             FDL_high[MHz]                       NUL
   -----------------------------------------------------------------------------
     1        1920 - 1980     18,000    2110 - 2170          0       FDD   0-599
     2        1850 - 1910     18,600    1930 - 1990        600       FDD  600-1199
     3        1710 - 1785     19,200    1805 - 1880       1200       FDD 1200-1949
     4        1710 - 1755     19,950    2110 - 2155       1950       FDD 1950-2399
     5         824 - 849      20,400    869 -  894        2400       FDD 2400-2649
     6         830 - 840      20,650    875 -  885        2650       FDD 2650-2749
     7        2500 - 2570     20,750    2620 - 2690       2750       FDD 2750-3449
     8         880 - 915      21,450    925 -  960        3450       FDD 3450-3799
     9        1749.9 - 1784.9 21,800    1844.9 - 1879.9   3800       FDD 3800-4149
    10        1710 - 1770     22,150    2110 - 2170       4150       FDD 4150-4749
    11        1427.9 - 1447.9 22,750    1475.9 - 1495.9   4750       FDD 4750-4949
    12         699 - 716      23,010    729 -  746        5010       FDD 5010-5179
    13         777 - 787      23,180    746 -  756       5180       FDD 5180-5279
    14         788 - 798      23,280    758 -  768       5280       FDD 5280-5379
    15                                                 Reserved   FDD
    16                                                 Reserved   FDD
    17         704 - 716      23,730    734 -  746       5730       FDD 5730-5849
    18         815 - 830      23,850    860 -  875       5850       FDD 5850-5999
    19         830 - 845      24,000    875 -  890       6000       FDD 6000-6149
    20         832 - 862      24,150    791 -  821       6150       FDD 6150-6449
    21        1447.9 - 1462.9 24,450    1495.9 - 1510.9   6450       FDD 6450-6599
    -----------------------------------------------------------------------------

    Table 5.7.4-1: E-UTRA channel number [TDD]
    -----------------------------------------------------------------------------
    E-UTRA                                               Duplex  Range
    Band       FUL_low [MHz]   NUL_offs  FDL_low [MHz]   Mode      of
               FUL_high[MHz]             FDL_high[MHz]             NUL
    33         1900 - 1920     36,000    1900 - 1920      TDD   36,000-36,199
    34         2010 - 2025     36,200    2010 - 2025      TDD   36,200-36,349
    35         1850 - 1910     36,350    1850 - 1910      TDD   36,350-36,949
    36         1930 - 1990     36,950    1930 - 1990      TDD   36,950-37,549
    37         1910 - 1930     37,550    1910 - 1930      TDD   37,550-37,749
    38         2570 - 2620     37,750    2570 - 2620      TDD   37,750-38,249
    39         1880 - 1920     38,250    1880 - 1920      TDD   38,250-38,649
    40         2300 - 2400     38,650    2300 - 2400      TDD   38,650-39,649
    41         2496 - 2690     39,650    2496 - 2690      TDD   39,650-41,589
    42         3400 - 3600     41,590    3400 - 3600      TDD   41,590-43,589
    43         3600 - 3800     43,590    3600 - 3800      TDD   43,590-45,589
    -----------------------------------------------------------------------------

 */


namespace Platform
{
    public static class LteChannels
    {
        /// <summary>
        /// Holds the result of a conversion: both channel numbers and both frequencies, in hertz,
        /// for one carrier.
        /// </summary>
        public struct DlUlValues_t
        {
            public int     DownlinkChannel;
            public double  DownlinkFrequency;
            public int     UplinkChannel;
            public double  UplinkFrequency;
        }

        private class ChannelInfo_t
        {
            /// <summary>
            /// Frequency in hertz of channel N_offset, the lowest channel on this side of the band.
            /// </summary>
            public double  F_low;
            /// <summary>
            /// First channel number on this side; every channel is counted relative to it.
            /// </summary>
            public int     N_offset;
            /// <summary>
            /// Last valid channel, inclusive; CheckChannel and the rollover frequency in
            /// CheckFrequency both use it as the upper bound.
            /// </summary>
            public int     N_upper;
        }

        private class BandInfo_t
        {
            /// <summary>
            /// Search key for BinarySearchBand; g_bands must stay sorted ascending on this field.
            /// </summary>
            public int             Band;
            public ChannelInfo_t   Uplink;
            /// <summary>
            /// In TDD bands Uplink and Downlink hold the same values, so converting between the two
            /// sides returns the input unchanged.
            /// </summary>
            public ChannelInfo_t   Downlink;
        }

        ////////////////////////////////////////////////////////////////////////

        public static DlUlValues_t DownlinkChannelToValues(int band, int dl_channel)
        {
            // Throws ArgumentException for a band with no table entry; the private overload
            // range-checks the downlink channel.
            var bi = GetBand(band);

            return DownlinkChannelToValues(bi, dl_channel);
        }

        /// <summary>
        /// Builds all four values from a downlink frequency: band 1 at 2140 MHz gives downlink
        /// channel 300, uplink channel 18300 and uplink frequency 1950 MHz.
        /// </summary>
        public static DlUlValues_t DownlinkFrequencyToValues(int band, double dl_frequency)
        {
            var    bi = GetBand(band);
            DlUlValues_t    vals   = new DlUlValues_t();
            int    add_idx;

            vals.DownlinkFrequency = dl_frequency;
            // Throws if the frequency is outside the downlink range or off the 100 kHz raster;
            // only the downlink side is checked here.
            CheckFrequency(bi.Downlink, dl_frequency, out add_idx);
            vals.DownlinkChannel   = FrequencyToChannel(bi.Downlink, add_idx, dl_frequency);
            // The uplink channel keeps the same offset from its N_offset as the downlink channel
            // has from its own.
            vals.UplinkChannel     = SrcToDestChannel(bi.Uplink, bi.Downlink, vals.DownlinkChannel);
            vals.UplinkFrequency   = ChannelToFrequency(bi.Uplink, vals.UplinkChannel);

            return vals;
        }

        public static int DownlinkChannelToUplinkChannel(int band, int dl_channel)
        {
            var bi = GetBand(band);

            // Example: band 3 downlink channel 1500 lies 300 above 1200, so the uplink channel is
            // 19200 + 300 = 19500; channel 1950 throws.
            CheckChannel(bi.Downlink, dl_channel);
            int ul_channel = SrcToDestChannel(bi.Uplink, bi.Downlink, dl_channel);

            return ul_channel;
        }

        public static double DownlinkChannelToFrequency(int band, int dl_channel)
        {
            var bi = GetBand(band);

            // Example: band 1 channel 300 gives 2110 MHz + 300 × 100 kHz = 2140 MHz, while channel
            // 600 throws.
            return CheckedChannelToFrequency(bi.Downlink, dl_channel);
        }

        public static double DownlinkFrequencyToUplinkFrequency(int band, double dl_frequency)
        {
            var  bi = GetBand(band);
            int  add_idx;
            // Only the downlink input is checked; the uplink result is computed and not
            // range-checked.
            CheckFrequency(bi.Downlink, dl_frequency, out add_idx);

            // The duplex gap comes from the two F_low values: band 1 gives 2140 − 190 = 1950 MHz,
            // and for band 13 the gap is −31 MHz, so the uplink comes out higher.
            double ul_frequency = dl_frequency - DownlinkUplinkFrequencyDifference(band);

            return ul_frequency;
        }

        public static int DownlinkFrequencyToChannel(int band, double dl_frequency)
        {
            var bi = GetBand(band);

            // Throws for an out-of-range or off-raster frequency before any conversion.
            return CheckedFrequencyToChannel(bi.Downlink, dl_frequency);
        }

        ////////////////////////////////////////////////////////////////////////

        public static DlUlValues_t UplinkChannelToValues(int band, int ul_channel)
        {
            var bi = GetBand(band);

            // The private overload range-checks the uplink channel before mapping it to the
            // downlink side.
            return UplinkChannelToValues(bi, ul_channel);
        }

        /// <summary>
        /// Mirrors DownlinkFrequencyToValues: the uplink frequency is checked, turned into a
        /// channel, and carried across to the downlink side.
        /// </summary>
        public static DlUlValues_t UplinkFrequencyToValues(int band, double ul_frequency)
        {
            var    bi = GetBand(band);
            DlUlValues_t    vals   = new DlUlValues_t();
            int    add_idx;

            vals.UplinkFrequency = ul_frequency;
            CheckFrequency(bi.Uplink, ul_frequency, out add_idx);
            vals.UplinkChannel   = FrequencyToChannel(bi.Uplink, add_idx, ul_frequency);
            // Example: band 20 uplink channel 24300 is 150 above 24150, giving downlink channel
            // 6300 at 791 MHz + 15 MHz = 806 MHz.
            vals.DownlinkChannel = SrcToDestChannel(bi.Downlink, bi.Uplink, vals.UplinkChannel);
            vals.DownlinkFrequency = ChannelToFrequency(bi.Downlink, vals.DownlinkChannel);

            return vals;
        }

        public static int UplinkChannelToDownlinkChannel(int band, int ul_channel)
        {
            var bi = GetBand(band);

            // Throws ArgumentOutOfRangeException for a channel outside the band's uplink range,
            // for example 18600 in band 1.
            CheckChannel(bi.Uplink, ul_channel);
            int dl_channel = SrcToDestChannel(bi.Downlink, bi.Uplink, ul_channel);

            return dl_channel;
        }

        public static double UplinkChannelToDownlinkFrequency(int band, int ul_channel)
        {
            // The band is looked up twice and the downlink channel is checked again inside
            // DownlinkChannelToFrequency; the one-entry band cache makes the second lookup cheap.
            int dl_channel = UplinkChannelToDownlinkChannel(band, ul_channel);

            return DownlinkChannelToFrequency(band, dl_channel);
        }

        public static IEnumerable<double> UplinkChannelsToDownlinkFrequencies(int band, IEnumerable<int> ul_channels)
        {
            // ul_channels is enumerated twice, once by Count() for the list capacity and once by
            // the loop, so it should yield the same items both times; the first invalid channel
            // throws and no list is returned.
            var frequencies = new List<double>(ul_channels.Count());
            foreach (var ul_chan in ul_channels)
                frequencies.Add(UplinkChannelToDownlinkFrequency(band, ul_chan));

            return frequencies;
        }

        public static IEnumerable<double> UplinkChannelsToUplinkFrequencies(int band, IEnumerable<int> ul_channels)
        {
            var frequencies = new List<double>(ul_channels.Count());
            // Each channel is range-checked on the uplink side through UplinkChannelToFrequency.
            foreach (var ul_chan in ul_channels)
                frequencies.Add(UplinkChannelToFrequency(band, ul_chan));

            return frequencies;
        }

        public static void UplinkChannelsToFrequencies(int band, IEnumerable<int> ul_channels, out List<double> dl_frequencies, out List<double> ul_frequencies)
        {
            // Count() enumerates the sequence once before the loop enumerates it again.
            var count = ul_channels.Count();

            ul_frequencies = new List<double>(count);
            dl_frequencies = new List<double>(count);
            foreach (var ul_chan in ul_channels)
            {
                // Both lists are filled in the same pass, so index i of each belongs to the i-th
                // uplink channel.
                ul_frequencies.Add(UplinkChannelToFrequency(band, ul_chan));
                dl_frequencies.Add(UplinkChannelToDownlinkFrequency(band, ul_chan));
            }
        }

        public static double UplinkChannelToFrequency(int band, int ul_channel)
        {
            var bi = GetBand(band);

            // Example: band 1 uplink channel 18300 gives 1920 MHz + 300 × 100 kHz = 1950 MHz.
            return CheckedChannelToFrequency(bi.Uplink, ul_channel);
        }

        public static double UplinkFrequencyToDownlinkFrequency(int band, double ul_frequency)
        {
            var    bi = GetBand(band);
            int    add_idx;
            // Only the uplink input is checked; the downlink result is computed and not
            // range-checked.
            CheckFrequency(bi.Uplink, ul_frequency, out add_idx);

            // Adds the band's F_low difference; for TDD bands that difference is zero, so the
            // frequency comes back unchanged.
            double dl_frequency = ul_frequency + DownlinkUplinkFrequencyDifference(band);

            return dl_frequency;
        }

        public static int UplinkFrequencyToChannel(int band, double ul_frequency)
        {
            var bi = GetBand(band);

            return CheckedFrequencyToChannel(bi.Uplink, ul_frequency);
        }

        public static double DownlinkUplinkFrequencyDifference(int band)
        {
            var  bi       = GetBand(band);
            // The lowest frequencies set the duplex spacing because both sides step 100 kHz per
            // channel; band 1 gives 2110 − 1920 = 190 MHz, and TDD bands give 0.
            double result        = bi.Downlink.F_low - bi.Uplink.F_low;

            return result;
        }

        public static void BandLowHighChannels(int band, out int dl_low_chan, out int dl_high_chan, out int ul_low_chan, out int ul_high_chan)
        {
            var bi = GetBand(band);

            // Band 1 returns downlink 0 to 599 and uplink 18000 to 18599, with every bound
            // inclusive.
            dl_low_chan  = bi.Downlink.N_offset;
            dl_high_chan = bi.Downlink.N_upper;

            ul_low_chan  = bi.Uplink.N_offset;
            ul_high_chan = bi.Uplink.N_upper;
        }

        public static void BandLowHighFrequencies(int band, out double dl_low_freq, out double dl_high_freq, out double ul_low_freq, out double ul_high_freq)
        {
            var bi = GetBand(band);

            dl_low_freq  = bi.Downlink.F_low;
            // The high value is the frequency of the last channel, not the band edge: band 1
            // downlink gives 2110 MHz + 599 × 100 kHz = 2169.9 MHz.
            dl_high_freq = ChannelToFrequency(bi.Downlink, bi.Downlink.N_upper);

            ul_low_freq  = bi.Uplink.F_low;
            ul_high_freq = ChannelToFrequency(bi.Uplink, bi.Uplink.N_upper);
        }

        ////////////////////////////////////////////////////////////////////////

        private static int m_cachedBand          = -1;
        /// <summary>
        /// Together with m_cachedBand this forms a one-entry cache for GetBand; an index of -1
        /// after a lookup records that the cached band has no table entry.
        /// </summary>
        private static int m_cachedIndex         = -1;

        /// <summary>
        /// Frequencies are in hertz, and entries must stay sorted by Band for BinarySearchBand;
        /// bands without an entry, such as 15, 16 and 22 to 32, are rejected by GetBand.
        /// </summary>
        private static BandInfo_t[] g_bands =
        {
            // Table 5.7.3-1: E-UTRA channel number    [FDD]
            //                     Band 1 FDD Uplink                               Band 1 FDD Downlink
            //         E-UTRA     Uplink[_low|_high]      Downlink[_low|_high]    Duplex    Range
            //         Band       FUL_low [MHz]   NUL_offs  FDL_low [MHz]    NDL_offs   Mode      of NUL
            //                    FUL_high[MHz]             FDL_high[MHz]                       NUL
            new BandInfo_t { Band=1,
                             Uplink=   new ChannelInfo_t { F_low=1920e6, N_offset=18000, N_upper=18599 },  // 1920 - 1980 MHz
                             Downlink= new ChannelInfo_t { F_low=2110e6, N_offset=0,     N_upper=599   },  // 2110 - 2170 MHz
                           },
            new BandInfo_t { Band=2,
                             Uplink=   new ChannelInfo_t { F_low=1850e6, N_offset=18600, N_upper=19199 },  // 1850 - 1910 MHz
                             Downlink= new ChannelInfo_t { F_low=1930e6, N_offset=600,   N_upper=1199  },  // 1930 - 1990 MHz
                           },
            new BandInfo_t { Band=3,
                             Uplink=   new ChannelInfo_t { F_low=1710e6, N_offset=19200, N_upper=19949 },  // 1710 - 1785 MHz
                             Downlink= new ChannelInfo_t { F_low=1805e6, N_offset=1200,  N_upper=1949  },  // 1805 - 1880 MHz
                           },
            new BandInfo_t { Band=4,
                             Uplink=   new ChannelInfo_t { F_low=1710e6, N_offset=19950, N_upper=20399 },  // 1710 - 1755 MHz
                             Downlink= new ChannelInfo_t { F_low=2110e6, N_offset=1950,  N_upper=2399  },  // 2110 - 2155 MHz
                           },
            new BandInfo_t { Band=5,
                             Uplink=   new ChannelInfo_t { F_low=824e6,  N_offset=20400, N_upper=20649 },  // 824  - 849  MHz
                             Downlink= new ChannelInfo_t { F_low=869e6,  N_offset=2400,  N_upper=2649  },  // 869  - 894  MHz
                           },
            new BandInfo_t { Band=6,
                             Uplink=   new ChannelInfo_t { F_low=830e6,  N_offset=20650, N_upper=20749 },  // 830  - 840  MHz
                             Downlink= new ChannelInfo_t { F_low=875e6,  N_offset=2650,  N_upper=2749  },  // 875  - 885  MHz
                           },
            new BandInfo_t { Band=7,
                             Uplink=   new ChannelInfo_t { F_low=2500e6, N_offset=20750, N_upper=21449 },  // 2500 - 2570 MHz
                             Downlink= new ChannelInfo_t { F_low=2620e6, N_offset=2750,  N_upper=3449  },  // 2620 - 2690 MHz
                           },
            new BandInfo_t { Band=8,
                             Uplink=   new ChannelInfo_t { F_low=880e6,  N_offset=21450, N_upper=21799 },  // 880  - 915  MHz
                             Downlink= new ChannelInfo_t { F_low=925e6,  N_offset=3450,  N_upper=3799  },  // 925  - 960  MHz
                           },
            new BandInfo_t { Band=9,
                             Uplink=   new ChannelInfo_t { F_low=1749.9e6, N_offset=21800, N_upper=22149 },  // 1749.9 - 1784.9 MHz
                             Downlink= new ChannelInfo_t { F_low=1844.9e6, N_offset=3800,  N_upper=4149  },  // 1844.9 - 1879.9 MHz
                           },
            new BandInfo_t { Band=10,
                             Uplink=   new ChannelInfo_t { F_low=1710e6, N_offset=22150, N_upper=22749 },  // 1710 - 1770 MHz
                             Downlink= new ChannelInfo_t { F_low=2110e6, N_offset=4150,  N_upper=4749  },  // 2110 - 2170 MHz
                           },
            new BandInfo_t { Band=11,
                             Uplink=   new ChannelInfo_t { F_low=1427.9e6, N_offset=22750, N_upper=22949 }, // 1427.9 - 1447.9 MHz
                             Downlink= new ChannelInfo_t { F_low=1475.9e6, N_offset=4750,  N_upper=4949  },  // 1475.9 - 1495.9 MHz
                           },
            new BandInfo_t { Band=12,
                             Uplink=   new ChannelInfo_t { F_low=699e6,  N_offset=23010, N_upper=23179 },  // 699  - 716  MHz
                             Downlink= new ChannelInfo_t { F_low=729e6,  N_offset=5010,  N_upper=5179  },  // 729  - 746  MHz
                           },
            new BandInfo_t { Band=13,
                             Uplink=   new ChannelInfo_t { F_low=777e6,  N_offset=23180, N_upper=23279 },  // 777  - 787  MHz
                             Downlink= new ChannelInfo_t { F_low=746e6,  N_offset=5180,  N_upper=5279  },  // 746  - 756  MHz
                           },
            new BandInfo_t { Band=14,
                             Uplink=   new ChannelInfo_t { F_low=788e6,  N_offset=23280, N_upper=23379 },  // 788  - 798  MHz
                             Downlink= new ChannelInfo_t { F_low=758e6,  N_offset=5280,  N_upper=5379  },  // 758  - 768  MHz
                           },
            // Bands 15 and 16 are reserved...
            new BandInfo_t { Band=17,
                             Uplink=   new ChannelInfo_t { F_low=704e6,  N_offset=23730, N_upper=23849 },  // 704  - 716  MHz
                             Downlink= new ChannelInfo_t { F_low=734e6,  N_offset=5730,  N_upper=5849  },  // 734  - 746  MHz
                           },
            new BandInfo_t { Band=18,
                             Uplink=   new ChannelInfo_t { F_low=815e6,  N_offset=23850, N_upper=23999 },  // 815  - 830  MHz
                             Downlink= new ChannelInfo_t { F_low=860e6,  N_offset=5850,  N_upper=5999  },  // 860  - 875  MHz
                           },
            new BandInfo_t { Band=19,
                             Uplink=   new ChannelInfo_t { F_low=830e6,  N_offset=24000, N_upper=24149 },  // 830  - 845  MHz
                             Downlink= new ChannelInfo_t { F_low=875e6,  N_offset=6000,  N_upper=6149  },  // 875  - 890  MHz
                           },
            new BandInfo_t { Band=20,
                             Uplink=   new ChannelInfo_t { F_low=832e6,  N_offset=24150, N_upper=24449 },  // 832  - 862  MHz
                             Downlink= new ChannelInfo_t { F_low=791e6,  N_offset=6150,  N_upper=6449  },  // 791  - 821  MHz
                           },
            new BandInfo_t { Band=21,
                             Uplink=   new ChannelInfo_t { F_low=1447.9e6, N_offset=24450, N_upper=24599 },  // 1447.9 - 1462.9 MHz
                             Downlink= new ChannelInfo_t { F_low=1495.9e6, N_offset=6450,  N_upper=6599  },  // 1495.9 - 1510.9 MHz
                           },
            // Bands 22, 23 and 24 are TBD...

            // Table 5.7.4-1: E-UTRA channel number [TDD]
            new BandInfo_t { Band=33,
                             Uplink=   new ChannelInfo_t { F_low=1900e6, N_offset=36000, N_upper=36199 },  // 1900 - 1920 MHz
                             Downlink= new ChannelInfo_t { F_low=1900e6, N_offset=36000, N_upper=36199 },  // 1900 - 1920 MHz
                           },
            new BandInfo_t { Band=34,
                             Uplink=   new ChannelInfo_t { F_low=2010e6, N_offset=36200, N_upper=36349 },  // 2010 - 2025 MHz
                             Downlink= new ChannelInfo_t { F_low=2010e6, N_offset=36200, N_upper=36349 },  // 2010 - 2025 MHz
                           },
            new BandInfo_t { Band=35,
                             Uplink=   new ChannelInfo_t { F_low=1850e6, N_offset=36350, N_upper=36949 },  // 1850 - 1910 MHz
                             Downlink= new ChannelInfo_t { F_low=1850e6, N_offset=36350, N_upper=36949 },  // 1850 - 1910 MHz
                           },
            new BandInfo_t { Band=36,
                             Uplink=   new ChannelInfo_t { F_low=1930e6, N_offset=36950, N_upper=37549 },  // 1930 - 1990 MHz
                             Downlink= new ChannelInfo_t { F_low=1930e6, N_offset=36950, N_upper=37549 },  // 1930 - 1990 MHz
                           },
            new BandInfo_t { Band=37,
                             Uplink=   new ChannelInfo_t { F_low=1910e6, N_offset=37550, N_upper=37749 },  // 1910 - 1930 MHz
                             Downlink= new ChannelInfo_t { F_low=1910e6, N_offset=37550, N_upper=37749 },  // 1910 - 1930 MHz
                           },
            new BandInfo_t { Band=38,
                             Uplink=   new ChannelInfo_t { F_low=2570e6, N_offset=37750, N_upper=38249 },  // 2570 - 2620 MHz
                             Downlink= new ChannelInfo_t { F_low=2570e6, N_offset=37750, N_upper=38249 },  // 2570 - 2620 MHz
                           },
            new BandInfo_t { Band=39,
                             Uplink=   new ChannelInfo_t { F_low=1880e6, N_offset=38250, N_upper=38649 },  // 1880 - 1920 MHz
                             Downlink= new ChannelInfo_t { F_low=1880e6, N_offset=38250, N_upper=38649 },  // 1880 - 1920 MHz
                           },
            new BandInfo_t { Band=40,
                             Uplink=   new ChannelInfo_t { F_low=2300e6, N_offset=38650, N_upper=39649 },  // 2300 - 2400 MHz
                             Downlink= new ChannelInfo_t { F_low=2300e6, N_offset=38650, N_upper=39649 },  // 2300 - 2400 MHz
                           },
            new BandInfo_t { Band=41,
                             Uplink=   new ChannelInfo_t { F_low=2496e6, N_offset=39650, N_upper=41589 },  // 2496 - 2690 MHz
                             Downlink= new ChannelInfo_t { F_low=2496e6, N_offset=39650, N_upper=41589 },  // 2496 - 2690 MHz
                           },
            new BandInfo_t { Band=42,
                             Uplink=   new ChannelInfo_t { F_low=3400e6, N_offset=41590, N_upper=43589 },  // 3400 - 3600 MHz
                             Downlink= new ChannelInfo_t { F_low=3400e6, N_offset=41590, N_upper=43589 },  // 3400 - 3600 MHz
                           },
            new BandInfo_t { Band=43,
                             Uplink=   new ChannelInfo_t { F_low=3600e6, N_offset=43590, N_upper=45589 },  // 3600 - 3800 MHz
                             Downlink= new ChannelInfo_t { F_low=3600e6, N_offset=43590, N_upper=45589 },  // 3600 - 3800 MHz
                           },
        };

        /// <summary>
        /// Binary search through our array of bands (the array MUST be sorted by
        /// band in ascending order)
        /// </summary>
        private static int BinarySearchBand(int band)
        {
            int lower = 0;                  // array lower bound
            int upper = g_bands.Length - 1; // array upper bound
            // Example: the table holds 30 bands; searching for 7 starts at mid 14 (band 17), moves
            // upper to 13, then mid 6 holds band 7 and is returned.
            while (lower <= upper)
            {
                int mid = (lower + upper) / 2;
          
                if (band > g_bands[mid].Band)
                {   // search upper half
                    lower = mid + 1;
                }
                else if (band < g_bands[mid].Band)
                {   // search lower half
                    upper = mid -1;
                }
                else
                {   // return index of found band
                    return mid;
                }
            }

            // GetBand stores this -1 in m_cachedIndex to mark an unknown band.
            return -1; // Band not found
        }

        private static BandInfo_t GetBand(int band)
        {
            // The search runs only when the band differs from the previous call; both fields are
            // static, so all callers share the cache.
            if (band != m_cachedBand)
            {
                m_cachedIndex = BinarySearchBand(band);
                m_cachedBand  = band;
            }

            // An unknown band stays cached with index -1, so asking for it again throws without
            // searching.
            if (m_cachedIndex == -1)
                throw new ArgumentException(String.Format("Invalid band ({0})", band));

            var result = g_bands[m_cachedIndex];

            return result;
        }

        private static DlUlValues_t DownlinkChannelToValues(BandInfo_t bi, int dl_channel)
        {
            DlUlValues_t   vals = new DlUlValues_t();

            vals.DownlinkChannel  = dl_channel;
            // The checked mapping throws if dl_channel is outside the downlink range before it is
            // carried to the uplink side.
            vals.UplinkChannel    = CheckedSrcToDestChannel(bi.Uplink, bi.Downlink, dl_channel);
            vals.DownlinkFrequency = ChannelToFrequency(bi.Downlink, dl_channel);
            vals.UplinkFrequency  = ChannelToFrequency(bi.Uplink, vals.UplinkChannel);

            return vals;
        }

        private static DlUlValues_t UplinkChannelToValues(BandInfo_t bi, int ul_channel)
        {
            DlUlValues_t   vals = new DlUlValues_t();

            vals.UplinkChannel    = ul_channel;
            // The checked mapping throws if ul_channel is outside the uplink range before it is
            // carried to the downlink side.
            vals.DownlinkChannel  = CheckedSrcToDestChannel(bi.Downlink, bi.Uplink, ul_channel);
            vals.UplinkFrequency  = ChannelToFrequency(bi.Uplink, ul_channel);
            vals.DownlinkFrequency = ChannelToFrequency(bi.Downlink, vals.DownlinkChannel);

            return vals;
        }

        private static int CheckedSrcToDestChannel(ChannelInfo_t dest, ChannelInfo_t src, int src_chan)
        {
            // Only the source channel is checked; note the parameter order is destination first,
            // then source.
            CheckChannel(src, src_chan);
            return SrcToDestChannel(dest, src, src_chan);
        }

        private static int SrcToDestChannel(ChannelInfo_t dest, ChannelInfo_t src, int src_chan)
        {
            int dest_chan, src_delta;

            // Example: band 2 downlink channel 900 is 300 above 600, so the uplink channel is
            // 18600 + 300 = 18900.
            src_delta  = src_chan - src.N_offset;
            dest_chan  = dest.N_offset + src_delta;

            return dest_chan;
        }

        private static double CheckedChannelToFrequency(ChannelInfo_t ci, int channel)
        {
            CheckChannel(ci, channel);
            return ChannelToFrequency(ci, channel);
        }

        /// <summary>
        /// Check that the channel number is within the bounds allowed by the band
        /// </summary>
        /// <param name="ci"></param>
        /// <param name="channel"></param>
        private static void CheckChannel(ChannelInfo_t ci, int channel)
        {
            if (ci.N_offset <= channel && channel <= ci.N_upper)
                return;

            throw new ArgumentOutOfRangeException(String.Format("Invalid channel ({0})", channel));
        }

        private static double ChannelToFrequency(ChannelInfo_t ci, int channel)
        {
            double   result;

            // Channels sit 100 kHz apart from F_low, and no range check is done here; callers
            // check first where needed. Example: band 8 uplink channel 21600 gives 880 MHz + 150 ×
            // 100 kHz = 895 MHz.
            result   = ci.F_low + ((channel - ci.N_offset) * 100000.0);

            return    result;
        }

        /// <summary>
        /// Check that the frequency is allowed by the band
        /// </summary>
        /// <param name="ci"></param>
        /// <param name="frequency"></param>
        private static int CheckedFrequencyToChannel(ChannelInfo_t ci, double frequency)
        {
            int add_idx;
            CheckFrequency(ci, frequency, out add_idx);
            return FrequencyToChannel(ci, add_idx, frequency);
        }

        /// <summary>
        /// Either returns with add_idx set to -1 or throws. It returns only for a frequency in
        /// range that is on the 100 kHz channel raster.
        /// </summary>
        private static void CheckFrequency(ChannelInfo_t ci, double frequency, out int add_idx)
        {
            // Calculate rollover point
            // (the frequency of the last channel of the band, on the 100-KHz raster)
            double rollover_f = ci.F_low + (100 * 1000.0 * (ci.N_upper - ci.N_offset));
            double remainder;

            // Both ends are inclusive: band 1 downlink accepts 2110 MHz through 2169.9 MHz, so
            // 2170 MHz is rejected.
            if (ci.F_low <= frequency && frequency <= rollover_f)
            {
                // IEEERemainder returns a value between −50 kHz and +50 kHz, hence Math.Abs;
                // testing the raster on the absolute frequency works because every F_low in
                // g_bands is a multiple of 100 kHz.
                remainder = Math.IEEERemainder(frequency, 100 * 1000);
                if (Math.Abs(remainder) < 0.0001)
                {
                    add_idx = -1;
                    return;
                }
            }

            // Any rejected frequency reaches this point: off-raster values such as 2140.05 MHz get
            // the 100 kHz message whether or not they are in range, and on-raster values outside
            // the band, such as 2200 MHz in band 1 downlink, get the invalid-frequency message.
            remainder = Math.IEEERemainder(frequency, 100 * 1000);
            if (Math.Abs(remainder) > 0.00001)
            {
                throw new ArgumentException(String.Format("Additional frequency not a multiple of 100kHz ({0})", frequency));
            }
            
            throw new ArgumentException(String.Format("Invalid frequency ({0})", frequency));
        }

        private static int FrequencyToChannel(ChannelInfo_t ci, int add_idx, double frequency)
        {
            double   offset    = ci.F_low;
            // Multiplying by 1e-05 divides by 100 kHz; channels count up from N_offset at F_low.
            double   chinv     = ci.N_offset + (frequency - offset) * 1e-05;
            // Adding 0.1 before truncating stops a quotient such as 18099.9999 from dropping to
            // the channel below; band 1 uplink 1930 MHz gives 18000 + 100 = 18100.
            int      channel   = (int) (0.1 + chinv);

            return   channel;
        }
    }
}
