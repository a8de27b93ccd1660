/*
 * Holds the lookup data that turns a band and direction into channel-to-frequency rules. A
 * channel's frequency is channel * 200000 + F_offset. Each direction has one general contiguous
 * range and may also have a list of additional channels with their own offset. The conversion code
 * in UmtsChannels.cs reaches this data only through GetBand, which binary-searches g_bands by Band
 * and caches its result in the two static fields here. Uplink and downlink are paired by position
 * in the general ranges and by index in the additional lists. For that reason each band's two
 * sides must keep equal widths and equal list lengths.
 */
using System.Collections.Generic;

namespace Platform
{
    public static partial class UmtsChannels
    {
        /// <summary>
        /// Band number passed to the most recent GetBand call. It starts at -1, and no band in
        /// g_bands is -1, so the first lookup always searches.
        /// </summary>
        static int m_cachedBand = -1;
        /// <summary>
        /// Index into g_bands found for m_cachedBand, or -1 when that band is not in the table.
        /// GetBand updates it together with m_cachedBand, so asking again for the same band skips
        /// the binary search.
        /// </summary>
        static int m_cachedIndex = -1;

        /// <summary>
        /// Contiguous channel range for one direction of a band, where channel N sits at N * 200000
        /// + F_offset. CheckFrequency builds the accepted frequency range from F_low, while
        /// FrequencyToChannel uses F_offset, so F_low must equal N_lower * 200000 + F_offset. For
        /// Band 3 uplink: 937 * 200000 + 1525e6 = 1712.4e6, which matches the table.
        /// </summary>
        class ChannelInfoGeneral_t
        {
            /// <summary>
            /// Added to channel * 200000 for general channels. Every value in g_bands is a multiple
            /// of 200000, which CheckFrequency's absolute 200 kHz grid test relies on.
            /// </summary>
            public double F_offset;
            public double F_low;
            public int N_lower;
            /// <summary>
            /// Inclusive upper end. CheckChannel and the IsXxxChannelGeneral tests accept N_upper
            /// itself, and BandLowHighFrequencies reports its frequency as the top of the band.
            /// </summary>
            public int N_upper;
        }

        /// <summary>
        /// Extra channels for one direction that lie off the general grid, each at N * 200000 +
        /// this F_offset, not the general one. Lookups scan N in order and stop at the -1 entry.
        /// Uplink entry i pairs with downlink entry i, so a band's two lists must have the same
        /// count and matching order. In every table here, F_low equals the frequency of the first
        /// entry.
        /// </summary>
        class ChannelInfoAdditional_t
        {
            public double F_offset;
            public double F_low;
            /// <summary>
            /// Every table replaces this empty default. A list without the -1 entry still works,
            /// because both scans also return -1 once the loop ends.
            /// </summary>
            public List<int> N = new List<int>();
        }

        /// <summary>
        /// One direction (uplink or downlink) of a band, combining its general range with its
        /// optional additional list.
        /// </summary>
        class ChannelInfo_t
        {
            public ChannelInfoGeneral_t Gen;
            /// <summary>
            /// Null for bands without additional channels. ChannelAdditionalIndex and
            /// CheckFrequencyAdditional then return -1, so add_idx never indexes a null list.
            /// </summary>
            public ChannelInfoAdditional_t Add;
        }
        
        /// <summary>
        /// One band's uplink and downlink tables. Band is the key BinarySearchBand compares, and
        /// every public method starts from it.
        /// </summary>
        class BandInfo_t
        {
            public int Band;
            public ChannelInfo_t Uplink;
            public ChannelInfo_t Downlink;
        }

        /// <summary>
        /// Holds a band's additional uplink and downlink lists so the g_bands entry can refer to
        /// both. Ul and Dl are class references, so the band's Add fields point at the same list
        /// objects, not copies.
        /// </summary>
        struct AdditionalBandInfo_t
        {
            public ChannelInfoAdditional_t Ul;
            public ChannelInfoAdditional_t Dl;
        }

        /// <summary>
        /// Result of the *ToValues conversions: one channel pair and each channel's frequency, in
        /// hertz as in the tables. Both channels come from the general ranges or both from the
        /// additional lists, because the same add_idx is used for the two sides.
        /// </summary>
        public struct DlUlValues_t
        {
            public int DownlinkChannel;
            public double DownlinkFrequency;
            public int UplinkChannel;
            public double UplinkFrequency;
        }

        /// <summary>
        /// Band 2 additional channels sit 100 kHz off the general grid. Uplink 12 gives 12 * 200000
        /// + 1850.1e6 = 1852.5e6, which falls between general frequencies 1852.4e6 and 1852.6e6.
        /// Entries pair by index, so uplink 12 maps to downlink 412, which is 412 * 200000 +
        /// 1850.1e6 = 1932.5e6.
        /// </summary>
        static AdditionalBandInfo_t g_b2Add = new AdditionalBandInfo_t()
        {
            // Band 2, additional uplink channels
            Ul = new ChannelInfoAdditional_t()
            {
                F_offset = 1850.1e6,
                F_low = 1852.5e6,
                N = new List<int>()
                {
                    12,
                    37,
                    62,
                    87,
                    112,
                    137,
                    162,
                    187,
                    212,
                    237,
                    262,
                    287,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 2, additional downlink channels
                F_offset = 1850.1e6,
                F_low = 1932.5e6,
                N = new List<int>()
                {
                    412,
                    437,
                    462,
                    487,
                    512,
                    537,
                    562,
                    587,
                    612,
                    637,
                    662,
                    687,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 4 uses a different additional offset on each side. Uplink 1662 gives 1662 * 200000
        /// + 1380.1e6 = 1712.5e6 and downlink 1887 gives 2112.5e6. That is the same 400e6
        /// separation as the general range (2112.4e6 - 1712.4e6), which
        /// DownlinkFrequencyToUplinkFrequency relies on.
        /// </summary>
        static AdditionalBandInfo_t g_b4Add = new AdditionalBandInfo_t()
        {
            // Band 4, additional uplink channels
            Ul = new ChannelInfoAdditional_t()
            {
                F_offset = 1380.1e6,
                F_low = 1712.5e6,
                N = new List<int>()
                {
                    1662,
                    1687,
                    1712,
                    1737,
                    1762,
                    1787,
                    1812,
                    1837,
                    1862,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 4, additional downlink channels
                F_offset = 1735.1e6,
                F_low = 2112.5e6,
                N = new List<int>()
                {
                    1887,
                    1912,
                    1937,
                    1962,
                    1987,
                    2012,
                    2037,
                    2062,
                    2087,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 5 entries are unevenly spaced, which is fine because lookups compare each entry.
        /// Only the pairing order with the downlink list matters: uplink 782 gives 826.5e6 and
        /// pairs with downlink 1007 at 871.5e6. That 45e6 gap matches the general 871.4e6 -
        /// 826.4e6.
        /// </summary>
        static AdditionalBandInfo_t g_b5Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 5, additional uplink channels
                F_offset = 670.1e6,
                F_low = 826.5e6,
                N = new List<int>()
                {
                    782,
                    787,
                    807,
                    812,
                    837,
                    862,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 5, additional downlink channels
                F_offset = 670.1e6,
                F_low = 871.5e6,
                N = new List<int>()
                {
                    1007,
                    1012,
                    1032,
                    1037,
                    1062,
                    1087,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 6 has two entries per side and uses Band 5's 670.1e6 offsets. The numbers 812 and
        /// 837 also appear in Band 5's list, but each lookup scans only the list of the band asked
        /// for. Uplink 812 gives 832.5e6 and pairs with downlink 1037 at 877.5e6.
        /// </summary>
        static AdditionalBandInfo_t g_b6Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 6, additional uplink channels
                F_offset = 670.1e6,
                F_low = 832.5e6,
                N = new List<int>()
                {
                    812,
                    837,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 6, additional downlink channels
                F_offset = 670.1e6,
                F_low = 877.5e6,
                N = new List<int>()
                {
                    1037,
                    1062,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 7 has fourteen entries per side. Uplink 2362 gives 2362 * 200000 + 2030.1e6 =
        /// 2502.5e6 and pairs with downlink 2587 at 2622.5e6. The numbers 2587 to 2687 occur in
        /// both lists, but a conversion scans only the list for the direction it starts from, so
        /// equal numbers on the two sides do not interfere.
        /// </summary>
        static AdditionalBandInfo_t g_b7Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 7, additional uplink channels
                F_offset = 2030.1e6,
                F_low = 2502.5e6,
                N = new List<int>()
                {
                    2362,
                    2387,
                    2412,
                    2437,
                    2462,
                    2487,
                    2512,
                    2537,
                    2562,
                    2587,
                    2612,
                    2637,
                    2662,
                    2687,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 7, additional downlink channels
                F_offset = 2105.1e6,
                F_low = 2622.5e6,
                N = new List<int>()
                {
                    2587,
                    2612,
                    2637,
                    2662,
                    2687,
                    2712,
                    2737,
                    2762,
                    2787,
                    2812,
                    2837,
                    2862,
                    2887,
                    2912,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 10 uplink 3187 gives 3187 * 200000 + 1075.1e6 = 1712.5e6 and downlink 3412 gives
        /// 2112.5e6. The numbers 3412, 3437 and 3462 appear in both lists, and pairing goes by
        /// index, not value. Uplink 3412 is index 9, so it maps to downlink 3637.
        /// </summary>
        static AdditionalBandInfo_t g_b10Add = new AdditionalBandInfo_t()
        {
            // Band 10, additional uplink channels
            Ul = new ChannelInfoAdditional_t()
            {
                F_offset = 1075.1e6,
                F_low = 1712.5e6,
                N = new List<int>()
                {
                    3187,
                    3212,
                    3237,
                    3262,
                    3287,
                    3312,
                    3337,
                    3362,
                    3387,
                    3412,
                    3437,
                    3462,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 10, additional downlink channels
                F_offset = 1430.1e6,
                F_low = 2112.5e6,
                N = new List<int>()
                {
                    3412,
                    3437,
                    3462,
                    3487,
                    3512,
                    3537,
                    3562,
                    3587,
                    3612,
                    3637,
                    3662,
                    3687,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 12 offsets can be negative and the formula is unchanged. Uplink 3702 gives 3702 *
        /// 200000 - 39.9e6 = 700.5e6 and pairs with downlink 3927 at 730.5e6. The general range
        /// also uses negative offsets (-22e6 and -37e6).
        /// </summary>
        static AdditionalBandInfo_t g_b12Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 12, additional uplink channels
                F_offset = -39.9e6,
                F_low = 700.5e6,
                N = new List<int>()
                {
                    3702,
                    3707,
                    3732,
                    3737,
                    3762,
                    3767,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 12, additional downlink channels
                F_offset = -54.9e6,
                F_low = 730.5e6,
                N = new List<int>()
                {
                    3927,
                    3932,
                    3957,
                    3962,
                    3987,
                    3992,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 13 has a positive uplink offset and a negative downlink offset. Uplink 3842 gives
        /// 779.5e6 and downlink 4067 gives 748.5e6, so the downlink sits below the uplink. The
        /// general range does the same: DownlinkUplinkFrequencyDifference is 748.4e6 - 779.4e6 =
        /// -31e6.
        /// </summary>
        static AdditionalBandInfo_t g_b13Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 13, additional uplink channels
                F_offset = 11.1e6,
                F_low = 779.5e6,
                N = new List<int>()
                {
                    3842,
                    3867,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 13, additional downlink channels
                F_offset = -64.9e6,
                F_low = 748.5e6,
                N = new List<int>()
                {
                    4067,
                    4092,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 14 uplink 3942 gives 3942 * 200000 + 2.1e6 = 790.5e6 and pairs with downlink 4167
        /// at 760.5e6. The downlink is again 30e6 below the uplink, as in the general range
        /// (760.4e6 versus 790.4e6).
        /// </summary>
        static AdditionalBandInfo_t g_b14Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 14, additional uplink channels
                F_offset = 2.1e6,
                F_low = 790.5e6,
                N = new List<int>()
                {
                    3942,
                    3967,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 14, additional downlink channels
                F_offset = -72.9e6,
                F_low = 760.5e6,
                N = new List<int>()
                {
                    4167,
                    4192,
                    -1
                }
            }
        };

        /// <summary>
        /// Band 19 uplink 387 gives 387 * 200000 + 755.1e6 = 832.5e6 and pairs with downlink 787 at
        /// 877.5e6. That is 45e6 apart, like the general 877.4e6 - 832.4e6.
        /// </summary>
        static AdditionalBandInfo_t g_b19Add = new AdditionalBandInfo_t()
        {
            Ul = new ChannelInfoAdditional_t()
            {
                // Band 19, additional uplink channels
                F_offset = 755.1e6,
                F_low = 832.5e6,
                N = new List<int>()
                {
                    387,
                    412,
                    437,
                    -1
                }
            },
            Dl = new ChannelInfoAdditional_t()
            {
                // Band 19, additional downlink channels
                F_offset = 720.1e6,
                F_low = 877.5e6,
                N = new List<int>()
                {
                    787,
                    812,
                    837,
                    -1
                }
            }
        };

        /// <summary>
        /// Lists every supported band in ascending Band order, because BinarySearchBand halves the
        /// array by comparing Band. An entry placed out of order would make some bands unfindable.
        /// Bands 15 to 18 and 20 are absent, so GetBand throws ArgumentException for them. In each
        /// band, N_upper - N_lower must be equal for uplink and downlink, since SrcToDestChannel
        /// maps general channels by position. For Band 1 both widths are 276.
        /// </summary>
        static BandInfo_t[] g_bands = new BandInfo_t[]
        {
            // Band 1
            new BandInfo_t()
            {
                // Band 1 uses zero offsets and has no additional channels. Uplink 9612 gives
                // 1922.4e6 and downlink 10562 gives 2112.4e6, so the separation is 190e6. Downlink
                // 10700 sits 138 above 10562 and maps to uplink 9612 + 138 = 9750.
                Band = 1,
                // Band 1, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 1922.4e6,
                        N_lower = 9612,
                        N_upper = 9888,
                    },
                    Add = null,
                },
                // Band 1, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 2112.4e6,
                        N_lower = 10562,
                        N_upper = 10838,
                    },
                    Add = null,
                }
            },

            // Band 2
            new BandInfo_t()
            {
                Band = 2,
                // Band 2, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 1852.4e6,
                        N_lower = 9262,
                        N_upper = 9538,
                    },
                    Add = g_b2Add.Ul,
                },
                // Band 2, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 1932.4e6,
                        N_lower = 9662,
                        N_upper = 9938,
                    },
                    Add = g_b2Add.Dl,
                },
            },

            // Band 3
            new BandInfo_t()
            {
                Band = 3,
                // Band 3, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1525e6,
                        F_low = 1712.4e6,
                        N_lower = 937,
                        N_upper = 1288,
                    },
                    Add = null,
                },
                // Band 3, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1575e6,
                        F_low = 1807.4e6,
                        N_lower = 1162,
                        N_upper = 1513,
                    },
                    Add = null,
                },
            },
  
            // Band 4
            new BandInfo_t()
            {
                Band = 4,
                // Band 4, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1450e6,
                        F_low = 1712.4e6,
                        N_lower = 1312,
                        N_upper = 1513,
                    },
                    Add = g_b4Add.Ul,
                },
                // Band 4, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1805e6,
                        F_low = 2112.4e6,
                        N_lower = 1537,
                        N_upper = 1738,
                    },
                    Add = g_b4Add.Dl,
                },
            },
  
            // Band 5
            new BandInfo_t()
            {
                Band = 5,
                // Band 5, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 826.4e6,
                        N_lower = 4132,
                        N_upper = 4233,
                    },
                    Add = g_b5Add.Ul,
                },
                // Band 5, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 871.4e6,
                        N_lower = 4357,
                        N_upper = 4458,
                    },
                    Add = g_b5Add.Dl,
                },
            },
  
            // Band 6
            new BandInfo_t()
            {
                Band = 6,
                // Band 6, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 832.4e6,
                        N_lower = 4162,
                        N_upper = 4188,
                    },
                    Add = g_b6Add.Ul,
                },
                // Band 6, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 877.4e6,
                        N_lower = 4387,
                        N_upper = 4413,
                    },
                    Add = g_b6Add.Dl,
                },
            },
            
            // Band 7
            new BandInfo_t()
            {
                Band = 7,
                // Band 7, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 2100e6,
                        F_low = 2502.4e6,
                        N_lower = 2012,
                        N_upper = 2338,
                    },
                    Add = g_b7Add.Ul,
                },
                // Band 7, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 2175e6,
                        F_low = 2622.4e6,
                        N_lower = 2237,
                        N_upper = 2563,
                    },
                    Add = g_b7Add.Dl,
                },
            },

            // Band 8
            new BandInfo_t()
            {
                Band = 8,
                // Band 8, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 340e6,
                        F_low = 882.4e6,
                        N_lower = 2712,
                        N_upper = 2863,
                    },
                    Add = null,
                },
                // Band 8, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 340e6,
                        F_low = 927.4e6,
                        N_lower = 2937,
                        N_upper = 3088,
                    },
                    Add = null,
                },
            },

            // Band 9
            new BandInfo_t()
            {
                Band = 9,
                // Band 9, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 1752.4e6,
                        N_lower = 8762,
                        N_upper = 8912,
                    },
                    Add = null,
                },
                // Band 9, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 0,
                        F_low = 1847.4e6,
                        N_lower = 9237,
                        N_upper = 9387,
                    },
                    Add = null,
                },
            },

            // Band 10
            new BandInfo_t()
            {
                Band = 10,
                // Band 10, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1135e6,
                        F_low = 1712.4e6,
                        N_lower = 2887,
                        N_upper = 3163,
                    },
                    Add = g_b10Add.Ul,
                },
                // Band 10, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1490e6,
                        F_low = 2112.4e6,
                        N_lower = 3112,
                        N_upper = 3388,
                    },
                    Add = g_b10Add.Dl,
                },
            },

            // Band 11
            new BandInfo_t()
            {
                Band = 11,
                // Band 11, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 733e6,
                        F_low = 1430.4e6,
                        N_lower = 3487,
                        N_upper = 3562,
                    },
                    Add = null,
                },
                // Band 11, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 736e6,
                        F_low = 1478.4e6,
                        N_lower = 3712,
                        N_upper = 3787,
                    },
                    Add = null,
                },
            },

            // Band 12
            new BandInfo_t()
            {
                Band = 12,
                // Band 12, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = -22e6,
                        F_low = 700.4e6,
                        N_lower = 3612,
                        N_upper = 3678,
                    },
                    Add = g_b12Add.Ul,
                },
                // Band 12, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = -37e6,
                        F_low = 730.4e6,
                        N_lower = 3837,
                        N_upper = 3903,
                    },
                    Add = g_b12Add.Dl,
                },
            },

            // Band 13
            new BandInfo_t()
            {
                Band = 13,
                // Band 13, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 21e6,
                        F_low = 779.4e6,
                        N_lower = 3792,
                        N_upper = 3818,
                    },
                    Add = g_b13Add.Ul,
                },
                // Band 13, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = -55e6,
                        F_low = 748.4e6,
                        N_lower = 4017,
                        N_upper = 4043,
                    },
                    Add = g_b13Add.Dl,
                },
            },

            // Band 14
            new BandInfo_t()
            {
                Band = 14,
                // Band 14, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 12e6,
                        F_low = 790.4e6,
                        N_lower = 3892,
                        N_upper = 3918,
                    },
                    Add = g_b14Add.Ul,
                },
                // Band 14, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = -63e6,
                        F_low = 760.4e6,
                        N_lower = 4117,
                        N_upper = 4143,
                    },
                    Add = g_b14Add.Dl,
                },
            },

            // Band 19
            new BandInfo_t()
            {
                Band = 19,
                // Band 19, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 770e6,
                        F_low = 832.4e6,
                        N_lower = 312,
                        N_upper = 363,
                    },
                    Add = g_b19Add.Ul,
                },
                // Band 19, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 735e6,
                        F_low = 877.4e6,
                        N_lower = 712,
                        N_upper = 763,
                    },
                    Add = g_b19Add.Dl,
                },
            },

            // Band 21
            new BandInfo_t()
            {
                Band = 21,
                // Band 21, uplink channels
                Uplink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1358e6,
                        F_low = 1450.4e6,
                        N_lower = 462,
                        N_upper = 512,
                    },
                    Add = null,
                },
                // Band 21, downlink channels
                Downlink = new ChannelInfo_t()
                {
                    Gen = new ChannelInfoGeneral_t()
                    {
                        F_offset = 1326e6,
                        F_low = 1498.4e6,
                        N_lower = 862,
                        N_upper = 912,
                    },
                    Add = null,
                },
            },

        };
    }
}
