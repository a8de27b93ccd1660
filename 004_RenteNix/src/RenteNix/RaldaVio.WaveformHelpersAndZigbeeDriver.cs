/*
 * Builds 802.11ax OFDMA tone allocation tables, maps standard names to Signal Studio bandwidth,
 * data rate and preamble settings, and drives the Zigbee sense and source instruments with SCPI.
 * On the OFDMA path, getRUTonePlan reads HE-SIG-B bit strings from the instrument and turns them
 * into a quoted, dash-separated hex tone plan. GenerateCSVFile parses that plan byte by byte
 * through GetAxRuToneAllocation, records extra-tone positions in the shared
 * m_ofdma_pilot_positions field, marks those positions with 999 in the MCS array and passes the
 * columns to GenerateExcel. On the Zigbee path, the mode setters and the RF port routines prepare
 * each active instrument before a measurement starts. ZigbeeSenseInitiateOBM stores its DDEMod
 * fetch string in m_zigbeeSavedEvmFetches and the center frequency in m_zigbeeTxAnalysisResults,
 * and ZigbeeFetchOBM reads both, so the initiate call must come first. ZigbeeSenseInitiateSeqan
 * instead loads and arms a one-acquisition analyzer sequence for each instrument.
 */
using Agilent.Interceptor.Framework;
using Agilent.SignalStudio.Wlan11ac;
using Platform.Ext;
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Data;
using System.Linq;
using System.Threading;
using System.Text;
using Agilent.SignalStudio.Wlan11ax;
using Bandwidth11ac = Agilent.SignalStudio.Wlan11ac.Bandwidth;
using Agilent.SignalStudio.N7617;

  namespace RenteNix
  {
   
    public partial class RaldaVio : InterceptorBehavior

    {
        #region Zigbee Users/RALNOZA specific methods
        /// <summary>
        /// Decodes the RU tone plan into a tone allocation table and writes it to a CSV file
        /// </summary>
        public bool GenerateCSVFile(InstIo inst, string std, int ruCount, string ruTonePlan, int[] mcs, int count)
        {
            // The output name ends with the caller's count, so count 3 writes CSV_filePath
            // followed by "_3.csv".
            string destination_file = CSV_filePath + "_" + count + ".csv";
            int numberOfTones = 0;
            int totalTones = 0;
            int[] toneAllocation = new int[0];
            byte[] ruTonesByteArray;
            string arrangement;
            int[] ruAlocation;
            int numberOfRu;
            int ruIndex = 0;
            int index = 0;

            // Quotes and dashes are stripped so that only hex digits remain, two per allocation
            // byte; for example "'10-C0'" becomes "10C0", which holds 2 bytes.
            ruTonePlan = ruTonePlan.Replace("'", "");
            ruTonePlan = ruTonePlan.Replace("-", "");
            // i is the number of allocation bytes. u starts at the same value and is raised by one
            // for each extra 26 entry added below, and the final u goes to GenerateExcel.
            int i = ruTonePlan.Length / 2;
            int u = i;

            ruTonesByteArray = StringToByteArray(ruTonePlan);
            // In each pass the table's tone count for one byte is added to totalTones. Before that
            // update, totalTones is the index in toneAllocation where this byte's entries begin,
            // and the pilot offsets below are measured from that index.
            for (ruIndex = 0; ruIndex < i; ruIndex++)
            {
                numberOfTones = GetAxRuToneAllocation(ruTonesByteArray[ruIndex], out arrangement, out ruAlocation, out numberOfRu);
                // Bytes 16–31 and 96–112 take the table's count plus one, and their arrangement is
                // replaced by a fixed list that contains a single 26 entry. The index of that 26
                // entry is recorded as a pilot position. For example, 16–23 gives {52,52,26,106},
                // so the 26 entry sits 2 slots past the group start.
                if ((ruTonesByteArray[ruIndex]>15&&ruTonesByteArray[ruIndex]<32)||(ruTonesByteArray[ruIndex] >95 && ruTonesByteArray[ruIndex] < 113))
                {
                    numberOfTones += 1;
                    if (ruTonesByteArray[ruIndex] > 15 && ruTonesByteArray[ruIndex] < 24)
                    {
                        ruAlocation = new int[] { 52, 52, 26, 106 };
                        m_ofdma_pilot_positions[index] = totalTones + 2;
                        index++;
                    }
                    else if(ruTonesByteArray[ruIndex] > 23 && ruTonesByteArray[ruIndex] < 32)
                    {
                        ruAlocation = new int[] { 106, 26, 52, 52 };
                        m_ofdma_pilot_positions[index] = totalTones + 1;
                        index++;
                    }
                    else if (ruTonesByteArray[ruIndex] > 95 && ruTonesByteArray[ruIndex] < 112)
                    {
                        ruAlocation = new int[] { 106, 26, 106 };
                        m_ofdma_pilot_positions[index] = totalTones + 1;
                        index++;
                    }
                    else if (ruTonesByteArray[ruIndex] == 112)
                    {
                        ruAlocation = new int[] {52, 52, 26, 52, 52 };
                        m_ofdma_pilot_positions[index] = totalTones + 2;
                        index++;
                    }
                }
                // The arrangement is appended only when the byte contributes tones, so a byte
                // whose table count is zero adds nothing to toneAllocation.
                if (numberOfTones > 0)
                {
                    toneAllocation = ConcatenateArrays(toneAllocation, ruAlocation);
                }

                totalTones += numberOfTones;
                // For the 80 MHz standards, one extra 26 entry is appended after the second byte
                // (ruIndex 1). For AX160 the same happens after bytes 1 and 5. Each of these
                // entries sits at the updated totalTones, which is recorded as a pilot position
                // and then incremented.
                if (std == "AX80" || std == "AXT80")
                {
                    if (ruIndex == 1)
                    {
                        ruAlocation = new int[] { 26 };
                        toneAllocation = ConcatenateArrays(toneAllocation, ruAlocation);
                        u++;
                        m_ofdma_pilot_positions[index] = totalTones;
                        index++;
                        totalTones++;
                    }
                }
                else if (std == "AX160")
                {
                    if ((ruIndex == 1) || (ruIndex == 5))
                    {
                        ruAlocation = new int[] { 26 };
                        toneAllocation = ConcatenateArrays(toneAllocation, ruAlocation);
                        u++;
                        m_ofdma_pilot_positions[index] = totalTones;
                        index++;
                        totalTones++;
                    }
                }
            }

            // A zero in the first slot means no pilot positions were recorded.
            // AddPositionsIntoStringArray also treats zero as the end of the list.
            if (m_ofdma_pilot_positions[0] != 0)
            {
                mcs = AddPositionsIntoStringArray(mcs, m_ofdma_pilot_positions, 999);
            }

            // The method reports failure without writing a file unless the tone count, the
            // allocation length and the MCS length, with its 999 markers included, all agree.
            if ((totalTones != toneAllocation.Length)||(totalTones!=mcs.Length))
            {
                return false;
            }

            int[] nss = new int[totalTones];
            int[] pilotIndicator = new int[totalTones];
            int[] penalty = new int[totalTones];
            string[] modulation = new string[totalTones];

            // Entries marked 999 get nss 0 and every other entry gets nss 1. The pilot and penalty
            // columns are always 1. axMcs2Modulation throws for any MCS value other than 0–11 or
            // 999.
            index = 0;
            for (int j=0; j<totalTones;j++)
            {
                if (mcs[j] == 999)
                {
                    nss[j] = 0;
                }
                else
                {
                    nss[j] = 1;
                }

                pilotIndicator[j] = 1;
                penalty[j] = 1;

                modulation[j] = axMcs2Modulation(mcs[j]);
            }

            GenerateExcel(destination_file, totalTones, u, toneAllocation, nss, pilotIndicator, penalty, modulation, mcs);
            return true;

        }
        
        /// <summary>
        /// Parses two hex characters per byte, starting at each even index, so "A0FF" gives {0xA0,
        /// 0xFF}. An odd-length string makes Substring throw on the last character, and non-hex
        /// characters make Convert.ToByte throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Splits a quoted, dash-separated hex plan into 8-character binary strings. For example
        /// "'10-C0'" gives "00010000" and "11000000": 0x10 converts to "10000", which is
        /// left-padded with zeros to 8 digits.
        /// </summary>
        public static string[] StringToByteStringArray(string resourceUnitTonePlan)
        {
            resourceUnitTonePlan= resourceUnitTonePlan.Replace("'", "");
            string[] resourceUnitTonePlanHex = resourceUnitTonePlan.Split('-');
            string[] resourceUnitTonePlanByte = new string[resourceUnitTonePlanHex.Length];

            for (int i = 0; i<resourceUnitTonePlanHex.Length; i++)
            {
                resourceUnitTonePlanByte[i] = "";
                resourceUnitTonePlanByte[i] = System.Convert.ToString((Convert.ToInt32(resourceUnitTonePlanHex[i], 16)), 2);
                while (resourceUnitTonePlanByte[i].Length < 8)
                {
                    resourceUnitTonePlanByte[i] = "0" + resourceUnitTonePlanByte[i];
                }
            }

            return resourceUnitTonePlanByte;
        }

        /// <summary>
        /// Left-pads the bit string to a multiple of 8 and emits two uppercase hex digits per 8
        /// bits. "101" becomes "00000101" and gives "05". A 9-bit "111100001" is padded to 16 bits
        /// and gives "01E1".
        /// </summary>
        public static string BinaryStringToHexString(string binary)
        {
            StringBuilder result = new StringBuilder(binary.Length / 8 + 1);

            int mod4Len = binary.Length % 8;
            if (mod4Len != 0)
            {
                // pad to length multiple of 8
                binary = binary.PadLeft(((binary.Length / 8) + 1) * 8, '0');
            }

            for (int i = 0; i < binary.Length; i += 8)
            {
                string eightBits = binary.Substring(i, 8);
                result.AppendFormat("{0:X2}", Convert.ToByte(eightBits, 2));
            }

            return result.ToString();
        }

        /// <summary>
        /// convert a 802.11ax_OFDMA standard to BW
        /// </summary>
        private Agilent.SignalStudio.Wlan11ax.Bandwidth StdTo11axBW(string std)
        {
            // The plain AX names and the AXOFDMA names map to the same bandwidths, and the T80
            // forms map to BW80_80. Any other string throws.
            switch (std)
            {
                case "AX20":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20;
                case "AX40":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40;
                case "AX80":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80;
                case "AX160":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160;
                case "AXT80":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80;
                case "AXOFDMA20":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20;
                case "AXOFDMA40":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40;
                case "AXOFDMA80":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80;
                case "AXOFDMA160":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160;
                case "AXOFDMAT80":
                    return Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80;
                default:
                    throw new System.Exception("No 11ax BW detected for OFDMA waveform generation");
            }
        }

        /// <summary>
        /// convert an 802.11ac standard to BW
        /// </summary>
        private Bandwidth11ac StdTo11acBW(string std)
        {
            // Only the five AC names are accepted. Any other string falls through the switch and
            // reaches the throw.
            switch (std)
            {
                case "AC20":
                    return Bandwidth11ac.BW20;
                case "AC40":
                    return Bandwidth11ac.BW40;
                case "AC80":
                    return Bandwidth11ac.BW80;
                case "AC160":
                    return Bandwidth11ac.BW160;
                case "ACT80":
                    return Bandwidth11ac.BW80_80;
            }

            throw new System.Exception("No 11ac BW detected for waveform generation");
        }

        private Agilent.SignalStudio.N7617.Bandwidth StdTo11nBW(string std)
        {
            // Only N20 and N40 are accepted. Any other string throws.
            switch (std)
            {
                case "N20":
                    return Agilent.SignalStudio.N7617.Bandwidth.BW20;
                case "N40":
                    return Agilent.SignalStudio.N7617.Bandwidth.BW40;
            }

            throw new System.Exception("No 11n BW detected for waveform generation");
        }
        /// <summary>
        /// convert an 802.11abgn standard to data rate
        /// </summary>
        private Agilent.SignalStudio.N7617.DataRate StdTo11agDataRate(string std)
        {
            
            // Each 11a rate string returns an OFDM rate of the same value. The result is returned
            // as the general N7617 DataRate type.
            switch (std)
            {
                case "WIFI_11A_6_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_6;
                case "WIFI_11A_9_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_9;
                case "WIFI_11A_12_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_12;
                case "WIFI_11A_18_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_18;
                case "WIFI_11A_24_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_24;
                case "WIFI_11A_36_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_36;
                case "WIFI_11A_48_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_48;
                case "WIFI_11A_54_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11a.OFDM_54;
            }
            
            throw new System.Exception("No 11ag data rate detected for waveform generation");
        }

        private Agilent.SignalStudio.N7617.DataRate StdTo11bDataRate(string std)
        {
            // Long and short forms of the same rate return the same DSSS rate, and
            // StdTo11bPreambleType tells them apart. There is no short 1 Mbps entry, so that name
            // throws here and in the preamble lookup.
            switch (std)
            {
                case "WIFI_11B_LONG_1_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_1;
                case "WIFI_11B_LONG_2_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_2;
                case "WIFI_11B_LONG_5_5_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_5_5;
                case "WIFI_11B_LONG_11_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_11;
                case "WIFI_11B_SHORT_2_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_2;
                case "WIFI_11B_SHORT_5_5_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_5_5;
                case "WIFI_11B_SHORT_11_MBPS":
                    return Agilent.SignalStudio.N7617.DataRate11b.DSSS_11;
            }

            throw new System.Exception("No 11b data rate detected for waveform generation");
        }

        private Agilent.SignalStudio.N7617.DsssPreambleType StdTo11bPreambleType(string std)
        {
            // Uses the same seven names as StdTo11bDataRate. LONG names give a long preamble,
            // SHORT names give a short one, and any other name throws.
            switch (std)
            {
                case "WIFI_11B_LONG_1_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Long;
                case "WIFI_11B_LONG_2_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Long;
                case "WIFI_11B_LONG_5_5_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Long;
                case "WIFI_11B_LONG_11_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Long;
                case "WIFI_11B_SHORT_2_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Short;
                case "WIFI_11B_SHORT_5_5_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Short;
                case "WIFI_11B_SHORT_11_MBPS":
                    return Agilent.SignalStudio.N7617.DsssPreambleType.Short;
            }

            throw new System.Exception("No 11b preamble type detected for waveform generation");
        }

            public string axMcs2Modulation(int mcs)
        {
            // 999 is the marker that AddPositionsIntoStringArray puts at pilot positions, and it
            // is given the same modulation as MCS 10 and 11. Any value outside 0–11 that is not
            // 999 throws.
            switch (mcs)
            {
                case 0:
                    return "BPSK";
                case 1:
                    return "QPSK";
                case 2:
                    return "QPSK";
                case 3:
                    return "16QAM";
                case 4:
                    return "16QAM";
                case 5:
                    return "64QAM";
                case 6:
                    return "64QAM";
                case 7:
                    return "64QAM";
                case 8:
                    return "256QAM";
                case 9:
                    return "256QAM";
                case 10:
                   return "1024QAM";
                case 11:
                    return "1024QAM";
                case 999:
                    return "1024QAM";
                default:
                    throw new Exception("No 11ax valid MCS");
            }

        }

        /// <summary>
        /// Returns the sum of the table tone counts for every byte in the plan. It does not include
        /// the extra tones and 26 entries that GenerateCSVFile adds. compression is reset to false
        /// first and set to true if any byte is 192 or more.
        /// </summary>
        private int CalculateResourceUnitsCount(string completeString, ref bool compression)
        {
            
            int numberOfRu=0;
            int numberOfTones = 0;
            compression = false;

            completeString = completeString.Replace("'", "");
            completeString = completeString.Replace("-", "");
            byte[] ruTonesByteArray;
            string arrangement;
            int[] ruAlocation;
            int numberOfRus;
            int ruIndex = completeString.Length / 2;
            ruTonesByteArray = StringToByteArray(completeString);
            for (int i = 0; i < ruIndex; i++)
            {
                // An unknown byte makes GetAxRuToneAllocation throw, so the count and the
                // compression flag are returned only when every byte is in the table.
                numberOfRu = GetAxRuToneAllocation(ruTonesByteArray[i], out arrangement, out ruAlocation, out numberOfRus);
                numberOfTones += numberOfRu;
                if(ruTonesByteArray[i]>=192)
                {
                    compression = true;
                }
            }
            return numberOfTones;
        }

        /// <summary>
        /// Looks the byte up in RuAllocationTable and returns its RuCount, with the indices string,
        /// the arrangement and the entry count passed out through the out parameters. A byte that
        /// is not in the table throws, and the message includes its value.
        /// </summary>
        public int GetAxRuToneAllocation(byte ruAllocationSubfield, out string indicesHex, out int[] ruArrangement, out int numberOfEntries)
        {
            RuToneAllocation toneAllocation;
            if (RuAllocationTable.TryGetValue(ruAllocationSubfield, out toneAllocation))
            {
                indicesHex = toneAllocation.IndicesHex;
                ruArrangement = toneAllocation.RuArrangement;
                numberOfEntries = toneAllocation.NumberOfEntries;
                return toneAllocation.RuCount;
            }
            else
            {
                throw new System.Exception("Failed GetRuToneAllocation(): invalid ruAllocationSubfield " + ruAllocationSubfield);
            }
        }

        /// <summary>
        /// Array.Resize allocates a larger array and copies first into it, and the contents of
        /// second are then copied after the old end. The caller's first reference still points at
        /// the old array, so callers must use the return value, as GenerateCSVFile does.
        /// </summary>
        public int[] ConcatenateArrays(int[] first, int[] second)
        {
            var oldLen = first.Length;
            Array.Resize<int>(ref first, oldLen + second.Length);
            System.Array.Copy(second, 0, first, oldLen, second.Length);
            return first;
        }

        /// <summary>
        /// add position of OFDM-A pilot tones into the mcs array
        /// </summary>
        public int[] AddPositionsIntoStringArray(int[] array, int[] arrayToAdd, int position_value)
        {
            // Counts positions until the first zero, so the positions must be ascending and
            // nonzero. A zero ends the list, and index 0 can never be marked.
            int itemsCount = 0;
            for (; itemsCount < arrayToAdd.Length && arrayToAdd[itemsCount] != 0; itemsCount++) { } 
            int[] mappedArray = new int[array.Length + itemsCount];
            int indexToInsert = 0;
            
            // Before each source item is placed, the method checks whether its output index equals
            // the next pending position; if so, the marker goes there and later items shift right.
            // Example: array {a,b,c} with positions {1,0} gives a length of 4. At i=0, a lands at
            // 0. At i=1, index 1 matches, so 999 goes to 1 and b to 2. At i=2, c goes to 3, giving
            // {a,999,b,c}.
            for (int i = 0; i < array.Length; i++)
            {
                if (i + indexToInsert == arrayToAdd[indexToInsert])
                {
                    mappedArray[i+ indexToInsert] = position_value;
                    indexToInsert++;
                }
  
                mappedArray[i + indexToInsert] = array[i];
            }
            return mappedArray;
        }

        public string getRUTonePlan(InstIo inst, string std, int acqNum, int stepNum)
        {
            string ruTonePlan;
            // Both queries return comma-separated lists of bit strings. SigB1 and SigB2 entries
            // are interleaved below (1[0], 2[0], 1[1], 2[1], ...), and each entry is converted to
            // hex.
            string indicesString = inst.Query(":FETC:LSEQ:ACQ" + acqNum + ":AST" + stepNum + ":MEAS? RHO, 'HESigB1'");
            string[] indicesArray = indicesString.Split(',');
            string indicesString2 = inst.Query(":FETC:LSEQ:ACQ" + acqNum + ":AST" + stepNum + ":MEAS? RHO, 'HESigB2'");
            string[] indicesArray2 = indicesString2.Split(',');

            // Each case reads a fixed number of entries from each list: one for 20 MHz, one from
            // each list for 40, two from each for 80, and four from each for 160 and T80. A
            // shorter reply throws an index exception. For T80 the plan is two quoted groups
            // joined by a comma, and any unknown standard returns "'00'".
            switch (std)
            {
                case "AXOFDMA20":
                    ruTonePlan = "'" + BinaryStringToHexString(indicesArray[0]) + "'";
                    break;
                case "AXOFDMA40":
                    ruTonePlan = "'" + BinaryStringToHexString(indicesArray[0]) + "-" + BinaryStringToHexString(indicesArray2[0]) + "'";
                    break;
                case "AXOFDMA80":
                    ruTonePlan = "'" + BinaryStringToHexString(indicesArray[0]) + "-" + BinaryStringToHexString(indicesArray2[0]) + "-" + BinaryStringToHexString(indicesArray[1]) + "-" + BinaryStringToHexString(indicesArray2[1]) + "'";
                    break;
                case "AXOFDMA160":
                    ruTonePlan = "'" + BinaryStringToHexString(indicesArray[0]) + "-" + BinaryStringToHexString(indicesArray2[0]) + "-" + BinaryStringToHexString(indicesArray[1]) + "-" + BinaryStringToHexString(indicesArray2[1]) + "-" + BinaryStringToHexString(indicesArray[2]) + "-" + BinaryStringToHexString(indicesArray2[2]) + "-" + BinaryStringToHexString(indicesArray[3]) + "-" + BinaryStringToHexString(indicesArray2[3]) + "'";
                    break;
                case "AXOFDMAT80":
                    ruTonePlan = "'" + BinaryStringToHexString(indicesArray[0]) + "-" + BinaryStringToHexString(indicesArray2[0]) + "-" + BinaryStringToHexString(indicesArray[1]) + "-" + BinaryStringToHexString(indicesArray2[1]) + "'" + "," + "'" + BinaryStringToHexString(indicesArray[2]) + "-" + BinaryStringToHexString(indicesArray2[2]) + "-" + BinaryStringToHexString(indicesArray[3]) + "-" + BinaryStringToHexString(indicesArray2[3]) + "'";
                    break;
                default:
                    ruTonePlan = "'00'";
                    break;
            }

            return ruTonePlan;
        }

        #endregion Zigbee Users/RALNOZA specific methods

        #region Zigbee User/RALNOZA Utilities
        /// <summary>
        /// Each slot is filled with its own new T(), so for reference types no element is left null
        /// and no two slots share an instance.
        /// </summary>
        private static T[] InitializeArray<T>(int length) where T : new()
        {
            T[] array = new T[length];
            for (int i = 0; i < length; ++i)
            {
                array[i] = new T();
            }

            return array;
        }
        #endregion Zigbee User/RALNOZA Utilities
        #region Zigbee DUT Driver Code
        private void ZigbeeSetModeDdmod(int dut_index)
        {
            // Configures every active sense instrument of the DUT for Zigbee DDEMod. The *OPC?
            // query waits until the selection, configuration and preset have completed, and the
            // center frequency from the instrument's sense settings is written only after that.
            foreach (InstIo io in m_zigbeeSensePorts[dut_index].ActiveInsts)
            {
                io.Write("INST:SEL VSA");
                io.Write("CONF:DDEMod");
                io.Write("DDEM:STAN:PRES ZIGBEE2450");
                io.Query("*OPC?");
                io.Write("FREQ:CENT {0}", io.SenseSettings.Frequency);
            }
        }

        // For each instrument in the DUT's target list, check the instrument's 
        // mode.  If it does not match,
        // modify the instrument's mode to the new mode.
        private void ZigbeeSetMode(int dut_index, string new_mode)
        {
            string mode;

            // Writes only when the reported mode differs, so instruments already in the right mode
            // get no selection command. The query that follows the write makes the call wait until
            // the instrument answers after the switch.
            foreach (InstIo io in m_zigbeeSensePorts[dut_index].ActiveInsts)
            {
                mode = io.Query("INST:SEL?");
                if (mode != new_mode)
                {
                    io.Write("INST:SEL " + new_mode);
                    io.Query("INST:SEL?");
                }
            }
        }

        // For dedicated RF Test Modules, check each instrument's mode.
        // If it does not match, modify the instrument's mode to the new mode.
        private void ZigbeeSetMode(int dut_index, int trx, string new_mode)
        {
            // Same check-then-switch logic, but for the single module addressed by trx through
            // m_exmInsts rather than the DUT's list of instruments.
            string mode = m_exmInsts.Query(trx, "INST:SEL?");
            if (mode != new_mode)
            {
                m_exmInsts.Write(trx, "INST:SEL " + new_mode);
                m_exmInsts.Query(trx, "INST:SEL?");
            }
        }

        private double ZigbeeStdRateToBurstTime(string std, int rate)
        {
            // LE2M indexes this table with rate % 10, so rate 3 gives 504 µs and rate 12 gives 660
            // µs. The other standards compute a duration for a 1500-byte payload with the WLAN
            // burst-time helpers.
            int[] EdrDurations = { 1896, 968, 660, 504, 352, 272, 248, 228, 196, 196 };
            int burstTimeInMicroseconds = 800;
            switch (std)
            {
                case "ZIGBee": burstTimeInMicroseconds = WlanBurstTime11a(rate, 1500); break;
                case "EDR": burstTimeInMicroseconds = WlanBurstTime11b(rate, 1500, true); break;
                case "LEN": burstTimeInMicroseconds = WlanBurstTime11n(rate, USER_INFO_ELEMENT_COUNT, 1500, true); break;
                case "NULL": burstTimeInMicroseconds = WlanBurstTime11n(rate, 40, 1500, true); break;
                case "LE2M": burstTimeInMicroseconds = EdrDurations[rate % 10]; break;
                default: throw new System.Exception("ZIGBee Standard not valid");
            }
            // Durations are capped at 800 µs and converted to seconds. For example, LE2M rate 0
            // gives 1896, which is capped to 800 and returned as 0.0008 s, while 504 is returned
            // as 0.000504 s.
            double burstTimeInSeconds = 1e-6 * ((burstTimeInMicroseconds > 800) ? 800 : burstTimeInMicroseconds);
            return burstTimeInSeconds;
        }

        // Configure the RF Ports of all instruments configured for the current DUT.
        private void ZigbeeRFPortConfigurationSource(int initIndex)
        {
            // Walks each active source instrument and, for each, visits DUT ports from 1 upward,
            // one bit of ActiveMask per port. The walk stops once no set bits remain, so with mask
            // 0b101 it visits ports 1 to 3 and routes ports 1 and 3.
            foreach (var io in m_zigbeeSourcePorts[initIndex].ActiveInsts)
            {
                // DSOX, MYaT, DSA
                if ((io.ModuleType == EXMModuleType.CombinedTRx) && io.IsSourceConfigured)
                {
                    int dutPort = 1;
                    int mask = System.Convert.ToInt32(m_zigbeeSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        // Ports that map to a different module are skipped, but the mask is still
                        // shifted and the port number advanced. This keeps the bit and the port
                        // number aligned for the ports that follow.
                        int mod_num = (int)(m_zigbeeSourcePorts[initIndex].DutPortToModuleNum(dutPort)) + 1;
                        if (mod_num != io.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dutPort;
                            continue;
                        }

                        if ((mask & 1) > 0)
                        {
                            int rfioConn = m_zigbeeSourcePorts[initIndex].DutPortToRfioNum(dutPort);
                            // RFIO connectors 3 and 4 are routed through the high-dynamic output
                            // path with an extra HDUP command, 1 and 2 are routed directly, and
                            // any other connector number leaves the port untouched.
                            if (rfioConn == 3 || rfioConn == 4)
                            {
                                // Hi-Dynamic RFOut
                                io.Write("FEED:RF:PORT:OUTP RFO");
                                io.Write("HDUP:PORT:OUTP " + getPortName(rfioConn, true));
                            }
                            else if (rfioConn == 1 || rfioConn == 2)
                            {
                                io.Write("FEED:RF:PORT:OUTP " + getPortName(rfioConn, true));
                            }
                        }

                        mask >>= 1;
                        ++dutPort;
                    }
                }
                // E7515
                else if ((io.ModuleType == EXMModuleType.FullDuplex) && io.IsSourceConfigured)
                {
                    int dutPort = 1;
                    int mask = System.Convert.ToInt32(m_zigbeeSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int mod_num = (int)(m_zigbeeSourcePorts[initIndex].DutPortToModuleNum(dutPort)) + 1;
                        if (mod_num != io.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dutPort;
                            continue;
                        }

                        // Check if the RF port should be enabled for this module.
                        if ((mask & 1) > 0)
                        {
                            int rfioConn = m_zigbeeSourcePorts[initIndex].DutPortToRfioNum(dutPort);
                            if (rfioConn == 1 || rfioConn == 2 || rfioConn == 3 || rfioConn == 4)
                            {
                                io.Write("FEED:RF:PORT:OUTP " + getPortName(rfioConn, true));
                            }
                        }

                        mask >>= 1;
                        ++dutPort;
                    }
                }
                // VXTHD
                else if (io.ModuleType == EXMModuleType.VXTHD)
                {
                    int dutPort = 1;
                    int mask = System.Convert.ToInt32(m_zigbeeSourcePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int mod_num = (int)(m_zigbeeSourcePorts[initIndex].DutPortToModuleNum(dutPort)) + 1;
                        if (mod_num != io.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dutPort;
                            continue;
                        }

                        if ((mask & 1) > 0)
                        {
                            int rfioConn = m_zigbeeSourcePorts[initIndex].DutPortToRfioNum(dutPort);
                            if (rfioConn == 3 || rfioConn == 4)
                            {
                                io.Write("FEED:RF:PORT RFIN");
                                io.Write("FEED:RF:PORT:OUTP RFHD");
                            }
                            else
                            {
                                io.Write("FEED:RF:PORT:OUTP RFO");
                            }
                        }

                        mask >>= 1;
                        ++dutPort;
                    }
                }
            }
        }

        // Configure the RF Ports of all instruments configured for the current DUT.
        private void ZigbeeRFPortConfigurationSense(int initIndex)
        {
            // Mirror of the source routine for the sense instruments. It uses the same walk of
            // mask bits and port numbers, but sets input ports rather than outputs.
            foreach (var io in m_zigbeeSensePorts[initIndex].ActiveInsts)
            {
                // DSOX, MYaT, DSA
                if (io.ModuleType == EXMModuleType.CombinedTRx)
                {
                    int dutPort = 1;
                    int mask = System.Convert.ToInt32(m_zigbeeSensePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int mod_num = (int)(m_zigbeeSensePorts[initIndex].DutPortToModuleNum(dutPort)) + 1;
                        if (mod_num != io.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dutPort;
                            continue;
                        }

                        if ((mask & 1) > 0)
                        {
                            int rfioConn = m_zigbeeSensePorts[initIndex].DutPortToRfioNum(dutPort);
                            if (rfioConn == 3 || rfioConn == 4)
                            {
                                // Hi-Dynamic RFIn
                                io.Write("FEED:RF:PORT RFIN");
                                io.Write("HDUP:PORT:INP " + getPortName(rfioConn, false));
                            }
                            else if (rfioConn == 1 || rfioConn == 2)
                            {
                                io.Write("FEED:RF:PORT " + getPortName(rfioConn, false));
                            }
                        }

                        mask >>= 1;
                        ++dutPort;
                    }
                }
                // E7515
                else if (io.ModuleType == EXMModuleType.FullDuplex)
                {
                    int dutPort = 1;
                    int mask = System.Convert.ToInt32(m_zigbeeSensePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int mod_num = (int)(m_zigbeeSensePorts[initIndex].DutPortToModuleNum(dutPort)) + 1;
                        if (mod_num != io.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dutPort;
                            continue;
                        }

                        // Check if the RF port should be enabled for this module.
                        if ((mask & 1) > 0)
                        {
                            int rfioConn = m_zigbeeSensePorts[initIndex].DutPortToRfioNum(dutPort);
                            if (rfioConn == 1 || rfioConn == 2 || rfioConn == 3 || rfioConn == 4)
                            {
                                io.Write("FEED:RF:PORT " + getPortName(rfioConn, false));
                            }
                        }

                        mask >>= 1;
                        ++dutPort;
                    }
                }
                // VXTHD
                else if (io.ModuleType == EXMModuleType.VXTHD)
                {
                    int dutPort = 1;
                    int mask = System.Convert.ToInt32(m_zigbeeSensePorts[initIndex].ActiveMask);
                    while (mask > 0)
                    {
                        int mod_num = (int)(m_zigbeeSensePorts[initIndex].DutPortToModuleNum(dutPort)) + 1;
                        if (mod_num != io.ModuleIndex + 1)
                        {
                            mask >>= 1;
                            ++dutPort;
                            continue;
                        }

                        if ((mask & 1) > 0)
                        {
                            int rfioConn = m_zigbeeSensePorts[initIndex].DutPortToRfioNum(dutPort);
                            // For connectors 3 and 4, an output currently on RFHD is moved to RFO
                            // before the input is set to RFHD. The source routine does the reverse
                            // order, setting the input to RFIN before selecting RFHD for output.
                            if (rfioConn == 3 || rfioConn == 4)
                            {
                                if (io.Query("FEED:RF:PORT:OUTP?").Contains("RFHD"))
                                {
                                    io.Write("FEED:RF:PORT:OUTP RFO");
                                }
                                io.Write("FEED:RF:PORT RFHD");
                            }
                            else
                            {
                                io.Write("FEED:RF:PORT RFIN");
                            }
                        }

                        mask >>= 1;
                        ++dutPort;
                    }
                }
            }
        }

        private void ZigbeeSenseInitiateOBM(int dut_index, bool[] do_modulation)
        {
            // i counts position in ActiveInsts and indexes do_modulation, so the flag array must
            // have one entry per active instrument in the same order.
            int i = 0;
            string state = null;

            foreach (InstIo io in m_zigbeeSensePorts[dut_index].ActiveInsts)
            {
                InstIo.SenseSettings_t ss = io.SenseSettings;
                // The path loss for this frequency is subtracted from the reference and trigger
                // levels. InitCenterFreq is overwritten in each pass, so after the loop it holds
                // the last instrument's frequency, which ZigbeeFetchOBM uses for the ppm
                // conversion.
                m_zigbeeTxAnalysisResults.InitCenterFreq = ss.Frequency;

                double pathLoss = ZbSensePathLossTable[ss.Frequency];
                double actualRefLevel = ss.ReferenceLevel - pathLoss;
                Output.Log("Information", "ZigbeeSenseInitiateOBM", "pathLoss: " + pathLoss, "");
                Output.Log("Information", "ZigbeeSenseInitiateOBM", "actualRefLevel: " + actualRefLevel, "");

                // The negative video trigger delay starts capture 10 µs before the trigger point.
                double delay = -10e-6;

                if (do_modulation[i])
                {
                    io.Write("TRIG:EVM:SOUR VID");
                    io.Write("TRIG:VID:LEV {0}", ss.TriggerLevel - pathLoss);
                    io.Write("TRIG:VID:DEL {0}", delay);
                    io.Write("TRIG:VID:DEL:STAT 1");

                    io.Write("TRIG:HOLD 10e-6");
                    io.Write("TRIG:HOLD:STAT 1");
                    io.Write("TRIG:HOLD:TYPE BEL");

                    io.Write("TRIG:ATR:STAT 1");
                    io.Write("TRIG:ATR 2s");
                    
                    int averageCount = m_zigbeeSenseAverageCount[io.ModuleIndex];
                    // Averaging is always switched on. Counts of 1 or less, including zero or
                    // negative values, are sent as a count of 1.
                    if (averageCount > 1) 
                    {
                        io.Write("DDEMod:AVER ON");
                        io.Write("DDEMod:AVER:COUN {0}", averageCount);
                    }
                    else
                    {
                        io.Write("DDEMod:AVER ON");
                        io.Write("DDEMod:AVER:COUN 1");
                    }

                    // The range is set to the reference level after path loss, and the display
                    // reference is set 10 dB above it.
                    io.Write("POW:RANG " + actualRefLevel.ToString());
                    io.Write("DISP:CHP:VIEW:WIND:TRAC:Y:RLEV " + (actualRefLevel + 10));

                    // Clear EVM results.
                    m_zigbeeSavedEvmFetches.Clear();

                    // *OPC? makes sure the settings above are applied before INIT. The loop then
                    // polls the operation condition register every 100 ms and fetches only when it
                    // reads 0. A non-numeric reply makes Convert.ToInt16 throw.
                    io.Query("*OPC?");
                    io.Write("INIT");
                    do
                    {
                        Thread.Sleep(100);
                        state = io.Query("STAT:OPER:COND?");
                    }
                    while (System.Convert.ToInt16(state) != 0);

                    // Only one fetch string is kept: each instrument clears and overwrites it, so
                    // after the loop it holds the last measured instrument's result.
                    m_zigbeeSavedEvmFetches.ddmod = io.Query("FETC:DDEMod?");
                }
                ++i;
            }
        }

        private void ZigbeeFetchOBM(int dut_index, bool[] get_modulation)
        {
            int i = 0;

            // Only the first flag is checked, and it enables parsing for every active instrument.
            if (get_modulation[0])
            {
                foreach (InstIo io in m_zigbeeSensePorts[dut_index].ActiveInsts)
                {
                    InstIo.SenseSettings_t ss = io.SenseSettings;

                    double pathLoss = ZbSensePathLossTable[ss.Frequency];
                    Output.Log("Information", "ZigbeeFetchOBM", "pathLoss: " + pathLoss, "");

                    // Analysis Result Get -- DDemod
                    i = io.ModuleIndex;
                    // Requires ZigbeeSenseInitiateOBM to have stored a fetch string first. The
                    // comma-separated values are read at fixed offsets 0, 3, 12, 15 and 21, so a
                    // reply with fewer than 22 values throws.
                    string[] ddmod = m_zigbeeSavedEvmFetches.ddmod.Split(',');
                    double[] ddmodRes = StringArrayToDoubleArray(ddmod);

                    // A burst counts as good when its EVM is above -999.
                    m_zigbeeTxAnalysisResults.BurstGood[i] = ddmodRes[0] > -999;
                    m_zigbeeTxAnalysisResults.EvmAll[i] = ddmodRes[0];
                    m_zigbeeTxAnalysisResults.EvmOffsetAll[i] = ddmodRes[3];
                    m_zigbeeTxAnalysisResults.PhaseError[i] = ddmodRes[12];
                    m_zigbeeTxAnalysisResults.FrequencyErrorHz[i] = ddmodRes[15];
                    // Converts the frequency error to ppm of the center frequency stored at
                    // initiate time. For example, 1200 Hz at 2405 MHz gives 1e6 × 1200 / 2.405e9 ≈
                    // 0.499 ppm.
                    m_zigbeeTxAnalysisResults.FrequencyErrorPpm[i] = (1e6 * m_zigbeeTxAnalysisResults.FrequencyErrorHz[i]) / m_zigbeeTxAnalysisResults.InitCenterFreq;
                    m_zigbeeTxAnalysisResults.LOLeakage[i] = ddmodRes[21];
                }
            }
        }

        // Using Seqan.
        private void ZigbeeSenseInitiateSeqan(int dut_index, bool[] do_pow, bool[] do_modulation, bool[] do_spectrum)
        {
            // i indexes the three flag arrays and m_zigbeeSenseAverageCount by position in
            // ActiveInsts, so each array needs one entry per active instrument.
            int i = 0;

            foreach (InstIo io in m_zigbeeSensePorts[dut_index].ActiveInsts)
            {
                ExtInstrument platform_inst = io.PlatformInst;
                InstIo.SenseSettings_t ss = io.SenseSettings;

                double pathLoss = ZbSensePathLossTable[ss.Frequency];
                double actualRefLevel = ss.ReferenceLevel - pathLoss;
                Output.Log("Information", "ZigbeeSenseInitiateOBM", "pathLoss: " + pathLoss, "");

                List<int> virtualPorts = m_zigbeeSensePorts[dut_index].ModuleIndexToDutPorts((int)io.ModuleIndex);
                int vport = (virtualPorts != null) ? virtualPorts[0] : 1;

                // The delay is in milliseconds. duration is the dwell time in ms plus 0.1, and
                // durationMs adds another 0.1. For example, a DwellTime of 0.002 s gives 2.1 ms
                // for the analysis step and 2.2 ms for the acquisition.
                double delay = -0.1;
                double duration = ss.DwellTime * 1e3 - delay;
                double durationMs = duration - delay;
                double holdoff = 0.25;

                double acqPeakPower = actualRefLevel;
                Output.Log("Information", "ZigbeeSenseInitiateSeqan", "acqPeakPower: " + acqPeakPower, "");

                double frqchn = ss.Frequency;
                // The acquisition frequency is passed as text in MHz, so 2405e6 Hz becomes "2405".
                string acqFreqChan = (1e-6 * frqchn).ToString();

                double acqTriggerLevel = (ss.TriggerLevel - pathLoss);
                Output.Log("Information", "ZigbeeSenseInitiateSeqan", "acqTriggerLevel: " + acqTriggerLevel, "");

                string acqInputTriggerType = "RFBurst";

                // sequenceType and seq are shared fields. seq is cleared in each pass, so each
                // instrument loads a sequence holding only its own acquisition.
                sequenceType = SequenceType.SingleAcq;

                platform_inst.SequencerSettings.RFLevelAutoRules = SequencerSetup.RFLevelAutoRuleType.Once;

                // Clear out Analyzer sequence 
                seq.Acquisitions.Clear();

                // The measurement bitmap sets 0x000001 for power and 0x080000 for modulation.
                // Spectrum adds 0x100000 only when modulation is also requested, so asking for all
                // three gives 0x180001.
                int mask = 0x00;
                if (do_pow[i])
                {
                    mask += 0x000001;
                }

                if (do_modulation[i])
                {
                    mask += 0x080000;

                    if (do_spectrum[i])
                    {
                        mask += 0x100000;
                    }
                }

                int averageCount = m_zigbeeSenseAverageCount[i];

                int acqNum = 1;
                Acquisition acq = new Acquisition()
                {
                    Number = acqNum,
                    Standard = "NONE",
                    Power = acqPeakPower,
                    FreqChan = acqFreqChan,
                    DelayAfter = holdoff,
                    Duration = durationMs,
                    InputTriggerType = acqInputTriggerType,
                    InputTriggerLevel = acqTriggerLevel,
                    OutputTrigger = "NONe",
                    InputTriggerDelay = delay
                };
                seq.Acquisitions.Add(acq);

                m_zigbeeTxAnalysisResults.InitCenterFreq = frqchn;

                // The analysis step runs 10 dB below the acquisition's peak power. It uses the
                // shorter duration of the two, without the second delay offset.
                AnalysisStep step = new AnalysisStep(acq)
                {
                    Number = 1,
                    Power = acqPeakPower - 10,
                    Duration = duration,
                    MeasurementBitmap = mask,
                    AbsoluteOffset = 0
                };
                acq.AnalysisSteps.Add(step);

                // Glitch mask Usage
                platform_inst.SetGlitchMask("LOW", 10e-6);

                // Analyzer settings Usage
                string message = "";
                // The sequence is loaded before the timer trigger is configured and armed.
                // bTrigArmedOnLastCommand records that this call left the trigger armed.
                platform_inst.LoadAnalyzerSequence(seq, ref message, m_destFilenameSuffix);

                io.Write(":LSEQ:TIM:TRIG 5");
                io.Write(":LSEQ:TIM:TRIG:STAT 1");
                platform_inst.ArmTrigger(ref message, false, 5000, null);
                bTrigArmedOnLastCommand = true;

                ++i;
            }
        }
        #endregion Zigbee DUT Driver Code
    }
}
