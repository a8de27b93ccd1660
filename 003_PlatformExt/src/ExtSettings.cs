/*
 * Holds the editable settings for one instrument connection: the VISA address and I/O timeout,
 * sequencer abort behaviour, display state, self-alignment criteria, per-port cable-loss tables
 * and trigger input and output options. The constructor seeds defaults through the property
 * setters. Every property except VisaAddress and IoTimeout stores into a private backing field and
 * calls OnPropertyChanged only when the new value differs, so PropertyChanged listeners see real
 * changes alone. Most properties also carry Scpi attributes holding SCPI command text with a %
 * marker, and XmlType gives the class the XML type name EXT for XmlSerializer.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;


namespace Platform.Ext
{
    /// <summary>
    /// Implements INotifyPropertyChanged with its own PropertyChanged event. Each setter passes its
    /// property name to OnPropertyChanged as a literal string that nothing checks, so renaming a
    /// property also means editing that string.
    /// </summary>
    [XmlType("EXT")]
    public class ExtSettings : ComponentSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults go through the public setters, so any value that differs from the field's zero
        /// value is passed to OnPropertyChanged, which does nothing while no handler is attached.
        /// Properties not named here keep language defaults: AbortOnLimitFail is false, the
        /// remaining trigger slopes and polarities are Positive (the first enum member) and both
        /// external trigger levels are 0 V.
        /// </summary>
        public ExtSettings()
        {
            VisaAddress = "TCPIP0::203.0.113.12::INSTR";
            // 5000 ms is five seconds; the property is a uint, so a negative timeout cannot be
            // stored.
            IoTimeout = 5000;

            // Writes the backing field directly, bypassing the setter, so no notification is
            // raised; Positive is also the enum's zero value, so the field already held it.
            _TriggerInputVideoSlope = TriggerSlope.Positive;

            // _AbortOnError already starts false, so the setter's inequality guard skips these
            // assignments and no event fires.
            AbortOnError = false;
            AbortOnError = false;
            IsDisplayEnabled = true;

            // UserCriteria is the value named in the EnabledIf attributes on AlignTempLimit and
            // AlignTimeLimit.
            AlignMethod = AlignmentMethod.UserCriteria;
            // 3 deg C and 8 hours, in the units given by the display names; both values pass the
            // setters' below-zero check.
            AlignTempLimit = 3;
            AlignTimeLimit = 8;

            // Each table is one comma-separated string; under the [Hz,dB] unit in the display
            // names it reads as frequency/loss pairs, here 10e6 Hz (10 MHz) at 0 dB and 3000e6 Hz
            // (3 GHz) at 0 dB. The setters store the text as given and neither parse nor check it.
            RFCableLossRFIn = @"10e6, 0, 3000e6, 0";
            RFCableLossRFOut = @"10e6, 0, 3000e6, 0";
            RFCableLossRFIO1 = @"10e6, 0, 3000e6, 0";
            RFCableLossRFIO2 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA0 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA1 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA2 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA3 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA4 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA5 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA6 = @"10e6, 0, 3000e6, 0";
            RFCableLossMPA7 = @"10e6, 0, 3000e6, 0";
        }

        /// <summary>
        /// Plain auto-property with no setter logic: any string, including null or empty, is stored
        /// without notification.
        /// </summary>
        [DisplayName(@"	Common\VISA Address")]
        public string VisaAddress { get; set; }

        [DisplayName(@"	Common\VISA I/O Timeout [ms]")]
        public uint IoTimeout { get; set; }

        bool _AbortOnLimitFail;
        [DisplayName(@"	Common\Abort on limit fail")]
        [Scpi(":LSEQuencer:ABORt:LIMit:FAIL %")]
        public bool AbortOnLimitFail
        {
            get { return _AbortOnLimitFail; }
            // Setter pattern used by every notifying property in this class: compare with the
            // field, store, then notify. Assigning the current value is a no-op and raises no
            // event.
            set
            {
                if (_AbortOnLimitFail != value)
                {
                    _AbortOnLimitFail = value;
                    OnPropertyChanged("AbortOnLimitFail");
                }
            }
        }

        bool _AbortOnError;
        [DisplayName(@"	Common\Abort on Error")]
        [Scpi(":LSEQuencer:ABORt:ERRor %")]
        public bool AbortOnError
        {
            get { return _AbortOnError; }
            set
            {
                if (_AbortOnError != value)
                {
                    _AbortOnError = value;
                    OnPropertyChanged("AbortOnError");
                }
            }
        }

        bool _IsDisplayEnabled;
        [Scpi(":DISPlay:ENABle %")]
        [DisplayName(@"	Common\Display Enabled")]
        public bool IsDisplayEnabled
        {
            get { return _IsDisplayEnabled; }
            set
            {
                if (_IsDisplayEnabled != value)
                {
                    _IsDisplayEnabled = value;
                    OnPropertyChanged("IsDisplayEnabled");
                }
            }
        }

        /// <summary>
        /// Member order fixes the underlying values (ExtCriteria 0, UserCriteria 1, EveryTesttime
        /// 2), so a fresh _AlignMethod holds ExtCriteria until the constructor sets UserCriteria;
        /// reordering the members changes that starting value.
        /// </summary>
        public enum AlignmentMethod { ExtCriteria, UserCriteria, EveryTesttime }
        AlignmentMethod _AlignMethod;

        public enum IFGain { LOW, HIGH }

        /// <summary>
        /// AlignTempLimit and AlignTimeLimit reference this property by the string "AlignMethod" in
        /// their EnabledIf attributes, so renaming it means updating those strings too.
        /// </summary>
        [DisplayName(@"Alignment (Self Calibration)\ Validation Method")]
        public AlignmentMethod AlignMethod
        {
            get { return _AlignMethod; }
            set
            {
                if (_AlignMethod != value)
                {
                    _AlignMethod = value;
                    OnPropertyChanged("AlignMethod");
                }
            }
        }

        double _AlignTempLimit;
        [DisplayName(@"Alignment (Self Calibration)\Temperature Limit [deg C]")]
        [EnabledIf("AlignMethod", AlignmentMethod.UserCriteria)]
        public double AlignTempLimit
        {
            get { return _AlignTempLimit; }
            set
            {
                // The equality test runs first, so reassigning the current value never reaches the
                // range check. A value below zero throws System.Exception and leaves the field
                // unchanged with no event. Zero is accepted, and NaN also passes because NaN < 0
                // is false.
                if (_AlignTempLimit != value)
                {
                    if (value < 0) throw new Exception("Must be positive");
                    _AlignTempLimit = value;
                    OnPropertyChanged("AlignTempLimit");
                }
            }
        }

        double _AlignTimeLimit;
        [DisplayName(@"Alignment (Self Calibration)\Time Limit [hour]")]
        [EnabledIf("AlignMethod", AlignmentMethod.UserCriteria)]
        public double AlignTimeLimit
        {
            get { return _AlignTimeLimit; }
            set
            {
                if (_AlignTimeLimit != value)
                {
                    // Same rule as the temperature limit, in hours: -0.5 throws, while 0 and 8 are
                    // stored.
                    if (value < 0) throw new Exception("Must be positive");
                    _AlignTimeLimit = value;
                    OnPropertyChanged("AlignTimeLimit");
                }
            }
        }

        /// <summary>
        /// Each cable-loss property carries three Scpi attributes for one correction set: a PORT
        /// command naming the port, a DATA command with the % marker and an ON command. RFIn,
        /// RFOut, RFIO1 and RFIO2 map to correction sets 1 to 4 in that order.
        /// </summary>
        string _RFCableLossRFIn;
        [DisplayName(@"Cable Loss\ RFIn [Hz,dB]")]
        [Scpi(":CORR:CSET1:RF:PORT RFIn")]
        [Scpi(":CORR:CSET1:DATA %")]
        [Scpi(":CORR:CSET1 ON")]
        public string RFCableLossRFIn
        {
            get { return _RFCableLossRFIn; }
            set
            {
                if (_RFCableLossRFIn != value)
                {
                    _RFCableLossRFIn = value;
                    OnPropertyChanged("RFCableLossRFIn");
                }
            }
        }

        string _RFCableLossRFOut;
        [DisplayName(@"Cable Loss\ RFOut [Hz,dB]")]
        [Scpi(":CORR:CSET2:RF:PORT RFOut")]
        [Scpi(":CORR:CSET2:DATA %")]
        [Scpi(":CORR:CSET2 ON")]
        public string RFCableLossRFOut
        {
            get { return _RFCableLossRFOut; }
            set
            {
                if (_RFCableLossRFOut != value)
                {
                    _RFCableLossRFOut = value;
                    OnPropertyChanged("RFCableLossRFOut");
                }
            }
        }

        string _RFCableLossRFIO1;
        [DisplayName(@"Cable Loss\ RFIO1 [Hz,dB]")]
        [Scpi(":CORR:CSET3:RF:PORT RFIO1")]
        [Scpi(":CORR:CSET3:DATA %")]
        [Scpi(":CORR:CSET3 ON")]
        public string RFCableLossRFIO1
        {
            get { return _RFCableLossRFIO1; }
            set
            {
                if (_RFCableLossRFIO1 != value)
                {
                    _RFCableLossRFIO1 = value;
                    OnPropertyChanged("RFCableLossRFIO1");
                }
            }
        }

        string _RFCableLossRFIO2;
        [DisplayName(@"Cable Loss\ RFIO2 [Hz,dB]")]
        [Scpi(":CORR:CSET4:RF:PORT RFIO2")]
        [Scpi(":CORR:CSET4:DATA %")]
        [Scpi(":CORR:CSET4 ON")]
        public string RFCableLossRFIO2
        {
            get { return _RFCableLossRFIO2; }
            set
            {
                if (_RFCableLossRFIO2 != value)
                {
                    _RFCableLossRFIO2 = value;
                    OnPropertyChanged("RFCableLossRFIO2");
                }
            }
        }

        /// <summary>
        /// The MPA entries use the :MPAD correction tree, with the set number one above the port
        /// index: MPA0 is CSET1 on RFIO0 and MPA7 is CSET8 on RFIO7. Keep that offset when adding
        /// ports.
        /// </summary>
        string _RFCableLossMPA0;
        [DisplayName(@"Cable Loss\MPA RFIO0 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET1:RF:PORT RFIO0")]
        [Scpi(":MPAD:CORR:CSET1:DATA %")]
        [Scpi(":MPAD:CORR:CSET1 ON")]
        public string RFCableLossMPA0
        {
            get { return _RFCableLossMPA0; }
            set
            {
                if (_RFCableLossMPA0 != value)
                {
                    _RFCableLossMPA0 = value;
                    OnPropertyChanged("RFCableLossMPA0");
                }
            }
        }

        string _RFCableLossMPA1;
        [DisplayName(@"Cable Loss\MPA RFIO1 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET2:RF:PORT RFIO1")]
        [Scpi(":MPAD:CORR:CSET2:DATA %")]
        [Scpi(":MPAD:CORR:CSET2 ON")]
        public string RFCableLossMPA1
        {
            get { return _RFCableLossMPA1; }
            set
            {
                if (_RFCableLossMPA1 != value)
                {
                    _RFCableLossMPA1 = value;
                    OnPropertyChanged("RFCableLossMPA1");
                }
            }
        }

        string _RFCableLossMPA2;
        [DisplayName(@"Cable Loss\MPA RFIO2 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET3:RF:PORT RFIO2")]
        [Scpi(":MPAD:CORR:CSET3:DATA %")]
        [Scpi(":MPAD:CORR:CSET3 ON")]
        public string RFCableLossMPA2
        {
            get { return _RFCableLossMPA2; }
            set
            {
                if (_RFCableLossMPA2 != value)
                {
                    _RFCableLossMPA2 = value;
                    OnPropertyChanged("RFCableLossMPA2");
                }
            }
        }

        string _RFCableLossMPA3;
        [DisplayName(@"Cable Loss\MPA RFIO3 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET4:RF:PORT RFIO3")]
        [Scpi(":MPAD:CORR:CSET4:DATA %")]
        [Scpi(":MPAD:CORR:CSET4 ON")]
        public string RFCableLossMPA3
        {
            get { return _RFCableLossMPA3; }
            set
            {
                if (_RFCableLossMPA3 != value)
                {
                    _RFCableLossMPA3 = value;
                    OnPropertyChanged("RFCableLossMPA3");
                }
            }
        }

        string _RFCableLossMPA4;
        [DisplayName(@"Cable Loss\MPA RFIO4 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET5:RF:PORT RFIO4")]
        [Scpi(":MPAD:CORR:CSET5:DATA %")]
        [Scpi(":MPAD:CORR:CSET5 ON")]
        public string RFCableLossMPA4
        {
            get { return _RFCableLossMPA4; }
            set
            {
                if (_RFCableLossMPA4 != value)
                {
                    _RFCableLossMPA4 = value;
                    OnPropertyChanged("RFCableLossMPA4");
                }
            }
        }

        string _RFCableLossMPA5;
        [DisplayName(@"Cable Loss\MPA RFIO5 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET6:RF:PORT RFIO5")]
        [Scpi(":MPAD:CORR:CSET6:DATA %")]
        [Scpi(":MPAD:CORR:CSET6 ON")]
        public string RFCableLossMPA5
        {
            get { return _RFCableLossMPA5; }
            set
            {
                if (_RFCableLossMPA5 != value)
                {
                    _RFCableLossMPA5 = value;
                    OnPropertyChanged("RFCableLossMPA5");
                }
            }
        }

        string _RFCableLossMPA6;
        [DisplayName(@"Cable Loss\MPA RFIO6 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET7:RF:PORT RFIO6")]
        [Scpi(":MPAD:CORR:CSET7:DATA %")]
        [Scpi(":MPAD:CORR:CSET7 ON")]
        public string RFCableLossMPA6
        {
            get { return _RFCableLossMPA6; }
            set
            {
                if (_RFCableLossMPA6 != value)
                {
                    _RFCableLossMPA6 = value;
                    OnPropertyChanged("RFCableLossMPA6");
                }
            }
        }

        string _RFCableLossMPA7;
        [DisplayName(@"Cable Loss\MPA RFIO7 [Hz,dB]")]
        [Scpi(":MPAD:CORR:CSET8:RF:PORT RFIO7")]
        [Scpi(":MPAD:CORR:CSET8:DATA %")]
        [Scpi(":MPAD:CORR:CSET8 ON")]
        public string RFCableLossMPA7
        {
            get { return _RFCableLossMPA7; }
            set
            {
                if (_RFCableLossMPA7 != value)
                {
                    _RFCableLossMPA7 = value;
                    OnPropertyChanged("RFCableLossMPA7");
                }
            }
        }

        /// <summary>
        /// Shared by the trigger input slopes and the trigger output polarities below.
        /// </summary>
        public enum TriggerSlope { Positive, Negative }

        TriggerSlope _TriggerInputRFBurstSlope;
        [DisplayName(@"Trigger Input\RF burst slope")]
        [Scpi(":TRIGger:LSEQuencer:RFBurst:SLOPe %")]
        public TriggerSlope TriggerInputRFBurstSlope
        {
            get { return _TriggerInputRFBurstSlope; }
            set
            {
                if (_TriggerInputRFBurstSlope != value)
                {
                    _TriggerInputRFBurstSlope = value;
                    OnPropertyChanged("TriggerInputRFBurstSlope");
                }
            }
        }

        TriggerSlope _TriggerInputVideoSlope;
        [DisplayName(@"Trigger Input\Video slope")]
        [Scpi(":TRIGger:LSEQuencer:VIDeo:SLOPe %")]
        public TriggerSlope TriggerInputVideoSlope
        {
            get { return _TriggerInputVideoSlope; }
            set
            {
                if (_TriggerInputVideoSlope != value)
                {
                    _TriggerInputVideoSlope = value;
                    OnPropertyChanged("TriggerInputVideoSlope");
                }
            }
        }

        TriggerSlope _TriggerInputExternal1Slope;
        [DisplayName(@"Trigger Input\External 1 slope")]
        [Scpi(":TRIGger:LSEQuencer:EXTernal1:SLOPe %")]
        public TriggerSlope TriggerInputExternal1Slope
        {
            get { return _TriggerInputExternal1Slope; }
            set
            {
                if (_TriggerInputExternal1Slope != value)
                {
                    _TriggerInputExternal1Slope = value;
                    OnPropertyChanged("TriggerInputExternal1Slope");
                }
            }
        }

        /// <summary>
        /// The level is in volts per the display name; the setter has no range check, so any
        /// double, negative included, is stored.
        /// </summary>
        double _TriggerInputExternal1Level;
        [DisplayName(@"Trigger Input\External 1 level [V]")]
        [Scpi(":TRIGger:LSEQuencer:EXTernal1:LEVel %")]
        public double TriggerInputExternal1Level
        {
            get { return _TriggerInputExternal1Level; }
            set
            {
                if (_TriggerInputExternal1Level != value)
                {
                    _TriggerInputExternal1Level = value;
                    OnPropertyChanged("TriggerInputExternal1Level");
                }
            }
        }

        TriggerSlope _TriggerInputExternal2Slope;
        [DisplayName(@"Trigger Input\External 2 slope")]
        [Scpi(":TRIGger:LSEQuencer:EXTernal2:SLOPe %")]
        public TriggerSlope TriggerInputExternal2Slope
        {
            get { return _TriggerInputExternal2Slope; }
            set
            {
                if (_TriggerInputExternal2Slope != value)
                {
                    _TriggerInputExternal2Slope = value;
                    OnPropertyChanged("TriggerInputExternal2Slope");
                }
            }
        }

        double _TriggerInputExternal2Level;
        [DisplayName(@"Trigger Input\External 2 level [V]")]
        [Scpi(":TRIGger:LSEQuencer:EXTernal2:LEVel %")]
        public double TriggerInputExternal2Level
        {
            get { return _TriggerInputExternal2Level; }
            set
            {
                if (_TriggerInputExternal2Level != value)
                {
                    _TriggerInputExternal2Level = value;
                    OnPropertyChanged("TriggerInputExternal2Level");
                }
            }
        }

        /// <summary>
        /// Output 1 uses the :TRIGger node and output 2 the :TRIGger2 node. The inputs, by
        /// contrast, differ by EXTernal1/EXTernal2 under :TRIGger:LSEQuencer.
        /// </summary>
        TriggerSlope _TriggerOutputTrig1Polarity;
        [DisplayName(@"Trigger Output\External 1 Polarity")]
        [Scpi(":TRIGger:OUTPut:POLarity %")]
        public TriggerSlope TriggerOutputTrig1Polarity
        {
            get { return _TriggerOutputTrig1Polarity; }
            set
            {
                if (_TriggerOutputTrig1Polarity != value)
                {
                    _TriggerOutputTrig1Polarity = value;
                    OnPropertyChanged("TriggerOutputTrig1Polarity");
                }
            }
        }

        TriggerSlope _TriggerOutputTrig2Polarity;
        [DisplayName(@"Trigger Output\External 2 Polarity")]
        [Scpi(":TRIGger2:OUTPut:POLarity %")]
        public TriggerSlope TriggerOutputTrig2Polarity
        {
            get { return _TriggerOutputTrig2Polarity; }
            set
            {
                if (_TriggerOutputTrig2Polarity != value)
                {
                    _TriggerOutputTrig2Polarity = value;
                    OnPropertyChanged("TriggerOutputTrig2Polarity");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with this instance as sender and the given name, and does nothing
        /// when no handler is attached. It is public and virtual, so outside code can raise a
        /// notification and a subclass can override it to intercept every setter's change.
        /// </summary>
        public virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
