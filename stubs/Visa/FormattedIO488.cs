// Stand-in (stubs/Visa): formatted I/O over a MessageSession.
using System;
using System.IO;
using System.Text;

namespace Ivi.Visa.Interop
{
    public class FormattedIO488 : IFormattedIO488
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public IMessage IO { get; set; }

        private MessageSession Session
        {
            get { return IO as MessageSession ?? throw new IOException("VI_ERROR_INV_OBJECT: no session"); }
        }

        /// <summary>
        /// The flushAndEND argument is ignored in this stub, and the text goes out at once through
        /// IO. In VISA COM, false leaves the text in the formatted I/O buffer and sends no END.
        /// </summary>
        public void WriteString(string data, bool flushAndEND = true)
        {
            IO.WriteString(data);
        }

        public string ReadString()
        {
            return Session.ReadLine();
        }

        /// <summary>Sends the command, then the data as "#&lt;n&gt;&lt;len&gt;&lt;bytes&gt;" and a newline.</summary>
        public void WriteIEEEBlock(string Command, object data, bool flushAndEND = true)
        {
            // The flushAndEND argument is ignored here too: the command, the block and a trailing
            // newline always go out together in one write.
            byte[] bytes = ToBytes(data);
            string len = bytes.Length.ToString();
            var ms = new MemoryStream();
            byte[] head = Latin1.GetBytes(Command + "#" + len.Length + len);
            ms.Write(head, 0, head.Length);
            ms.Write(bytes, 0, bytes.Length);
            ms.WriteByte((byte)'\n');
            Session.WriteBytes(ms.ToArray());
        }

        public object ReadIEEEBlock(IEEEBinaryType type, bool seekToBlock = false, bool flushToEND = true)
        {
            byte[] raw = Session.ReadBlock(seekToBlock, flushToEND);
            switch (type)
            {
                case IEEEBinaryType.BinaryType_I2: return Convert<short>(raw, 2);
                case IEEEBinaryType.BinaryType_I4: return Convert<int>(raw, 4);
                case IEEEBinaryType.BinaryType_R4: return Convert<float>(raw, 4);
                case IEEEBinaryType.BinaryType_R8: return Convert<double>(raw, 8);
                default: return raw;
            }
        }

        private static T[] Convert<T>(byte[] raw, int size) where T : struct
        {
            var result = new T[raw.Length / size];
            Buffer.BlockCopy(raw, 0, result, 0, result.Length * size);
            return result;
        }

        private static byte[] ToBytes(object data)
        {
            if (data is byte[] b) return b;
            if (data is string s) return Latin1.GetBytes(s);
            if (data is Array a)
            {
                var bytes = new byte[Buffer.ByteLength(a)];
                Buffer.BlockCopy(a, 0, bytes, 0, bytes.Length);
                return bytes;
            }
            throw new ArgumentException("VI_ERROR_NSUP_FMT: unsupported block data " + data.GetType());
        }
    }
}
