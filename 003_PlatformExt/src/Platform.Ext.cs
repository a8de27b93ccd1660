/*
 * Drives a SCPI-controlled analyzer and source test set over a VISA session, using the
 * ScpiCommand, ScpiQuery and block-transfer helpers of InstrumentBase. GetInstrument keeps one
 * shared instance. Open resets the instrument through its measurement modes, then binds three
 * settings objects whose property changes are sent to the instrument as SCPI through
 * PropergateSettingToInstrument. Sequencer work runs in the order load, arm, wait, fetch: the
 * LoadSequence methods write a sequence file to instrument storage and recall it, ArmTrigger or
 * InitSequencerAndWaitForTriggerArmed starts it, the WaitFor methods poll the operation status
 * register, and GetListSequencerResults or FillTraceData read the results. The State property and
 * the cached licenses, hardware, port routing and ARB file lists are shared across these calls,
 * and the remaining methods handle RF port routing, ARB waveform files and the built-in source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Platform.Ext
{
    /// <summary>
    /// Instrument driver for the E6607A EXT test set. 
    /// </summary>
    [InstrumentBase.InstrumenTypeIdentifyer("E6607A")]
    public class ExtInstrument : InstrumentBase
    {
        /// <summary>
        /// Replaced by InitializeSettings on each Open that applies settings; until then it is a
        /// default object with no change handler attached, whose adapter flag the port-routing
        /// methods still read.
        /// </summary>
        private SequencerSetup sequencerSettings = new SequencerSetup();

        /// <summary>
        /// Every new instance starts Unavailable, so PropergateSettingToInstrument and
        /// LoadSequenceBase refuse work until Open sets it Idle; it also overwrites the static
        /// cachedInstrument, so the most recently constructed instance is the one GetInstrument
        /// sees.
        /// </summary>
        public ExtInstrument()
        {
            State = StatusState.Unavailable;
            cachedInstrument = this;
        }

        /// <summary>
        /// The wait loops call this with 10 or 5 milliseconds in place of Thread.Sleep and count
        /// that period as elapsed, so the callback itself is responsible for actually spending the
        /// time.
        /// </summary>
        public delegate void WaitCallbackDelegate(int ms);

        /// <summary>
        /// The numeric values are the ones Mode writes to and reads back from INST:NSEL; a reply
        /// number with no member still casts to ExtMode without error, because enum casts are not
        /// range-checked.
        /// </summary>
        public enum ExtMode
        {
            Undefined = 0,
            IQAnalyzer = 8,
            Wcdma = 9,
            cdma2k = 10,
            EdgeGsm = 13,
            Evdo = 15,
            WimaxOfdma = 75,
            LteFdd = 102,
            SequenceAnalyzer = 123,
            Bluetooth = 228,
            Ademod = 234
        }

        /// <summary>
        /// List of possible analyzer measurement problems.
        /// </summary>
        [Flags]
        public enum IntegrityIssue : int
        {
            /// <summary>
            /// Each member is a single bit, so a register value such as 96 decodes to OverRange |
            /// UnderRange and HasFlag tests each bit on its own; None (0) means no bit is set.
            /// </summary>
            None = 0,
            NoResult = 2,
            MeasurementTimeout = 4,
            DataUncalibrated = 8,
            IFOverRange = 16,
            OverRange = 32,
            UnderRange = 64,
            InsufficientData = 128,
            AcquisitionFailure = 256,
            MemoryProblem = 512,
            TriggerTimeout = 1024,
            TriggerProblem = 2048,
            InvalidData = 4096,
            UnidentifiedError = 8192,
        }

        #region Settings
        /// <summary>
        /// Gets and sets the operating mode of the test set.
        /// </summary>
        public ExtMode Mode
        {
            // The reply is parsed as an integer selection number; a non-numeric reply throws
            // FormatException.
            get { return (ExtMode)int.Parse(ScpiQuery("INST:NSEL?")); }
            set 
            {
                ScpiCommand("INST:NSEL {0}", (int)value);
                // Waits up to 2000 ms for the mode change to finish before returning, so commands
                // issued next reach the new mode.
                waitForCommandCompletion(2000);
            }
        }

        /// <summary>
        /// Reads the operation condition register as an unsigned 16-bit number and casts it to the
        /// OperationStatus flags; the wait loops read this property on every poll, so each access
        /// is a fresh instrument query.
        /// </summary>
        public OperationStatus OperationStatus
        {
            get
            {
                string conditionStr = ScpiQuery("STATus:OPERation:CONDition?", true);
                ushort val = ushort.Parse(conditionStr);
                return (OperationStatus)val;
            }
        }

        /// <summary>
        /// Same query as OperationStatus, but returns the raw number, which the one-argument
        /// WaitForTrigger masks with literal bit values.
        /// </summary>
        public ushort OperationStatusValue
        {
            get
            {
                string conditionStr = ScpiQuery("STATus:OPERation:CONDition?", true);
                ushort val = ushort.Parse(conditionStr);
                return val;
            }
        }

        /// <summary>
        /// Gets and sets the center frequency of the analyzer
        /// Try to use the acquisition setup function
        /// </summary>
        public double CenterFrequency
        {
            get 
            {
                // The getter queries Mode first, so each read costs two round trips, and returns
                // -1 as a sentinel in every mode other than IQAnalyzer; the setter sends the value
                // in any mode.
                if (this.Mode == ExtMode.IQAnalyzer)
                {
                    string tempString = ScpiQuery("FREQuency:CENTer?");
                    return double.Parse(tempString);
                }
                else
                {
                    return -1;
                }
            }
            set 
            { 
                // The double is concatenated with default formatting and no unit suffix, e.g.
                // 1922400000 sends FREQuency:CENTer 1922400000.
                ScpiCommand("FREQuency:CENTer " + value);
            }
        }

        /// <summary>
        /// Determines if the test set will rearm the trigger circuit after each 
        /// acquisition or not.
        /// </summary>
        public bool Continous
        {
            get
            {
                string resultStr = ScpiQuery(":INIT:CONT?");
                // Only the first character is examined: a reply starting with 0 reads as false and
                // any other reply, such as 1, reads as true; an empty reply makes Substring throw.
                if (resultStr.Substring(0, 1) == "0")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                ScpiCommand(":INIT:CONT " + (value ? "ON" : "OFF"));
            }
        }

        /// <summary>
        /// Problems reported by the analyzer for the last measurement.
        /// </summary>
        public IntegrityIssue MeasurementIntegrityIssue { get; private set; }
        #endregion
        
        #region Auxillary Objects
        /// <summary>
        /// Wrapper for the license information found on the instrument.
        /// </summary>
        public class InstrumentLicense
        {
            /// <summary>
            /// First column of the entry in the license list
            /// </summary>
            public string Name { get; internal set; }
            /// <summary>
            /// Second column of the entry in the license list
            /// </summary>
            public string Version { get; internal set; }
            /// <summary>
            /// Third column of the entry in the license list
            /// </summary>
            public string Id { get; internal set; }
            /// <summary>
            /// The entries expirey date if its not a perpetual license. Perpetual licenses do
            /// have an expirey date, but its very far in the future.
            /// </summary>
            public DateTime ExpireyDate { get; internal set; }
            /// <summary>
            /// Set by the Licenses parser when a line has no fourth column; when true, IsExpired
            /// ignores ExpireyDate, which then keeps its default of DateTime.MinValue.
            /// </summary>
            public bool IsPerpetual { get; internal set; }

            /// <summary>
            /// Returns a string represenation of the license entry in the same way that the 
            /// lisence is represented in the license list.
            /// </summary>
            public override string ToString()
            {
                // Joins only the three identifying columns; the expiry column of the source line
                // is not reproduced.
                return string.Format("{0},{1},{2}", Name, Version, Id);
            }

            /// <summary>
            /// Determines if this license is expired
            /// </summary>
            public bool IsExpired()
            {
                // Compares against local DateTime.Now, so a license whose parsed expiry is noon
                // today counts as expired from noon on.
                if (IsPerpetual)
                    return false;
                else
                    return ExpireyDate < DateTime.Now;
            }
        }

        /// <summary>
        /// Defines the hardware configuration reported by the instrument.
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public class HardwareDescriptor
        {
            /// <summary>
            /// Filled from the Name, Part#, Serial#, Mat Rev, Bd Rev, OF Rev and HW Id keys of the
            /// SYST:CONF:HARD? reply; a key missing from a block leaves its property null.
            /// </summary>
            public string Name { get; set; }
            public string PartNo { get; set; }
            public string SerialNo { get; set; }
            public string MatRev { get; set; }
            public string BdRev { get; set; }
            public string OfRev { get; set; }
            public string HardwareId { get; set; }
        }
        #endregion


        #region Licenses and Hardware

        /// <summary>
        /// Parses SYST:LKEY:LIST? into license objects on first use and caches the list; an empty
        /// list counts as not cached, so an instrument reporting no licenses is queried again on
        /// every access.
        /// </summary>
        public List<InstrumentLicense> Licenses
        {
            get
            {
                if (licenses == null || licenses.Count == 0)
                {
                    licenses = new List<InstrumentLicense>();

                    string tmp = null;
                    try
                    {
                        waitForCommandCompletion(2000);     // May guarantee that instrument is ready to respond
                        tmp = ScpiQuery("SYST:LKEY:LIST?");
                    }
                    catch (TimeoutException)
                    {
                        // Only one retry is made: a second TimeoutException escapes to the caller
                        // and leaves licenses as the empty list created above, so the next access
                        // tries again.
                        InstrumentBase.log.Warning("Licernse query timed out, retrying.");
                        tmp = ScpiQuery("SYST:LKEY:LIST?");
                    }
                    // Splitting on both CR and LF with empty entries removed gives one entry per
                    // license line whether the reply uses CRLF, LF or blank lines.
                    string[] licenseLines = tmp.Split(new char[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string l in licenseLines)
                    {
                        // Lines beginning with # are skipped.
                        if (l.StartsWith("#"))
                            continue;
                        // A line Name,Ver,Id gives a perpetual license, and a fourth field adds an
                        // expiry read by DateTime.Parse under the current culture; a line with
                        // fewer than three fields throws IndexOutOfRangeException.
                        string[] columns = l.Split(new char[] { ',' });
                        InstrumentLicense license = new InstrumentLicense()
                        {
                            Name = columns[0],
                            Version = columns[1],
                            Id = columns[2]
                        };

                        if (columns.Length > 3)
                        {
                            license.ExpireyDate = DateTime.Parse(columns[3]);
                            license.IsPerpetual = false;
                        }
                        else
                        {
                            license.IsPerpetual = true;
                        }

                        licenses.Add(license);
                    }
                }

                return licenses;
            }
        }

        /// <summary>
        /// Cached after the first read and never refreshed, unlike licenses; even an empty list
        /// stays cached.
        /// </summary>
        private List<HardwareDescriptor> _Hardware;
        public List<HardwareDescriptor> Hardware
        {
            get
            {
                if (_Hardware == null)
                {
                    _Hardware = new List<HardwareDescriptor>();
                    string tmp;
                    try
                    {
                        waitForCommandCompletion(2000);     // May guarantee that instrument is ready to respond
                        tmp = ScpiQuery("SYST:CONF:HARD?");
                    }
                    catch (TimeoutException)
                    {
                        InstrumentBase.log.Warning("Hardware query timed out, retrying.");
                        // As with Licenses there is one retry; a second timeout propagates, and
                        // _Hardware stays as the empty list created above, which later reads
                        // return.
                        tmp = ScpiQuery("SYST:CONF:HARD?");
                    }

                    // The reply is read as blocks of Key:Value lines; a line without a colon ends
                    // the current block, which is kept only if it received a Name. Example:
                    // Name:A, Part#:B and then a blank line give one descriptor A with PartNo B,
                    // while a block not followed by such a line is not added.
                    using (StringReader r = new StringReader(tmp))
                    {
                        var hardwareItem = new HardwareDescriptor();
                        string line;
                        while ((line = r.ReadLine()) != null)
                        {
                            // Splitting on every colon keeps only the text between the first and
                            // second colon as the value, including any space right after the first
                            // colon.
                            string[] lineParts = line.Split(new char[] { ':' });
                            if (lineParts.Length < 2) // Blank line == EOF
                            {
                                if(hardwareItem.Name != null)
                                    _Hardware.Add(hardwareItem);
                                hardwareItem = new HardwareDescriptor();
                                continue;
                            }
                            // Keys not listed in the switch are ignored.
                            switch (lineParts[0])
                            {
                            case "Name":
                                hardwareItem.Name = lineParts[1]; continue;
                            case "Part#":
                                hardwareItem.PartNo = lineParts[1]; continue;
                            case "Serial#":
                                hardwareItem.SerialNo = lineParts[1]; continue;
                            case "Mat Rev":
                                hardwareItem.MatRev = lineParts[1]; continue;
                            case "Bd Rev":
                                hardwareItem.BdRev = lineParts[1]; continue;
                            case "OF Rev":
                                hardwareItem.OfRev = lineParts[1]; continue;
                            case "HW Id":
                                hardwareItem.HardwareId = lineParts[1]; continue;
                            }
                        }
                    }
                }
                return _Hardware;
            }
        }
        

        #endregion

        #region Instrument Plumbing - Open/Close/Reset Meathods

        /// <summary>
        /// Shared instance used by GetInstrument; the constructor also writes it, so any new
        /// ExtInstrument replaces it.
        /// </summary>
        static ExtInstrument cachedInstrument;

        /// <summary>
        /// Returns the shared instance, opening it at the VisaAddress from the current ExtSettings.
        /// An existing instance is replaced and reopened when it has no UserSettings, when its
        /// address differs from the settings, or when its State is Unavailable. It is then pinged
        /// with waitForCommandCompletion, and any exception from that ping also leads to a fresh
        /// instance. Exceptions thrown by Open reach the caller.
        /// </summary>
        public static InstrumentBase GetInstrument()
        {
            if (cachedInstrument == null)
            {
                cachedInstrument = new ExtInstrument();
                var settings = ComponentSettings.GetCurrent<ExtSettings>();
                cachedInstrument.Open(settings.VisaAddress);
            }
            else
            {
                var settings = ComponentSettings.GetCurrent<ExtSettings>();
                if (cachedInstrument.UserSettings == null ||
                    cachedInstrument.VisaAddress != settings.VisaAddress ||
                    cachedInstrument.State == StatusState.Unavailable)
                {
                    cachedInstrument = new ExtInstrument();
                    cachedInstrument.Open(settings.VisaAddress);
                }
                try
                {
                    cachedInstrument.waitForCommandCompletion(2000);
                }
                catch
                {
                    cachedInstrument = new ExtInstrument();
                    cachedInstrument.Open(settings.VisaAddress);
                }
            }
            return cachedInstrument;
        }

        /// <summary>
        /// Establishes a Visa session with the instrument, initializes its modes and applies the settings.
        /// </summary>
        /// <param name="visaAddress">Visa resource string for the instrument session (eg. GPIB::18::INSTR or TCPIP::192.168.1.111:5025::SOCKET)</param>
        public override void Open(string visaAddress)
        {
            // The 90000 ms I/O timeout covers the slow mode resets and bulk settings pushes in
            // InitializeModes and InitializeSettings; the user-configured IoTimeout replaces it
            // afterwards.
            base.Open(visaAddress);
            // State must be Idle before InitializeSettings, because the UserSettings setter and
            // PropergateSettingToInstrument both skip the instrument while it is Unavailable.
            State = StatusState.Idle;
            this.IoTimeout = 90000;

            // Modes are initialized first and settings second, so the settings commands reach the
            // instrument after all the mode resets.
            InitializeModes();
            InitializeSettings();

            // userSettings is assigned only inside InitializeSettings, so this line depends on
            // that call having run.
            this.IoTimeout = System.Convert.ToInt32(this.userSettings.IoTimeout);
        }

        /// <summary>
        /// Establishes a Visa session with the instrument. When settings are not applied, only the 
        /// sequence analyzer mode is selected.
        /// </summary>
        public void Open(string visaAddress, bool applySettings)
        {
            // With applySettings false the instrument is only switched to SequenceAnalyzer, with
            // no mode resets and no settings binding, and this method does not change State, so a
            // freshly constructed instance stays Unavailable.
            if (applySettings)
            {
                Open(visaAddress);
                return;
            }
            base.Open(visaAddress);
            this.Mode = ExtMode.SequenceAnalyzer;
        }

        public override void Close()
        {
            // State becomes Unavailable before disconnecting, so a late PropertyChanged event
            // returns early in PropergateSettingToInstrument; only the user settings handler is
            // detached here, and the limit and sequencer handlers stay attached but do nothing
            // while Unavailable.
            State = StatusState.Unavailable;
            if (this.userSettings != null)
                this.userSettings.PropertyChanged -= settings_PropertyChanged;
            base.Close();
        }

        void InitializeSettings()
        {
            // The UserSettings and LimitSettings setters detach any previous handler, push every
            // property while State is Idle and subscribe to changes, and UserSettings also calls
            // Reset first. The sequencer settings get the same treatment by hand below, because
            // SequencerSettings has no setter.
            log.TraceInformation("Applying settings.");

            //Default Measurement Setting
            this.UserSettings = ComponentSettings.GetCurrent<ExtSettings>();

            //Default Limit Setting
            this.LimitSettings = ComponentSettings.GetCurrent<LimitSettings>();


            //Parallel-Test Setting
            if ( this.sequencerSettings != null )
                this.sequencerSettings.PropertyChanged -= settings_PropertyChanged;

            // A new SequencerSetup replaces the old one on each Open, so values assigned earlier,
            // for example by ConfigureSequencerGsm, return to that object's defaults.
            this.sequencerSettings = new SequencerSetup();
            // The adapter flag is true when any hardware descriptor's Name contains Multi-Port
            // Adaptor; reading Hardware here runs its query if the list is not yet cached.
            this.sequencerSettings.IsMultiPortAdapterAvailable = this.Hardware.Where(desc => desc.Name.Contains("Multi-Port Adaptor")).Count() > 0 ? true : false;

            // Every public property is passed through PropergateSettingToInstrument; only
            // properties carrying ScpiAttribute produce commands.
            foreach (PropertyInfo p in this.sequencerSettings.GetType().GetProperties())
            {
                PropergateSettingToInstrument(p.Name, this.sequencerSettings);
            }
            // The handler is attached after the bulk push, so from then on each change is sent on
            // its own.
            this.sequencerSettings.PropertyChanged += settings_PropertyChanged;
        }


        /// <summary>
        /// Selects WCDMA and then GSM/EDGE mode, resetting each and then sending a RAD device
        /// command with MS in it, and finishes in SequenceAnalyzer after a reset, which is the mode
        /// FillTraceData and GetListSequencerResults check for.
        /// </summary>
        void InitializeModes()
        {
            log.Info("Initializing WCDMA mode...");
            this.Mode = ExtMode.Wcdma;
            this.Reset();

            this.ScpiCommand("RAD:STAN:DEV MS");

            log.Info("Initializing GSM/EDGE mode...");
            this.Mode = ExtMode.EdgeGsm;
            this.Reset();

            this.ScpiCommand("RAD:DEV MS");

            
            log.Info("Initializing Sequence Analyzer mode...");
            this.Mode = ExtMode.SequenceAnalyzer;
            this.Reset(); 
        }


        /// <summary>
        /// Checks the alignment status of the EXT and attempts to verify them if alignment
        /// is required according to user settings in instrument.xml
        /// </summary>
        public void AlignIfRequired(ref string newError, int timeoutMs = 90000)
        {
            // Behaviour depends on AlignMethod: EveryTesttime always runs automatic alignment,
            // UserCriteria aligns only when a drift limit is exceeded, and any other value sends
            // no alignment command. In each case a pending instrument error is copied into
            // newError, which is otherwise left untouched.
            var stopwatch = Stopwatch.StartNew();
            ScpiCommand(":CAL:AUTO:ALER NONE"); // Align net error is not ideal. We will check for pending alignment errors.

            if (UserSettings.AlignMethod == ExtSettings.AlignmentMethod.EveryTesttime)
            {
                InstrumentBase.log.Info("Verifying alignments (this may take a few moments).");
                // The longer timeoutMs is in force only around the blocking *OPC? query, which
                // returns once auto alignment has finished; the user IoTimeout is restored before
                // auto alignment is switched off again.
                IoTimeout = timeoutMs;
                ScpiCommand(":CAL:AUTO ON");
                ScpiQuery("*OPC?");
                IoTimeout = Convert.ToInt32(userSettings.IoTimeout);
                ScpiCommand(":CAL:AUTO OFF");
            }
            else if (UserSettings.AlignMethod == ExtSettings.AlignmentMethod.UserCriteria)
            {
                ScpiCommand(":CAL:AUTO OFF");
                double tempNow = double.Parse(ScpiQuery("CAL:TEMP:CURR?"));
                double tempAtLastAlign = double.Parse(ScpiQuery("CAL:TEMP:LALL?"));
                double secondsSinceLastAlign = double.Parse(ScpiQuery("CAL:TIME:LALL?"));
                // With AlignTempLimit 3 and AlignTimeLimit 24 (hours, so times 3600 gives 86400
                // s), readings of 30.0 against 26.5 trigger an alignment because 3.5 exceeds 3,
                // and 90000 s since the last alignment triggers one even with no temperature
                // change.
                if ((Math.Abs(tempNow - tempAtLastAlign) > UserSettings.AlignTempLimit) || 
                    (secondsSinceLastAlign > UserSettings.AlignTimeLimit * 3600))
                {
                    IoTimeout = timeoutMs;
                    InstrumentBase.log.Info("Performing alignments. Please wait, this may take a few moments...");
                    ScpiQuery(":CAL?"); // For EXT 1.3, perform an alignment instead of just verifying. Previous verification method caused errors, subsequent to which analyzer falls off bus.
                    IoTimeout = Convert.ToInt32(userSettings.IoTimeout);
                }
            }

            string error = queryError();
            if (!string.IsNullOrEmpty(error))
                newError = error;
            log.Debug("AlignIfRequired completed in {0}ms", stopwatch.ElapsedMilliseconds);
        }

        #endregion

        #region RF Ports

        /// <summary>
        /// Last ports routed by SetInputPort and SetOutputPort; they are null until the first call,
        /// so the first call always sends commands and a repeat call for the same port sends
        /// nothing.
        /// </summary>
        private RFPort? currentRFInputPort;
        private RFPort? currentRFOutputPort;

        /// <summary>
        /// Routes the analyzer input to the given RF port, using the multi-port adapter where required.
        /// </summary>
        public void SetInputPort(RFPort port)
        {
            if (currentRFInputPort == port)
                return;

            // Direct ports switch the adapter off when one is present and route the front-end
            // feed. Adapter ports require IsMultiPortAdapterAvailable from SequencerSettings and
            // route the internal RFIn and RFOut to the adapter before selecting its port. A port
            // value matching no case sends nothing but is still recorded as current.
            switch (port)
            {
                case RFPort.EXT_RFOut:
                    throw new ArgumentException("EXT_RFOut is not a valid input port.");
                case RFPort.EXT_RFIn:
                case RFPort.EXT_RFIO1:
                case RFPort.EXT_RFIO2:
                    if (SequencerSettings.IsMultiPortAdapterAvailable)
                        ScpiCommand("MPADapter:STATe OFF");
                    ScpiCommand("FEED:RF:PORT:INPut " + PortEnumExtensions.ToScpiString(port));
                    break;
                case RFPort.MPA_RFIO0:
                case RFPort.MPA_RFIO1:
                case RFPort.MPA_RFIO2:
                case RFPort.MPA_RFIO3:
                case RFPort.MPA_RFIO4:
                case RFPort.MPA_RFIO5:
                case RFPort.MPA_RFIO6:
                case RFPort.MPA_RFIO7:
                    if (!SequencerSettings.IsMultiPortAdapterAvailable)
                        throw new ArgumentOutOfRangeException(string.Format("RF port can only be set to {0} on setups with an MPA.", port));
                    ScpiCommand("FEED:RF:PORT:INPut RFIn");
                    ScpiCommand("FEED:RF:PORT:OUTPut RFOut");
                    ScpiCommand("MPADapter:STATe ON");
                    ScpiCommand("MPADapter:PORT:INPut " + PortEnumExtensions.ToScpiString(port));
                    break;
            }
            // Recorded only after the commands succeed, so an exception leaves the previous port
            // cached and a retry with the same port is not skipped.
            currentRFInputPort = port;
        }

        /// <summary>
        /// Routes the source output to the given RF port, using the multi-port adapter where required.
        /// </summary>
        public void SetOutputPort(RFPort port)
        {
            if (currentRFOutputPort == port)
                return;

            // Adapter ports, and any other value below 255, go to the byte overload with the
            // enum's numeric value as the output bitmap; the cast to byte selects that overload
            // instead of calling this one again.
            switch (port)
            {
                case RFPort.EXT_RFIn:
                    throw new ArgumentException("EXT_RFIn is not a valid output port.");
                case RFPort.EXT_RFOut:
                case RFPort.EXT_RFIO1:
                case RFPort.EXT_RFIO2:
                    if (SequencerSettings.IsMultiPortAdapterAvailable)
                        ScpiCommand("MPADapter:STATe OFF");
                    ScpiCommand("FEED:RF:PORT:OUTPut " + PortEnumExtensions.ToScpiString(port));
                    break;
                case RFPort.MPA_RFIO0:
                case RFPort.MPA_RFIO1:
                case RFPort.MPA_RFIO2:
                case RFPort.MPA_RFIO3:
                case RFPort.MPA_RFIO4:
                case RFPort.MPA_RFIO5:
                case RFPort.MPA_RFIO6:
                case RFPort.MPA_RFIO7:
                    SetOutputPort((byte)port);
                    break;
                default:
                    if ((int)port < 255)
                        SetOutputPort((byte)port);
                    break;
            }
            currentRFOutputPort = port;
        }

        /// <summary>
        /// Routes the source output to the multi-port adapter ports given as a bitmap.
        /// </summary>
        public void SetOutputPort(byte bitmap)
        {
            // Checks the hardware list directly rather than
            // SequencerSettings.IsMultiPortAdapterAvailable, and throws ArgumentException when no
            // descriptor name contains Multi-Port Adaptor.
            if (this.Hardware.Where(desc => desc.Name.Contains("Multi-Port Adaptor")).Count() == 0)
                throw new ArgumentException("MpaRFPort is not valid for this EXT (missing hardware 'Multi-port Adapter').");

            // As in the adapter branch of SetInputPort, the input feed goes to RFIn and the output
            // feed to RFOut before the adapter is enabled. The byte is sent as a decimal number,
            // e.g. 5 gives MPADapter:PORT:OUTPut:BITMap 5, and the cached port fields are not
            // updated here.
            ScpiCommand("FEED:RF:PORT:INPut RFIn");
            ScpiCommand("FEED:RF:PORT:OUTPut RFOut");
            ScpiCommand("MPADapter:STATe ON");
            ScpiCommand("MPADapter:PORT:OUTPut:BITMap " + bitmap);
        }

        #endregion

        #region Settings Propergation

        /// <summary>
        /// Current settings objects; each has settings_PropertyChanged attached while it is
        /// assigned.
        /// </summary>
        private ExtSettings userSettings;
        private LimitSettings limitSettings;

        /// <summary>
        /// The setter detaches the handler from the old object, calls Reset, pushes every property
        /// only when State is Idle, then attaches to the new object; assigning null ends in a
        /// NullReferenceException after the reset.
        /// </summary>
        public ExtSettings UserSettings
        { 
            get { return userSettings; }
            set
            {
                if (this.userSettings != null)
                    this.userSettings.PropertyChanged -= settings_PropertyChanged;

                userSettings = value;
                Reset();

                if (this.State == StatusState.Idle)
                {
                    foreach (PropertyInfo p in userSettings.GetType().GetProperties())
                    {
                        PropergateSettingToInstrument(p.Name, userSettings);
                    }
                }
                userSettings.PropertyChanged += settings_PropertyChanged;
            }
        }
        /// <summary>
        /// Gets and sets information about how the EXT should be setup
        /// </summary>
        public SequencerSetup SequencerSettings { get { return this.sequencerSettings; } }
        /// <summary>
        /// Gets the LimitSetting of EXT. 
        /// </summary>
        public LimitSettings LimitSettings
        {
            // Same pattern as UserSettings, but without the Reset call.
            get { return limitSettings; }
            set
            {
                if (this.limitSettings != null)
                    this.limitSettings.PropertyChanged -= settings_PropertyChanged;

                limitSettings = value;

                if (this.State == StatusState.Idle)
                {
                    foreach (PropertyInfo p in limitSettings.GetType().GetProperties())
                    {
                        PropergateSettingToInstrument(p.Name, limitSettings);
                    }
                }
                limitSettings.PropertyChanged += settings_PropertyChanged;
            }
        }

        /// <summary>
        /// Callers that see only InstrumentBase get the user settings as this instrument's
        /// settings.
        /// </summary>
        public override Platform.ComponentSettings Settings
        {
            get { return this.UserSettings; }
        }

        /// <summary>
        /// Maps an enabling property to the settings that were skipped because that property
        /// disabled them; when the enabling property is next sent successfully, its list is
        /// replayed and then removed. Keys and values are PropertyInfo objects, so one map serves
        /// all three settings objects.
        /// </summary>
        Dictionary<PropertyInfo, List<PropertyInfo>> unpropergatedSettings = new Dictionary<PropertyInfo, List<PropertyInfo>>();

        /// <summary>
        /// This method is to write instrument.xml's contents into EXT's scpi command.
        /// </summary>
        /// <param name="propertyName">Name of the setting variable to propergate to instrument</param>
        /// <param name="settings">ComponentSetting object to find the setting variable from</param>
        private void PropergateSettingToInstrument(string propertyName, object settings)
        {
            // Nothing is sent or recorded while Unavailable, so changes made before Open take
            // effect only through the bulk push in Open.
            if (State == StatusState.Unavailable)
                return;

            var p = settings.GetType().GetProperty(propertyName);
            PropertyInfo enablingProperty;
            IComparable requiredValue;
            // When p is disabled, IsEnabled reports which property disables it and the value it
            // requires; the pair is used both for the deferred list and for the log line.
            if (!ComponentSettings.EnabledIfAttribute.IsEnabled(p, settings, out enablingProperty, out requiredValue))
            {

                // Duplicates are filtered, so a setting changed several times while disabled is
                // replayed once.
                if (!unpropergatedSettings.ContainsKey(enablingProperty))
                    unpropergatedSettings.Add(enablingProperty, new List<PropertyInfo>());
                if (!unpropergatedSettings[enablingProperty].Contains(p))
                    unpropergatedSettings[enablingProperty].Add(p);
                log.Debug("Skipping setting '{0}' ({1} is {2})", p.Name, enablingProperty.Name, requiredValue);
                return; 
            }


            // Inherited ScpiAttribute instances are included; a property with several attributes
            // sends one command per attribute, each in its own try, so one failure does not stop
            // the rest.
            object[] attributes = p.GetCustomAttributes(typeof(ScpiAttribute), true);
            foreach (ScpiAttribute s in attributes)
            {
                try
                {
                    // GetUnescapedScpi builds the command text from the property's current value
                    // on that settings object.
                    string scpiCommand = s.GetUnescapedScpi(settings, p);
                    ScpiCommand( scpiCommand );
                    queryError(true); // Confirms command was accepted

                    // Once this property is applied, settings waiting on it go through this same
                    // method again, which re-checks their enabling condition, and the entry is
                    // then dropped.
                    if (unpropergatedSettings.ContainsKey(p))
                    {
                        foreach (PropertyInfo pRetry in unpropergatedSettings[p])
                        {
                            PropergateSettingToInstrument(pRetry.Name, settings);
                        }
                        unpropergatedSettings.Remove(p);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so a rejected setting leaves the instrument
                    // at its previous value without the caller being told.
                    log.Warning("Unable to propergate setting to instrument. ({0})", e.Message);
                }
            }
        }


        /// <summary>
        /// sender is the settings object that raised the event, so the property name is looked up
        /// on that object.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropergateSettingToInstrument(e.PropertyName, sender);
        }

        #endregion

        #region Management Collections

        /// <summary>
        /// Gets the names of all the arbs loaded in arb memory. Not to be confused with 
        /// ArbFilesOnDisk. For an Arb to be recalled for a measurement it must be in 
        /// both lists.
        /// </summary>
        public List<string> ArbFilesInMemory
        {
            // Any exception from the catalog query becomes null, so callers must handle a null
            // list as well as an empty one.
            get
            {
                try
                {
                    return GetArbFileNamesInMemory();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the names of all the Arbs avaliable on the d drive for loading. 
        /// </summary>
        public List<string> ArbFilesOnDisk
        {
            get
            {
                try
                {
                    // The list is cached after the first successful read. The directory probe uses
                    // Directory.Exists on the file system of the machine running this code,
                    // preferring D:\NVARB over C:\NVARB, while the names come from the
                    // instrument's catalog of that path; with neither directory present it returns
                    // null without caching.
                    if (arbFilesOnDisk == null || arbFilesOnDiskInvalidated)
                    {
                        if (Directory.Exists(@"D:\NVARB"))
                            arbFilesOnDisk = GetFilesInDir(@"D:\NVARB");
                        else if (Directory.Exists(@"C:\NVARB"))
                            arbFilesOnDisk = GetFilesInDir(@"C:\NVARB");
                        else
                            return null;                  
                        arbFilesOnDiskInvalidated = false;
                        // PropertyChanged is raised only when the list has actually been re-read.
                        OnPropertyChanged("ArbFilesOnDisk");
                    }
                    return arbFilesOnDisk;
                }
                catch (Exception )
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// UpLoadArbFileToInstrument also appends to this list, so the cache follows uploads
        /// without a new catalog query.
        /// </summary>
        private List<string> arbFilesOnDisk;
        private bool arbFilesOnDiskInvalidated = false;

        /// <summary>
        /// Cache for Licenses; refilled whenever it is empty.
        /// </summary>
        private List<InstrumentLicense> licenses;
        #endregion


        #region IQ-Analyzer Primitives

        /// <summary>
        /// Gets a trace from the EXT by running an IQ sweep.
        /// </summary>
        /// <param name="traceLengthMs">Time delta between the start and stop points returned</param>
        public List<double> GetIQAnalyzerTrace(double traceLengthMs)
        { 
            // Setup EXT for IQ-Analyzer
            this.Mode = ExtMode.IQAnalyzer;
            // Switches to IQAnalyzer mode and configures the waveform measurement only when the
            // current configuration reply lacks WAV, so repeated calls do not reconfigure it.
            if (!ScpiQuery("CONF?").Contains("WAV")) { ScpiCommand("CONFigure:WAVeform"); }
            // Example: traceLengthMs 10 sends WAVeform:SWEep:TIME 10 ms.
            ScpiCommand("WAVeform:SWEep:TIME " + traceLengthMs + " ms");
           
            // Run IQ Sweep
            string tracePointsString = ScpiQuery("FETCh:WAVeform2?");
            List<double> tracePoints = new List<double>();
            // The fetch reply is a comma-separated list parsed point by point; one non-numeric
            // entry throws FormatException and no partial list is returned.
            foreach (string pointStr in tracePointsString.Split(','))
            {
                tracePoints.Add(double.Parse(pointStr));
            }
            return tracePoints;
        }

        #endregion


        #region Sequencer Primitives

        public void FillTraceData(Acquisition acq)
        {
            // TraceData is cleared first, so on each early return (wrong mode, or an acquisition
            // number above the reported count) the acquisition carries null instead of stale data.
            acq.TraceData = null;

            if (this.Mode != ExtMode.SequenceAnalyzer)
                return;

            // Check to see if there are any traces to pull
            var numOfAcquisitions = int.Parse(ScpiQuery("SERV:LSEQ:SIQD:NUMB:ACQ?"));
            // The acquisition number is compared with the count the instrument reports; a number
            // equal to the count is accepted.
            if (acq.Number > numOfAcquisitions)
            {
                InstrumentBase.log.Warning("No trace data available for acquisition " + acq.Number);
                return;
            }
            // The directory path comes back quoted with a trailing newline, which Trim removes
            // before it is joined with SLIQData{n}.bin; acquisition 3, for example, reads
            // SLIQData3.bin from that directory.
            string filePath = (ScpiQuery("SERVice:LSEQuencer:SIQData:PATH?").Trim(new char[] { '\"', '\n' }));
            byte[] traceDataFileContents = ScpiQueryBlock(string.Format("MMEM:DATA? \"{0}\\SLIQData{1}.bin\"",filePath, acq.Number));

            // Header fields are read with BitConverter at fixed offsets: a bool at byte 0, the
            // point count at 1, a double at 5, and two ints at 13 and 17; the point count sizes
            // the array and the loop below.
            bool enabled = BitConverter.ToBoolean(traceDataFileContents, 0);
            int numOfTracePoints = BitConverter.ToInt32(traceDataFileContents, 1);
            double captureLength = BitConverter.ToDouble(traceDataFileContents, 5);
            int dspDecimationRate = BitConverter.ToInt32(traceDataFileContents, 13);
            int digitalIFBandwidth = BitConverter.ToInt32(traceDataFileContents, 17);

            acq.TraceData = new float[numOfTracePoints];
            // Skip header data and start at first trace point. 8 bytes (2 single precision floats) per sample.
            int offset = (1 * sizeof(bool) + 3 * sizeof(int) + 1 * sizeof(double)); 
            for (int i = 0; i < numOfTracePoints; i++)
            {
                float i_val = BitConverter.ToSingle(traceDataFileContents, offset);
                float q_val = BitConverter.ToSingle(traceDataFileContents, offset + 4);

                // Advance to next sample in buffer
                offset += 8;

                // Power is 20·log10(magnitude) + 10; I = 0.1 and Q = 0 give 20·(−1) + 10 = −10. A
                // zero sample gives log10(0) = −∞, which is stored as NaN below, as is +∞.
                float tracePoint = (float)(20 * Math.Log10(Math.Sqrt(i_val * i_val + q_val * q_val)) + 10);

                if (float.IsPositiveInfinity(tracePoint))
                    acq.TraceData[i] = float.NaN;
                else if (float.IsNegativeInfinity(tracePoint))
                    acq.TraceData[i] = float.NaN;
                else
                    acq.TraceData[i] = tracePoint;
            }
        }

        /// <summary>
        /// Polls after an arm, with timeout in seconds. It returns true at once when both the
        /// instrument status and State are Idle, and false when timeout is 0 or State is not
        /// WaitingForTrigger. Otherwise it polls until the operation status reads Idle.
        /// </summary>
        public bool WaitForTrigger(int timeout, WaitCallbackDelegate waitCallback = null)
        {
            OperationStatus opStatus = OperationStatus;
            StatusState ExtState = State;
            if (opStatus == Platform.Ext.OperationStatus.Idle && ExtState == StatusState.Idle)
            {
                return true;
            }
            else if (timeout == 0)
            {
                return false;
            }
            else if (ExtState != StatusState.WaitingForTrigger)
            {
                return false;
            }
            // State is Measuring while this loop polls, and ends as TriggerProblem on a timeout or
            // a reported trigger issue, or as Idle on success.
            State = StatusState.Measuring;
            log.TraceInformation("Waiting for trigger.");
            var triggerWaitStopwatch = Stopwatch.StartNew();
            // The budget is timeout·1000 − 1 ms, reduced by 10 per poll; timeout 5 gives 4999 ms
            // and a timeout after about 500 polls. Time spent in each status query is not counted,
            // so the real wait is longer.
            long remainingTriggerWaitMs = (timeout * 1000) - 1;

            while (OperationStatus != Ext.OperationStatus.Idle)
            {
                if (waitCallback == null)
                {
                    System.Threading.Thread.Sleep(10);
                }
                else
                {
                    waitCallback(10);
                }
                if (remainingTriggerWaitMs <= 0)
                {
                    log.Warning("Trigger timeout. (After {0}s)", timeout);
                    State = StatusState.TriggerProblem;
                    return false;
                }
                remainingTriggerWaitMs -= 10;
            }

            // After the sequence finishes, the questionable integrity condition register is stored
            // in MeasurementIntegrityIssue, where the result methods read it later; only its two
            // trigger bits decide the outcome here.
            MeasurementIntegrityIssue = (IntegrityIssue)int.Parse(ScpiQuery("STAT:QUES:INT:COND?"));
            if (MeasurementIntegrityIssue.HasFlag(IntegrityIssue.TriggerTimeout) || MeasurementIntegrityIssue.HasFlag(IntegrityIssue.TriggerProblem))
            {
                log.Warning("EXT timed out after {0}s. (can be disabled in settings)", SequencerSettings.TriggerTimeout);
                State = StatusState.TriggerProblem;
            }
            else
            {
                State = StatusState.Idle;
                log.TraceInformation("EXT Triggered in {0}ms", triggerWaitStopwatch.ElapsedMilliseconds);
            }
            // The return value is derived from State, so it is true only on the Idle branch.
            return State == StatusState.Idle;
        }

        /// <summary>
        /// Enables bit 32 in the operation enable register and polls the operation event register
        /// every 10 ms until that bit is set or the timeout·1000 − 1 ms budget runs out; its only
        /// return value is true, so the result does not show whether it timed out.
        /// </summary>
        public bool WaitForNotTrigger(int timeout, WaitCallbackDelegate waitCallback = null)
        {
            ScpiCommand(":STATus:OPERation:ENABle 32");

            int eventValue = int.Parse(ScpiQuery(":STATus:OPERation:EVENt?")); // bit 5 is "waiting for trigger"
            bool isNotWaiting = !((eventValue & 32) == 0);

            long remainingTriggerWaitMs = (timeout * 1000) - 1;
            while (!isNotWaiting)
            {
                eventValue = int.Parse(ScpiQuery(":STATus:OPERation:EVENt?")); // bit 5 is "waiting for trigger"
                isNotWaiting = !((eventValue & 32) == 0);

                if (isNotWaiting == false)
                {
                    if (remainingTriggerWaitMs <= 0)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(10);
                }
                remainingTriggerWaitMs -= 10;
            }


            return true;
        }

        /// <summary>
        /// C# prefers this overload over the optional-callback one when given a single argument, so
        /// calls such as WaitForTrigger(triggerTimeoutSec) land here. It polls OperationStatusValue
        /// without sleeping and returns true once bits 0x20 and 0x10 are both clear, or false after
        /// timeoutSec seconds.
        /// </summary>
        public bool WaitForTrigger(int timeoutSec)
        {
            DateTime now = DateTime.Now;            

            while (DateTime.Now.Subtract(now).TotalSeconds <= timeoutSec)
            {
                ushort tempOpStatus = OperationStatusValue;

                if ((tempOpStatus & 0b00100000) == 0)
                {
                    Console.WriteLine("Waiting for trigger is 0");

                    if ((tempOpStatus & 0b00010000) == 0)
                    {
                        Console.WriteLine("Measureing is 0");
                        return true; //トリガー受信して測定完了
                    }
                }
            }

            return false; //時間切れ
        }


        /// <summary>
        /// Polls until the Measuring flag clears or timeoutSec seconds pass, with Sleep(0) only
        /// yielding the thread. It then makes one more status query and returns true only if
        /// WaitingForTrigger is clear at that moment, so a run that timed out still returns true
        /// when that bit happens to be clear.
        /// </summary>
        public bool WaitForMeasureComplete(int timeoutSec)
        {
            DateTime now = DateTime.Now;

            do
            {
                System.Threading.Thread.Sleep(0);
                if ((OperationStatus & Platform.Ext.OperationStatus.Measuring) == 0)
                {
                    break;
                }
            }
            while (DateTime.Now.Subtract(now).TotalSeconds <= timeoutSec);

            if ((OperationStatus & Platform.Ext.OperationStatus.WaitingForTrigger) == 0)
                return true; //測定完了

            return false; //時間切れ

        }

        /// <summary>
        /// Turns the source list on and triggers it, then marks State as WaitingForTrigger; its
        /// only return value is true, and an instrument error is reported only through newError.
        /// </summary>
        public bool InitSource(ref string newError, int timeout = 5000, WaitCallbackDelegate waitCallback = null)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            ScpiCommand("SOUR:LIST ON");
            TriggerSourceSequencer();

            log.Debug("Waiting for arm.");

            stopwatch.Stop();
            State = StatusState.WaitingForTrigger;
            log.Debug("Sequencer armed in {0}ms", stopwatch.ElapsedMilliseconds);

            string tmp = queryError();
            if (!string.IsNullOrEmpty(tmp))
            {
                newError = tmp;
            }
            return true;
        }

        /// <summary>
        /// Starts the sequence with INITiate:RESTart. With SeqMode it turns the trigger timeout off
        /// and polls STAT:OPER:COND? every 100 ms until the reply has bit 32 set (the value the
        /// cast calls OverRange), with no time limit on that loop. Without SeqMode it polls the
        /// decoded OperationStatus every 5 ms within a budget of timeout milliseconds.
        /// </summary>
        public bool ArmTrigger(ref string newError, bool SeqMode = false, int timeout = 5000, WaitCallbackDelegate waitCallback = null)
        {
            if (SeqMode == true)
            {
                this.ScpiCommand(":LSEQ:TIM:TRIG:STAT 0");
                this.ScpiCommand("INITiate:RESTart");
                State = StatusState.WaitingForTrigger;

                MeasurementIntegrityIssue = (IntegrityIssue)int.Parse(ScpiQuery("STAT:OPER:COND?"));
                while (!MeasurementIntegrityIssue.HasFlag(IntegrityIssue.OverRange))
                {
                    System.Threading.Thread.Sleep(100);
                    MeasurementIntegrityIssue = (IntegrityIssue)int.Parse(ScpiQuery("STAT:OPER:COND?"));
                }

                return true;
            }
            else
{
                Stopwatch stopwatch = Stopwatch.StartNew();
                ScpiCommand("INITiate:RESTart");

                log.Debug("Waiting for arm.");
                // With timeout 5000 the budget is 4999 ms spent in 5 ms steps, about 1000 polls;
                // the loop also stops when the status reads Idle, and each condition check can
                // issue two status queries.
                long remainingArmWaitMs = timeout - 1;
                while ((OperationStatus & Platform.Ext.OperationStatus.WaitingForTrigger) == 0 && (OperationStatus != Platform.Ext.OperationStatus.Idle))
                {
                    if (waitCallback == null)
                    {
                        System.Threading.Thread.Sleep(5);
                    }
                    else
                    {
                        waitCallback(5);
                    }
                    if (remainingArmWaitMs <= 0)
                    {
                        // The fixed error string goes out through newError and State becomes
                        // TriggerProblem, which a following WaitForTrigger(timeout, callback)
                        // treats as not armed.
                        newError = "+215, Timeout arming trigger";
                        log.Warning("Arm timeout. (After {0}s)", timeout);
                        State = StatusState.TriggerProblem;
                        return false;
                    }
                    remainingArmWaitMs -= 5;
                }

                stopwatch.Stop();
                State = StatusState.WaitingForTrigger;
                log.Debug("Sequencer armed in {0}ms", stopwatch.ElapsedMilliseconds);

                string tmp = queryError();
                if (!string.IsNullOrEmpty(tmp))
                {
                    newError = tmp;
                }
                return true;
}
        }

        /// <summary>
        /// Sends INITiate:RESTart without waiting for the arm. Only the SeqMode branch sets State
        /// to WaitingForTrigger, so after the other branch it is WaitTrigger that sets it before
        /// WaitForTrigger(timeout, callback) is used.
        /// </summary>
        public bool ArmTriggerNoWait(ref string newError, bool SeqMode = false, int timeout = 5000, WaitCallbackDelegate waitCallback = null)
        {
            if (SeqMode == true)
            {
                this.ScpiCommand(":LSEQ:TIM:TRIG:STAT 0");
                this.ScpiCommand("INITiate:RESTart");
                State = StatusState.WaitingForTrigger;
                return true;
            }
            else
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                ScpiCommand("INITiate:RESTart");

                log.Debug("Waiting for arm.");

                string tmp = queryError();
                if (!string.IsNullOrEmpty(tmp))
                {
                    newError = tmp;
                }
                return true;
            }
        }

        /// <summary>
        /// The arm-polling half of ArmTrigger's non-sequence branch, used after ArmTriggerNoWait;
        /// timeout is in milliseconds and is spent in 5 ms steps.
        /// </summary>
        public bool WaitTrigger(ref string newError, bool SeqMode = false, int timeout = 10000, WaitCallbackDelegate waitCallback = null)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            log.Debug("Waiting for arm.");
            long remainingArmWaitMs = timeout - 1;
            while ((OperationStatus & Platform.Ext.OperationStatus.WaitingForTrigger) == 0 && (OperationStatus != Platform.Ext.OperationStatus.Idle))
            {
                if (waitCallback == null)
                {
                    System.Threading.Thread.Sleep(5);
                }
                else
                {
                    waitCallback(5);
                }
                if (remainingArmWaitMs <= 0)
                {
                    newError = "+215, Timeout arming trigger";
                    log.Warning("Arm timeout. (After {0}s)", timeout);
                    State = StatusState.TriggerProblem;
                    return false;
                }
                remainingArmWaitMs -= 5;
            }

            stopwatch.Stop();
            State = StatusState.WaitingForTrigger;
            log.Debug("Sequencer armed in {0}ms", stopwatch.ElapsedMilliseconds);

            string tmp = queryError();
            if (!string.IsNullOrEmpty(tmp))
            {
                newError = tmp;
            }
            return true;
        }

        /// <summary>
        /// Starts the sequencer and waits until it is armed. If armed, the trigger timeout is
        /// enabled with the given value, or disabled when it is 0.
        /// </summary>
        public bool InitSequencerAndWaitForTriggerArmed(uint timeoutMs = 0)
        {
            // The trigger timeout is switched off before INIT so it cannot expire during arming;
            // it is re-enabled only once the arm is seen.
            ScpiCommand("LSEQ:TIM:TRIG:STAT {0}", false);
            ScpiCommand("INIT");

            bool armed = false;
            double elapsedMs = 0;
            DateTime start = DateTime.Now;
            // The do-while always sleeps and checks at least once, so timeoutMs 0 means a single
            // check after 100 ms rather than an immediate return.
            do
            {
                System.Threading.Thread.Sleep(100);
                armed = (OperationStatus & Platform.Ext.OperationStatus.WaitingForTrigger) != Platform.Ext.OperationStatus.Idle;
                elapsedMs = DateTime.Now.Subtract(start).TotalMilliseconds;
            }
            while (!armed && elapsedMs < timeoutMs);

            if (armed)
            {
                bool enableTimeout = timeoutMs != 0;
                // timeoutMs 3000 enables the timeout and sends LSEQ:TIM:TRIG 3000MS; 0 leaves it
                // disabled.
                ScpiCommand("LSEQ:TIM:TRIG:STAT {0}", enableTimeout);
                if (enableTimeout)
                    ScpiCommand("LSEQ:TIM:TRIG {0}MS", timeoutMs);
            }
            return armed;
        }

        /// <summary>
        /// Programs a fixed list sequence: 11 analyzer acquisitions, each with one analysis step,
        /// at 1922.4, 1922.6 and 1922.8 MHz, then a six-step source list at 2112.4, 2112.6 and
        /// 2112.8 MHz. The counts sent with LSEQ:NUMB:ACQ and SOUR:LIST:NUMBER:STEP must match the
        /// numbered ACQn and STEPn commands whenever entries are added or removed.
        /// </summary>
        public void SetSeqmdoe()
        {
            ScpiCommand("SERV:TRIG:LSEQ:GMASK:TYPE LOW");
            ScpiCommand("SERV:TRIG:LSEQ:GMASK:TIME 500us");

            ScpiCommand("LSEQ:NUMB:ACQ 11");


            ScpiCommand("LSEQ:ACQ1:SET WCDMA, NONE, MS, 1922.4MHz, 1, 10, LOW, 1ms, 59ms, VID, -10, 0, INT");
            ScpiCommand("LSEQ:ACQ1:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ1:AST1:SET 40ms, 10ms, 2305, 10dBm");  

            ScpiCommand("LSEQ:ACQ2:SET WCDMA, NONE, MS, 1922.4MHz, 1, -20, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ2:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ2:AST1:SET 40ms, 10ms, 2305, -20dBm");

            ScpiCommand(" LSEQ:ACQ3:SET WCDMA, NONE, MS, 1922.4MHz, 1, -50, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ3:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ3:AST1:SET 40ms, 10ms, 2049, -50dBm");

            ScpiCommand("LSEQ:ACQ4:SET WCDMA, NONE, MS, 1922.6MHz, 1, 10, LOW, 1ms, 299ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ4:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ4:AST1:SET 0, 500us, 0, 0");

            ScpiCommand("LSEQ:ACQ5:SET WCDMA, NONE, MS, 1922.6MHz, 1, 10, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ5:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ5:AST1:SET 40ms, 10ms, 2305, 10dBm");

            ScpiCommand("LSEQ:ACQ6:SET WCDMA, NONE, MS, 1922.6MHz, 1, -20, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ6:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ6:AST1:SET 40ms, 10ms, 2305, -20dBm");

            ScpiCommand("LSEQ:ACQ7:SET WCDMA, NONE, MS, 1922.6MHz, 1, -50, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ7:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ7:AST1:SET 40ms, 10ms, 2049, -50dBm");

            ScpiCommand("LSEQ:ACQ8:SET WCDMA, NONE, MS, 1922.8MHz, 1, 10, LOW, 1ms, 299ms, IMM, -10, 0, NONE");
            ScpiCommand(" LSEQ:ACQ8:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ8:AST1:SET 0, 500us, 0, 0");

            ScpiCommand("LSEQ:ACQ9:SET WCDMA, NONE, MS, 1922.8MHz, 1, 10, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ9:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ9:AST1:SET 40ms, 10ms,2305, 10dBm");

            ScpiCommand("LSEQ:ACQ10:SET WCDMA, NONE, MS, 1922.8MHz, 1, -20, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ10:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ10:AST1:SET 40ms, 10ms, 2305, -20dBm");

            ScpiCommand("LSEQ:ACQ11:SET WCDMA, NONE, MS, 1922.8MHz, 1, -50, LOW, 1ms, 59ms, IMM, -10, 0, NONE");
            ScpiCommand("LSEQ:ACQ11:NUMB:AST 1");
            ScpiCommand("LSEQ:ACQ11:AST1:SET 40ms, 10ms, 2049, -50dBm");

            // SOUR:PRES is followed by *OPC? in the same query, so the source preset has completed
            // before the output and list commands are sent.
            ScpiQuery("SOUR:PRES;*OPC?");

            ScpiCommand("OUTP ON");

            ScpiCommand("SOUR:LIST ON");


            ScpiCommand("LSEQ:INCL:SOUR YES");
            ScpiCommand("SOUR:LIST:NUMBER:STEP 6");
            // Only the first source step names a waveform file; the later steps pass CONT in that
            // position.
            ScpiCommand("SOUR:LIST:STEP1:SET IMM, 1ms, NONE, DOWN, 2112.4MHz, -40dBm, \"QC_RMC12.2K-12.wfm\", CONT, 1ms, 0");
            ScpiCommand("SOUR:LIST:STEP2:SET INT, 1ms, NONE, DOWN, 2112.4MHz, -70dBm, \"CONT\", TIME, 180ms,0");
            ScpiCommand("SOUR:LIST:STEP3:SET IMM, 1ms, NONE, DOWN, 2112.6MHz, -40dBm, \"CONT\", TIME, 300ms,0");
            ScpiCommand("SOUR:LIST:STEP4:SET IMM, 1ms, NONE, DOWN, 2112.6MHz, -70dBm, \"CONT\", TIME, 180ms,0");
            ScpiCommand("SOUR:LIST:STEP5:SET IMM, 1ms, NONE, DOWN, 2112.8MHz, -40dBm, \"CONT\", TIME, 300ms,0");
            ScpiCommand("SOUR:LIST:STEP6:SET IMM, 1ms, NONE, DOWN, 2112.8MHz, -70dBm, \"CONT\", TIME, 180ms,0");
        }



        /// <summary>
        /// Waits with the one-argument WaitForTrigger. In SequenceAnalyzer mode it then polls
        /// STAT:OPER:COND? every 10 ms until the value is 0, or with VXT until it is 0 or exactly
        /// MemoryProblem (512), bounded by triggerTimeoutSec. A remaining nonzero value fails with
        /// the instrument error in error; on success the FETCh:LSEQ? CSV goes to
        /// sequence.FillResults. Exceptions are logged and return false without setting error.
        /// </summary>
        public bool GetListSequencerResults(ListSequence sequence, ref string error, int triggerTimeoutSec = 0, bool VXT = false)
        {
            try
            {
                if( ! WaitForTrigger(triggerTimeoutSec) ) //トリガー受信して測定完了したかどうか
                {
                    error = queryError();
                    return false;
                }
                


            if (this.Mode != ExtMode.SequenceAnalyzer)
                {
                    // Outside SequenceAnalyzer mode, a second trigger check and a fresh Mode read
                    // must both pass, and a nonzero MeasurementIntegrityIssue only produces a
                    // warning.
                    if (!WaitForTrigger(0))
                    {
                        error = queryError();
                        return false; // Trigger timeout
                    }
                    if (Mode != ExtMode.SequenceAnalyzer) // Dirty hack to fix the fact that for some reason query trigger doesn't immediately update mode
                    {
                        error = queryError();
                        return false; // Instrument is in some inconsistent state
                    }
                    if (MeasurementIntegrityIssue != IntegrityIssue.None)
                    {
                        InstrumentBase.log.Warning("Questionable measurement results. ({0})", MeasurementIntegrityIssue.ToString());
                    }
                }
                else
                {
                    DateTime now = DateTime.Now;

                    // Here MeasurementIntegrityIssue is loaded from the operation condition
                    // register rather than the questionable integrity register that WaitForTrigger
                    // stores; the checks below treat only 0, and 512 with VXT, as success.
                    MeasurementIntegrityIssue = (IntegrityIssue)int.Parse(ScpiQuery("STAT:OPER:COND?"));
                    while( VXT == false &&
                         MeasurementIntegrityIssue != IntegrityIssue.None &&
                        DateTime.Now.Subtract(now).TotalSeconds <= triggerTimeoutSec )
                    {
                        System.Threading.Thread.Sleep(10);
                        MeasurementIntegrityIssue = (IntegrityIssue)int.Parse(ScpiQuery("STAT:OPER:COND?"));
                    }

                    while (VXT == true &&
                        MeasurementIntegrityIssue != IntegrityIssue.None &&
                        MeasurementIntegrityIssue != IntegrityIssue.MemoryProblem &&
                       DateTime.Now.Subtract(now).TotalSeconds <= triggerTimeoutSec )
                    {
                        System.Threading.Thread.Sleep(10);
                        MeasurementIntegrityIssue = (IntegrityIssue)int.Parse(ScpiQuery("STAT:OPER:COND?"));
                    }
                }
                if (VXT == false)
                {
                    if (MeasurementIntegrityIssue != IntegrityIssue.None)
                    {
                        error = queryError();
                        return false;
                    }
                }
                else
                {
                    if (MeasurementIntegrityIssue != IntegrityIssue.None && MeasurementIntegrityIssue != IntegrityIssue.MemoryProblem)
                    {
                        error = queryError();
                        return false;
                    }
                }

                string sequenceResultCsv = ScpiQuery("FETCh:LSEQ?");
                if (sequenceResultCsv == null)
                {
                    error = queryError();
                    return false;   // Sequencer did not return a result
                }

                sequence.FillResults(sequenceResultCsv);
                return true;
            }
            catch (Exception e)
            {
                InstrumentBase.log.Error(e);
                return false; // We couldn't fill the results.
            }
        }


        /// <summary>
        /// Ignores the WaitForTrigger result and fetches at once. If MeasurementIntegrityIssue,
        /// which this method does not refresh, is nonzero, the instrument error is placed in error,
        /// but true is still returned once the results are filled.
        /// </summary>
        public bool GetListSequencerResultsForListMode(ListSequence sequence, ref string error, int triggerTimeoutSec = 0)
        {
            try
            {
                WaitForTrigger(triggerTimeoutSec);

                string sequenceResultCsv = ScpiQuery("FETCh:LSEQ?");
                if (sequenceResultCsv == null)
                {
                    error = queryError();
                    return false;   // Sequencer did not return a result
                }

                sequence.FillResults(sequenceResultCsv);
                if (MeasurementIntegrityIssue != IntegrityIssue.None)
                {
                    error = queryError();
                }
                return true;
            }
            catch (Exception e)
            {
                InstrumentBase.log.Error(e);
                return false; // We couldn't fill the results.
            }

        }

        /// <summary>
        /// Fills the sequence from a supplied CSV string instead of FETCh:LSEQ?; an empty string
        /// returns false, and parse exceptions are logged and return false.
        /// </summary>
        public bool FillListSequencerResultsForListMode_SimulationMode(ListSequence sequence, string  resultStr)
        {
            try
            {
                if (resultStr != "")
                {
                    sequence.FillResults(resultStr);
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                InstrumentBase.log.Error(e);
                return false; // We couldn't fill the results.
            }


        }



        #endregion

        #region Sequence Primitives
        public void ChangeToIQMode()
        {
            // Sets the list sequencer mode to SIQD, the same token that appears in the
            // SERV:LSEQ:SIQD queries of FillTraceData.
            ScpiCommand("SERV:LSEQ:MODE SIQD");
        }

        public string GetMode()
        {
            return ScpiQuery("SERV:LSEQ:MODE?");
        }

        /// <summary>
        /// period goes through default formatting, so the default 0.0002 sends
        /// SERV:TRIG:LSEQ:GMASK:TIME 0.0002 with no unit, whereas SetSeqmdoe sends 500us.
        /// </summary>
        public void SetGlitchMask(string mode = "LOW", double period = 0.0002)
        {
            ScpiCommand("SERV:TRIG:LSEQ:GMASK:TYPE " + mode);
            ScpiCommand(string.Format("SERV:TRIG:LSEQ:GMASK:TIME {0}", period));
        }



        /// <summary>
        /// Loads through the ALISt command, which requires at least one acquisition, then blocks on
        /// *OPC? until the load completes.
        /// </summary>
        public void LoadAnalyzerSequence(ListSequence sequence, ref string newError, string destFilenameSuffix = "")
        {
            LoadSequenceBase(sequence, "MMEMory:LOAD:SEQ:ALISt", ref newError, destFilenameSuffix);

            ScpiQuery("*OPC?");
        }

        /// <summary>
        /// The SLIS command name contains neither ALIS nor SAAL, so a source-only sequence with no
        /// acquisitions passes the check in LoadSequenceBase.
        /// </summary>
        public void LoadSourceSequence(ListSequence sequence, ref string newError, string destFilenameSuffix)
        {
            LoadSequenceBase(sequence, "MMEMory:LOAD:SEQ:SLIS", ref newError, destFilenameSuffix);

            ScpiQuery("*OPC?");
        }


        /// <summary>
        /// Round-trips the current analyzer list through a temporary file: it is stored on the
        /// instrument, downloaded with MMEMory:DATA?, deleted, and then parsed. The choice between
        /// D: and C: uses Directory.Exists on the machine running this code.
        /// </summary>
        public ListSequence GetAnalyzerSequence()
        {
            string tempFileName = @"D:\tempSequence.txt"; 
            if (!Directory.Exists(@"D:\"))
                tempFileName = @"C:\tempSequence.txt";

            ScpiCommand(string.Format("MMEMory:STORe:SEQuences:ALISt \"{0}\"", tempFileName));
            byte[] tempSequenceFile = DownloadFileFromEXT(tempFileName);
            ScpiCommand(string.Format("MMEMory:DELete \"{0}\"", tempFileName));
            using(Stream tempSequenceStream = new MemoryStream(tempSequenceFile))
            {
                return new ListSequence(tempSequenceStream);
            }
        }


        /// <summary>
        /// Loads analyzer and source steps together via SAAL; when the source sequencer is disabled
        /// in settings the source steps are still in the loaded file and only a warning is logged.
        /// </summary>
        public void LoadSequence(ListSequence sequence, ref string newError, string destFilenameSuffix = "")
        {
            LoadSequenceBase(sequence, "MMEMory:LOAD:SEQ:SAAL", ref newError, destFilenameSuffix);
            if ((sequence.SourceSteps.Count > 0) && (SequencerSettings.SourceSequencerEnabled == false))
            {
                log.Warning("Source sequence will not be used (Source Sequencer disabled in settings)");
            }
        }

        /// <summary>
        /// Shared load path: validate, switch to SequenceAnalyzer with continuous mode off, write
        /// the sequence as a text file onto instrument storage, issue the load command for that
        /// path, and retry while the instrument answers File name not found.
        /// </summary>
        private void LoadSequenceBase(ListSequence sequence, string loadScpiCmd, ref string newError, string destFilenameSuffix = "")
        {
            if (loadScpiCmd.Contains("ALIS") || loadScpiCmd.Contains("SAAL"))
            {
                if (sequence.Acquisitions.Count <= 0)
                    throw new ArgumentException("Analyzer Sequence must contain at least one acquisition.");
            }
            
            
            // Checked after the acquisition check, so an empty analyzer sequence throws
            // ArgumentException even when not connected.
            if (State == StatusState.Unavailable)    // Module is not Opened
                throw new IOException("Not connected.");

            Stopwatch stopwatch = Stopwatch.StartNew();
            
            Mode = ExtMode.SequenceAnalyzer;    // Lockout options for screen
            Continous = false;
 
            // Find a suitable folder for a temp sequence file
            string tempPath = @"D:\Users\Instrument\Documents\Sequences\";

            // The folder is chosen with Directory.Exists on this machine; the D: folder is the
            // same one CheckSequenceDirectory creates on the instrument.
            if (!Directory.Exists(@"D:\Users\Instrument\Documents\Sequences\"))
                tempPath = @"C:\ProgramData\Keysight\";

            string destinationFileName = string.Empty;
            using (MemoryStream sequenceFileContents = new MemoryStream())
            {
                // Both version strings passed to Save are 1.3.0, and destFilenameSuffix is
                // inserted into the file name, e.g. suffix _2 gives sequence_for_recall_2.txt.
                sequence.Save(sequenceFileContents, "1.3.0", "1.3.0");
                destinationFileName = "sequence_for_recall" + destFilenameSuffix + ".txt";
                // sendFileToInstrument deletes any existing file of that name first and closes the
                // memory stream itself.
                sendFileToInstrument(sequenceFileContents, Path.Combine(tempPath, destinationFileName));
            }


            ScpiCommand(string.Format("{0} \"{1}\"", loadScpiCmd, Path.Combine(tempPath, destinationFileName)));
            string tmp = queryError(true);
            if (!string.IsNullOrEmpty(tmp))
            {
                newError = tmp;
                if (tmp.StartsWith("File name not found"))
                {
                    // i is tested before each decrement, so the command is resent for i from 10
                    // down to 0 (11 resends), and the next failure throws IOException with the
                    // last error text. Any other error text ends the loop and is left in newError.
                    int i = 10;
                    while (tmp.StartsWith("File name not found") && !string.IsNullOrEmpty(tmp))
                    {
                        log.Debug("Loading sequence faild. Retrying ({0})", i);
                        if (i-- < 0)
                            throw new IOException(tmp);
                        ScpiCommand(string.Format("{0} \"{1}\"", loadScpiCmd, Path.Combine(tempPath, destinationFileName)));
                        tmp = queryError(true);
                        newError = tmp;
                    }
                }
            }
            stopwatch.Stop();
            // ElapsedTicks × 1000 / Frequency uses integer division, so whole milliseconds are
            // logged; 2,500,000 ticks at 10,000,000 per second log 250.00.
            log.Debug("Sequence loaded into EXT in {0:0.00}ms", 1000 * stopwatch.ElapsedTicks / Stopwatch.Frequency);
        }

        #endregion

        #region Arb Primitives
        public void logDebugString(string s)
        {
            log.Debug(s);
        }

        /// <summary>
        /// Rewinds the stream and returns the SHA-1 digest as lowercase hex with two characters per
        /// byte, so the result is 40 characters long.
        /// </summary>
        private string computeHash(Stream file)
        {
            SHA1Managed sha1 = new SHA1Managed();
            file.Seek(0, SeekOrigin.Begin);
            byte[] byteHash = sha1.ComputeHash(file);

            string hash = "";
            foreach (byte b in byteHash)
                hash += String.Format("{0:x2}", b);

            return hash;
        }
        #endregion

        /// <summary>
        /// Lists dir on the instrument with MMEMory:CAT? and looks for [diritem] anywhere in the
        /// reply, ignoring case, so diritem Users matches [USERS].
        /// </summary>
        private bool DirectoryExists(string dir ,  string diritem)
        {

            string result = ScpiQuery("MMEMory:CAT? \"" + dir + "\"");
            if (result.ToUpper().Contains("[" + diritem.ToUpper() + "]"))
            {
                return true;
            }

            return false;

        }

        private void CreateDirectory(string dir)
        {
            ScpiCommand("MMEMory:MDIR \"" + dir + "\"");
        }

        /// <summary>
        /// Case-insensitive exact match against the names GetFilesInDir extracts from the
        /// instrument catalog.
        /// </summary>
        private bool FileExists(string path, string filename)
        {
            return GetFilesInDir(path).Exists(x => x.ToLower() == filename.ToLower());
        }

        /// <summary>
        /// Makes sure a sequence folder exists on the instrument: when D:\ lists a Users entry it
        /// checks and creates the Sequences folder under D:\Users\Instrument\Documents, which
        /// LoadSequenceBase prefers; otherwise it uses a Sequences folder under C:\ProgramData.
        /// </summary>
        public void CheckSequenceDirectory()
        {
            if (!DirectoryExists(@"D:\", @"Users"))
            {
                if (!DirectoryExists(@"C:\ProgramData\Keysight", @"Sequences"))
                {
                    CreateDirectory(@"C:\ProgramData\Keysight\Sequences\");
                }
            }
            else
            {
                if (!DirectoryExists(@"D:\Users\Instrument\Documents", @"Sequences"))
                {
                    CreateDirectory(@"D:\Users\Instrument\Documents\Sequences\");
                }
            }
        }

        /// <summary>
        /// Reads the power trace of one analysis step in whichever form LSEQ:BIQD:TYPE? reports.
        /// RDAT reads a CSV file of I,Q pairs from instrument storage and converts each pair to dB;
        /// APH fetches a binary block of float values that are already power values. Any other type
        /// returns null.
        /// </summary>
        public List<float> GetPowerTraceForAnalysisStep(int acqNo, int stepNo, bool failOnNoData = false)
        {
            // To find out if Basic IQ data was acquired
            var biqType = this.ScpiQuery("LSEQ:BIQD:TYPE?").Trim();
            if (biqType == "RDAT") // Extract trace data from file IO
            {
                var biqFilePath = (this.ScpiQuery("SERV:PROD:LSEQ:BIQD:SIM:FILE:PATH?").Trim(new[] { '\"', '\n' })); // Get Path of EXT

                // acqNo 2 and stepNo 1, for example, read BasicIQData_Acq2_Step1.csv from the
                // reported path.
                var filename = string.Format("BasicIQData_Acq{0}_Step{1}.csv", acqNo, stepNo);

                // A missing file returns null, unless failOnNoData is set, in which case it
                // throws.
                if (!this.FileExists(biqFilePath, filename))
                {
                    if (failOnNoData)
                    {
                        throw new Exception(string.Format("Could not aqcuire IQ data. File did not exist({0})", filename));
                    }
                    else
                    {
                        return null;
                    }
                }

                var biqContents = this.ScpiQueryBlock(string.Format("MMEM:DATA? \"{0}\"", Path.Combine(biqFilePath, filename)));

                var stream = new StreamReader(new MemoryStream(biqContents)); // Reinterpret byte[] as StreamReader for "logically" simpler input code

                var traceData = new List<float>();
                string line;
                // Burn Header
                while ((line = stream.ReadLine()) != null)
                {
                    // Lines up to and including one that is exactly Y are skipped; with no such
                    // line the whole file is consumed as header and the trace is empty.
                    if (line == "Y")
                        break; // Y is the header deliniator (Comma Seperated)
                }
                // Read and calculate TracePointValues
                while ((line = stream.ReadLine()) != null)
                {
                    string[] valuepair = line.Split(new char[] { ',' });
                    float i = float.Parse(valuepair[0]);
                    float q = float.Parse(valuepair[1]);
                    // Same conversion as FillTraceData: I = 3 and Q = 4 give magnitude 5, and
                    // 20·log10(5) + 10 ≈ 23.98 dB; zero magnitude becomes NaN.
                    float powerDb = (float)(20 * Math.Log10(Math.Sqrt(i * i + q * q)) + 10);
                    if (float.IsPositiveInfinity(powerDb))
                        traceData.Add(float.NaN);
                    else if (float.IsNegativeInfinity(powerDb))
                        traceData.Add(float.NaN);
                    else
                        traceData.Add(powerDb);
                }
                return traceData;
            }
            else if (biqType == "APH") // Get trace data from query buffer
            {
                var vsaData = this.ScpiQueryBlock(string.Format("FETC:LSEQ1:ACQ{0}:AST{1}:BIQD:IAMP?", acqNo, stepNo));

                if (vsaData == null)
                {
                    return null;
                }

                List<float> traceData = new List<float>();
                // Four bytes per float, with trailing bytes short of four ignored, so 10 bytes
                // give 2 values; infinities are replaced by NaN as in the RDAT branch.
                int numOfValues = vsaData.Length / 4;
                for (int i = 0; i < numOfValues; i++)
                {
                    float powerDb = (BitConverter.ToSingle(vsaData, i * 4));
                    if (float.IsPositiveInfinity(powerDb))
                        traceData.Add(float.NaN);
                    else if (float.IsNegativeInfinity(powerDb))
                        traceData.Add(float.NaN);
                    else
                        traceData.Add(powerDb);
                }
                return traceData;
            }
            else
            {
                return null;    // User did not request trace data or something went wrong.
            }
        }

        public byte[] DownloadFileFromEXT(string destinationFileName)
        {
            //EXT中のファイルを読み出す SCPI MMEMORYを使う

            byte[] cntfile; 

            cntfile = ScpiQueryBlock(string.Format("MMEMory:DATA? \"{0}\"", destinationFileName));

            return cntfile;
        }


        #region File Management
        /// <summary>
        /// A regex parses the ARB catalog reply: after the first comma and quote it captures
        /// repeated names containing no comma or quote, each optionally followed by a comma and a
        /// space. A reply with no comma-quote gives an empty list.
        /// </summary>
        public List<string> GetArbFileNamesInMemory()
        {
            List<string> filenames = new List<string>();
            string ScpiArbCatalogReply = ScpiQuery("SOURce:RADio:ARB:CATalog?");

            // Note removing the "1" and "1" from the begining of catalog because they actually inform the number of bytes requried for
            // The next entry in charecters the list is comma seperated
            Match m = Regex.Match(ScpiArbCatalogReply, ",\"(?:(?<file>[^,\"]+),? ?)+", RegexOptions.IgnoreCase);
            foreach(Capture file in m.Groups["file"].Captures)
            {
                filenames.Add(file.Value);
            }

            return filenames;
        }

        public List<string> GetFilesInDir(string dirName)
        {
            List<string> filenames = new List<string>();
            // The trailing newline is trimmed; each repetition of the pattern then lazily skips to
            // the next double quote and captures the text up to the following comma, giving one
            // name per quoted entry.
            string ScpiArbCatalogReply = ScpiQuery(string.Format("MMEMory:CATalog? \"{0}\"", dirName)).TrimEnd(new char[]{'\n'});
  
            // Filters file names if previous selection was directory. Similiar to above.
            Match m = Regex.Match(ScpiArbCatalogReply, @"(?:.+?""(?<file>[^,""]+),)+");
            foreach (Capture file in m.Groups["file"].Captures)
            {
                filenames.Add(file.Value); 
            }

            return filenames;
        }

        /// <summary>
        /// Copies a local file to the instrument's NVARB folder, adds it to the cached disk list,
        /// loads it into ARB memory and raises PropertyChanged for ArbFilesInMemory. With
        /// overrideExisting false, a file already in the disk list is neither re-sent nor loaded,
        /// and D: or C: is chosen with Directory.Exists on the machine running this code.
        /// </summary>
        public void UpLoadArbFileToInstrument(string filePath, bool overrideExisting = true)
        {
            string filename = Path.GetFileName(filePath);
            if (overrideExisting == false && ArbFilesOnDisk.Contains(filename))
                return;
            string destinationFileName = Path.Combine(@"D:\NVARB", filename);
            if (!Directory.Exists(@"D:\NVARB"))
                destinationFileName = Path.Combine(@"C:\NVARB", filename);
                
            using (Stream arbFileInfo = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                sendFileToInstrument(arbFileInfo, destinationFileName);
            }
            if (arbFilesOnDisk != null)
                arbFilesOnDisk.Add(filename);
            this.ScpiCommand(string.Format("SOURce:RADio:ARB:LOAD \"{0}\"", destinationFileName) );

            this.waitForCommandCompletion(10000);

            OnPropertyChanged("ArbFilesInMemory");
        }

        /// <summary>
        /// Copies the provided waveform to the 7.9 EXT NVARB directory so that it can be loaded from a TestList.
        /// Users typically should call UploadArbFileToInstrument instead of this method, unless the arb is big.
        /// </summary>
        public void TransferFileToInstrument(string filePath, bool isEXM, bool overrideExisting = true)
        {
            string filename = Path.GetFileName(filePath);
            if (overrideExisting == false && ArbFilesOnDisk.Contains(filename))
                return;
            // isEXM selects D:\NVARB, otherwise C:\NVARB; the file is not deleted beforehand and
            // not loaded into ARB memory, which takes a later LoadArb or LoadAllArbsInDir call.
            string destinationFileName = Path.Combine(@"C:\NVARB", filename);
            if (isEXM)
            {
                destinationFileName = Path.Combine(@"D:\NVARB", filename);

            }
            using (Stream arbFileInfo = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                sendFileToInstrument(arbFileInfo, destinationFileName, false);
                arbFileInfo.Close();
            }
        }

        /// <summary>
        /// Writes the contents of a stream to a file on the instrument, optionally deleting an existing file first.
        /// </summary>
        protected virtual void sendFileToInstrument(Stream source, string destinationFileName, bool deleteExisting = true)
        {
            // The name is wrapped in double quotes once here and reused by both the delete and the
            // data commands.
            destinationFileName = string.Format("\"{0}\"", destinationFileName);
            if (deleteExisting)
            {
                ScpiCommand("MMEMory:DELete " + destinationFileName);
                waitForCommandCompletion(2000);
            }

            // The whole stream is read into one array from position 0 and then closed, so callers
            // cannot reuse it; the contents go out as one SCPI block write followed by a
            // completion wait of up to 2000 ms.
            byte[] fileContents = new byte[source.Length];
            source.Seek(0, SeekOrigin.Begin);
            source.Read(fileContents, 0, (int)source.Length);
            source.Close();

            log.Debug("SCPI >> MMEMory:DATA " + destinationFileName);
            ScpiWriteBlock("MMEM:DATA " + destinationFileName + ", ", fileContents);
            waitForCommandCompletion(2000);
        }
        
        /// <summary>
        /// Deletes a file on the instrument.
        /// </summary>
        public void DeleteFile(string destinationFileName)
        {
            ScpiCommand("MMEMory:DELete " + string.Format("\"{0}\"", destinationFileName));
        }

        /// <summary>
        /// Deletes an arb file from ARB ram. Most arbs on disk wouldn't be in ram at the same time.
        /// </summary>
        public void RemoveArbFromArbMemory(string fileName)
        {
            ScpiCommand("SOURce:RADio:ARB:DELete " + string.Format("\"{0}\"", fileName));
            waitForCommandCompletion(2000);
        }

        /// <summary>
        /// Removes all arbs from instrument memory. Useful if there has changed to mutliple
        /// component media because might otherwise find itself running low on ARB ram.
        /// </summary>
        public void RemoveAllArbsFromArbMemory()
        {
            // Waits up to 5000 ms for the full clear, longer than the 2000 ms allowed for a single
            // delete.
            ScpiCommand("SOURce:RADio:ARB:DELete:ALL");
            waitForCommandCompletion(5000);
        }

        /// <summary>
        /// Loads an arb file that exists on the 7.9 EXT hard drive
        /// </summary>
        public void LoadArb(string fileName)
        {
            // Waits for pending commands before and after the load, allowing up to 10000 ms for
            // the load itself; fileName is a path on the instrument, such as D:\NVARB\name.
            waitForCommandCompletion(5000);
            ScpiCommand(string.Format(":SOURce:RADio:ARB:LOAD \"{0}\"", fileName));
            waitForCommandCompletion(10000);
            OnPropertyChanged("ArbFilesInMemory");
        }

        /// <summary>
        /// Loads all arbs in a directory on the instrument
        /// Any arbs that already exist in memory are overwritten.
        /// </summary>
        public void LoadAllArbsInDir(string directoryOnExt, ref string newError)
        { 
            // Loads every ARB in the instrument directory, allowing up to 20000 ms, then copies
            // any instrument error into newError.
            ScpiCommand(string.Format( ":SOURce:RADio:ARB:LOAD:ALL \"{0}\"", directoryOnExt));

            waitForCommandCompletion(20000);            
            string tmp = queryError();
            if (!string.IsNullOrEmpty(tmp))
            {
                newError = tmp;
            }
            OnPropertyChanged("ArbFilesInMemory");
        }
        #endregion

        public bool IQDataToFile
        {
            // Any reply that does not contain OFF reads as true; setting true sends REC.
            get { return ScpiQuery(":SERV:PROD:LSEQuencer:BIQData:SIMulation:STATe?").Contains("OFF") == false; }
            set { ScpiCommand(":SERV:PROD:LSEQuencer:BIQData:SIMulation:STATe " + (value ? "REC" : "OFF")); }
        }


        #region Source Primitives
        public void TriggerSourceSequencer()
        {
            ScpiCommand("SOUR:LIST:TRIG");
        }

        /// <summary>
        /// Sets whether the source sequencer will be included in the analyzer sequence.
        /// </summary>
        public void IncludeSourceInSequence(bool include)
        {
            ScpiCommand("LSEQ:INCL:SOUR " + (include ? "YES" : "NO"));
        }

        /// <summary>
        /// Trigger the instrument RF output switch
        /// </summary>
        /// <param name="enable">boolean</param>
        public void SetSourceRfOutput(bool enable)
        {
            this.ScpiCommand("OUTP {0}", enable);
        }

        /// <summary>
        /// Trigger the instrument ARB modulation output
        /// </summary>
        /// <param name="enable">boolean</param>
        public void SetSourceArbOutput(bool enable)
        {
            this.ScpiCommand("SOUR:RAD:ARB {0}", enable);
        }

        /// <summary>
        /// Trigger the instrument ARB modulation mod output
        /// </summary>
        /// <param name="enable">boolean</param>
        public void SetSourceModOutput(bool enable)
        {
            this.ScpiCommand("OUTP:MOD {0}", enable);
        }

        /// <summary>
        /// Trigger the instrument list sequencer
        /// </summary>
        /// <param name="enable">boolean</param>
        public void SetSourceListSequencer(bool enable)
        {
            this.ScpiCommand("SOUR:LIST {0}", enable);
        }


        /// <summary>
        /// Sets the source frequency while generating a signal on mod out
        /// </summary>
        /// <param name="frequency">Hz</param>
        public void SetSourceFrequency(double frequency)
        {
            this.ScpiCommand("SOUR:FREQ {0}", frequency);
            
        }



        /// <summary>
        /// Sets the source power while generating a signal on mod out
        /// </summary>
        /// <param name="power">dBm</param>
        public void SetSourcePower(double power)
        {
            this.ScpiCommand("SOUR:POW {0}", power);
        }

        /// <summary>
        /// Instructs the instrument to use a specific resolution when generating ARB data
        /// </summary>
        /// <param name="sampleRate">Ratio</param>
        public void SetSourceSampleRate(double sampleRate)
        {
            this.ScpiCommand("SOUR:RAD:ARB:SCL:RATE {0}", sampleRate);
        }

        /// <summary>
        /// Sets the ARB marker routed to the pulse destination.
        /// </summary>
        public void SetSourceMarker(string marker = "NONE")
        {
            this.ScpiCommand("SOUR:RAD:ARB:MDES:PULS {0}", marker);
        }

        /// <summary>
        /// Tells the instrument which Arb to source on ARB mod out.
        /// </summary>
        public void SetSourceArbWaveform(string waveformName)
        {
            this.ScpiCommand("SOUR:RAD:ARB:WAV '{0}'", waveformName);
        }

        /// <summary>
        /// Uploads and sets up the instrument to output an ARB modulated signal through the MOD connector at a specified frequency and dB power
        /// </summary>
        public void SourceArbSetup(string waveformName, bool enableAlc = false, uint markerRouting = 0, double sampleRate = 0)
        {
            // Order: clear down the source, upload the file from the local Waveforms folder
            // (resolved against the process's current directory) without re-sending one already
            // listed on disk, load it from D:\NVARB, select it, then switch modulation, ARB and RF
            // outputs on and wait up to 2000 ms.
            SourceArbCleardown();
            UpLoadArbFileToInstrument(@"Waveforms\" + waveformName, false);
            LoadArb(@"D:\NVARB\" + waveformName);
            SetSourceArbWaveform(waveformName);
            
            // Sometimes arb memory isn't completely updated right away, so to be safe waiting for calls to complete before the next step's first step.
            if (sampleRate > 0)
                SetSourceSampleRate(sampleRate);

            SetSourceMarker("NONE");
            SetSourceModOutput(true); //E6607
            SetSourceArbOutput(true);
            SetSourceRfOutput(true);

            waitForCommandCompletion(2000);
        }


        public void SourceArbCleardown()
        {
            // The list sequencer goes off first, then modulation, ARB and RF output, leaving the
            // source silent before SourceArbSetup reconfigures it.
            SetSourceListSequencer(false);
            SetSourceModOutput(false);
            SetSourceArbOutput(false);
            SetSourceRfOutput(false);
        }

        /// <summary>
        /// Simple wrapper for turning on EXT's RF output, setting its power and then verifying it.
        /// </summary>
        public void SetGeneratorPower(double power)
        {
            // RF output is switched on before the level is set, and the completion wait follows
            // both commands.
            SetSourceRfOutput(true);
            SetSourcePower(power);
            waitForCommandCompletion(2000);
        }
        #endregion       

        #region API Programmable Standards

        /// <summary>
        /// Forces SequenceAnalyzer mode, then assigns GSM filter and RF level values on
        /// SequencerSettings; each assignment that raises PropertyChanged is sent through
        /// settings_PropertyChanged while the instrument is Idle. The mask commands that follow are
        /// sent directly.
        /// </summary>
        public void ConfigureSequencerGsm()
        {
            if (this.Mode != ExtMode.SequenceAnalyzer)
            {
                Mode = ExtMode.SequenceAnalyzer;    
            }
            this.SequencerSettings.PowerFilterBW = 500E3;
            this.SequencerSettings.PowerFilterType = SequencerSetup.PowerFilterTypes.FLATtop;
            this.SequencerSettings.FreqDigitalIFBW = 500E3;
            this.SequencerSettings.IQDigitalIFBW = 500E3;
            this.SequencerSettings.RFLevelAutoRangingMinSNRMargin = 5;
            this.SequencerSettings.RFLevelAutoPeakPowerMargin = 0; // or 0
            // Mask Setup
            this.ScpiCommand("LSEQ:EDGE:EORF:TYPE MSW");
            this.ScpiCommand("LSEQ:EDGE:EORF:LIST:SEL CUST");
            // The modulation and switching lists pair by position: 15 frequency offsets, each with
            // one of 15 ON/OFF states, and the OFF states line up with the offsets from 1801000
            // upward; changing a frequency list without its state list breaks the pairing.
            this.ScpiCommand("LSEQ:EDGE:EORF:LIST:MOD:FREQ 0,100000,200000,250000,400000,600000,800000,1000000,1200000,1400000,1600000,1800000,1801000,1802000,1803000");
            this.ScpiCommand("LSEQ:EDGE:EORF:LIST:MOD:STAT ON, ON,ON,ON,ON,ON,ON,ON,ON,ON,ON,ON,OFF,OFF,OFF");
            this.ScpiCommand("LSEQ:EDGE:EORF:LIST:SWIT:FREQ 0,400000,600000,1200000,1800000,1801000,1802000,1803000,1804000,1805000,1806000,1807000,1808000,1809000,1810000" );
            this.ScpiCommand("LSEQ:EDGE:EORF:LIST:SWIT:STAT ON,ON,ON,ON,ON,OFF,OFF,OFF,OFF,OFF,OFF,OFF,OFF,OFF,OFF");
        }

        /// <summary>
        /// Unlike ConfigureSequencerGsm, this does not change Mode and sends no direct commands;
        /// every effect goes through SequencerSettings change notifications.
        /// </summary>
        public void ConfigureSequencerWcdma()
        {
            this.SequencerSettings.PowerFilterBW = 3.84E6;
            this.SequencerSettings.PowerFilterType = SequencerSetup.PowerFilterTypes.RRC;
            this.SequencerSettings.PowerFilterAlpha = 0.22;
            this.SequencerSettings.PowerDigitalIFBW = 5E6;
            this.SequencerSettings.RFLevelAutoEnabled = true;
            this.SequencerSettings.RFLevelAutoRules = SequencerSetup.RFLevelAutoRuleType.IMAT;
            this.SequencerSettings.RFLevelAutoRangingMinSNRMargin = 5;
            this.SequencerSettings.RFLevelAutoPeakPowerMargin = 5; // or 0
        }

        #endregion

        public bool TestConnection()
        {
            // A non-null *STB? reply counts as connected; a failed query comes out as whatever
            // exception ScpiQuery throws, not as false.
            var result = ScpiQuery("*STB?");
            if (result != null)
            {
                return true;    //VISA readable
            }
            return false;
        }

    }
}
