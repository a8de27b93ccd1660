/*
 * Holds one editable set of sequencer settings and reports every change through
 * INotifyPropertyChanged. Each property has a private backing field, a DisplayName made of a group
 * and a label separated by a backslash, and a SCPI command template ending in "%". Every setter
 * compares the new value with the stored one and, only if they differ, stores it and calls
 * OnPropertyChanged with the property's own name. The constructor loads defaults through these
 * same setters. Three of the RF level properties and the multi-port adapter mode are tied by name
 * string, through EnabledIf, to RFLevelAutoEnabled or IsMultiPortAdapterAvailable.
 */
using System.ComponentModel;

namespace Platform.Ext {
    public class SequencerSetup : INotifyPropertyChanged {

        #region member varialbes

        /// <summary>
        /// Each field backs exactly one property below; note that _RFLevelAutoRanging backs
        /// RFLevelAutoRules, so the field and property names differ.
        /// </summary>
        bool _TriggerTimeoutEnabled;
        double _TriggerTimeout;
        bool _SourceSequencerEnabled;
        double _PowerDigitalIFBW;
        PowerFilterTypes _PowerFilterType;
        double _PowerFilterBW;
        double _PowerFilterAlpha;
        double _PhaseDigitalIFBW;
        double _FreqDigitalIFBW;
        double _IQDigitalIFBW;
        bool _RFLevelAutoEnabled;
        RFLevelAutoRuleType _RFLevelAutoRanging;
        double _RFLevelAutoRangingMinSNRMargin;
        double _RFLevelAutoPeakPowerMargin;
        MpaSequenceMode _MpaSequenceControl;

        #endregion

        #region member properties

        [DisplayName("\tCommon\\Trigger timeout enabled")]
        [ScpiAttribute(":LSEQuencer:TIMeout:TRIGger:STATe %")]
        public bool TriggerTimeoutEnabled {
            get { return _TriggerTimeoutEnabled; }
            set {
                // The early return means assigning the current value raises no PropertyChanged
                // event, so listeners only hear about real changes.
                if (_TriggerTimeoutEnabled == value) return;
                _TriggerTimeoutEnabled = value;
                OnPropertyChanged("TriggerTimeoutEnabled");
            }
        }

        [DisplayName("\tCommon\\Trigger timeout [s]")]
        [ScpiAttribute(":LSEQuencer:TIMeout:TRIGger %")]
        public double TriggerTimeout {
            get { return _TriggerTimeout; }
            set {
                // Doubles are compared with ==, so a NaN value never equals itself and assigning
                // NaN raises the event every time, even if NaN is already stored.
                if (_TriggerTimeout == value) return;
                _TriggerTimeout = value;
                OnPropertyChanged("TriggerTimeout");
            }
        }

        [DisplayName("\tCommon\\Use Source Sequencer")]
        [ScpiAttribute(":SOURce:LIST %")]
        public bool SourceSequencerEnabled {
            get { return _SourceSequencerEnabled; }
            set {
                if (_SourceSequencerEnabled == value) return;
                _SourceSequencerEnabled = value;
                OnPropertyChanged("SourceSequencerEnabled");
            }
        } 

        [DisplayName("Basic Transmit Power\\Digital IF BW [Hz]")]
        [ScpiAttribute(":LSEQuencer:BTXPower:DIF:BANDwidth %")]
        public double PowerDigitalIFBW {
            get { return _PowerDigitalIFBW; }
            set {
                if (_PowerDigitalIFBW == value) return;
                _PowerDigitalIFBW = value;
                OnPropertyChanged("PowerDigitalIFBW");
            }
        }

        /// <summary>
        /// Members get the implicit values 0 to 3, so GAUSsian is 0 and is also what an unset field
        /// of this type holds.
        /// </summary>
        public enum PowerFilterTypes {
            GAUSsian, FLATtop, RRC, SNYQuist
        }

        [ScpiAttribute(":LSEQuencer:BTXPower:DIF:FILTer:TYPE %")]
        [DisplayName("Basic Transmit Power\\Filter type")]
        public PowerFilterTypes PowerFilterType {
            get { return _PowerFilterType; }
            set {
                if (_PowerFilterType == value) return;
                _PowerFilterType = value;
                OnPropertyChanged("PowerFilterType");
            }
        }

        [ScpiAttribute(":LSEQuencer:BTXPower:DIF:FILTer:BANDwidth %")]
        [DisplayName("Basic Transmit Power\\Filter BW [MHz]")]
        public double PowerFilterBW {
            get { return _PowerFilterBW; }
            set {
                if (_PowerFilterBW == value) return;
                _PowerFilterBW = value;
                OnPropertyChanged("PowerFilterBW");

            }
        }

        [DisplayName("Basic Transmit Power\\Filter alpha")]
        [ScpiAttribute(":LSEQuencer:BTXPower:DIF:FILTer:ALPHa %")]
        public double PowerFilterAlpha {
            get { return _PowerFilterAlpha; }
            set {
                if (_PowerFilterAlpha == value) return;
                _PowerFilterAlpha = value;
                OnPropertyChanged("PowerFilterAlpha");
            }
        }

        [DisplayName("Basic phase error\\Digital IF BW [MHz]")]
        [ScpiAttribute(":LSEQuencer:BPERor:DIF:BWIDth %")]
        public double PhaseDigitalIFBW {
            get { return _PhaseDigitalIFBW; }
            set {
                if (_PhaseDigitalIFBW == value) return;
                _PhaseDigitalIFBW = value;
                OnPropertyChanged("PhaseDigitalIFBW");
            }
        }

        [DisplayName("Basic freq error\\Digital IF BW [MHz]")]
        [ScpiAttribute(":LSEQuencer:BFERor:DIF:BWIDth %")]
        public double FreqDigitalIFBW {
            get { return _FreqDigitalIFBW; }
            set {
                if (_FreqDigitalIFBW == value) return;
                _FreqDigitalIFBW = value;
                OnPropertyChanged("FreqDigitalIFBW");
            }
        }

        [DisplayName("Basic IQ data\\Digital IF BW [MHz]")]
        [ScpiAttribute(":LSEQuencer:BIQData:DIF:BWIDth %")]
        public double IQDigitalIFBW {
            get { return _IQDigitalIFBW; }
            set {
                if (_IQDigitalIFBW == value) return;
                _IQDigitalIFBW = value;
                OnPropertyChanged("IQDigitalIFBW");
            }
        }

        [DisplayName("Auto set RF level\\Ranging enabled")]
        [ScpiAttribute(":LSEQuencer:ASRLevels:STATe %")]
        public bool RFLevelAutoEnabled {
            get { return _RFLevelAutoEnabled; }
            set {
                if (_RFLevelAutoEnabled == value) return;
                _RFLevelAutoEnabled = value;
                OnPropertyChanged("RFLevelAutoEnabled");
            }
        }


        /// <summary>
        /// The first argument is a property name as a plain string; renaming RFLevelAutoEnabled
        /// requires updating this and the two other EnabledIf attributes that name it.
        /// </summary>
        [ComponentSettings.EnabledIf("RFLevelAutoEnabled", true)]
        [DisplayName("Auto set RF level\\Ranging type")]
        [ScpiAttribute(":LSEQuencer:ASRLevels:ARULes %")]
        public RFLevelAutoRuleType RFLevelAutoRules {
            get { return _RFLevelAutoRanging; }
            set {
                if (_RFLevelAutoRanging == value) return;
                _RFLevelAutoRanging = value;
                // The event carries the property name RFLevelAutoRules, not the backing field's
                // name, so bindings to the property are notified correctly.
                OnPropertyChanged("RFLevelAutoRules");
            }
        }
        public enum RFLevelAutoRuleType {
            /// <summary>
            /// Implicit values run EMAT 0, IMAT 1, None 2, NONE 2 (an alias of None), Once 3,
            /// AsInCornerAutoLevel 4; because None and NONE share value 2, a value set as NONE
            /// compares equal to None.
            /// </summary>
            EMAT, IMAT, None, NONE = None, Once, AsInCornerAutoLevel
        }

        [ScpiAttribute(":LSEQuencer:ASRLevels:MSNR %")]
        [ComponentSettings.EnabledIf("RFLevelAutoEnabled", true)]
        [DisplayName("Auto set RF level\\Min SNR margin")]
        public double RFLevelAutoRangingMinSNRMargin {
            get { return _RFLevelAutoRangingMinSNRMargin; }
            set {
                if (_RFLevelAutoRangingMinSNRMargin == value) return;
                _RFLevelAutoRangingMinSNRMargin = value;
                OnPropertyChanged("RFLevelAutoRangingMinSNRMargin");
            }
        }

        [ScpiAttribute(":LSEQuencer:ASRLevels:PPM %")]
        [ComponentSettings.EnabledIf("RFLevelAutoEnabled", true)]
        [DisplayName("Auto set RF level\\Peak Power Margin")]
        public double RFLevelAutoPeakPowerMargin {
            get { return _RFLevelAutoPeakPowerMargin; }
            set {
                if (_RFLevelAutoPeakPowerMargin == value) return;
                _RFLevelAutoPeakPowerMargin = value;
                OnPropertyChanged("RFLevelAutoPeakPowerMargin");
            }
        }

        /// <summary>
        /// This auto-property has no equality check and raises no PropertyChanged event, and only
        /// code in the same assembly can set it; the constructor sets it to true.
        /// </summary>
        public bool IsMultiPortAdapterAvailable { get; internal set; }

        public enum MpaSequenceMode {
            FIXed, LIST
        }

        /// <summary>
        /// Enablement depends on IsMultiPortAdapterAvailable, which itself never raises a change
        /// event, so a later change to it is not announced to listeners.
        /// </summary>
        [ScpiAttribute(":LSEQuencer:MPADapter:PORT:INPut:MODE %")]
        [ComponentSettings.EnabledIf("IsMultiPortAdapterAvailable", true)]
        [DisplayName("Multi-Port Adapter\\Sequencer mode")]
        public MpaSequenceMode MpaSequenceControl {
            get { return _MpaSequenceControl; }
            set {
                if (_MpaSequenceControl == value) return;
                _MpaSequenceControl = value;
                OnPropertyChanged("MpaSequenceControl");
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Defaults go through the setters, and with no subscribers attached yet, the events raised
        /// here reach no one. Assignments equal to the field's zero default, such as
        /// PowerFilterType GAUSsian and MpaSequenceControl FIXed (both value 0), return early and
        /// do not even call OnPropertyChanged.
        /// </summary>
        public SequencerSetup(){
            TriggerTimeoutEnabled = true;
            TriggerTimeout = 5;

            PowerDigitalIFBW = 3.84e6;

            PowerFilterType = PowerFilterTypes.GAUSsian;
            PowerFilterBW = 3.84e6;
            PowerFilterAlpha = 0.22;

            PhaseDigitalIFBW = 3.84e6;
            FreqDigitalIFBW = 3.84e6;
            IQDigitalIFBW = 3.84e6;

            RFLevelAutoEnabled = true;
            RFLevelAutoRules = RFLevelAutoRuleType.IMAT;
            RFLevelAutoRangingMinSNRMargin = 15;
            RFLevelAutoPeakPowerMargin = 5;

            SourceSequencerEnabled = true;

            IsMultiPortAdapterAvailable = true;
            MpaSequenceControl = MpaSequenceMode.FIXed;
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is null when nobody has subscribed, so the check avoids a
        /// NullReferenceException; the method is public and virtual, so outside code can raise the
        /// event and subclasses can override it.
        /// </summary>
        public virtual void OnPropertyChanged(string name){
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
