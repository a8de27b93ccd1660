/*
 * Turns WLAN standard and waveform name strings into short standard codes, MCS rates, bandwidths
 * and spectrum-mask spans, and handles the preset command that resets the instruments and this
 * partial class's WLAN state. Small parsers support these steps: underscore-split names, on/off
 * flags, MCS tokens and comma-separated query replies. Array helpers spread per-port values by bit
 * mask and create or pad per-port arrays. The helpers read shared fields such as
 * m_wlanSenseListFullCount, m_11axTemp, the m_wlanSemSpanOffset values and m_senseCenterFreq. The
 * preset handler then works in a fixed order: base preset, error and calibration state,
 * license-dependent WLAN mode, SEQAN mode, alignment, display, and finally default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Interceptor.Framework;
using System.Threading;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Helper Functions

        /// <summary>
        /// Spreads values over the ports set in portMask: each set bit, counted from bit 0, takes
        /// the next value in order, and slots for clear bits are left untouched. For example, mask
        /// 0b0101 with values {a, b} gives subs[0] = a and subs[2] = b. subs must be at least as
        /// long as the highest set bit position plus one. fullCount is the list's count of ports
        /// over all segments (the WLAN list's unless given).
        /// </summary>
        private void GetValuesBasedOnPortMask<T>(ref T[] subs, T[] valArray, int j, int portMask, int? fullCount = null)
        {
            // numOfSegHasPorts, the result of Num1sInMask, is how many values are sliced out of
            // valArray and placed into subs.
            int numOfSegHasPorts = Num1sInMask(portMask);
            // Stays empty if neither branch below takes a slice.
            T[] valsWithThePorts = new T[0];

            // When valArray value is a single value.
            if ((valArray.Length >= 0) && (valArray.Length < (fullCount ?? m_wlanSenseListFullCount)))
            {
                // With enough values, the first numOfSegHasPorts are used. For example, mask
                // 0b0110 with {x, y, z} keeps {x, y}.
                if (valArray.Length >= numOfSegHasPorts)
                {
                    valsWithThePorts = valArray.SubArray(0, numOfSegHasPorts);
                }
                else
                {
                    // With too few values, the first one is repeated subs.Length times, so every
                    // set bit gets valArray[0]. An empty valArray throws IndexOutOfRangeException
                    // here.
                    valsWithThePorts = Enumerable.Repeat(valArray[0], subs.Length).ToArray();
                }
            }
            //When valArray is array value.
            else if (valArray.Length >= portMask)
            {
                // Takes numOfSegHasPorts values starting at j, one for each set bit of the mask.
                valsWithThePorts = valArray.SubArray(j, numOfSegHasPorts);
            }

            // subIndex follows the bit position and so the port slot. arrayIndex counts the values
            // used so far.
            int subIndex = 0;
            int arrayIndex = 0;
            // portMask is a by-value copy, so shifting it does not change the caller's mask. A
            // zero or negative mask skips the loop and leaves subs unchanged.
            while (portMask > 0)
            {
                // Trace for mask 0b1010 with values {p, q}. Bit 0 is clear. Bit 1 gives subs[1] =
                // p. Bit 2 is clear. Bit 3 gives subs[3] = q. The mask then reaches 0 and the loop
                // ends.
                if ((portMask & 1) > 0)
                {
                    subs[subIndex] = valsWithThePorts[arrayIndex];
                    arrayIndex++;
                }
                portMask >>= 1;
                subIndex++;
            }
        }

        /// <summary>
        /// Splits names of the form WIFI_family_field_field on '_'. It sets std to a short code and
        /// rate to a number, and returns false for any unrecognised token. Example:
        /// "WIFI_11N_HT40_MCS7" splits into {WIFI, 11N, HT40, MCS7}, which gives std = "N40" and
        /// rate = 7. Names with fewer tokens than a branch reads throw IndexOutOfRangeException.
        /// std can already be written when false is returned.
        /// </summary>
        private bool WlanEnumNameToStd(string enum_parm, int stream_count, ref string std, ref int rate, ref bool ofdma)
        {
            // Cleared first, so only the 11AX OFDMA branch can leave it true.
            ofdma = false;
            string[] splitStr = enum_parm.Split('_');
            // Only the first token is checked here. Any prefix other than WIFI is rejected before
            // other tokens are read.
            if (splitStr[0] != "WIFI")
            { return false; }
            // bw holds the family token (11A, 11B, 11N, 11AC, 11AX, 11P), not a bandwidth.
            string bw = splitStr[1];
            switch (bw)
            {
                case "11A": //nonHT
                    std = "AG";
                    // The third token must be a plain integer, or Convert.ToInt32 throws
                    // FormatException. Example: "WIFI_11A_54_MBPS" gives rate 54.
                    rate = Convert.ToInt32(splitStr[2]);
                    break;
                case "11B": //nonHT-DSSS
                    std = "BG";
                    // 11B names carry a preamble token first, so the rate is the fourth token.
                    // Example: "WIFI_11B_LONG_11_MBPS" gives 11.
                    rate = Convert.ToInt32(splitStr[3]);
                    break;
                case "11N": //HT
                    switch (splitStr[2])
                    {
                        case "HT20":
                            std = "N20";
                            break;
                        case "HT40":
                            std = "N40";
                            break;
                        default:
                            return false;
                    }
                    // McsNum returns -1 when the token is not an MCS token, and that causes the
                    // false return below, after std has already been set.
                    int nRate = McsNum(splitStr[3]);
                    if (nRate < 0)
                    { return false; }
                    rate = nRate;
                    break;
                case "11AC": //VHT
                    switch (splitStr[2])
                    {
                        case "HT20":
                            // An MCS9 anywhere in the name selects between AC20 and AX80 based on
                            // m_11axTemp. When m_11axTemp is zero the code is AC20, which is the
                            // same as for other HT20 rates.
                            if (enum_parm.Contains("MCS9"))
                            {
                                if (m_11axTemp == 0)
                                {
                                    std = "AC20";
                                }
                                else
                                {
                                    std = "AX80";
                                }
                            }
                            else
                            {
                                std = "AC20";
                            }
                            break;
                        case "HT40":
                            std = "AC40";
                            break;
                        case "HT80":
                            std = "AC80";
                            break;
                        case "HT160":
                            std = "AC160";
                            break;
                        case "HT80P80":
                            // The 80+80 case becomes ACT80 here, while WlanEnumNameToStdListMode
                            // maps the same family to AC160.
                            std = "ACT80";
                            break;
                        default:
                            return false;
                    }
                    int ac_rate = McsNum(splitStr[3]);
                    if (ac_rate < 0)
                    { return false; }
                    rate = ac_rate;
                    break;
                case "11AX": //HE
                    switch (splitStr[2])
                    {
                        case "BW20":
                            std = "AX20";
                            break;
                        case "BW40":
                            std = "AX40";
                            break;
                        case "BW80":
                            std = "AX80";
                            break;
                        case "BW160":
                            std = "AX160";
                            break;
                        case "BW80P80":
                            std = "AXT80";
                            break;
                        default:
                            return false;
                    }
                    // An OFDMA token has no MCS number. It sets the ofdma flag and rate 0 in place
                    // of parsing.
                    if (splitStr[3] == "OFDMA")
                    {
                        ofdma = true;
                        rate = 0;
                    }
                    else
                    {
                        int ax_rate = McsNum(splitStr[3]);
                        if (ax_rate < 0)
                        { return false; }
                        rate = ax_rate;
                    }
                    break;
                case "11P":
                    switch (splitStr[2])
                    {
                        case "BW5":
                            std = "P5";
                            break;
                        case "BW10":
                            std = "JP10";
                            break;
                        case "BW20":
                            // 11P at 20 MHz shares the 11A code AG, so it gets the same span as AG
                            // in WlanStdToSmaskSpan.
                            std = "AG";
                            break;
                        default:
                            return false;
                    }
                    int P_rate = McsNum(splitStr[3]);
                    if (P_rate < 0)
                    { return false; }
                    rate = P_rate;
                    break;
                default:
                    return false;
            }
            // Reached only when the family and all token checks pass, so std and rate are then
            // both set.
            return true;

        }

        /// <summary>
        /// Finds the code by substring match, and the first match wins. "11A_" does not match 11AC
        /// or 11AX names, because C or X follows 11A. The trailing underscore in "11AC_HT80_" keeps
        /// 80P80 names out of the AC80 case. 11AX names have no case here and return false.
        /// </summary>
        private bool WlanEnumNameToStdListMode(string enum_parm, ref string std)
        {
            // Reset first, so the final test can tell a match from no match.
            std = "";
            if (enum_parm.Contains("11A_"))
            {
                std = "AG";
            }
            else if (enum_parm.Contains("11B_"))
            {
                std = "BG";
            }
            else if (enum_parm.Contains("11P_"))
            {
                // An 11P name with none of the listed bandwidths leaves std empty, and the method
                // returns false.
                if (enum_parm.Contains("_BW5"))
                {
                    std = "P5";
                }
                else if (enum_parm.Contains("_BW10"))
                {
                    std = "JP10";
                }
                else if (enum_parm.Contains("_BW20"))
                {
                    std = "AG";
                }
            }
            else if (enum_parm.Contains("11N_HT20"))
            {
                std = "N20";
            }
            else if (enum_parm.Contains("11N_HT40"))
            {
                std = "N40";
            }
            else if (enum_parm.Contains("11AC_HT20"))
            {
                std = "AC20";
            }
            else if (enum_parm.Contains("11AC_HT40"))
            {
                std = "AC40";
            }
            else if (enum_parm.Contains("11AC_HT80_"))
            {
                std = "AC80";
            }
            else if (enum_parm.Contains("11AC_HT80P80"))
            {
                // 80+80 maps to the same code as 160 here, unlike ACT80 in WlanEnumNameToStd.
                std = "AC160";
            }
            else if (enum_parm.Contains("11AC_HT160"))
            {
                std = "AC160";
            }

            if (std != "")
            { return true; }

            return false;
        }


        /// <summary>
        /// Reads a name whose first token is the waveform bandwidth, whose third token is an
        /// ordinal channel position and whose fourth token is the primary channel bandwidth. The
        /// second token is not read. Outputs are written one by one, so wfmBwMHz can be set even
        /// when false is returned. Names with fewer than four tokens throw IndexOutOfRangeException
        /// when tokens 2 or 3 are read.
        /// </summary>
        private bool WlanPrimChanToValues(string enum_parm, ref int wfmBwMHz, ref int primChanBwMHz, ref int chanPosn)
        {
            string[] splitStr = enum_parm.Split('_');

            try
            {
                // This test ignores case, but the switch below does not. "bw20" passes here and
                // then returns false at the default case.
                if (splitStr[0].ToUpper() != "BW20" && splitStr[0].ToUpper() != "BW40" && splitStr[0].ToUpper() != "BW80" && splitStr[0].ToUpper() != "BW160")
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            switch (splitStr[0])
            {
                case "BW20": wfmBwMHz = 20;
                    break;
                case "BW40": wfmBwMHz = 40;
                    break;
                case "BW80": wfmBwMHz = 80;
                    break;
                case "BW160": wfmBwMHz = 160;
                    break;
                default:
                    return false;
            }

            // The ordinal sets chanPosn from 1 to 8. It is not checked against the bandwidth, so
            // "BW20" with "8th" is accepted.
            string channelNumStr = splitStr[2];
            switch (channelNumStr)
            {
                case "1st": chanPosn = 1;
                    break;
                case "2nd": chanPosn = 2;
                    break;
                case "3rd": chanPosn = 3;
                    break;
                case "4th": chanPosn = 4;
                    break;
                case "5th": chanPosn = 5;
                    break;
                case "6th": chanPosn = 6;
                    break;
                case "7th": chanPosn = 7;
                    break;
                case "8th": chanPosn = 8;
                    break;
                default:
                    return false;
            }

            // The primary bandwidth accepts only 20, 40 or 80, and never 160.
            switch (splitStr[3])
            {
                case "20": primChanBwMHz = 20;
                    break;
                case "40": primChanBwMHz = 40;
                    break;
                case "80": primChanBwMHz = 80;
                    break;
                default:
                    return false;
            }


            return true;
        }

        /// <summary>
        /// Returns a span in Hz: a base half-width plus the class offset for that bandwidth in MHz,
        /// doubled. Example: AX80 with m_wlanSemSpanOffset80 = 5 gives (125e6 + 5e6) * 2 = 260e6.
        /// Codes not listed, such as P5, JP10 or N10, get 60e6.
        /// </summary>
        private double WlanStdToSmaskSpan(string std)
        {
            // Every case of the switch writes span, so this starting value is never returned as it
            // is.
            double span = 60e6;

            switch (std)
            {
                // 11b
                case "BG":
                    span = 66e6;        // the full -30dBr values
                    break;
                // 11b/g/a/n/11ac/11ax OFDM
                case "AG":
                case "N20":
                case "AC20":
                case "AX20":
                    // 20 MHz example: with offset 0, (34e6 + 0) * 2 = 68e6.
                    span = (34e6 + m_wlanSemSpanOffset20 * 1e6) * 2;
                    break;
                case "N40":
                case "AC40":
                case "AX40":
                    span = (65e6 + m_wlanSemSpanOffset40 * 1e6) * 2;
                    break;
                // 11ac
                case "ACT80":
                case "AC80":
                case "AXT80":
                case "AX80":
                    span = (125e6 + m_wlanSemSpanOffset80 * 1e6) * 2;
                    break;
                case "AC160":
                case "AX160":
                    span = (250e6 + m_wlanSemSpanOffset160 * 1e6) * 2;
                    break;
                default:
                    span = 60e6;
                    break;
            }
            return span;
        }

        /// <summary>
        /// Parsing trims spaces and ignores case, so " on " and "1" both give true. On any other
        /// text, result is left unchanged and false is returned. A null param throws.
        /// </summary>
        private bool Str2Bool(string param, ref bool result)
        {
            bool returnOk = true;
            switch (param.Trim().ToUpper())
            {
                case "1":
                case "ON":
                    result = true;
                    break;
                case "0":
                case "OFF":
                    result = false;
                    break;
                default:
                    returnOk = false;
                    break;
            }
            return returnOk;
        }

        /// <summary>
        /// Gives the frequency of a point index by counting from 140 MHz below the lower of the
        /// first two sense centre frequencies. Example: centres 2.412e9 and 2.437e9, freq_per_pt
        /// 1e5, index 100 give 2.412e9 - 140e6 + 10e6 = 2.282e9. m_senseCenterFreq must have at
        /// least two entries.
        /// </summary>
        private double IndexToFreq(double freq_per_pt, double index)
        {
            double firstSenseFreq;
            if (m_senseCenterFreq[1] > m_senseCenterFreq[0])
            {
                firstSenseFreq = m_senseCenterFreq[0];
            }
            else
            {
                firstSenseFreq = m_senseCenterFreq[1];
            }
            return firstSenseFreq - 140e6 + index * freq_per_pt;
        }

        private double[] StringArrayToDoubleArray(string[] strs)
        {
            double[] output = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                // InvariantCulture makes '.' the decimal separator whatever the system locale. A
                // token that is not numeric, or is empty, throws FormatException.
                output[i] = Convert.ToDouble(strs[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return output;
        }

        /// <summary>
        /// Returns the number that starts at index 3, or -1 when the token is shorter than four
        /// characters or its fourth character is not a digit. The first three characters are not
        /// checked. Examples: "MCS11" gives 11 and "MCS" gives -1. "MCS1a" passes the check, but
        /// int.Parse then throws FormatException.
        /// </summary>
        private int McsNum(string msc_str)
        {
            int value = -1;
            if ((msc_str.Length < 4) || (msc_str[3] < '0') || (msc_str[3] > '9'))
            {
                return value;
            }
            value = int.Parse(msc_str.Substring(3));
            return value;
        }

        #endregion

        #region Support Functions

        /// <summary>
        /// Sends the query and splits the reply on commas. Every element must be numeric, so an
        /// empty reply throws in StringArrayToDoubleArray.
        /// </summary>
        private double[] WlanReadSettingsDoubleList(InstIo inst, string scpi_query)
        {
            string temp = inst.Query(scpi_query);
            string[] returned = temp.Split(',');
            double[] returnNum = StringArrayToDoubleArray(returned);
            return returnNum;
        }

        /// <summary>
        /// Maps a standard name plus a bandwidth in Hz to a WlanStandard name. Names with no
        /// matching case, or a bandwidth with no case, return "". The 80P80 names and the 11B and
        /// 11A rate names ignore the bandwidth.
        /// </summary>
        private string GetWlanStd(string sourceParamenterStd, double sourceFreqBw)
        {
            string std = "";
            // below are accepted wlan standards
            sourceFreqBw = sourceFreqBw / 1000000; // convert to MHz
            // Convert.ToInt32 rounds to nearest with ties to even. 20e6 gives 20 and 19.6e6 also
            // gives 20, but 22.5e6 gives 22, which has no case.
            int templateBW = Convert.ToInt32(sourceFreqBw);
            switch (sourceParamenterStd)
            {
                case "WIFI_11N":
                    switch (templateBW)
                    {
                        case 5:
                            std = WlanStandard.N5.ToString();
                            break;
                        case 10:
                            std = WlanStandard.N10.ToString();
                            break;
                        case 20:
                            std = WlanStandard.N20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.N40.ToString();
                            break;
                    }
                    break;
                case "WIFI_11AC":
                    switch (templateBW)
                    {
                        case 20:
                            std = WlanStandard.AC20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.AC40.ToString();
                            break;
                        case 80:
                            std = WlanStandard.AC80.ToString();
                            break;
                        case 160:
                            std = WlanStandard.AC160.ToString();
                            break;
                    }
                    break;
                case "WIFI_11AC_80P80":
                    std = WlanStandard.ACT80.ToString();
                    break;
                case "WIFI_11AX":
                    switch (templateBW)
                    {
                        case 20:
                            std = WlanStandard.AX20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.AX40.ToString();
                            break;
                        case 80:
                            std = WlanStandard.AX80.ToString();
                            break;
                        case 160:
                            std = WlanStandard.AX160.ToString();
                            break;
                    }
                    break;
                case "WIFI_11AX_80P80":
                    std = WlanStandard.AXT80.ToString();
                    break;
                case "WIFI_11AX_OFDMA":
                    switch (templateBW)
                    {
                        case 20:
                            std = WlanStandard.AXOFDMA20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.AXOFDMA40.ToString();
                            break;
                        case 80:
                            std = WlanStandard.AXOFDMA80.ToString();
                            break;
                        case 160:
                            std = WlanStandard.AXOFDMA160.ToString();
                            break;
                    }
                    break;
                case "WIFI_11P":
                    switch (templateBW)
                    {
                        case 5:
                            std = WlanStandard.P5.ToString();
                            break;
                        case 10:
                            std = WlanStandard.P10.ToString();
                            break;
                        case 20:
                            std = WlanStandard.P20.ToString();
                            break;
                    }
                    break;
                case "WIFI_11B_LONG_1_MBPS":
                    std = WlanStandard.BL1.ToString();
                    break;
                case "WIFI_11B_LONG_2_MBPS":
                    std = WlanStandard.BL2.ToString();
                    break;
                case "WIFI_11B_LONG_5_5_MBPS":
                    std = WlanStandard.BL5_5.ToString();
                    break;
                case "WIFI_11B_LONG_11_MBPS":
                    std = WlanStandard.BL11.ToString();
                    break;
                case "WIFI_11B_SHORT_2_MBPS":
                    std = WlanStandard.BS2.ToString();
                    break;
                case "WIFI_11B_SHORT_5_5_MBPS":
                    std = WlanStandard.BS5_5.ToString();
                    break;
                case "WIFI_11B_SHORT_11_MBPS":
                    std = WlanStandard.BS11.ToString();
                    break;
                case "WIFI_11A_6_MBPS":
                    std = WlanStandard.A6.ToString();
                    break;
                case "WIFI_11A_9_MBPS":
                    std = WlanStandard.A9.ToString();
                    break;
                case "WIFI_11A_12_MBPS":
                    std = WlanStandard.A12.ToString();
                    break;
                case "WIFI_11A_18_MBPS":
                    std = WlanStandard.A18.ToString();
                    break;
                case "WIFI_11A_24_MBPS":
                    std = WlanStandard.A24.ToString();
                    break;
                case "WIFI_11A_36_MBPS":
                    std = WlanStandard.A36.ToString();
                    break;
                case "WIFI_11A_48_MBPS":
                    std = WlanStandard.A48.ToString();
                    break;
                case "WIFI_11A_54_MBPS":
                    std = WlanStandard.A54.ToString();
                    break;
                // Both spellings of the 54 Mbps name map to A54.
                case "WIFI_11A_54MBPS":
                    std = WlanStandard.A54.ToString();
                    break;
            }
            return std;
        }

        /// <summary>
        /// Same as GetWlanStd for the 11N, 11AC, 11AX and 11P families. Here, though, the 11B and
        /// 11A rate names and CW are returned unchanged and are not turned into WlanStandard names.
        /// So CW gives "CW" here and "" in GetWlanStd.
        /// </summary>
        private string GetWlanStdSource(string sourceParamenterStd, double sourceFreqBw)
        {
            string std = "";

            // below are accepted wlan standards
            sourceFreqBw = sourceFreqBw / 1000000; // convert to MHz
            int templateBW = Convert.ToInt32(sourceFreqBw);
            switch (sourceParamenterStd)
            {
                case "WIFI_11N":
                    switch (templateBW)
                    {
                        case 5:
                            std = WlanStandard.N5.ToString();
                            break;
                        case 10:
                            std = WlanStandard.N10.ToString();
                            break;
                        case 20:
                            std = WlanStandard.N20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.N40.ToString();
                            break;
                    }
                    break;

                case "WIFI_11AC":
                    switch (templateBW)
                    {
                        case 20:
                            std = WlanStandard.AC20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.AC40.ToString();
                            break;
                        case 80:
                            std = WlanStandard.AC80.ToString();
                            break;
                        case 160:
                            std = WlanStandard.AC160.ToString();
                            break;
                    }
                    break;
                case "WIFI_11AC_80P80":
                    std = WlanStandard.ACT80.ToString();
                    break;
                case "WIFI_11AX":
                    switch (templateBW)
                    {
                        case 20:
                            std = WlanStandard.AX20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.AX40.ToString();
                            break;
                        case 80:
                            std = WlanStandard.AX80.ToString();
                            break;
                        case 160:
                            std = WlanStandard.AX160.ToString();
                            break;
                    }
                    break;
                case "WIFI_11AX_80P80":
                    std = WlanStandard.AXT80.ToString();
                    break;
                case "WIFI_11AX_OFDMA":
                    switch (templateBW)
                    {
                        case 20:
                            std = WlanStandard.AXOFDMA20.ToString();
                            break;
                        case 40:
                            std = WlanStandard.AXOFDMA40.ToString();
                            break;
                        case 80:
                            std = WlanStandard.AXOFDMA80.ToString();
                            break;
                        case 160:
                            std = WlanStandard.AXOFDMA160.ToString();
                            break;
                    }
                    break;
                case "WIFI_11P":
                    switch (templateBW)
                    {
                        case 5:
                            std = WlanStandard.P5.ToString();
                            break;
                        case 10:
                            std = WlanStandard.P10.ToString();
                            break;
                        case 20:
                            std = WlanStandard.P20.ToString();
                            break;
                    }
                    break;
                case "WIFI_11B_LONG_1_MBPS":
                    std = "WIFI_11B_LONG_1_MBPS";
                    break;
                case "WIFI_11B_LONG_2_MBPS":
                    std = "WIFI_11B_LONG_2_MBPS";
                    break;
                case "WIFI_11B_LONG_5_5_MBPS":
                    std = "WIFI_11B_LONG_5_5_MBPS";
                    break;
                case "WIFI_11B_LONG_11_MBPS":
                    std = "WIFI_11B_LONG_11_MBPS";
                    break;
                case "WIFI_11B_SHORT_2_MBPS":
                    std = "WIFI_11B_SHORT_2_MBPS";
                    break;
                case "WIFI_11B_SHORT_5_5_MBPS":
                    std = "WIFI_11B_SHORT_5_5_MBPS";
                    break;
                case "WIFI_11B_SHORT_11_MBPS":
                    std = "WIFI_11B_SHORT_11_MBPS";
                    break;
                case "WIFI_11A_6_MBPS":
                    std = "WIFI_11A_6_MBPS";
                    break;
                case "WIFI_11A_9_MBPS":
                    std = "WIFI_11A_9_MBPS";
                    break;
                case "WIFI_11A_12_MBPS":
                    std = "WIFI_11A_12_MBPS";
                    break;
                case "WIFI_11A_18_MBPS":
                    std = "WIFI_11A_18_MBPS";
                    break;
                case "WIFI_11A_24_MBPS":
                    std = "WIFI_11A_24_MBPS";
                    break;
                case "WIFI_11A_36_MBPS":
                    std = "WIFI_11A_36_MBPS";
                    break;
                case "WIFI_11A_48_MBPS":
                    std = "WIFI_11A_48_MBPS";
                    break;
                case "WIFI_11A_54_MBPS":
                    std = "WIFI_11A_54_MBPS";
                    break;
                case "WIFI_11A_54MBPS":
                    std = "WIFI_11A_54MBPS";
                    break;
                case "CW":
                    std = "CW";
                    break;
            }
            return std;
        }


        /// <summary>
        /// Checks only the first source entry (index 0 of m_wlanSourceStd, m_sourceFecTypes and
        /// m_sourceMCS). It logs and returns false for disallowed mixes of standard, coding and
        /// MCS, and returns true for every other mix, including codes that are neither AC nor AX.
        /// </summary>
        private bool CheckWaveformSettingsValid()
        {
            if (m_wlanSourceStd[0].Contains("AC"))
            {
                if (m_sourceFecTypes[0] == "BCC")
                {
                    // For AC codes with BCC, a 20 MHz standard rejects MCS 9 to 11, and the wider
                    // ones reject only MCS 10 and 11.
                    if (m_wlanSourceStd[0].Contains("20"))
                    {
                        if ((m_sourceMCS[0] >= 9) && (m_sourceMCS[0] <= 11))
                        {
                            Output.Log("ERROR", "", "waveform invalid: " + m_wlanSourceStd[0] + "//" + m_sourceFecTypes[0] + "//" + m_sourceMCS[0], "");
                            return false;
                        }
                    }
                    else
                    {
                        if ((m_sourceMCS[0] >= 10) && (m_sourceMCS[0] <= 11))
                        {
                            Output.Log("ERROR", "", "waveform invalid: " + m_wlanSourceStd[0] + "//" + m_sourceFecTypes[0] + "//" + m_sourceMCS[0], "");
                            return false;
                        }
                    }
                }
            }
            else if (m_wlanSourceStd[0].Contains("AX"))
            {
                // For AX codes, BCC coding is rejected unless the code contains "20". AX20 and
                // AXOFDMA20 pass, and AX40, AX80 and AX160 fail.
                if (!m_wlanSourceStd[0].Contains("20") && (m_sourceFecTypes[0] == "BCC"))
                {
                    Output.Log("ERROR", "", "waveform invalid: " + m_wlanSourceStd[0] + "//" + m_sourceFecTypes[0] + "//" + m_sourceMCS[0], "");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The parameter has the same name as the field but is a plain string compared with
        /// WlanStandard names. It maps a code back to the fragment used in waveform names: N and AC
        /// use HT, AX uses HE, and P uses BW. Codes with no match, such as the OFDMA, 11B and 11A
        /// names, give "".
        /// </summary>
        private string WlanSourceMethodToWaveformSubstring(string m_wlanSourceStd)
        {
            string waveformSubstring = "";
            if (m_wlanSourceStd == WlanStandard.N5.ToString())
            {
                waveformSubstring = "11N_HT5_";
            }
            else if (m_wlanSourceStd == WlanStandard.N10.ToString())
            {
                waveformSubstring = "11N_HT10_";
            }
            else if (m_wlanSourceStd == WlanStandard.N20.ToString())
            {
                waveformSubstring = "11N_HT20_";
            }
            else if (m_wlanSourceStd == WlanStandard.N40.ToString())
            {
                waveformSubstring = "11N_HT40_";
            }
            else if (m_wlanSourceStd == WlanStandard.AC20.ToString())
            {
                waveformSubstring = "11AC_HT20_";
            }
            else if (m_wlanSourceStd == WlanStandard.AC40.ToString())
            {
                waveformSubstring = "11AC_HT40_";
            }
            else if (m_wlanSourceStd == WlanStandard.AC80.ToString())
            {
                waveformSubstring = "11AC_HT80_";
            }
            else if (m_wlanSourceStd == WlanStandard.AC160.ToString())
            {
                waveformSubstring = "11AC_HT160_";
            }
            else if (m_wlanSourceStd == WlanStandard.AX20.ToString())
            {
                waveformSubstring = "11AX_HE20_";
            }
            else if (m_wlanSourceStd == WlanStandard.AX40.ToString())
            {
                waveformSubstring = "11AX_HE40_";
            }
            else if (m_wlanSourceStd == WlanStandard.AX80.ToString())
            {
                waveformSubstring = "11AX_HE80_";
            }
            else if (m_wlanSourceStd == WlanStandard.AX160.ToString())
            {
                waveformSubstring = "11AX_HE160_";
            }
            else if (m_wlanSourceStd == WlanStandard.P5.ToString())
            {
                waveformSubstring = "11P_BW5_";
            }
            else if (m_wlanSourceStd == WlanStandard.P10.ToString())
            {
                waveformSubstring = "11P_BW10_";
            }
            else if (m_wlanSourceStd == WlanStandard.P20.ToString())
            {
                waveformSubstring = "11P_BW20_";
            }
            else if (m_wlanSourceStd == WlanStandard.ACT80.ToString())
            {
                waveformSubstring = "11AC_HT80P80_";
            }
            else if (m_wlanSourceStd == WlanStandard.AXT80.ToString())
            {
                waveformSubstring = "11AX_HE80P80_";
            }
            return waveformSubstring;
        }

        private void InitializeDouble(ref double[] values, int maxPort, double initValue)
        {
            // Replaces the caller's array through ref with a new one of maxPort elements set to
            // initValue. Any old array is dropped, not resized. maxPort 0 gives an empty array,
            // and a negative maxPort throws OverflowException.
            values = new double[maxPort];
            for (int i = 0; i < maxPort; i++)
            { values[i] = initValue; }
        }

        private void InitializeInt(ref int[] values, int maxPort, int initValue)
        {
            // Same replace-and-fill behaviour as InitializeDouble, for int arrays.
            values = new int[maxPort];
            for (int i = 0; i < maxPort; i++)
            { values[i] = initValue; }
        }

        private void InitializeBoolean(ref bool[] values, int maxPort, bool initValue)
        {
            // Same replace-and-fill behaviour as InitializeDouble, for bool arrays.
            values = new bool[maxPort];
            for (int i = 0; i < maxPort; i++)
            { values[i] = initValue; }
        }

        private void InitializeString(ref string[] values, int maxPort, string initValue)
        {
            // Every slot gets the same string reference, initValue.
            values = new string[maxPort];
            for (int i = 0; i < maxPort; i++)
            { values[i] = initValue; }
        }
        /// <summary>
        /// Builds a new array of totalLength: it keeps existing entries and pads the rest with
        /// initValue. Example: {1, 2} with totalLength 4 and initValue 0 gives {1, 2, 0, 0}. A
        /// totalLength below values.Length cuts off the tail. A null values throws.
        /// </summary>
        private void CompleteDoubleArray(ref double[] values, int totalLength, double initValue)
        {
            double[] retValues = new double[totalLength];
            for (int i = 0; i < totalLength; i++)
            {
                if (i < values.Length)
                {
                    retValues[i] = values[i];
                }
                else
                {
                    retValues[i] = initValue;
                }
            }
            values = retValues;
        }
        /// <summary>
        /// Same copy-and-pad behaviour as CompleteDoubleArray, for int arrays.
        /// </summary>
        private void CompleteIntArray(ref int[] values, int totalLength, int initValue)
        {
            int[] retValues = new int[totalLength];
            for (int i = 0; i < totalLength; i++)
            {
                if (i < values.Length)
                {
                    retValues[i] = values[i];
                }
                else
                {
                    retValues[i] = initValue;
                }
            }
            values = retValues;
        }
        /// <summary>
        /// Same copy-and-pad behaviour as CompleteDoubleArray, for bool arrays.
        /// </summary>
        private void CompleteBoolArray(ref bool[] values, int totalLength, bool initValue)
        {
            bool[] retValues = new bool[totalLength];
            for (int i = 0; i < totalLength; i++)
            {
                if (i < values.Length)
                {
                    retValues[i] = values[i];
                }
                else
                {
                    retValues[i] = initValue;
                }
            }
            values = retValues;
        }
        #endregion

        /// <summary>
        /// Runs when the intercepted preset command arrives. It runs the base preset and clears
        /// errors and calibration state on the configured instruments. It then enters WLAN mode if
        /// licensed, or records an error if not. On non-PXA models it then switches to SEQAN mode,
        /// runs alignment if required, and resets the local fields to their defaults.
        /// </summary>
        [Intercept("QCOM:WLAN:SYSTem:PRESet")]
        public void WlanSystemPreset()
        {
            // base class
            this.SystemPreset();

            // 11ac
            this.bTrigArmedOnLastCommand = false;

            // Errors are cleared before the license check, so the -300 error below is the only one
            // left after an unlicensed preset.
            m_wlanScpiErrors.Clear();
            // A device clear and *CLS come before the calibration commands, so those commands
            // start with the instrument error queue empty.
            m_exmInsts.DeviceClearConfigured();
            m_exmInsts.WriteConfigured("*CLS");
            m_exmInsts.WriteConfigured("CAL:AUTO:ALERT NONE");
            m_exmInsts.WriteConfigured("CAL:AUTO OFF");
            if (m_wlanIsLicensed)
            {
                // Remote-sync handling applies only to models other than PXA.
                if (m_model != RaldaVio.InstrumentModel.PXA)
                {
                    #region Configure remote sync
                    // A non-zero reply means a sync connection is up. It is stopped before the
                    // analyzer entries are deleted.
                    if (m_exmInsts.MasterInst.QueryInt("SOUR:SYNC:CONN?") != 0)
                    {
                        m_exmInsts.MasterInst.Write("SOUR:SYNC:STOP");
                    }
                    m_exmInsts.MasterInst.Write("SYST:COMM:ANAL:DEL:ALL");
                    m_exmInsts.MasterInst.Query("SYST:COMM:ANAL:REL:WCOM?");
                    Thread.Sleep(m_AnaylzerRemotesyncDelayMs); //Wait for the transaction with the running app to complete
                    #endregion
                }
                #region Enter WLAN mode
                // *RST after selecting WLAN resets that mode's settings, and *CLS then clears any
                // status the reset left.
                m_exmInsts.WriteConfigured("INST:SEL WLAN");
                m_exmInsts.WriteConfigured("*RST");
                m_exmInsts.WriteConfigured("*CLS");
                #endregion
            }
            else
            {
                //WLAN not licensed, need to flag an error for errors checking
                m_wlanScpiErrors.PushError(-300, "QCOM:WLAN:SYSTem:PRESet - WLAN not licensed");
            }

            // Enter SEQAN mode after having WLAN license checked
            if (m_model != RaldaVio.InstrumentModel.PXA)
            {
                // On non-PXA models this always runs, licensed or not. SEQAN is therefore the mode
                // left selected after the WLAN steps above.
                m_exmInsts.WriteConfigured("INST:SEL SEQAN");
                m_exmInsts.WriteConfigured("*RST");
            }
            #region Self-cal
            // Alignment runs only when WlanAlignmentRequired returns true, and only after the mode
            // commands.
            if (WlanAlignmentRequired())
            {
                WlanSystemCalibrateAll();
            }
            #endregion
            #region Show or hide Results Bar
            if (m_resultDisplay != 0)
            {
                // A single write carries both the display enable and the results display setting,
                // joined with ";:".
                m_exmInsts.WriteConfigured("DISP:ENAB 1;:LSEQ:RES:DISP 1");
            }
            else
            {
                m_exmInsts.WriteConfigured("DISP:ENAB 0;:LSEQ:RES:DISP 0");
            }
            #endregion

            #region Reset Triggering
            this.bTrigArmedOnLastCommand = false;
            #endregion

            #region Waveform Reset Defaults
            timeUnits = "MS";  // default value from SEQAN
            timeUnitsMultiplier = 1e-3;  // default value from SEQAN

            freqUnits = "HZ"; // default value from SEQAN
            freqUnitsMultiplier = 1;  // default value from SEQAN

            relativePowerUnits = "DBC"; // default value from SEQAN
            absolutePowerUnits = "DBM"; // default value from SEQAN

            // 5.2.3 LIST MEASURE COMMANDS

            listSegmentCount = 1;

            // Array.Resize keeps existing leading entries, or creates the array if it is null.
            // Index 0 is then set explicitly, so the reset value does not depend on the earlier
            // content.
            System.Array.Resize<Double>(ref listSegmentDuration, 1);
            listSegmentDuration[0] = 1e-3;

            // The reference-level list is made empty, while the other list arrays each get one
            // default entry.
            System.Array.Resize<Double>(ref listSegmentRLevl, 0);

            System.Array.Resize<int>(ref listSegmentOperation, 1);
            listSegmentOperation[0] = 1;

            System.Array.Resize<Double>(ref listMeasOffset, 1);
            // Measurement window defaults: 0.25 ms into the 1 ms segment, lasting 0.5 ms.
            listMeasOffset[0] = 0.25e-3;

            System.Array.Resize<Double>(ref listMeasDuration, 1);
            listMeasDuration[0] = 500e-6;

            System.Array.Resize<Double>(ref listSegmentFrequencyCenter, 1);
            listSegmentFrequencyCenter[0] = 2.412e9;


            //----END--- 5.2.3 LIST MEASURE COMMANDS
            #endregion

            // Reset N7617B to default appParameters
            centerFreq = 2.412e9;
            refLevel = 30.0;
            dwellTime = 500.0e-6;
            measSampleCount = 1;
            bandWidth = 10e6;
            Waveform = "CW";
            trigType = "IF";
            iqRate = 10000000;
            iqCount = 20000;

            IQFormat = 0;
            latestArbPmask = 0;
            latestDutPortMask_Source = 0;
            latestDutPortMask_Sense = 0;
            latestPmaskIndex_Sense = 0;
            dut_port_mask_sense_change = false;
            sclRateNew = false;
            m_wlanSubCarrierSpacingAdjustRateNew = false;
            // The EVM IQ compensation returns to the value loaded from the INI file, not to a
            // fixed constant.
            m_wlanevmIqCompensation = m_wlanevmIqCompensationFromIniFile;

            // Every sense and source port's active mask is set to 0, so no port stays active after
            // a preset.
            for (int i = 0; i < m_wlanSensePorts.Length; i++)
            {
                m_wlanSensePorts[i].SetActiveMask(0);
            }

            for (int i = 0; i < m_wlanSourcePorts.Length; i++)
            {
                m_wlanSourcePorts[i].SetActiveMask(0);
            }

            #region Global reset variables not related to scpi settings
            generatorRepeatCount = 0;
            m_wlanSenseParameters = "";
            m_sourceStreamCount = 1;
            bWlanSourceListSweepCount = false;
            #endregion

            #region Reset custom local variables
            // New dictionaries drop any sample rate, sample size or list-mode segment entries
            // cached before the preset.
            waveformSampleRate = new Dictionary<string, double>();
            waveformSampleSize = new Dictionary<string, int>();
            m_wlanSenseListModeSequenceConfigWithSegModeDic = new Dictionary<int, int>();
            senseMimoActive = false;
            senseMimoSyncReconf = false;

            // These "_old" values are reset to 0 and "", so the next configuration is compared
            // against those values.
            dutIndex_old = 0;
            dut_port_mask_old = 0;
            nStreams_old = 0;
            std_old = "";

            // A new four-element array replaces m_senseAverageCount whatever its old length.
            // m_SenseStreamCounts is filled in place and keeps its length.
            m_senseAverageCount = new int[] { 1, 1, 1, 1 };
            for (int i = 0; i < m_SenseStreamCounts.Length; i++)
            {
                m_SenseStreamCounts[i] = 1;
            }

            newltfTestNode = false;

            // Continuous initiation is turned off last, after all local state has been reset.
            m_exmInsts.WriteConfigured("init:cont off");

            #endregion
        }

    }
}
