/*
 * Wraps a VISA message-based session to an instrument. Open connects, reads the identification and
 * option strings and clears status; after that the SCPI methods write a command and may read back
 * a string or a binary block. Every transfer goes through ScpiQueryBase, which maps
 * connection-lost and timeout errors onto State and logs traffic through a shared trace source.
 * Changes to State raise PropertyChanged for both State and StatusString. Service requests are
 * routed through a VISA event handler that either calls a caller's delegate or sets an internal
 * signal that WaitForSRQ blocks on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using Ivi.Visa.Interop;
using System.Dynamic;
using System.Runtime.InteropServices;

namespace Platform
{
    public class InstrumentBase : INotifyPropertyChanged
    {
        #region Attributes
        protected string VisaAddress { get; private set; }
        public string IdnString { get; private set; }
        public string OptionString { get; private set; }

        /// <summary>
        /// Created through TraceExtensions, so listeners added before or after this type
        /// initializes both receive instrument messages.
        /// </summary>
        protected static readonly TraceSource log = TraceExtensions.CreateSource("Instrument");
        private FormattedIO488 formatter;
        private IMessage instrument;
        private IEventManager eventManager;
        private static Dictionary<string, InstrumentBase> cachedInstruments = new Dictionary<string, InstrumentBase>();

        /// <summary>
        /// Marks a class with an identifier string.
        /// </summary>
        [System.AttributeUsage(System.AttributeTargets.Class)]
        public class InstrumenTypeIdentifyerAttribute : System.Attribute
        {
            public InstrumenTypeIdentifyerAttribute(string identifyer)
            {
                this.Identifyer = identifyer;
            }
            public string Identifyer { get; set; }
        }


        private StatusState _State;
        public StatusState State
        {
            get { return _State; }
            // Both notifications are raised because StatusString is derived from State.
            set { _State = value; OnPropertyChanged("State"); OnPropertyChanged("StatusString"); }
        }

        public string StatusString
        {
            get
            {
                return State.ToString();
            }
        }

        #endregion

        #region Public interface

        public int IoTimeout
        {
            // Before a session exists the getter reports 10000 ms and the setter does nothing.
            get { return instrument != null ? instrument.Timeout : 10000; }
            set { if (instrument != null) { instrument.Timeout = value; } }
        }

        /// <summary>
        /// Base instruments expose no settings; subclasses may override this.
        /// </summary>
        public virtual ComponentSettings Settings { get { return null; } }

        #endregion


        #region Instrument control


        public virtual void Open(string visaAddress)
        {
            // The calling thread then formats numbers with '.' as decimal separator, so values
            // this thread formats into SCPI strings read the same on any system locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            State = StatusState.Connecting;
            // Stays null until the connection is confirmed, so a failed open leaves no stale
            // address.
            VisaAddress = null;
            log.Debug("Connecting to '{0}'", visaAddress);
            try
            {
                // Both objects come from the Ivi.Visa.Interop assembly; there is no COM class to
                // create from a class id.
                var rm = new ResourceManager();
                // Opened without a lock and with a 10000 ms open timeout; the same session object
                // serves as both the message interface and the event manager.
                var visaSession = ((IResourceManager3)rm).Open(visaAddress, AccessMode.NO_LOCK, 10000, "");
                instrument = (IMessage)visaSession;
                eventManager = (IEventManager)visaSession;
                // A null session ends the attempt quietly: State returns to NotConnected and no
                // exception is raised.
                if(instrument == null)
                {
                    log.Warning("Cannot connect to '{0}'", visaAddress);
                    State = StatusState.NotConnected;
                    rm = null;
                    return;
                }

                formatter = new FormattedIO488();
                formatter.IO = instrument;

                State = StatusState.Connected;
                VisaAddress = visaAddress;
                // The *IDN? and *OPT? replies are trimmed of surrounding whitespace; *CLS then
                // clears the instrument's status registers and error queue before use.
                IdnString = ScpiQuery("*IDN?").Trim();
                log.TraceInformation("Now connected to: " + IdnString);

                OptionString = ScpiQuery("*OPT?").Trim();
                log.Debug("Instrument options: " + OptionString);
                ScpiCommand("*CLS");

            }
            catch(Exception e)
            {
                // Any failure in the block, including an IOException or TimeoutException from the
                // initial queries, leaves State at NotConnected and is rethrown wrapped in an
                // IOException.
                log.Warning("Cannot connect to instrument on address '{0}'.", visaAddress);
                State = StatusState.NotConnected;
                throw new IOException("An Error occured trying to connect to the instrument", e);
            }
        }

        public virtual void Close()
        {
            // The SRQ handler is removed while the session is still open; State is not changed
            // here.
            FreeSRQHandler();
            if (instrument != null)
            {
                instrument.Close();
            }
        }

        protected virtual void ScpiWriteBlock(string prefix, byte[] block)
        {
            try
            {
                ((IFormattedIO488)formatter).WriteIEEEBlock(prefix, block, true);
            }
            catch (Exception e)
            {
                // VISA errors are recognized by how the exception message starts. A lost
                // connection marks the instrument NotConnected and becomes an IOException; any
                // other error is rethrown unchanged.
                if (e.Message.StartsWith("VI_ERROR_CONN_LOST"))
                {
                    log.Error("Connection lost");
                    State = StatusState.NotConnected;
                    throw new IOException("Connection lost");
                }
                throw;
            }

        }

        public virtual void ScpiCommand(string query)
        {
            // The read function returns null, so nothing is read back and no reply is logged.
            ScpiQueryBase<string>(query, () => null, false);
        }

        public virtual byte[] ScpiQueryBlock(string query, bool isSilent = false)
        {
            // Reads a definite-length block as unsigned bytes and casts the returned object
            // straight to a byte array.
            return ScpiQueryBase<byte[]>(query, () => { return (byte[])((IFormattedIO488)formatter).ReadIEEEBlock(IEEEBinaryType.BinaryType_UI1, false, true); }, isSilent);
        }

        public virtual string ScpiQuery(string query, bool isSilent = false)
        {
            return ScpiQueryBase<string>(query, () => { return formatter.ReadString(); }, isSilent);
        }

        /// <summary>
        /// Only NotConnected blocks a transfer. Connecting and Unresponsive still allow one, which
        /// lets Open run its identification queries.
        /// </summary>
        protected virtual ReturnT ScpiQueryBase<ReturnT>(string query, Func<ReturnT> readFunction, bool isSilent = false) where ReturnT : class
        {
            if (State == StatusState.NotConnected) throw new IOException("Not connected.");

            ReturnT ret = null;
            try
            {
                var timer = Stopwatch.StartNew();
                instrument.WriteString(query);
                ret = readFunction();
                if (!isSilent)
                {
                    // The timer covers both write and read. With a frequency of 10,000,000 ticks
                    // per second, 25,000 ticks logs as 2.50ms.
                    log.Debug(string.Format("SCPI >> {0} [{1:0.00}ms]", query, (1000d * timer.ElapsedTicks / Stopwatch.Frequency)));
                }
            }
            catch (Exception e)
            {
                if (e.Message.StartsWith("VI_ERROR_CONN_LOST"))
                {
                    log.Error("Connection lost");
                    State = StatusState.NotConnected;
                    throw new IOException("Connection lost");
                }
                else if (e.Message.StartsWith("VI_ERROR_TMO"))
                {
                    // A timeout marks the instrument Unresponsive rather than disconnected; the
                    // next successful transfer sets it back to Connected.
                    log.Error("Not responding (operation timed out)");
                    State = StatusState.Unresponsive;
                    throw new TimeoutException("Not responding");
                }
                else
                {
                    // For any other error the status byte is read and the failure logged, and null
                    // is returned instead of throwing, so callers of the query methods must expect
                    // null.
                    instrument.ReadSTB();
                    log.Error("SCPI query failed ({0})", query);
                    log.Error(e);
                    return null;
                }
            }

            if (State == StatusState.Unresponsive) //Recover from unresponsive state
            {
                State = StatusState.Connected;
            }

            if (!isSilent && ret != null) { log.Debug("SCPI << " + ret.ToString().Trim()); }

            return ret;
        }

        public void ScpiCommand(string command, params object[] parameters)
        {
            // Boolean arguments become SCPI ON/OFF before formatting, so ScpiCommand("OUTP {0}",
            // true) sends "OUTP ON". The caller's array is modified in place.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i] is bool) { parameters[i] = ((bool)parameters[i]) ? "ON" : "OFF"; }
            }

            ScpiCommand(string.Format(command, parameters));
        }

        public bool PollStatusEvent()
        {
            // Tests bit 5 (0x20) of the IEEE 488.2 status byte, the event status summary bit.
            return (instrument.ReadSTB() & 0x20) == (0x20);
        }

        protected string queryError(bool suppressLogMessages = false)
        {
            // Drains the error queue, reading until a reply starts with "+0" or equals "0". Each
            // error is logged unless suppressed, and only the last one is returned, reduced to its
            // quoted text: -113,"Undefined header" yields Undefined header.
            var status = ScpiQuery("SYSTem:ERRor?", true).Trim();
            string errorMsg = "";
            while (!status.StartsWith("+0") && status != "0")
            {
                if (!suppressLogMessages) { log.Error(status); }
                var match = Regex.Match(status, "\"(.+)\"");
                if (match.Success)
                {
                    errorMsg = match.Groups[1].Value;
                }
                else
                {
                    errorMsg = status;
                }
                status = ScpiQuery("SYSTem:ERRor?", true).Trim();
            }

            // A last error whose text contains " - CLEARED" counts as no error and yields an empty
            // string.
            if (errorMsg.Contains(" - CLEARED")) return "";

            return errorMsg;
        }

        protected void waitForCommandCompletion(int timeoutMs = 2000)
        {
            // The timeout is raised for the *OPC? query only when it is below timeoutMs, and
            // restored afterwards. A 10000 ms timeout with the default 2000 stays untouched. *OPC?
            // answers once pending operations have finished.
            var oldTimeout = IoTimeout;
            if (oldTimeout < timeoutMs)
            {
                IoTimeout = timeoutMs;
            }

            ScpiQuery("*OPC?");

            if (oldTimeout < timeoutMs)
            {
                IoTimeout = oldTimeout;
            }
        }

        public void Reset()
        {
            ScpiCommand("*RST");
        }



        public delegate void ServiceRequestEvent();


        /// <summary>
        /// Wraps the delegate in a COM-callable handler, installs it for service-request events and
        /// enables callback delivery. HasSRQHandler records that one is installed so that Close can
        /// remove it.
        /// </summary>
        public void SetSRQHandler(ServiceRequestEvent Handler)
        {
            IEventHandler MyHandlerObject = new SCPIEventHandler(Handler);
            HasSRQHandler = true;
            eventManager.InstallHandler(
                EventType.EVENT_SERVICE_REQ,
                MyHandlerObject);

            eventManager.EnableEvent(
                EventType.EVENT_SERVICE_REQ,
                EventMechanism.EVENT_HNDLR, 0);
        }

        public void RemoveSRQHandler()
        {
            // Delivery is disabled for every mechanism before the handler is uninstalled.
            eventManager.DisableEvent(
    EventType.EVENT_SERVICE_REQ, EventMechanism.EVENT_ALL_MECH);
            eventManager.UninstallHandler(EventType.EVENT_SERVICE_REQ);
            HasSRQHandler = false;
        }

        private void FreeSRQHandler()
        {
            if (HasSRQHandler)
            {
                RemoveSRQHandler();
            }
        }

        private bool HasSRQHandler;
        /// <summary>
        /// Manual-reset: once SRQHandler sets it, it stays signalled and WaitForSRQ returns true at
        /// once until SetupSRQ resets it.
        /// </summary>
        ManualResetEvent GotSRQ = new ManualResetEvent(false);

        private class SCPIEventHandler : IEventHandler
        {
            private ServiceRequestEvent act;

            /// <summary>
            /// The session, event and user handle are ignored; the stored delegate is invoked with
            /// no arguments.
            /// </summary>
            public void HandleEvent(IEventManager vi, IEvent @event, int userHandle)
            {
                act();
            }


            public SCPIEventHandler(ServiceRequestEvent Act)
            {
                act = Act;
            }

        }

        private void SRQHandler()
        {
            GotSRQ.Set();
        }

        private bool HasHandler = false;

        public void SetupSRQ()
        {
            // Reset first, so a request left over from an earlier wait is not taken for a new one.
            GotSRQ.Reset();
            // The wrapper is installed once, and again after its handler was removed. Later calls only re-arm the event.
            if (!HasHandler || !HasSRQHandler)
            {
                SetSRQHandler(SRQHandler);
            }
            HasHandler = true;
        }

        public bool WaitForSRQ(double Timeout)
        {
            // The timeout is in milliseconds and truncated to int, so 1500.9 waits 1500 ms.
            // Returns false if no request arrived in time.
            bool result = GotSRQ.WaitOne((int)Timeout);
            return result;
        }

        #endregion

        #region Notify property interface

        private PropertyChangedEventHandler _PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: the combined delegate is swapped in only if the field still
            // holds the value it was built from. Otherwise the loop retries with the newer value,
            // so concurrent adds and removes are not lost.
            add { var prev = _PropertyChanged; PropertyChangedEventHandler current; do { current = prev; var comb = (PropertyChangedEventHandler)Delegate.Combine(current, value); prev = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _PropertyChanged, comb, current); } while (prev != current); }
            remove { var prev = _PropertyChanged; PropertyChangedEventHandler current; do { current = prev; var comb = (PropertyChangedEventHandler)Delegate.Remove(current, value); prev = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _PropertyChanged, comb, current); } while (prev != current); }
        }


        /// <summary>
        /// With no subscribers nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
