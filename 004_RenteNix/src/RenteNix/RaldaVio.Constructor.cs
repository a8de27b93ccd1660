/*
 * Builds, once per AppDomain, the shared data every RaldaVio instance uses: seven static library
 * API handles created by field initializers, and a byte-keyed table of resource-unit tone
 * allocations filled by the static constructor. The runtime runs the field initializers first and
 * then the constructor body, both inside one type initialization, so no caller sees the handles or
 * the table before they exist. The constructor fills a local dictionary row by row and hands it to
 * RuAllocationTable only as its last step. Every row is its own RuToneAllocation object with its
 * own array, even where many keys hold equal values.
 */
using System.Collections.Generic;
using Agilent.Interceptor.Framework;
using Agilent.SignalStudio.N7617;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Each handle here is built once per AppDomain by a static field initializer. It is then
        /// shared by every RaldaVio instance and every thread that reaches it, and nothing in
        /// this part recreates one per call. If any of these constructors throws, the type
        /// initializer fails. After that, every later use of RaldaVio throws
        /// TypeInitializationException for the rest of the AppDomain, so these constructors must
        /// not depend on anything that can be missing when the type first loads.
        /// </summary>
        private static Wlan11axAPI _n7617_ax_ofdma = new Wlan11axAPI(ModelNumber.N7617);
        /// <summary>
        /// A second Wlan11axAPI built with the same ModelNumber.N7617 argument as _n7617_ax_ofdma;
        /// each field gets its own new expression, so the two fields never refer to the same
        /// object.
        /// </summary>
        private static Wlan11axAPI _n7617_ax = new Wlan11axAPI(ModelNumber.N7617);
        /// <summary>
        /// Built with the same ModelNumber.N7617 argument as the 11ax handles and, like them,
        /// created once when the type loads and then shared, so any state this object keeps is seen
        /// by every RaldaVio instance and thread.
        /// </summary>
        private static Wlan11acAPI _n7617_ac = new Wlan11acAPI(ModelNumber.N7617);
        /// <summary>
        /// Unlike every other handle here, this one is constructed with no ModelNumber argument, so
        /// whatever model it targets is left to Waveform11n itself rather than chosen in this file.
        /// </summary>
        private static Waveform11n _n7617_n = new Waveform11n();
        /// <summary>
        /// The only MIMO handle in this part; it is a separate object of a different type from
        /// _n7617_n above, so nothing in this file links the two.
        /// </summary>
        private static MimoAPI _n7617Mimo_n = new MimoAPI(ModelNumber.N7617);
        /// <summary>
        /// First of two LegacyAPI handles built from the same argument; as with the two 11ax
        /// handles, _n7617_ag and _n7617_b come from separate new expressions and never refer to
        /// the same object.
        /// </summary>
        private static LegacyAPI _n7617_ag = new LegacyAPI(ModelNumber.N7617);
        /// <summary>
        /// As a static field with an initializer, this handle is created before the static
        /// constructor body below runs, and after the initializers written above it in this file,
        /// which run in textual order.
        /// </summary>
        private static LegacyAPI _n7617_b = new LegacyAPI(ModelNumber.N7617);
        /// <summary>
        /// One flag for the whole AppDomain rather than one per instance: it starts false when the
        /// type loads and this part never changes it, so a change made anywhere is seen by every
        /// RaldaVio instance.
        /// </summary>
        private static bool firstWaweformConfiguration = false;
        /// <summary>
        /// Runs at most once per AppDomain, after the static field initializers above have
        /// completed; the runtime runs it before the first instance is created or any static member
        /// is used, and other threads that reach the type wait until it finishes. Each Add below
        /// throws ArgumentException if its key is already in the dictionary, and an exception here
        /// fails type initialization just as a failing field initializer does.
        /// </summary>
        static RaldaVio()
        {
            // The dictionary is keyed by byte, so it can hold at most 256 rows, keys 0 through
            // 255; each integer literal used as a key below is a constant that fits in a byte, and
            // each named constant used as a key must also convert to byte. Once the constructor
            // completes, every byte value is a key, so a byte lookup into this table cannot miss.
            var ru_0 = new System.Collections.Generic.Dictionary<byte, RuToneAllocation>();
            // Keys 0 through 15 each stand alone, NumberOfEntries 1, and IndicesHex is the key
            // written as two upper-case hex digits. Their arrangements follow one rule: each of
            // the four low bits of the key merges one pair of 26 values into a single 52, while
            // the middle 26 never changes. Bit 3 merges the first pair, bit 2 the second, bit 1
            // the third and bit 0 the fourth, so RuCount is 9 minus the number of set bits. Key 0
            // has no bits set: nine 26 values, RuCount 9.
            ru_0.Add(0, new RuToneAllocation()
            {
                IndicesHex = "00",
                RuCount = 9,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 26, 26, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 1 sets only bit 0, so the last pair of 26 values becomes one 52 and RuCount
            // drops from 9 to 8.
            ru_0.Add(1, new RuToneAllocation()
            {
                IndicesHex = "01",
                RuCount = 8,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 26, 26, 52 },
                NumberOfEntries = 1
            });
            // Key 2 sets only bit 1: the pair just after the fixed middle 26 becomes 52, giving
            // five 26 values, then 52, then two 26 values, eight values in all.
            ru_0.Add(2, new RuToneAllocation()
            {
                IndicesHex = "02",
                RuCount = 8,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 52, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 3 is 0011: bits 1 and 0 merge both pairs right of the middle 26, and two set
            // bits give RuCount 9 - 2 = 7, matching the seven array values.
            ru_0.Add(3, new RuToneAllocation()
            {
                IndicesHex = "03",
                RuCount = 7,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 52, 52 },
                NumberOfEntries = 1
            });
            // Key 4 is 0100: bit 2 merges the second pair, the one just left of the middle 26,
            // giving 26, 26, 52, then the middle 26, then four 26 values; RuCount 8.
            ru_0.Add(4, new RuToneAllocation()
            {
                IndicesHex = "04",
                RuCount = 8,
                RuArrangement = new int[] { 26, 26, 52, 26, 26, 26, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 5 is 0101: bits 2 and 0 merge the second and the last pair, two merges, so
            // RuCount is 7.
            ru_0.Add(5, new RuToneAllocation()
            {
                IndicesHex = "05",
                RuCount = 7,
                RuArrangement = new int[] { 26, 26, 52, 26, 26, 26, 52 },
                NumberOfEntries = 1
            });
            // Key 6 is 0110: bits 2 and 1 merge the pairs on either side of the middle 26, so the
            // array reads 52, 26, 52 around its centre.
            ru_0.Add(6, new RuToneAllocation()
            {
                IndicesHex = "06",
                RuCount = 7,
                RuArrangement = new int[] { 26, 26, 52, 26, 52, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 7 is 0111: three set bits give RuCount 6, and only the first pair is still two
            // 26 values.
            ru_0.Add(7, new RuToneAllocation()
            {
                IndicesHex = "07",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 52, 26, 52, 52 },
                NumberOfEntries = 1
            });
            // Key 8 is 1000: bit 3 merges the first pair, so this is the first row whose array
            // starts with 52; IndicesHex is "08".
            ru_0.Add(8, new RuToneAllocation()
            {
                IndicesHex = "08",
                RuCount = 8,
                RuArrangement = new int[] { 52, 26, 26, 26, 26, 26, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 9 is 1001: the first and last pairs are merged, putting 52 at both ends of the
            // array; RuCount 7.
            ru_0.Add(9, new RuToneAllocation()
            {
                IndicesHex = "09",
                RuCount = 7,
                RuArrangement = new int[] { 52, 26, 26, 26, 26, 26, 52 },
                NumberOfEntries = 1
            });
            // From key 10 on, IndicesHex uses upper-case letters, "0A" here and "0B" through "0F"
            // below. Key 10 is 1010: bits 3 and 1 merge the first pair and the pair right of the
            // middle 26.
            ru_0.Add(10, new RuToneAllocation()
            {
                IndicesHex = "0A",
                RuCount = 7,
                RuArrangement = new int[] { 52, 26, 26, 26, 52, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 11 is 1011: three set bits, so three merges and RuCount 9 - 3 = 6.
            ru_0.Add(11, new RuToneAllocation()
            {
                IndicesHex = "0B",
                RuCount = 6,
                RuArrangement = new int[] { 52, 26, 26, 26, 52, 52 },
                NumberOfEntries = 1
            });
            // Key 12 is 1100: both pairs left of the middle 26 are merged, giving 52, 52, then
            // five 26 values; RuCount 7.
            ru_0.Add(12, new RuToneAllocation()
            {
                IndicesHex = "0C",
                RuCount = 7,
                RuArrangement = new int[] { 52, 52, 26, 26, 26, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 13 is 1101: bits 3, 2 and 0 set, three merges, RuCount 6, with only the pair
            // just right of the middle left split.
            ru_0.Add(13, new RuToneAllocation()
            {
                IndicesHex = "0D",
                RuCount = 6,
                RuArrangement = new int[] { 52, 52, 26, 26, 26, 52 },
                NumberOfEntries = 1
            });
            // Key 14 is 1110: three merges again, RuCount 6; here only the last pair stays as two
            // 26 values.
            ru_0.Add(14, new RuToneAllocation()
            {
                IndicesHex = "0E",
                RuCount = 6,
                RuArrangement = new int[] { 52, 52, 26, 52, 26, 26 },
                NumberOfEntries = 1
            });
            // Key 15 is 1111: all four bits set, all four pairs merged, RuCount 9 - 4 = 5, the
            // smallest count among keys 0 through 15.
            ru_0.Add(15, new RuToneAllocation()
            {
                IndicesHex = "0F",
                RuCount = 5,
                RuArrangement = new int[] { 52, 52, 26, 52, 52 },
                NumberOfEntries = 1
            });
            // This key is the named constant m_wlamMaxMimoChannels, not a literal. The literal
            // keys in this constructor cover every byte value except 16 and 20, and
            // USER_INFO_ELEMENT_COUNT below is the only other named key; since Add rejects a key
            // already present, the constructor can only complete if these two constants are 16 and
            // 20 in some order. Any other value throws and fails type initialization, so a change
            // to either constant elsewhere decides whether RaldaVio can load at all. The same
            // constant also sets NumberOfEntries for keys 96 through 111.
            ru_0.Add(m_wlamMaxMimoChannels, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // Keys 16 through 23 hold eight equal rows under "10": IndicesHex is the key with its
            // low three bits cleared, so key 19, 0001 0011, becomes 0001 0000, which is 16,
            // written "10". NumberOfEntries 8 equals the number of keys sharing that text.
            ru_0.Add(17, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // These rows carry equal values but are separate objects with separate arrays, so
            // changing a field on the row for one key leaves the rows for the other keys of the
            // group as they were.
            ru_0.Add(18, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // RuCount 3 matches the three array values; unlike every row from 0 through 15, which
            // all keep the middle 26, this arrangement has no 26 at all.
            ru_0.Add(19, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // Second named key; as worked out at the m_wlamMaxMimoChannels row, it can only be 16
            // or 20 once the constructor completes. Both named keys get the same "10" row, so the
            // finished table is the same whichever constant takes which value.
            ru_0.Add(USER_INFO_ELEMENT_COUNT, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // Keys 21 through 23 repeat the row exactly; the low three bits of the key, 101 for
            // key 21, change none of the fields, so every key of the group maps to the same
            // arrangement.
            ru_0.Add(21, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(22, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // Key 23, 0001 0111, ends the "10" group: its low three bits 111 are at their highest,
            // and adding one sets bit 3 and moves the key into the "18" group.
            ru_0.Add(23, new RuToneAllocation()
            {
                IndicesHex = "10",
                RuCount = 3,
                RuArrangement = new int[] { 52, 52, 106 },
                NumberOfEntries = 8
            });
            // Keys 24 through 31 mirror the "10" group, with 106 first and then two 52 values.
            // IndicesHex is again the key with its low three bits cleared: key 27, 0001 1011,
            // becomes 0001 1000, which is 24, written "18".
            ru_0.Add(24, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            // Bit 3 is what separates this group from the one before: 24 is 0001 1000 while 16 is
            // 0001 0000, and the two groups differ only in the order of their values.
            ru_0.Add(25, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(26, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(27, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(28, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(29, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(30, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(31, new RuToneAllocation()
            {
                IndicesHex = "18",
                RuCount = 3,
                RuArrangement = new int[] { 106, 52, 52 },
                NumberOfEntries = 8
            });
            // Keys 32 through 39 share "20": five 26 values then 106, RuCount 6. From here to key
            // 95, bits 4 and 3 of the key merge pairs of 26 values into 52 on the side away from
            // the 106, in the same way the low four bits do for keys 0 through 15.
            ru_0.Add(32, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            // Within keys 32 through 39 only bits 2 to 0 vary, and none of them changes the row;
            // "20" is key 32 in hex.
            ru_0.Add(33, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(34, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(35, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(36, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(37, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(38, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(39, new RuToneAllocation()
            {
                IndicesHex = "20",
                RuCount = 6,
                RuArrangement = new int[] { 26, 26, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            // Key 40 is 0010 1000: bit 3 merges the second pair left of the middle 26, giving 26,
            // 26, 52, 26, 106 and RuCount 5, one less than the "20" group.
            ru_0.Add(40, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(41, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(42, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(43, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(44, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            // Key 45, 0010 1101, still maps to "28": its low bits 101 are cleared, and bit 3 is
            // what keeps it out of the "20" group.
            ru_0.Add(45, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(46, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(47, new RuToneAllocation()
            {
                IndicesHex = "28",
                RuCount = 5,
                RuArrangement = new int[] { 26, 26, 52, 26, 106 },
                NumberOfEntries = 8
            });
            // Key 48 is 0011 0000: bit 4 merges the first pair instead, putting 52 at the start;
            // RuCount is again 5, because one merge removes one value whichever pair it takes.
            ru_0.Add(48, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(49, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(50, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(51, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(52, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(53, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(54, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(55, new RuToneAllocation()
            {
                IndicesHex = "30",
                RuCount = 5,
                RuArrangement = new int[] { 52, 26, 26, 26, 106 },
                NumberOfEntries = 8
            });
            // Key 56, 0011 1000, sets both bits 4 and 3: both pairs left of the middle become 52,
            // leaving 52, 52, 26, 106 and RuCount 4, the smallest count in keys 32 through 63.
            ru_0.Add(56, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(57, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(58, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(59, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(60, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(61, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(62, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            ru_0.Add(63, new RuToneAllocation()
            {
                IndicesHex = "38",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 26, 106 },
                NumberOfEntries = 8
            });
            // At key 64 bit 6 of the key is set and the 106 moves to the front: 106, then five 26
            // values. For keys 64 through 95, bit 4 merges the pair just after the middle 26 and
            // bit 3 merges the last pair, the opposite side from keys 32 through 63.
            ru_0.Add(64, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(65, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(66, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(67, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(68, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(69, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(70, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(71, new RuToneAllocation()
            {
                IndicesHex = "40",
                RuCount = 6,
                RuArrangement = new int[] { 106, 26, 26, 26, 26, 26 },
                NumberOfEntries = 8
            });
            // Key 72, 0100 1000, sets bit 3, so the last pair becomes 52: 106, 26, 26, 26, 52,
            // RuCount 5.
            ru_0.Add(72, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(73, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(74, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(75, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(76, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(77, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(78, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(79, new RuToneAllocation()
            {
                IndicesHex = "48",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 26, 26, 52 },
                NumberOfEntries = 8
            });
            // Key 80, 0101 0000, sets bit 4, merging the pair right after the middle 26: 106, 26,
            // 52, 26, 26, RuCount 5.
            ru_0.Add(80, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(81, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(82, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(83, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(84, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(85, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(86, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            ru_0.Add(87, new RuToneAllocation()
            {
                IndicesHex = "50",
                RuCount = 5,
                RuArrangement = new int[] { 106, 26, 52, 26, 26 },
                NumberOfEntries = 8
            });
            // Key 88, 0101 1000, sets both bits: 106, 26, 52, 52, RuCount 4, which is the
            // arrangement of keys 56 through 63 read back to front.
            ru_0.Add(88, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(89, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(90, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(91, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(92, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(93, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(94, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            ru_0.Add(95, new RuToneAllocation()
            {
                IndicesHex = "58",
                RuCount = 4,
                RuArrangement = new int[] { 106, 26, 52, 52 },
                NumberOfEntries = 8
            });
            // Keys 96 through 111 form one group of sixteen, twice the size of the groups before
            // it: IndicesHex "60" is the key with its low four bits cleared, so key 100, 0110
            // 0100, becomes 0110 0000. Both values are 106 and RuCount is 2. NumberOfEntries comes
            // from m_wlamMaxMimoChannels, which, as worked out at that key, is 16 or 20 once the
            // constructor completes.
            ru_0.Add(96, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(97, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(98, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(99, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(100, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(101, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(102, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(103, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            // Key 104, 0110 1000, shows that bit 3 plays no part in this group, unlike keys 32
            // through 95 where it merges a pair; keys 96 and 104 get equal rows.
            ru_0.Add(104, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(105, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(106, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(107, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(108, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(109, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(110, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            ru_0.Add(111, new RuToneAllocation()
            {
                IndicesHex = "60",
                RuCount = 2,
                RuArrangement = new int[] { 106, 106 },
                NumberOfEntries = m_wlamMaxMimoChannels
            });
            // Key 112 stands alone again with NumberOfEntries 1, and IndicesHex "70" is the key
            // itself in hex, as with keys 113 to 115 below. Four 52 values and no 26 or 106;
            // RuCount 4 matches the array.
            ru_0.Add(112, new RuToneAllocation()
            {
                IndicesHex = "70",
                RuCount = 4,
                RuArrangement = new int[] { 52, 52, 52, 52 },
                NumberOfEntries = 1
            });
            // RuCount is 0 here while RuArrangement holds one value, 242, so for this row the two
            // fields give different counts, 0 and 1; the same holds for keys 114 to 127 and 216 to
            // 255.
            ru_0.Add(113, new RuToneAllocation()
            {
                IndicesHex = "71",
                RuCount = 0,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 1
            });
            // Key 114 holds 484, twice 242; keys 200 through 207 hold the same number, written
            // there as 2 * 242.
            ru_0.Add(114, new RuToneAllocation()
            {
                IndicesHex = "72",
                RuCount = 0,
                RuArrangement = new int[] { 484 },
                NumberOfEntries = 1
            });
            // Key 115 holds 996, the largest value in any array of the table; keys 208 through 215
            // hold one such value and keys 216 through 223 hold two.
            ru_0.Add(115, new RuToneAllocation()
            {
                IndicesHex = "73",
                RuCount = 0,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 1
            });
            // Keys 116 through 119 are a group of four sharing "74": key 118, 0111 0110, with its
            // low two bits cleared becomes 0111 0100, which is 116, written "74". The arrangement
            // is the single value 0 and NumberOfEntries is 4. Every array in this table, these
            // included, has at least one element, so RuArrangement[0] can be read for any key.
            ru_0.Add(116, new RuToneAllocation()
            {
                IndicesHex = "74",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            ru_0.Add(117, new RuToneAllocation()
            {
                IndicesHex = "74",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            ru_0.Add(118, new RuToneAllocation()
            {
                IndicesHex = "74",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            ru_0.Add(119, new RuToneAllocation()
            {
                IndicesHex = "74",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            // Keys 120 through 123 form a second group of four under "78", again with the low two
            // bits cleared: key 123, 0111 1011, becomes 0111 1000. All other fields match keys 116
            // through 119.
            ru_0.Add(120, new RuToneAllocation()
            {
                IndicesHex = "78",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            ru_0.Add(121, new RuToneAllocation()
            {
                IndicesHex = "78",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            ru_0.Add(122, new RuToneAllocation()
            {
                IndicesHex = "78",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            ru_0.Add(123, new RuToneAllocation()
            {
                IndicesHex = "78",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 4
            });
            // Keys 124 through 127 share "7C", a third group of four with the same 0 arrangement,
            // but NumberOfEntries here is 8. Key 127 is the last key with bit 7 clear.
            ru_0.Add(124, new RuToneAllocation()
            {
                IndicesHex = "7C",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 8
            });
            ru_0.Add(125, new RuToneAllocation()
            {
                IndicesHex = "7C",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 8
            });
            ru_0.Add(126, new RuToneAllocation()
            {
                IndicesHex = "7C",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 8
            });
            ru_0.Add(127, new RuToneAllocation()
            {
                IndicesHex = "7C",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 8
            });
            // Keys 128 through 191, every byte whose top two bits are 10, form the largest group
            // so far: 64 rows under "80", with NumberOfEntries 64. Clearing the low six bits of
            // any of them gives 1000 0000; key 150, 1001 0110, becomes 1000 0000. The arrangement
            // is 106, 26, 106 and RuCount 3 matches it.
            ru_0.Add(128, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(129, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(130, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(131, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(132, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(133, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(134, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(135, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            // Key 136, 1000 1000, also maps to "80": in this group bit 3, which merges a pair for
            // keys 32 through 95, changes nothing.
            ru_0.Add(136, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(137, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(138, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(139, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(140, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(141, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(142, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            // Each of the 64 rows builds its own three-element array, so this group allocates 64
            // arrays holding equal values rather than sharing one.
            ru_0.Add(143, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(144, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(145, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(146, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(147, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(148, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(149, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
                });
            ru_0.Add(150, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(151, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(152, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(153, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(154, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(155, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(156, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(157, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(158, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(159, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            // Key 160, 1010 0000, sits in the middle of the group and still maps to "80"; bits 5
            // and below play no part in any field of these rows.
            ru_0.Add(160, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(161, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(162, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(163, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(164, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(165, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(166, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(167, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(168, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(169, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(170, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(171, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(172, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(173, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(174, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            // The 64 rows are added in key order, one Add each; a second Add for any of these keys
            // would throw and fail type initialization, so keys must stay unique whenever rows are
            // edited.
            ru_0.Add(175, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(176, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(177, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(178, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(179, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(180, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(181, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(182, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(183, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(184, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(185, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(186, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(187, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(188, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(189, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            ru_0.Add(190, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            // Key 191, 1011 1111, ends the "80" group; the next key, 192, is the first with both
            // top bits set.
            ru_0.Add(191, new RuToneAllocation()
            {
                IndicesHex = "80",
                RuCount = 3,
                RuArrangement = new int[] { 106, 26, 106 },
                NumberOfEntries = 64
            });
            // Keys 192 through 199 share "C0": one 242 value, RuCount 1 matching the array,
            // NumberOfEntries 8. From here to key 223 the groups are eight keys each again, with
            // the low three bits cleared in IndicesHex: key 197, 1100 0101, becomes 1100 0000.
            ru_0.Add(192, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(193, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(194, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(195, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(196, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(197, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(198, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(199, new RuToneAllocation()
            {
                IndicesHex = "C0",
                RuCount = 1,
                RuArrangement = new int[] { 242 },
                NumberOfEntries = 8
            });
            // Keys 200 through 207 share "C8". The value 2 * 242 is a constant expression the
            // compiler folds to 484, the same number key 114 holds, so either spelling yields an
            // equal array.
            ru_0.Add(200, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(201, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(202, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(203, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(204, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(205, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(206, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            ru_0.Add(207, new RuToneAllocation()
            {
                IndicesHex = "C8",
                RuCount = 1,
                RuArrangement = new int[] { 2 * 242 },
                NumberOfEntries = 8
            });
            // Keys 208 through 215 share "D0" and hold one 996 value, RuCount 1; key 213, 1101
            // 0101, with its low three bits cleared becomes 1101 0000, which is 208.
            ru_0.Add(208, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(209, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(210, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(211, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(212, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(213, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(214, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(215, new RuToneAllocation()
            {
                IndicesHex = "D0",
                RuCount = 1,
                RuArrangement = new int[] { 996 },
                NumberOfEntries = 8
            });
            // Keys 216 through 223 share "D8" and hold two 996 values, the only two-value arrays
            // from key 113 onward, while RuCount is 0 for the whole group.
            ru_0.Add(216, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(217, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(218, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(219, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(220, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(221, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            // Key 222, 1101 1110, gives "D8" once its low three bits are cleared: 1101 1000, which
            // is 216.
            ru_0.Add(222, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            ru_0.Add(223, new RuToneAllocation()
            {
                IndicesHex = "D8",
                RuCount = 0,
                RuArrangement = new int[] { 996, 996 },
                NumberOfEntries = 8
            });
            // Keys 224 through 255, the last 32 byte values, share "E0" with NumberOfEntries 32,
            // equal to the number of keys in the group. Clearing the low five bits of any of them
            // gives 1110 0000; key 240, 1111 0000, becomes 1110 0000.
            ru_0.Add(224, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(225, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(226, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(227, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(228, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(229, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(230, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            // Key 231, 1110 0111, still maps to "E0"; bit 4 is also cleared when forming the text,
            // which is why this group spans 32 keys rather than 8.
            ru_0.Add(231, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(232, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(233, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(234, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(235, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(236, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(237, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(238, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            // Each row here is again its own object; the group adds 32 rows with equal field
            // values, each with its own one-element array.
            ru_0.Add(239, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(240, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(241, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(242, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(243, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(244, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(245, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(246, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(247, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(248, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(249, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(250, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(251, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(252, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(253, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            ru_0.Add(254, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            // Key 255 is the largest value a byte can hold, so this Add completes the table: with
            // 16 and 20 supplied by the two named keys, the dictionary now holds 256 rows, one for
            // every byte value.
            ru_0.Add(255, new RuToneAllocation()
            {
                IndicesHex = "E0",
                RuCount = 0,
                RuArrangement = new int[] { 0 },
                NumberOfEntries = 32
            });
            // The table is assigned only after every row is in place. This happens inside the type
            // initializer, so no thread going through RaldaVio sees a partly filled table.
            // Nothing in this constructor removes or replaces rows once they are added.
            RuAllocationTable = ru_0;
        }
    }
}
