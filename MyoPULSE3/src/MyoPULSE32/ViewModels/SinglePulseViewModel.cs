/*
 * Holds bindable pulse settings: a busy flag, voltage, integer pulse width and a list of channel
 * rows. Each row raises changes for Active and Enabled, but not for Name or Channel.
 */
using OBRAZO;
using System.Collections.Generic;

namespace MyoPULSE32.ViewModels
{
    public class SinglePulseViewModel : NotifyPropertyChanged
    {
        bool _isBusy = false;
        public bool IsBusy {
            get {
                return _isBusy;
            }
            set {
                // IsBusy raises only on an actual change, unlike the other setters here, which
                // notify on every set.
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnNotifyPropertyChanged("IsBusy");
            }
        }
        double _voltage;
        public double Voltage { get { return _voltage; } set { _voltage = value; OnNotifyPropertyChanged(nameof(Voltage)); } }

        int _pulseWidth;
        public int PulseWidth { get { return _pulseWidth; } set { _pulseWidth = value; OnNotifyPropertyChanged(nameof(PulseWidth)); } }
        
        /// <summary>
        /// Plain List: per-row Active and Enabled changes notify, but adding or removing rows
        /// raises nothing, so rows are best filled before a view binds.
        /// </summary>
        public List<ChannelsModel> Channels { get; set; } = new List<ChannelsModel>();

        public class ChannelsModel : OBRAZO.NotifyPropertyChanged
        {
            bool active;
            bool enabled;
            public string Name { get; set; }
            public int Channel { get; set; }
            public bool Active {
                get
                {
                    return active;
                }
                set
                {
                    active = value;
                    OnNotifyPropertyChanged(nameof(Active));
                }
            }
            public bool Enabled
            {
                get
                {
                    return enabled;
                }
                set
                {
                    enabled = value;
                    OnNotifyPropertyChanged(nameof(Enabled));
                }
            }
        }
    }
}
