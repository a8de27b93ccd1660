using System;
using System.Diagnostics;
using Ivi.Visa.Interop;
using Platform;
using Platform.Ext;

namespace RenteNix
{
    /// <summary>
    /// Wraps an already opened VISA session; the constructor assumes the link is up and marks the
    /// instrument Connected without any query.
    /// </summary>
    public class SlaveInstrument : ExtInstrument
    {
        IMessage m_message;
        IFormattedIO488 m_formatted;

        /// <summary>
        /// Creates an instance of the class representing an external Signal Studio instrument.
        /// </summary>
        /// <param name="message">NI-VISA message object to be used for sending and receiving messages. It must not be null.</param>
        /// <param name="formatted">NI-VISA formatted object to be used for sending and receiving formatted messages. It must not be null.</param>
        public SlaveInstrument(IMessage message, IFormattedIO488 formatted)
        {
            m_message = message;
            m_formatted = formatted;

            this.State = StatusState.Connected;
        }

        protected override void ScpiWriteBlock(string prefix, byte[] block)
        {
            // Transfer waveband to player
            try
            {
                // The final true flag asks VISA to send the end-of-message terminator after the
                // block.
                m_formatted.WriteIEEEBlock(prefix, block, true);
            }
            catch (Exception e)
            {
                // Only a lost connection is turned into an IOException here; any other write failure
                // is logged and rethrown.
                if (e.Message.StartsWith("VI_ERROR_CONN_LOST"))
                {
                    log.Error("Connection lost");
                    State = StatusState.Disconnected;
                    throw new System.IO.IOException("Connection lost");
                }
                log.Error("SCPI block write failed ({0})", prefix);
                log.Error(e);
                throw;
            }
        }

        public override byte[] ScpiQueryBlock(string query, bool isSilent = false)
        {
            return ScpiQueryBase<byte[]>(query, () => (byte[])m_formatted.ReadIEEEBlock(IEEEBinaryType.BinaryType_UI1, false, true), isSilent);
        }

        public override string ScpiQuery(string query, bool isSilent = false)
        {
            return ScpiQueryBase<string>(query, () => m_formatted.ReadString().TrimEnd(), isSilent);
        }

        /// <summary>
        /// Errors are matched by the text prefix of the COM exception message, so a changed VISA
        /// error text would fall through to the generic branch.
        /// </summary>
        protected override ReturnT ScpiQueryBase<ReturnT>(string query, Func<ReturnT> readFunction, bool isSilent = false)
        {
            // Once Disconnected, every query fails at once without touching the bus; only code
            // outside this class can reset the state.
            if (this.State == StatusState.Disconnected)
                throw new System.IO.IOException("Not connected.");

            Stopwatch sw;
            ReturnT result = default(ReturnT);
            try
            {
                sw = Stopwatch.StartNew();
                m_formatted.WriteString(query, true);
                result = readFunction();
                if (!isSilent)
                    log.Debug("SCPI >> {0} [{1:0.00}ms]", query, 1000 * sw.ElapsedTicks / (double)Stopwatch.Frequency);
            }
            catch (Exception e)
            {
                if (e.Message.StartsWith("VI_ERROR_CONN_LOST"))
                {
                    log.Error("Connection lost");
                    State = StatusState.Disconnected;
                    throw new System.IO.IOException("Connection lost");
                }
                // A timeout leaves the state as Error, not Disconnected, so the next query is
                // still attempted.
                if (e.Message.StartsWith("VI_ERROR_TMO"))
                {
                    log.Error("Not responding (operation timed out)");
                    State = StatusState.Error;
                    throw new TimeoutException("Not responding");
                }
                log.Error("SCPI query failed ({0})", query);
                log.Error(e);
                // Other failures are logged and return default(ReturnT), which is null for string
                // and byte[] callers.
                return default(ReturnT);
            }
            // A successful query clears an earlier timeout Error state back to Connected.
            if (this.State == StatusState.Error)
                this.State = StatusState.Connected;

            if (!isSilent && result != null)
                log.Debug("SCPI << {0}", result.ToString().Trim());
            return result;
        }
    }
}
