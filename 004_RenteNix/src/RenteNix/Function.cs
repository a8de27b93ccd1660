using System;
using System.Text;

namespace RenteNix
{
    /// <summary>
    /// Hex and bit conversions for the MAC address and frame control fields. A bit array holds
    /// one bit (0 or 1) per element, most significant bit first, so its last element is the LSB.
    /// </summary>
    public static class Function
    {
        /// <summary>
        /// Drops an optional 0x prefix and the separators space, ':', '-' and '.', and gives the
        /// digits in upper case. For example "01:00:00:c0:ff:ee" gives "010000C0FFEE". Any other
        /// character gives "", which no caller accepts as a valid length.
        /// </summary>
        public static string FormatHex(string hex)
        {
            string s = hex.Trim();
            if (s.StartsWith("0x") || s.StartsWith("0X"))
                s = s.Substring(2);
            StringBuilder digits = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (Uri.IsHexDigit(c))
                    digits.Append(char.ToUpperInvariant(c));
                else if (c != ' ' && c != ':' && c != '-' && c != '.')
                    return "";
            }
            return digits.ToString();
        }

        /// <summary>
        /// "0800" gives { 0x08, 0x00 }. The string must hold an even number of hex digits.
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// { 0x08, 0x00 } gives "0800".
        /// </summary>
        public static string BytesToHexString(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(2 * bytes.Length);
            foreach (byte b in bytes)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        /// <summary>
        /// Eight bits per byte, most significant bit first: 0x08 gives 0,0,0,0,1,0,0,0.
        /// </summary>
        public static byte[] ByteToBitConvert(byte[] bytes)
        {
            byte[] bits = new byte[8 * bytes.Length];
            for (int i = 0; i < bits.Length; i++)
                bits[i] = (byte)((bytes[i / 8] >> (7 - i % 8)) & 1);
            return bits;
        }

        /// <summary>
        /// The reverse of ByteToBitConvert: fills bytes from bits, eight bits per byte.
        /// </summary>
        public static void BitToByteConvert(byte[] bits, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = 0;
                for (int j = 0; j < 8; j++)
                    b = (b << 1) | (bits[8 * i + j] & 1);
                bytes[i] = (byte)b;
            }
        }

        /// <summary>
        /// Reads the bits as one number whose LSB is the last element.
        /// </summary>
        public static void BitsToInt64LastLSB(byte[] bits, out long value)
        {
            value = 0;
            foreach (byte bit in bits)
                value = (value << 1) | (long)(bit & 1);
        }

        /// <summary>
        /// Writes the low bits.Length bits of value, the LSB into the last element.
        /// </summary>
        public static void Int64ToBitsLastLSB(long value, byte[] bits)
        {
            for (int i = bits.Length - 1; i >= 0; i--, value >>= 1)
                bits[i] = (byte)(value & 1);
        }

        /// <summary>
        /// Reads the bits as one number whose LSB is the last element.
        /// </summary>
        public static void BitsToIntLastLSB(byte[] bits, out uint value)
        {
            value = 0;
            foreach (byte bit in bits)
                value = (value << 1) | (uint)(bit & 1);
        }

        /// <summary>
        /// Writes the low bits.Length bits of value, the LSB into the last element.
        /// </summary>
        public static void IntToBitsLastLSB(uint value, byte[] bits)
        {
            for (int i = bits.Length - 1; i >= 0; i--, value >>= 1)
                bits[i] = (byte)(value & 1);
        }
    }
}
