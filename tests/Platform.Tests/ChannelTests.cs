/*
 * Checks the GSM, UMTS and LTE channel helpers against tables of channel and frequency pairs. Each
 * theory row converts a channel to frequencies, then runs the inverse conversions and expects the
 * starting numbers back. The fact tests probe one step outside each range. Expected values are
 * written in MHz and scaled by 1e6 because the helpers work in Hz.
 */
using System;
using Xunit;

namespace Platform.Tests
{
    // Expected values from 3GPP TS 45.005 (GSM), 25.101 (UMTS) and 36.101 (LTE); frequencies in MHz.
    public class ChannelTests
    {
        /// <summary>
        /// Row 975 maps below channel 1 (880.2 against 890.2 MHz), so band 900 does not rise in
        /// channel order. Uplink and downlink differ by 45 MHz in the 900 and 850 rows, by 95 MHz
        /// in 1800 and by 80 MHz in 1900.
        /// </summary>
        [Theory]
        [InlineData(900, 1, 890.2, 935.2)]
        [InlineData(900, 975, 880.2, 925.2)]   // E-GSM extension below channel 0
        [InlineData(850, 128, 824.2, 869.2)]
        [InlineData(1800, 885, 1784.8, 1879.8)]
        [InlineData(1900, 512, 1850.2, 1930.2)]
        public void Gsm_ChannelToFrequencies(int band, int arfcn, double ul, double dl)
        {
            // The third argument rounds both sides to 3 decimals before comparing, so 890.2 MHz is
            // checked as 890200000.000 Hz.
            Assert.Equal(ul * 1e6, GsmChannels.ChannelToMobileStationFrequency(band, arfcn), 3);
            Assert.Equal(dl * 1e6, GsmChannels.ChannelToBaseStationFrequency(band, arfcn), 3);
            // ChannelToFrequencies must agree with the two single-direction methods for the same
            // band and channel.
            var both = GsmChannels.ChannelToFrequencies(band, arfcn);
            Assert.Equal(ul * 1e6, both.MobileStationFrequency, 3);
            Assert.Equal(dl * 1e6, both.BaseStationFrequency, 3);
        }

        [Fact]
        public void Gsm_RejectsChannelsAndBandsOutsideTheTables()
        {
            // 125 is one past the top channel 124, and 974 is one below the bottom channel 975, as
            // BandLowHighChannels reports further down.
            Assert.Throws<Exception>(() => GsmChannels.ChannelToMobileStationFrequency(900, 125));
            Assert.Throws<Exception>(() => GsmChannels.ChannelToMobileStationFrequency(900, 974));
            Assert.Throws<Exception>(() => GsmChannels.ChannelToMobileStationFrequency(1800, 511));
            // An unknown band is remembered; it must still throw, and a good band must still work after it.
            Assert.Throws<Exception>(() => GsmChannels.ChannelToMobileStationFrequency(901, 1));
            Assert.Throws<Exception>(() => GsmChannels.ChannelToBaseStationFrequency(901, 1));
            // Band 900 must still convert after the failed band 901 calls.
            Assert.Equal(890.2e6, GsmChannels.ChannelToMobileStationFrequency(900, 1), 3);
            GsmChannels.BandLowHighChannels(900, out int lo, out int hi);
            // The low end 975 is above the high end 124, so a plain lo <= ch <= hi test would
            // refuse every band 900 channel.
            Assert.Equal((975, 124), (lo, hi));
        }

        /// <summary>
        /// In the band 1 rows the frequency is 0.2 MHz times the channel number (10562 × 0.2 =
        /// 2112.4, 9612 × 0.2 = 1922.4). The band 3 and 4 rows do not follow that product.
        /// </summary>
        [Theory]
        [InlineData(1, 10562, 2112.4, 9612, 1922.4)]
        [InlineData(1, 10838, 2167.6, 9888, 1977.6)]
        [InlineData(3, 1162, 1807.4, 937, 1712.4)]
        [InlineData(4, 1912, 2117.5, 1687, 1717.5)]   // additional channels pair by list position
        public void Umts_DownlinkChannelToValuesAndBack(int band, int dlCh, double dl, int ulCh, double ul)
        {
            var v = UmtsChannels.DownlinkChannelToValues(band, dlCh);
            // Frequencies are rounded to 3 decimals before the tuple comparison, because tuple
            // equality is exact.
            Assert.Equal((ulCh, dl * 1e6, ul * 1e6), (v.UplinkChannel, Math.Round(v.DownlinkFrequency, 3), Math.Round(v.UplinkFrequency, 3)));
            Assert.Equal(dl * 1e6, UmtsChannels.DownlinkChannelToFrequency(band, dlCh), 3);
            // The inverse conversions must land on the exact starting channels, including the
            // uplink-to-downlink pairing.
            Assert.Equal(dlCh, UmtsChannels.DownlinkFrequencyToChannel(band, dl * 1e6));
            Assert.Equal(ulCh, UmtsChannels.UplinkFrequencyToChannel(band, ul * 1e6));
            Assert.Equal(dlCh, UmtsChannels.UplinkChannelToDownlinkChannel(band, ulCh));
            var back = UmtsChannels.UplinkFrequencyToValues(band, ul * 1e6);
            Assert.Equal((dlCh, dl * 1e6), (back.DownlinkChannel, Math.Round(back.DownlinkFrequency, 3)));
        }

        [Fact]
        public void Umts_RejectsBadBandChannelAndFrequency()
        {
            // An unknown band gives ArgumentException, and a bad channel in a known band gives
            // ArgumentOutOfRangeException. Assert.Throws wants the exact type, so the two cases
            // stay apart.
            Assert.Throws<ArgumentException>(() => UmtsChannels.DownlinkChannelToFrequency(15, 10562));
            // 10561 and 10839 are one outside the band 1 range of 10562 to 10838.
            Assert.Throws<ArgumentOutOfRangeException>(() => UmtsChannels.DownlinkChannelToFrequency(1, 10561));
            Assert.Throws<ArgumentOutOfRangeException>(() => UmtsChannels.DownlinkChannelToFrequency(1, 10839));
            Assert.Throws<ArgumentOutOfRangeException>(() => UmtsChannels.DownlinkChannelToFrequency(2, 413));
            // 2112.5 MHz lies between channels (2112.5 / 0.2 = 10562.5), and 2167.8 MHz is channel
            // 10839, one past the top. Both are refused.
            Assert.Throws<ArgumentException>(() => UmtsChannels.DownlinkFrequencyToChannel(1, 2112.5e6));
            Assert.Throws<ArgumentException>(() => UmtsChannels.DownlinkFrequencyToChannel(1, 2167.8e6));
            Assert.True(UmtsChannels.IsDownlinkChannelAdditional(2, 412));
            Assert.False(UmtsChannels.IsDownlinkChannelAdditional(2, 9662));
        }

        [Fact]
        public void Umts_GeneralChannelRangeHoldsBothEnds()
        {
            // Both ends count as general in each direction, so the range is inclusive. The check
            // below uses values one past each top end.
            Assert.True(UmtsChannels.IsDownlinkChannelGeneral(1, 10562) && UmtsChannels.IsDownlinkChannelGeneral(1, 10838));
            Assert.True(UmtsChannels.IsUplinkChannelGeneral(1, 9612) && UmtsChannels.IsUplinkChannelGeneral(1, 9888));
            Assert.False(UmtsChannels.IsDownlinkChannelGeneral(1, 10839) || UmtsChannels.IsUplinkChannelGeneral(1, 9889));
        }

        /// <summary>
        /// Every row puts the uplink channel 18000 above the downlink one (599 → 18599, 5230 →
        /// 23230). Band 1 steps 0.1 MHz per channel from 2110.0 MHz at channel 0.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 2110.0, 18000, 1920.0)]
        [InlineData(1, 599, 2169.9, 18599, 1979.9)]
        [InlineData(3, 1575, 1842.5, 19575, 1747.5)]
        [InlineData(13, 5230, 751.0, 23230, 782.0)]   // downlink below uplink
        public void Lte_DownlinkChannelToValuesAndBack(int band, int dlCh, double dl, int ulCh, double ul)
        {
            var v = LteChannels.DownlinkChannelToValues(band, dlCh);
            Assert.Equal((ulCh, dl * 1e6, ul * 1e6), (v.UplinkChannel, Math.Round(v.DownlinkFrequency, 3), Math.Round(v.UplinkFrequency, 3)));
            Assert.Equal(ul * 1e6, LteChannels.UplinkChannelToFrequency(band, ulCh), 3);
            // The difference is downlink minus uplink, so band 13 gives 751 − 782 = −31 MHz with
            // its sign kept.
            Assert.Equal((dl - ul) * 1e6, LteChannels.DownlinkUplinkFrequencyDifference(band), 3);
            Assert.Equal(dlCh, LteChannels.UplinkChannelToDownlinkChannel(band, ulCh));
            Assert.Equal(dlCh, LteChannels.DownlinkFrequencyToChannel(band, dl * 1e6));
            Assert.Equal(ulCh, LteChannels.UplinkFrequencyToChannel(band, ul * 1e6));
            var back = LteChannels.DownlinkFrequencyToValues(band, dl * 1e6);
            Assert.Equal((dlCh, ulCh, ul * 1e6), (back.DownlinkChannel, back.UplinkChannel, Math.Round(back.UplinkFrequency, 3)));
        }

        [Fact]
        public void Lte_RejectsBadBandChannelAndFrequency()
        {
            Assert.Throws<ArgumentException>(() => LteChannels.DownlinkChannelToFrequency(15, 0));
            // 600 is one past band 1's top downlink channel 599, and 17999 is one below its lowest
            // uplink channel 18000.
            Assert.Throws<ArgumentOutOfRangeException>(() => LteChannels.DownlinkChannelToFrequency(1, 600));
            Assert.Throws<ArgumentOutOfRangeException>(() => LteChannels.UplinkChannelToFrequency(1, 17999));
            Assert.Throws<ArgumentOutOfRangeException>(() => LteChannels.DownlinkChannelToFrequency(12, 5009));   // band 12 starts at 5010
            // 2109.8 MHz is below channel 0 at 2110.0, 2180 MHz is above channel 599 at 2169.9,
            // and 2140.05 MHz falls between two 0.1 MHz steps.
            Assert.Throws<ArgumentException>(() => LteChannels.DownlinkFrequencyToChannel(1, 2109.8e6));
            Assert.Throws<ArgumentException>(() => LteChannels.DownlinkFrequencyToChannel(1, 2180e6));
            Assert.Throws<ArgumentException>(() => LteChannels.DownlinkFrequencyToChannel(1, 2140.05e6));
        }
    }
}
