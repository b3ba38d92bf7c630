/*
 * Gives one stimulator channel four Telerik DelegateCommands: start, pause, stop and settings.
 * Whether each is enabled depends on the private output-switch flag and on the Started and Pause
 * flags. A click does no work here; it raises ClickedEvent with a verb string and the channel
 * number, plus a protocol file name for settings, and the subscriber acts on it. The class listens
 * to its own PropertyChanged, so any notifying setter, including SetOutputSwitch, makes all four
 * buttons re-query their CanExecute predicates at once.
 */
using System;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;

namespace MyoPULSE3.StimulatorViewModels
{
    public class DeviceChannel : OBRAZO.NotifyPropertyChanged
    {
        /// <summary>
        /// The clicked argument is one of "start", "pause", "stop" or "settings". The filename
        /// argument is empty except for "settings".
        /// </summary>
        public delegate void ClickedEventHandler(object sender, string clicked, int channel, string filename);

        public event ClickedEventHandler ClickedEvent;

        private DelegateCommand _commandBtnStart;
        private DelegateCommand _commandBtnPause;
        private DelegateCommand _commandBtnStop;
        private DelegateCommand _commandBtnSettings;

        public int Channel { get; set; }

        private string _name = "";
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    this.OnNotifyPropertyChanged("Name");
                }
            }
        }

        private string _filename = "";
        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                if (_filename != value)
                {
                    // Only the file-name part of the value is stored; for example, a path ending
                    // in \protocols\a.prot stores a.prot. The check above compares the raw value,
                    // so assigning a path with a directory raises the notification again even when
                    // the stored name does not change.
                    _filename = Path.GetFileName(value);
                    this.OnNotifyPropertyChanged("Filename");
                }
            }
        }

        /// <summary>
        /// This flag is written only through SetOutputSwitch. It gates start, pause and stop, and
        /// IsBtnSettingsEnabled reads it.
        /// </summary>
        private bool _outputswitch;
        private bool _started = false;
        public bool Started
        {
            get
            {
                return _started;
            }
            set
            {
                if (_started != value)
                {
                    _started = value;
                    this.OnNotifyPropertyChanged("Started");
                }
            }
        }

        private bool _pause = false;
        public bool Pause
        {
            get
            {
                return _pause;
            }
            set
            {
                // There is no equality check here, so every assignment notifies and so
                // re-evaluates all commands.
                _pause = value;
                this.OnNotifyPropertyChanged("Pause");
            }
        }

        /// <summary>
        /// This returns the raw switch flag. SetOutputSwitch raises a change only under the name
        /// "OutputSwitch", not under this property's name.
        /// </summary>
        public bool IsBtnSettingsEnabled
        {
            get
            {
                return _outputswitch;
            }
        }

        public ICommand CommandBtnStart
        {
            get
            {
                return _commandBtnStart;
            }
        }

        public ICommand CommandBtnPause
        {
            get
            {
                return _commandBtnPause;
            }
        }

        public ICommand CommandBtnStop
        {
            get
            {
                return _commandBtnStop;
            }
        }

        public ICommand CommandBtnSettings
        {
            get
            {
                return _commandBtnSettings;
            }
        }

        public DeviceChannel()
        {
            _commandBtnStart = new DelegateCommand(OnBtnStartClicked, OnBtnStartCanClick);
            _commandBtnPause = new DelegateCommand(OnBtnPauseClicked, OnBtnPauseCanClick);
            _commandBtnStop = new DelegateCommand(OnBtnStopClicked, OnBtnStopCanClick);
            _commandBtnSettings = new DelegateCommand(OnBtnSettingsClicked, OnBtnSettingsCanClick);
            // Subscribing to its own change event is what keeps the command states in step with
            // Started, Pause and the output switch without any explicit calls elsewhere.
            base.PropertyChanged += DeviceChannel_PropertyChanged;
        }

        private void DeviceChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _commandBtnStart.InvalidateCanExecute();
            _commandBtnPause.InvalidateCanExecute();
            _commandBtnStop.InvalidateCanExecute();
            _commandBtnSettings.InvalidateCanExecute();
        }


        private void OnBtnStartClicked(object value)
        {
            ClickedEvent?.Invoke(this, "start", Channel, "");
        }

        private void OnBtnPauseClicked(object value)
        {
            ClickedEvent?.Invoke(this, "pause", Channel, "");
        }

        private void OnBtnStopClicked(object value)
        {
            ClickedEvent?.Invoke(this, "stop", Channel, "");
        }

        private void OnBtnSettingsClicked(object value)
        {
            // An empty file name is replaced by a fixed default protocol name, so the settings
            // subscriber always receives a non-empty name.
            string filename = Filename;
            if (filename.Length == 0)
                filename = SharedConfig.DefaultFileName;
            ClickedEvent?.Invoke(this, "settings", Channel, filename);
        }

        /// <summary>
        /// With the switch on: when idle, only Start (and Settings) are enabled; once Started is
        /// true, Pause and Stop are enabled and Start is disabled.
        /// </summary>
        private bool OnBtnStartCanClick(object value)
        {
            return (_outputswitch && _started==false);
        }

        private bool OnBtnPauseCanClick(object value)
        {
            return (_outputswitch && _started);
        }

        /// <summary>
        /// Stop also stays enabled while paused with Started false, as long as the switch is on.
        /// </summary>
        private bool OnBtnStopCanClick(object value)
        {
            return (_outputswitch && (_started || _pause));
        }

        /// <summary>
        /// Settings ignores the output switch and is blocked only while the channel is running or
        /// paused.
        /// </summary>
        private bool OnBtnSettingsCanClick(object value)
        {
            return (_started==false && _pause==false);
        }

        /// <summary>
        /// Returns one of two brushes looked up by key in the application resources, so both keys
        /// must exist there.
        /// </summary>
        public SolidColorBrush OutputSwitch
        {
            get
            {
                if (_outputswitch)
                    return (SolidColorBrush)Application.Current.Resources["obrazoChannelsOverviewOutputSwitchTrue"];
                else
                    return (SolidColorBrush)Application.Current.Resources["obrazoChannelsOverviewOutputSwitchFalse"];
            }
        }

        /// <summary>
        /// A notification is raised only on a real change, and through the handler above that also
        /// refreshes every command's enabled state.
        /// </summary>
        public void SetOutputSwitch(bool value)
        {
            if (_outputswitch != value)
            {
                _outputswitch = value;
                this.OnNotifyPropertyChanged("OutputSwitch");
            }
        }
    }
}
