/*
 * Holds pass/fail limits for the basic transmit power and frequency error measurements, each a
 * numeric limit paired with an OnOff enable flag. Every property uses the same compare, store,
 * notify setter, raising PropertyChanged only on a real change, and carries one Scpi attribute
 * with the matching limit command. XmlType gives the class the XML type name EXTLimits.
 */
using System.Xml.Serialization;
using System.ComponentModel;


namespace Platform.Ext
{
    [XmlType("EXTLimits")]
    public class LimitSettings : ComponentSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// On is member 0, so a fresh flag field already holds On; the constructor's three On
        /// assignments therefore change nothing and raise no event.
        /// </summary>
        public enum OnOff { On, Off };


        public LimitSettings()
        {
            // Defaults keep power within -5 to +5 dB and frequency error within 0.05 ppm, all
            // enabled. The setters do not compare the two power limits, so keeping the lower one
            // below the upper one rests with the caller.
            PowerUpperLimit = 5;
            PowerUpperLimitEnabled = OnOff.On;
            PowerLowerLimit = -5;
            PowerLowerLimitEnabled = OnOff.On;
            FreqToleranceLimit = 0.05;
            FreqToleranceLimitEnabled = OnOff.On;
        }
        OnOff _PowerUpperLimitEnabled;
        [DisplayName(@"	Basic Transmit Power\Upper limit enabled")]
        [Scpi(":LSEQuencer:BTXPower:LIMit:UPPer:STATe %")]
        public OnOff PowerUpperLimitEnabled
        {
            get { return _PowerUpperLimitEnabled; }
            set
            {
                if (_PowerUpperLimitEnabled != value)
                {
                    _PowerUpperLimitEnabled = value;
                    OnPropertyChanged("PowerUpperLimitEnabled");
                }
            }
        }

        double _PowerUpperLimit;
        [DisplayName(@"	Basic Transmit Power\Upper limit [dB]")]
        [Scpi(":LSEQuencer:BTXPower:LIMit:UPPer %")]
        public double PowerUpperLimit
        {
            get { return _PowerUpperLimit; }
            set
            {
                if (_PowerUpperLimit != value)
                {
                    _PowerUpperLimit = value;
                    OnPropertyChanged("PowerUpperLimit");
                }
            }
        }

        OnOff _PowerLowerLimitEnabled;
        [DisplayName(@"	Basic Transmit Power\Lower limit enabled")]
        [Scpi(":LSEQuencer:BTXPower:LIMit:LOWer:STATe %")]
        public OnOff PowerLowerLimitEnabled
        {
            get { return _PowerLowerLimitEnabled; }
            set
            {
                if (_PowerLowerLimitEnabled != value)
                {
                    _PowerLowerLimitEnabled = value;
                    OnPropertyChanged("PowerLowerLimitEnabled");
                }
            }
        }

        double _PowerLowerLimit;
        [DisplayName(@"	Basic Transmit Power\Lower limit [dB]")]
        [Scpi(":LSEQuencer:BTXPower:LIMit:LOWer %")]
        public double PowerLowerLimit
        {
            get { return _PowerLowerLimit; }
            set
            {
                if (_PowerLowerLimit != value)
                {
                    _PowerLowerLimit = value;
                    OnPropertyChanged("PowerLowerLimit");
                }
            }
        }

        /// <summary>
        /// Tolerance is in ppm: 0.05 ppm of a 1 GHz carrier is 1e9 × 0.05e-6 = 50 Hz. The setter
        /// applies no range check.
        /// </summary>
        double _FreqToleranceLimit;
        [DisplayName(@"Basic Frequency Error\Tolerance limit [ppm]")]
        [Scpi(":LSEQuencer:BFERor:LIMit:PPM %")]
        public double FreqToleranceLimit
        {
            get { return _FreqToleranceLimit; }
            set
            {
                if (_FreqToleranceLimit != value)
                {
                    _FreqToleranceLimit = value;
                    OnPropertyChanged("FreqToleranceLimit");
                }
            }
        }

        OnOff _FreqToleranceLimitEnabled;
        [DisplayName(@"Basic Frequency Error\Tolerance limit enabled")]
        [Scpi(":LSEQuencer:BFERor:LIMit:PPM:STATe %")]
        public OnOff FreqToleranceLimitEnabled
        {
            get { return _FreqToleranceLimitEnabled; }
            set
            {
                if (_FreqToleranceLimitEnabled != value)
                {
                    _FreqToleranceLimitEnabled = value;
                    OnPropertyChanged("FreqToleranceLimitEnabled");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing with no handler attached; it
        /// is virtual, so a subclass can hook every setter's notification.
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
