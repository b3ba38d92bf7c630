/*
 * Modal window for typing a new licence. The change command is enabled only while the current text
 * passes SharedConfig's ValidateLicense. That check runs both when the view model's License
 * changes and on every TextBox edit. Confirming stores the licence in shared configuration and
 * closes the window, so the caller reads the result from there afterwards.
 */
using OBRAZO;
using MyoPULSE3;
using MyoPULSE3.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MyoPULSE32.Views {

    public class EnterLicenseViewModel : NotifyPropertyChanged {
        public string License { get => license; set { license = value; OnNotifyPropertyChanged("License"); } }
        /// <summary>
        /// True whenever the edited text differs from the licence the window opened with.
        /// </summary>
        public bool Dirty { get => License != OriginalLicense; }
        public string OriginalLicense { get; set; }
        public ICommand ChangeLicenseCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        string license = "";
    }

    public partial class EnterLicense : RadWindow {
        /// <summary>
        /// Starts false, so the change command stays disabled until the text is edited and
        /// validates.
        /// </summary>
        bool changelicenseEnabled;
        EnterLicenseViewModel enterlicensevm;
        public EnterLicense(string license) {
            enterlicensevm = new EnterLicenseViewModel { 
                ChangeLicenseCommand = new RelayCommand(OnBtnChangeLicenseClicked, OnBtnCanChangeLicense), 
                CancelCommand = new RelayCommand(OnBtnCancelClicked, OnBtnCanClose),
                License = license, 
                OriginalLicense = license 
            };
            InitializeComponent();
            DataContext = enterlicensevm;
            // The subscription follows the initializer, so the opening licence is never validated
            // here.
            enterlicensevm.PropertyChanged += Enterlicensevm_PropertyChanged;
        }

        public string NewLicense { get; set; }

        void Enterlicensevm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == "License") {
                changelicenseEnabled = SharedConfig.Instance().ValidateLicense(enterlicensevm.License);
            }
        }
        void OnBtnChangeLicenseClicked(object value) {
            NewLicense = enterlicensevm.License;
            // The licence is also kept in NewLicense on the window.
            SharedConfig.Instance().SetLicense(NewLicense);
            Close();
        }
        void OnBtnCancelClicked(object value) {
            Close();
        }
        bool OnBtnCanChangeLicense(object value) {
            return changelicenseEnabled;
        }
        bool OnBtnCanClose(object value) {
            return true;
        }
        void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox tb = sender as TextBox;
            var newLicense = tb.Text;
            // Empty text disables the change command without calling validation.
            changelicenseEnabled = false;
            if (newLicense.Length > 0) {
                changelicenseEnabled = SharedConfig.Instance().ValidateLicense(newLicense);
            }

        }
    }
}
