// Example host (examples/Host): the connection table and the VisaDevicePipeline delegates. Each
// device name of the table gets one session of the VISA replacement (stubs/Visa), opened on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.Interceptor.Framework;
using Ivi.Visa.Interop;

namespace Host
{
    /// <summary>
    /// Gives VisaDevicePipeline one delegate per operation, and every one reaches the instrument
    /// through Session. Session opens one MessageSession per device name on first use, caches it
    /// under a lock and reapplies the timeout on each call. List and number writes become invariant
    /// text sent through WriteString, while list and number reads parse one ReadString line.
    /// Dispose closes and forgets every cached session, so a call made after it opens a new one.
    /// </summary>
    public sealed class Connections : IDisposable
    {
        /// <summary>
        /// Keyed by device name; a name that is not here makes Session and the connection-string
        /// delegate throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, TargetConnectionInfo> table;
        private readonly Dictionary<string, MessageSession> sessions = new Dictionary<string, MessageSession>();

        public VisaDevicePipeline Pipeline { get; private set; }

        /// <summary>table: device name (e.g. "SA") to VISA address.</summary>
        public Connections(IEnumerable<KeyValuePair<string, string>> addresses)
        {
            // ToDictionary throws ArgumentException when two entries share a device name.
            table = addresses.ToDictionary(a => a.Key, a => new TargetConnectionInfo(a.Key, a.Value, true));
            Pipeline = new VisaDevicePipeline(WriteString, ReadString, WriteBlock, ReadBlock, WriteList, ReadList,
                WriteNumber, ReadNumber, dev => table[dev].ConnectionString, table, dev => Session(dev, null).Clear());
        }

        private MessageSession Session(string dev, int? timeout)
        {
            // The lock covers lookup, opening and setting the timeout, so two threads never open
            // two sessions for one device; the I/O that follows Session runs outside it.
            lock (sessions)
            {
                MessageSession s;
                if (!sessions.TryGetValue(dev, out s))
                    sessions[dev] = s = (MessageSession)new ResourceManager().Open(table[dev].ConnectionString, AccessMode.NO_LOCK, 2000, "");
                // Set on every call because the session is shared: a null timeout restores the
                // table's current value instead of keeping the last caller's.
                s.Timeout = timeout ?? table[dev].CurrentTimeoutMilliseconds;
                return s;
            }
        }

        private void WriteString(string dev, int? timeout, string command, bool flushAndEnd)
        {
            Session(dev, timeout).WriteString(command);
        }

        /// <summary>One reply line without its terminator.</summary>
        private string ReadString(string dev, int? timeout)
        {
            string line = Session(dev, timeout).ReadLine();
            // Drops a trailing CR LF pair, or else exactly one final character, so "1.5" followed
            // by LF gives "1.5".
            return line.EndsWith("\r\n") ? line.Substring(0, line.Length - 2) : line.Substring(0, line.Length - 1);
        }

        private void WriteBlock(string dev, int? timeout, string command, object data, bool flushToEnd)
        {
            new FormattedIO488 { IO = Session(dev, timeout) }.WriteIEEEBlock(command, data, flushToEnd);
        }

        /// <summary>The block's bytes, whatever block type is asked for.</summary>
        private object ReadBlock(string dev, int? timeout, VisaDevicePipeline.BinaryBlockType type, bool seekToBlock, bool flushToEnd)
        {
            return Session(dev, timeout).ReadBlock(seekToBlock, flushToEnd);
        }

        private void WriteList(string dev, int? timeout, VisaDevicePipeline.AsciiType type, object data, string separator, bool flushAndEnd)
        {
            // A null separator falls back to a comma and each element is formatted by Text, so {1,
            // 2.5} is sent as "1,2.5"; data must be an IEnumerable.
            WriteString(dev, timeout, string.Join(separator ?? ",", ((IEnumerable)data).Cast<object>().Select(Text)), flushAndEnd);
        }

        /// <summary>One reply line split at the separator, as string[].</summary>
        private object ReadList(string dev, int? timeout, VisaDevicePipeline.AsciiType type, string separator)
        {
            // StringSplitOptions.None keeps empty fields: "1,,3" gives three strings, the middle
            // one empty.
            return ReadString(dev, timeout).Split(new[] { string.IsNullOrEmpty(separator) ? "," : separator }, StringSplitOptions.None);
        }

        private void WriteNumber(string dev, int? timeout, VisaDevicePipeline.AsciiType type, object data, bool flushAndEnd)
        {
            WriteString(dev, timeout, Text(data), flushAndEnd);
        }

        private object ReadNumber(string dev, int? timeout, VisaDevicePipeline.AsciiType type, bool flushToEnd)
        {
            double value = double.Parse(ReadString(dev, timeout), NumberStyles.Float, CultureInfo.InvariantCulture);
            // For Int16 and Int32 the double is cast to int, which truncates toward zero: "3.7"
            // gives 3 and "1E3" gives 1000. Every other type stays a double.
            return type == VisaDevicePipeline.AsciiType.Int16 || type == VisaDevicePipeline.AsciiType.Int32 ? (object)(int)value : value;
        }

        private static string Text(object value)
        {
            // Invariant culture keeps 2.5 as "2.5" whatever the thread culture is.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            lock (sessions)
            {
                foreach (var s in sessions.Values) s.Close();
                sessions.Clear();
            }
        }
    }
}
