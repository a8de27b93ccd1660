/*
 * Describes one source step as a plain settings object that implements ITimedRFActivity and
 * INotifyPropertyChanged. Most properties are simple field-backed values whose setters store the
 * value and raise PropertyChanged with the property's name. The constructor fills in defaults for
 * most of them. The two members that come from the activity interface carry no data:
 * AbsoluteOffset always reads as NaN and SubActivities returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Platform.Ext {
    public class SourceStep : ITimedRFActivity, INotifyPropertyChanged
    {
        #region member variables
        /// <summary>
        /// Number, DelayBefore and MpaTxPortBitmap are not set by the constructor, so they start at
        /// 0.
        /// </summary>
        private int _Number;
        private string _Trigger;
        private string _TriggerDelay;
        private double _DelayBefore;
        private string _Band;
        private string _Device;
        private string _Frequency;
        private double _Power;
        private string _Waveform;
        private double _Duration;
        private string _DurationType;
        private byte _MpaTxPortBitmap;
        private bool _OutputTrigger;
        private double _DelayAfter;
        #endregion

        #region member properties

        public int Number
        {
            get { return _Number; }
            // Unlike SequencerSetup, these setters have no equality check, so every assignment
            // raises PropertyChanged, even one that leaves the value unchanged.
            set { _Number = value; OnPropertyChanged("Number"); }
        }

        public string Trigger
        {
            get { return _Trigger; }
            set { _Trigger = value; OnPropertyChanged("Trigger"); }
        }

        /// <summary>
        /// Trigger, TriggerDelay, Band, Device, Frequency, Waveform and DurationType are stored as
        /// the strings given, without parsing or validation.
        /// </summary>
        public string TriggerDelay
        {
            get { return _TriggerDelay; }
            set { _TriggerDelay = value; OnPropertyChanged("TriggerDelay"); }
        }

        public double DelayBefore
        {
            get { return _DelayBefore; }
            set { _DelayBefore = value; OnPropertyChanged("DelayBefore"); }
        }

        public string Band
        {
            get { return _Band; }
            set { _Band = value; OnPropertyChanged("Band"); }
        }

        public string Device
        {
            get { return _Device; }
            set { _Device = value; OnPropertyChanged("Device"); }
        }

        public string Frequency
        {
            get { return _Frequency; }
            set { _Frequency = value; OnPropertyChanged("Frequency"); }
        }

        public double Power
        {
            get { return _Power; }
            set { _Power = value; OnPropertyChanged("Power"); }
        }

        public string Waveform
        {
            get { return _Waveform; }
            set { _Waveform = value; OnPropertyChanged("Waveform"); }
        }

        public double Duration
        {
            get { return _Duration; }
            set { _Duration = value; OnPropertyChanged("Duration"); }
        }

        public string DurationType
        {
            get { return _DurationType; }
            set { _DurationType = value; OnPropertyChanged("DurationType"); }
        }

        /// <summary>
        /// A byte holds values from 0 to 255; the default here is 0.
        /// </summary>
        public byte MpaTxPortBitmap
        {
            get { return _MpaTxPortBitmap; }
            set { _MpaTxPortBitmap = value; OnPropertyChanged("MpaTxPortBitmap"); }
        }

        public bool OutputTrigger
        {
            get { return _OutputTrigger; }
            set { _OutputTrigger = value; OnPropertyChanged("OutputTrigger"); }
        }

        public double DelayAfter
        {
            get { return _DelayAfter; }
            set { _DelayAfter = value; OnPropertyChanged("DelayAfter"); }
        }

        public double AbsoluteOffset
        {
            // The getter always returns NaN and the setter ignores its value, so reading the
            // property after assigning, say, 2.5 still gives NaN.
            get { return Double.NaN; }
            set {  }
        }

        public IEnumerable<ITimedRFActivity> SubActivities
        {
            // Returns null rather than an empty sequence, so any caller that enumerates it has to
            // check for null first.
            get { return null; }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Defaults are assigned through the setters, so each assignment raises PropertyChanged,
        /// but no handler can be attached yet, so these events reach no one.
        /// </summary>
        public SourceStep()
        {
            Duration = 1.0;
            DurationType = "CONTinuous";
            DelayAfter = 0.1;
            Band = "NONE";
            Device = "DOWN";
            Frequency = "975";
            Power = -100.00;
            Trigger = "IMMediate";
            TriggerDelay = "0";
            OutputTrigger = false;
            Waveform = "CW";
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected, unlike SequencerSetup's public method, so only this class and its subclasses
        /// can raise the event; a null handler means there are no subscribers, and then nothing is
        /// raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
