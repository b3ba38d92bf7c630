/*
 * Holds boolean input-trigger settings for a dialog and keeps its OK and Cancel commands current.
 * The view model listens to its own PropertyChanged, so every notifying property set, IsBusy
 * included, makes both commands re-query CanExecute. MasterTrigger1 and MasterTrigger5 also copy
 * their value into InputTriggers1 and InputTriggers5. None of the setters compare with the old
 * value, so an unchanged set still notifies and invalidates.
 */
using OBRAZO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyoPULSE32.ViewModels
{
    public class ConfigureInputTriggersViewModel : OBRAZO.NotifyPropertyChanged
    {
        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnNotifyPropertyChanged(nameof(IsBusy));
            }
        }
        public ConfigureInputTriggersViewModel()
        {
            // The commands are assigned from outside after construction. The null-conditional
            // calls skip invalidation while a command is unset or is not a Telerik
            // DelegateCommand.
            PropertyChanged += ConfigureInputTriggersViewModel_PropertyChanged;
        }
        
        /// <summary>
        /// Plain auto-property: setting it raises no change and does not refresh the commands.
        /// </summary>
        public Visibility CS8 { get; set; }

        private void ConfigureInputTriggersViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            (OkCommand as Telerik.Windows.Controls.DelegateCommand)?.InvalidateCanExecute();
            (CancelCommand as Telerik.Windows.Controls.DelegateCommand)?.InvalidateCanExecute();
        }
        public ICommand CancelCommand { get; set; }
        public ICommand OkCommand { get; set; }
        bool _masterTrigger1;
        /// <summary>
        /// Writes InputTriggers1 before raising its own change, so one set produces two
        /// notifications and two rounds of command invalidation. Setting InputTriggers1 directly
        /// leaves MasterTrigger1 unchanged.
        /// </summary>
        public bool MasterTrigger1
        {
            get
            {
                return _masterTrigger1;
            }
            set
            {
                _masterTrigger1 = value;
                InputTriggers1 = value;
                OnNotifyPropertyChanged("MasterTrigger1");
            }
        }

        bool _masterTrigger5;
        /// <summary>
        /// Raises its own change before writing InputTriggers5, which is the reverse of the order
        /// in MasterTrigger1.
        /// </summary>
        public bool MasterTrigger5
        {
            get
            {
                return _masterTrigger5;
            }
            set
            {
                _masterTrigger5 = value;
                OnNotifyPropertyChanged("MasterTrigger5");
                InputTriggers5 = value;
            }
        }
        bool _inputTrigger2;
        public bool InputTrigger2
        {
            get
            {
                return _inputTrigger2;
            }
            set
            {
                _inputTrigger2 = value;
                OnNotifyPropertyChanged("InputTrigger2");
            }
        }

        bool _inputTrigger3;
        public bool InputTrigger3
        {
            get
            {
                return _inputTrigger3;
            }
            set
            {
                _inputTrigger3 = value;
                OnNotifyPropertyChanged("InputTrigger3");
            }
        }
        bool _inputTrigger4;
        public bool InputTrigger4
        {
            get
            {
                return _inputTrigger4;
            }
            set
            {
                _inputTrigger4 = value;
                OnNotifyPropertyChanged("InputTrigger4");
            }
        }
        bool _inputTrigger6;
        public bool InputTrigger6
        {
            get
            {
                return _inputTrigger6;
            }
            set
            {
                _inputTrigger6 = value;
                OnNotifyPropertyChanged("InputTrigger6");
            }
        }
        bool _inputTrigger7;
        public bool InputTrigger7
        {
            get
            {
                return _inputTrigger7;
            }
            set
            {
                _inputTrigger7 = value;
                OnNotifyPropertyChanged("InputTrigger7");
            }
        }

        bool _inputTrigger8;
        public bool InputTrigger8
        {
            get
            {
                return _inputTrigger8;
            }
            set
            {
                _inputTrigger8 = value;
                OnNotifyPropertyChanged("InputTrigger8");
            }
        }
        /// <summary>
        /// Written by MasterTrigger1 as well as by direct sets; the last write wins.
        /// </summary>
        bool _inputTriggers1;
        public bool InputTriggers1
        {
            get
            {
                return _inputTriggers1;
            }
            set
            {
                _inputTriggers1 = value;
                OnNotifyPropertyChanged("InputTriggers1");
            }
        }
        bool _inputTriggers5;
        public bool InputTriggers5
        {
            get
            {
                return _inputTriggers5;
            }
            set
            {
                _inputTriggers5 = value;
                OnNotifyPropertyChanged("InputTriggers5");
            }
        }
    }
}
