/*
 * Builds and parses IEEE 488.2 definite-length binary blocks, which have the form "#<digit
 * count><byte count><bytes>". The numeric-array constructors pack values big-endian into Data. The
 * string constructor finds the first well-formed block in a command and records where its '#'
 * sits. GetHeader and ToString rebuild the header from Data's length, and GetTextPriorToBlock and
 * GetTextAfterBlock cut the stored command around the block using IndexOf and Data. Text and bytes
 * convert through the single-byte code page from GetEncoder, so one character always maps to one
 * byte.
 */
using System;
using System.Configuration;
using System.Text;

namespace Agilent.Interceptor.Framework
{
    public class BinaryBlock
    {
        /// <summary>
        /// Code page used for every conversion between block text and bytes. Because it is
        /// single-byte, character counts equal byte counts, which the offset arithmetic in
        /// GetTextAfterBlock relies on.
        /// </summary>
        public const Int32 IEEE_CODEPAGE = 1252;
        
        private String _OriginalCommandString = "";
        /// <summary>
        /// Set only by HandleTrailingNewline, when an extra newline byte has been appended that the
        /// header's byte count must leave out.
        /// </summary>
        private bool _ExcludeLastCharFromHeaderByteCount;
        /// <summary>
        /// Position of the '#' in the original command. -1 means no block was found.
        /// </summary>
        private Int32 _IndexOf = -1;
        private byte[] _Data = new byte[0];
        
        public BinaryBlock()
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            _IndexOf = -1;
            _Data = new byte[0];
        }
        public BinaryBlock(Int32 indexOf, byte[] data)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            _IndexOf = indexOf;
            _Data = data;
        }
        /// <summary>
        /// Wraps the given array as is, with no copy, and sets IndexOf to 0.
        /// </summary>
        public BinaryBlock(byte[] inputArray)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            _Data = inputArray;
            _IndexOf = 0;
        }
        public BinaryBlock(double[] inputArray)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            
            // Each double takes 8 bytes, so three values give a 24-byte block.
            byte[] outputBytes = new byte[inputArray.Length * 8];
            for (int valuesIndex = 0; valuesIndex < inputArray.Length; valuesIndex++)
            {
                byte[] longBytes = BitConverter.GetBytes(inputArray[valuesIndex]);
                // BitConverter follows the host's byte order, so reversing gives big-endian output
                // on a little-endian host.
                Array.Reverse(longBytes);
                Array.Copy(longBytes, 0, outputBytes, valuesIndex * 8, 8);
            }
            _Data = outputBytes;
            // Runs after _Data is assigned because it may replace _Data with a copy one byte
            // longer.
            HandleTrailingNewline(outputBytes);
            _IndexOf = 0;
        }
        public BinaryBlock(float[] inputArray)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            
            // Same packing as the double constructor, but 4 bytes per value.
            byte[] outputBytes = new byte[inputArray.Length * 4];
            for (int valuesIndex = 0; valuesIndex < inputArray.Length; valuesIndex++)
            {
                byte[] longBytes = BitConverter.GetBytes(inputArray[valuesIndex]);
                Array.Reverse(longBytes);
                Array.Copy(longBytes, 0, outputBytes, valuesIndex * 4, 4);
            }
            _Data = outputBytes;
            HandleTrailingNewline(outputBytes);
            _IndexOf = 0;
        }
        public BinaryBlock(int[] inputArray)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            
            byte[] outputBytes = new byte[inputArray.Length * 4];
            for (int valuesIndex = 0; valuesIndex < inputArray.Length; valuesIndex++)
            {
                byte[] longBytes = BitConverter.GetBytes(inputArray[valuesIndex]);
                Array.Reverse(longBytes);
                Array.Copy(longBytes, 0, outputBytes, valuesIndex * 4, 4);
            }
            _Data = outputBytes;
            HandleTrailingNewline(outputBytes);
            _IndexOf = 0;
        }
        public BinaryBlock(short[] inputArray)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            
            // Shorts take 2 bytes each.
            byte[] outputBytes = new byte[inputArray.Length * 2];
            for (int valuesIndex = 0; valuesIndex < inputArray.Length; valuesIndex++)
            {
                byte[] longBytes = BitConverter.GetBytes(inputArray[valuesIndex]);
                Array.Reverse(longBytes);
                Array.Copy(longBytes, 0, outputBytes, valuesIndex * 2, 2);
            }
            _Data = outputBytes;
            HandleTrailingNewline(outputBytes);
            _IndexOf = 0;
        }
        public BinaryBlock(string commandString)
        {
            _ExcludeLastCharFromHeaderByteCount = false;
            
            _OriginalCommandString = commandString;
            int indexOf = -1;
            byte[] data = new byte[0];
            
            //#0
            //#02AB
            //#210ABCDEFGHIJ
            int iIndex = commandString.IndexOf('#');
            if (iIndex > -1)
            {
                int startIndex = 0;
                // Each '#' is tried in turn, so a '#' that does not start a valid header is passed
                // over and the search goes on after it.
                while ((iIndex = commandString.IndexOf('#', startIndex)) > -1)
                {
                    startIndex = iIndex + 1;
                    if (startIndex > commandString.Length)
                        break;
                    else
                    {
                        // need at least 4 characters after #
                        if (iIndex + 3 < commandString.Length)
                        {
                            int countDigits;
                            int count = 0;
                            // The character after '#' must be a digit giving how many digits the
                            // byte count has. A digit of 0 leaves an empty count string, which
                            // TryParse rejects, so that '#' is skipped.
                            if (Int32.TryParse(commandString[iIndex + 1].ToString(), out countDigits))
                            {
                                if (iIndex + 2 + countDigits <= commandString.Length)
                                {
                                    if (Int32.TryParse(commandString.Substring(iIndex + 2, countDigits), out count))
                                    {
                                        // Offset from '#' to the end of the block. For
                                        // "#210ABCDEFGHIJ" it is 2 + 2 + 10 = 14, the whole
                                        // length.
                                        int indexOfEndOfBinaryBlock = 2 + countDigits + count;
                                        // A block is accepted only if all its declared bytes fit
                                        // in the string. If they don't, the search moves on to the
                                        // next '#'.
                                        if (commandString.Length >= iIndex + indexOfEndOfBinaryBlock)
                                        {
                                            indexOf = iIndex;
                                            String blockData = commandString.Substring(iIndex + 2 + countDigits, count);
                                            data = GetEncoder().GetBytes(blockData);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // With no match, IndexOf stays -1 and Data stays empty.
            _IndexOf = indexOf;
            _Data = data;
        }
        
        /// <summary>
        /// If the block ends in a newline byte and the IeeeDoubleNewline app setting exists with
        /// any value, a second newline is appended and left out of the header count. For example, 8
        /// bytes ending in 0x0A become 9 bytes with the header "#18".
        /// </summary>
        private void HandleTrailingNewline(byte[] outputBytes)
        {
            // VSA tries to strip newlines from the end of binary block output.  
            // Interceptor cannot strip the newline, but can report the additional
            // byte in the header.
            if (outputBytes.Length > 0
                && outputBytes[outputBytes.Length - 1] == (byte)'\n' 
                && ConfigurationManager.AppSettings.Get("IeeeDoubleNewline") != null)
            {
                Output.Log("VSA_SCPI", "Last byte in a binary block is 0x0A", "", "");
                
                byte[] tempBytes = new byte[outputBytes.Length + 1];
                outputBytes.CopyTo(tempBytes, 0);
                tempBytes[outputBytes.Length] = (byte)'\n';
                _Data = tempBytes;
                _ExcludeLastCharFromHeaderByteCount = true;
            }
        }
        
        /// <summary>
        /// Any failure to load the code page is rethrown as an ApplicationException carrying the
        /// original message.
        /// </summary>
        public static Encoding GetEncoder()
        {
            Encoding encoder = null;
            
            try
            {
                encoder = Encoding.GetEncoding(IEEE_CODEPAGE);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Interceptor requires codepage 1252 (iso-8859-1) in order "
                    + "to convert between IEEE byte arrays and System.String.  " 
                    + e.Message);
            }
            return encoder;
        }
        
        public override string ToString()
        {
            Encoding encoder = GetEncoder();
            // The header is rebuilt from Data, and the bytes are decoded one character per byte.
            string outputString = GetHeader() + encoder.GetString(_Data, 0, _Data.Length);
            return outputString;
        }
        
        public string GetHeader()
        {
            int byteCount = _Data.Length;
            if (_ExcludeLastCharFromHeaderByteCount)
                byteCount -= 1;
            // The header is '#', then the number of digits in the count, then the count. So 10
            // bytes give "#210", and an empty block gives "#10".
            string header = "#" + byteCount.ToString().Length.ToString() + byteCount.ToString();
            return header;
        }
        
        public int IndexOf
        {
            get { return _IndexOf; }
            set { _IndexOf = value; }
        }
        
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        
        public string GetTextPriorToBlock()
        {
            string textPriorToBlock = "";
            try
            {
                // Returns the command up to the '#'. Any exception, such as IndexOf being -1 after
                // a failed parse, yields "".
                textPriorToBlock = _OriginalCommandString.Substring(0, _IndexOf);
            }
            catch { }
            return textPriorToBlock;
        }
        
        /// <summary>
        /// The length is taken from the original header's digit count and the data. Any failure,
        /// such as an out-of-range index, gives "".
        /// </summary>
        public string GetTextAfterBlock()
        {
            string textAfterBlock = "";
            try
            {
                // For "DATA #210ABCDEFGHIJ;X", IndexOf is 5, so the offset is 5 + 2 + 2 + 10 = 19
                // and the result is ";X".
                textAfterBlock = _OriginalCommandString.Substring(_IndexOf + 2 + (_OriginalCommandString[_IndexOf + 1] - '0') + this._Data.Length);    
            }
            catch { }
            return textAfterBlock;
        }
        
        public bool CommandContinuesAfterBlock()
        {
            // Only whitespace after the block counts as nothing, so trailing spaces or a newline
            // give false.
            string textAfterBlock = this.GetTextAfterBlock().Trim();
            if (textAfterBlock != "")
                return true;
            
            return false;
        }
    }
    
    
}
