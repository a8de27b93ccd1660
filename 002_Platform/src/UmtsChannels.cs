/*
 * Converts between channel numbers and frequencies for a band, in both directions and between
 * uplink and downlink, using the tables in g_bands. Each public method first fetches the band with
 * GetBand. It then validates the input with CheckChannel or CheckFrequency, which report through
 * add_idx either -1 for a general channel or the index of an additional one. That add_idx is
 * passed on to ChannelToFrequency, FrequencyToChannel or SrcToDestChannel, so the other side is
 * read from the same kind of table. Unknown bands and bad frequencies throw ArgumentException,
 * while bad channels throw ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Platform
{
    public static partial class UmtsChannels
    {
        public static DlUlValues_t DownlinkChannelToValues(int band, int dl_channel)
        {
            var bi = GetBand(band);
            return DownlinkChannelToValues(bi, dl_channel);
        }

        public static DlUlValues_t DownlinkFrequencyToValues(int band, double dl_frequency)
        {
            var bi = GetBand(band);
            var r = new DlUlValues_t();
            r.DownlinkFrequency = dl_frequency;

            int add_idx;
            CheckFrequency(bi.Downlink, dl_frequency, out add_idx);
            r.DownlinkChannel = FrequencyToChannel(bi.Downlink, add_idx, dl_frequency);
            // Reuses the downlink add_idx for the uplink side. Band 2 at 1932.5e6 gives downlink
            // 412, then uplink 12 and 1852.5e6.
            r.UplinkChannel = SrcToDestChannel(bi.Uplink, bi.Downlink, add_idx, r.DownlinkChannel);
            r.UplinkFrequency = ChannelToFrequency(bi.Uplink, add_idx, r.UplinkChannel);

            return r;
        }

        public static int DownlinkChannelToUplinkChannel(int band, int dl_channel)
        {
            var bi = GetBand(band);
            int add_idx;
            // Validation must come first because it sets add_idx. SrcToDestChannel does only
            // arithmetic or indexing and checks nothing itself.
            CheckChannel(bi.Downlink, dl_channel, out add_idx);
            return SrcToDestChannel(bi.Uplink, bi.Downlink, add_idx, dl_channel);
        }

        public static double DownlinkChannelToFrequency(int band, int dl_channel)
        {
            var bi = GetBand(band);
            return CheckedChannelToFrequency(bi.Downlink, dl_channel);
        }

        public static double DownlinkFrequencyToUplinkFrequency(int band, double dl_frequency)
        {
            var bi = GetBand(band);
            int add_idx;
            CheckFrequency(bi.Downlink, dl_frequency, out add_idx);
            // Subtracts the general-range separation for general and additional frequencies alike,
            // and only the downlink input is validated. Band 1 at 2112.4e6 gives 1922.4e6. Band
            // 13's separation is -31e6, so its result is higher than the input.
            var uplink_frequency = dl_frequency - DownlinkUplinkFrequencyDifference(band);

            return uplink_frequency;
        }

        public static int DownlinkFrequencyToChannel(int band, double dl_frequency)
        {
            var bi = GetBand(band);
            return CheckedFrequencyToChannel(bi.Downlink, dl_frequency);
        }

        public static bool IsDownlinkChannelGeneral(int band, int dl_channel)
        {
            var bi = GetBand(band);
            var gen = bi.Downlink.Gen;
            // Plain inclusive range test that never throws for a bad channel. GetBand still throws
            // for an unknown band.
            var r = gen.N_lower <= dl_channel && dl_channel <= gen.N_upper;
            return r;
        }

        public static bool IsDownlinkChannelAdditional(int band, int dl_channel)
        {
            var bi = GetBand(band);
            // False when the band has no additional list or the channel is not in it.
            var r = ChannelAdditionalIndex(bi.Downlink.Add, dl_channel) >= 0;
            return r;
        }

        public static DlUlValues_t UplinkChannelToValues(int band, int ul_channel)
        {
            var bi = GetBand(band);
            return UplinkChannelToValues(bi, ul_channel);
        }

        public static DlUlValues_t UplinkFrequencyToValues(int band, double ul_frequency)
        {
            var bi = GetBand(band);
            var r = new DlUlValues_t();
            r.UplinkFrequency = ul_frequency;

            int add_idx;
            CheckFrequency(bi.Uplink, ul_frequency, out add_idx);
            r.UplinkChannel = FrequencyToChannel(bi.Uplink, add_idx, ul_frequency);
            r.DownlinkChannel = SrcToDestChannel(bi.Downlink, bi.Uplink, add_idx, r.UplinkChannel);
            r.DownlinkFrequency = ChannelToFrequency(bi.Downlink, add_idx, r.DownlinkChannel);

            return r;
        }

        public static int UplinkChannelToDownlinkChannel(int band, int ul_channel)
        {
            var bi = GetBand(band);
            int add_idx;
            CheckChannel(bi.Uplink, ul_channel, out add_idx);
            return SrcToDestChannel(bi.Downlink, bi.Uplink, add_idx, ul_channel);
        }

        public static double UplinkChannelToDownlinkFrequency(int band, int ul_channel)
        {
            // Validates twice: first as an uplink channel, then again as the mapped downlink
            // channel inside DownlinkChannelToFrequency.
            var dl_chan = UplinkChannelToDownlinkChannel(band, ul_channel);
            return DownlinkChannelToFrequency(band, dl_chan);
        }

        public static IEnumerable<double> UplinkChannelsToDownlinkFrequencies(int band, IEnumerable<int> ul_channels)
        {
            // Count() enumerates ul_channels once to size the list, and the loop enumerates it
            // again. The first invalid channel throws, so no partial list comes back.
            var r = new List<double>(ul_channels.Count());
            foreach (var chan in ul_channels)
                r.Add(UplinkChannelToDownlinkFrequency(band, chan));
            return r;
        }

        public static IEnumerable<double> UplinkChannelsToUplinkFrequencies(int band, IEnumerable<int> ul_channels)
        {
            var r = new List<double>(ul_channels.Count());
            foreach (var chan in ul_channels)
                r.Add(UplinkChannelToFrequency(band, chan));
            return r;
        }

        public static void UplinkChannelsToFrequencies(int band,
            IEnumerable<int> ul_channels,
            out List<double> dl_frequencies, out List<double> ul_frequencies)
        {
            int count = ul_channels.Count();
            ul_frequencies = new List<double>(count);
            dl_frequencies = new List<double>(count);

            // Both lists grow in step, so element i of each belongs to element i of ul_channels.
            foreach (var chan in ul_channels)
            {
                ul_frequencies.Add(UplinkChannelToFrequency(band, chan));
                dl_frequencies.Add(UplinkChannelToDownlinkFrequency(band, chan));
            }
        }

        public static double UplinkChannelToFrequency(int band, int ul_channel)
        {
            var bi = GetBand(band);
            return CheckedChannelToFrequency(bi.Uplink, ul_channel);
        }

        public static double UplinkFrequencyToDownlinkFrequency(int band, double ul_frequency)
        {
            var bi = GetBand(band);
            int add_idx;
            CheckFrequency(bi.Uplink, ul_frequency, out add_idx);
            var downlink_frequency = ul_frequency + DownlinkUplinkFrequencyDifference(band);
            return downlink_frequency;
        }

        public static int UplinkFrequencyToChannel(int band, double ul_frequency)
        {
            var bi = GetBand(band);
            return CheckedFrequencyToChannel(bi.Uplink, ul_frequency);
        }

        public static bool IsUplinkChannelGeneral(int band, int ul_channel)
        {
            var bi = GetBand(band);
            var gen = bi.Uplink.Gen;
            var r = gen.N_lower <= ul_channel && ul_channel <= gen.N_upper;
            return r;
        }

        public static bool IsUplinkChannelAdditional(int band, int ul_channel)
        {
            var bi = GetBand(band);
            var r = ChannelAdditionalIndex(bi.Uplink.Add, ul_channel) >= 0;
            return r;
        }

        public static bool HasAdditionalChannels(int band)
        {
            var bi = GetBand(band);
            // Checks only the downlink side. In g_bands every band has either both Add lists or
            // neither.
            var r = bi.Downlink.Add != null;
            return r;
        }

        public static double DownlinkUplinkFrequencyDifference(int band)
        {
            var bi = GetBand(band);
            // Difference of the general lowest frequencies, for example Band 1: 2112.4e6 -
            // 1922.4e6 = 190e6. It is negative for Bands 13 and 14.
            var r = bi.Downlink.Gen.F_low - bi.Uplink.Gen.F_low;
            return r;
        }

        public static void BandLowHighChannels(int band,
            out int dl_low_chan,
            out int dl_high_chan,
            out int ul_low_chan,
            out int ul_high_chan)
        {
            var bi = GetBand(band);
            dl_low_chan = bi.Downlink.Gen.N_lower;
            dl_high_chan = bi.Downlink.Gen.N_upper;
            ul_low_chan = bi.Uplink.Gen.N_lower;
            ul_high_chan = bi.Uplink.Gen.N_upper;
        }

        public static void BandLowHighFrequencies(int band,
            out double dl_low_freq,
            out double dl_high_freq,
            out double ul_low_freq,
            out double ul_high_freq)
        {
            var bi = GetBand(band);
            dl_low_freq = bi.Downlink.Gen.F_low;
            // Passing -1 forces the general offset, so these limits cover only the general range.
            // Band 1 downlink top is 10838 * 200000 = 2167.6e6.
            dl_high_freq = ChannelToFrequency(bi.Downlink, -1, bi.Downlink.Gen.N_upper);
            ul_low_freq = bi.Uplink.Gen.F_low;
            ul_high_freq = ChannelToFrequency(bi.Uplink, -1, bi.Uplink.Gen.N_upper);
        }

        /// <summary>
        /// Binary search over g_bands by Band that returns the index or -1. For band 19 it probes
        /// index 7 (Band 8), then 11 (Band 12), then 13 (Band 14), and finds it at index 14.
        /// </summary>
        static int BinarySearchBand(int band)
        {
            int i = 0;
            int j = g_bands.Length - 1;
            while (i <= j)
            {
                int k = (i + j) / 2;
                if (band > g_bands[k].Band)
                    i = k + 1;
                else if (band < g_bands[k].Band)
                    j = k - 1;
                else
                    return k;
            }
            return -1;
        }

        static BandInfo_t GetBand(int band)
        {
            // Searches only when the band changes. An unknown band is cached with index -1, so
            // repeating it throws again without another search.
            if (band != m_cachedBand)
                m_cachedIndex = BinarySearchBand(band);
            m_cachedBand = band;
            if (m_cachedIndex == -1)
                throw new ArgumentException(string.Format("Invalid band ({0})", band));
            var bi = g_bands[m_cachedIndex];
            return bi;
        }

        static DlUlValues_t DownlinkChannelToValues(BandInfo_t bi, int dl_channel)
        {
            var r = new DlUlValues_t();
            r.DownlinkChannel = dl_channel;

            int add_idx;
            // Validates the downlink channel and yields add_idx, which then selects general or
            // additional offsets for both frequencies.
            r.UplinkChannel = CheckedSrcToDestChannel(bi.Uplink, bi.Downlink, dl_channel, out add_idx);
            r.DownlinkFrequency = ChannelToFrequency(bi.Downlink, add_idx, dl_channel);
            r.UplinkFrequency = ChannelToFrequency(bi.Uplink, add_idx, r.UplinkChannel);

            return r;
        }

        static DlUlValues_t UplinkChannelToValues(BandInfo_t bi, int ul_channel)
        {
            var r = new DlUlValues_t();
            r.UplinkChannel = ul_channel;

            int add_idx;
            r.DownlinkChannel = CheckedSrcToDestChannel(bi.Downlink, bi.Uplink, ul_channel, out add_idx);
            r.UplinkFrequency = ChannelToFrequency(bi.Uplink, add_idx, ul_channel);
            r.DownlinkFrequency = ChannelToFrequency(bi.Downlink, add_idx, r.DownlinkChannel);

            return r;
        }

        static int CheckedSrcToDestChannel(ChannelInfo_t dest, ChannelInfo_t src, int src_chan, out int add_idx)
        {
            CheckChannel(src, src_chan, out add_idx);
            return SrcToDestChannel(dest, src, add_idx, src_chan);
        }

        static int SrcToDestChannel(ChannelInfo_t dest, ChannelInfo_t src, int add_idx, int src_chan)
        {
            int dest_chan;
            if (add_idx < 0)
            {
                // General channels map by position above N_lower, which needs equal widths on both
                // sides. In Band 1, downlink 10700 is 138 above 10562, giving uplink 9750.
                var locn = src_chan - src.Gen.N_lower;
                dest_chan = dest.Gen.N_lower + locn;
            }
            else
                dest_chan = dest.Add.N[add_idx];
            return dest_chan;
        }

        static double CheckedChannelToFrequency(ChannelInfo_t ci, int channel)
        {
            int add_idx;
            CheckChannel(ci, channel, out add_idx);
            return ChannelToFrequency(ci, add_idx, channel);
        }

        static int ChannelAdditionalIndex(ChannelInfoAdditional_t add, int channel)
        {
            if (add == null)
                return -1;
            int add_idx = 0;
            foreach (var n in add.N)
            {
                if (n == channel)
                    return add_idx;
                // The -1 entry ends the scan, so entries after it are never matched.
                if (n == -1)
                    return -1;
                ++add_idx;
            }
            return -1;
        }

        static void CheckChannel(ChannelInfo_t ci, int channel, out int add_idx)
        {
            // The general range is tested first, so a channel in both tables is treated as
            // general.
            if (ci.Gen.N_lower <= channel && channel <= ci.Gen.N_upper)
            {
                add_idx = -1;
                return;
            }
            add_idx = ChannelAdditionalIndex(ci.Add, channel);
            if (add_idx >= 0)
                return;
            throw new ArgumentOutOfRangeException(string.Format("Invalid channel ({0})", channel));
        }

        static double ChannelToFrequency(ChannelInfo_t ci, int add_idx, int channel)
        {
            var offset = add_idx < 0 ? ci.Gen.F_offset : ci.Add.F_offset;
            // The channel number is used as given, and add_idx only chooses the offset. Band 3
            // uplink 937 gives 937 * 200000 + 1525e6 = 1712.4e6.
            var frequency = channel * 200000.0 + offset;
            return frequency;
        }

        static int CheckedFrequencyToChannel(ChannelInfo_t ci, double frequency)
        {
            int add_idx;
            CheckFrequency(ci, frequency, out add_idx);
            return FrequencyToChannel(ci, add_idx, frequency);
        }

        static int CheckFrequencyAdditional(ChannelInfoAdditional_t add, double frequency)
        {
            if (add == null)
                return -1;
            int add_idx = 0;
            foreach (var n in add.N)
            {
                // Rebuilds each listed channel's frequency and compares it within 1e-4 rather than
                // testing exact equality.
                var af = n * 200000.0 + add.F_offset;
                if (Math.Abs(af - frequency) < 1e-4)
                    return add_idx;
                if (n == -1)
                    return -1;
                ++add_idx;
            }
            return -1;
        }

        static void CheckFrequency(ChannelInfo_t ci, double frequency, out int add_idx)
        {
            // Frequency of N_upper, provided F_low matches N_lower. For Band 1 uplink: 1922.4e6 +
            // 200000 * 276 = 1977.6e6.
            var limit = ci.Gen.F_low + 200000.0 * (ci.Gen.N_upper - ci.Gen.N_lower);
            if (ci.Gen.F_low <= frequency && frequency <= limit)
            {
                // Tests the absolute frequency against the 200 kHz grid, which works because every
                // general F_offset is a multiple of 200000. Band 2's 1852.5e6 lies inside the
                // general range but leaves a 100 kHz remainder, so it falls through to the
                // additional lookup.
                var rem = Math.IEEERemainder(frequency, 200000);
                if (Math.Abs(rem) < 1e-4)
                {
                    add_idx = -1; // general channel
                    return;
                }
            }
            add_idx = CheckFrequencyAdditional(ci.Add, frequency);
            if (add_idx >= 0)
            {
                // An additional match must also lie on the 100 kHz grid.
                var rem100 = Math.IEEERemainder(frequency, 100000);
                if (Math.Abs(rem100) > 1e-5)
                    throw new ArgumentException(string.Format("Additional frequency not a multiple of 100kHz ({0})", frequency));
                return;
            }
            throw new ArgumentException(string.Format("Invalid frequency ({0})", frequency));
        }

        static int FrequencyToChannel(ChannelInfo_t ci, int add_idx, double frequency)
        {
            var offset = add_idx < 0 ? ci.Gen.F_offset : ci.Add.F_offset;
            var locn = frequency - offset;
            // Multiplying by 5e-6 divides by 200000. The added 0.1 keeps a value such as 9611.9999
            // from truncating to 9611. Band 2 additional uplink 1852.5e6 - 1850.1e6 = 2.4e6 gives
            // channel 12.
            var n = (int)(0.1 + locn * 5e-6);
            return n;
        }
    }
}
