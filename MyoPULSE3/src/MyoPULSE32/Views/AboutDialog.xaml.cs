/*
 * Shows version and licence details in a Telerik window and lets the user replace the licence.
 * AboutDialog builds the view model with relay commands bound to its own handlers and fills in the
 * entry assembly's version. It sets the view model as DataContext before InitializeComponent.
 * Changing the licence opens EnterLicense modally, reloads the licence from shared configuration
 * and announces the licensed channel count. Closing the window shuts the application down if no
 * valid licence is present.
 */
using OBRAZO;
using MyoPULSE32.StimulatorSharedConfig;
using MyoPULSE3;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MyoPULSE3.Helpers;

namespace MyoPULSE32.Views {
    public class AboutDialogViewModel : NotifyPropertyChanged {
        License license;
        ICommand changelicensecommand;
        ICommand closecommand;
        string _version;

        public AboutDialogViewModel(ICommand changelicensecommand, ICommand closecommand, License license) {
            this.changelicensecommand = changelicensecommand;
            this.closecommand = closecommand;
            this.license = license;
        }

        public ICommand CloseCommand => closecommand;
        public ICommand ChangeLicenseCommand => changelicensecommand;
        public ICommand ChangeThemeCommand { get; set; }

        public string LicenseString => license.LicenseString;
        /// <summary>
        /// Read and written under a SharedConfigLock, and each set saves the user configuration
        /// immediately.
        /// </summary>
        public bool CheckServerForAutomaticUpdatesAtStartup {
            get {
                using (var lck = new SharedConfigLock()) {
                    return lck.Instance.UserConfig.AutomaticUpdateCheckOnStart;
                }
            }
            set {
                using (var lck = new SharedConfigLock()) {
                    lck.Instance.UserConfig.AutomaticUpdateCheckOnStart = value;
                    lck.Instance.UserConfig.SaveConfig();
                }
            }
        }

        public string Version {
            get {
                return _version; 
            }
            set {
                _version = value;
                OnNotifyPropertyChanged("Version");
            }
        }

        /// <summary>
        /// Replacing the licence raises a change for LicenseString, which is derived from it.
        /// </summary>
        public void SetLicense(License license) {
            this.license = license;
            OnNotifyPropertyChanged("LicenseString");
        }
    }

    public partial class AboutDialog : RadWindow {
        AboutDialogViewModel datamodel;
        public AboutDialog() {
            var closecommand = new RelayCommand(OnBtnCloseClicked, OnBtnCanClose);
            var changelicensecommand = new RelayCommand(OnBtnChangeLicenseClicked, OnBtnCanChangeLicense);
            var version = Assembly.GetEntryAssembly().GetName().Version;
            using(var lck = new SharedConfigLock()) {
                datamodel = new AboutDialogViewModel(changelicensecommand, closecommand, SharedConfig.Instance().License) { Version = $"MyoPULSE {version.Major}, version {version.Major}.{version.Minor}.{version.Build}.{version.Revision}" };
                DataContext = datamodel;
            }
            InitializeComponent();
        }

        void OnBtnCloseClicked(object value) {
            Close();
        }
        bool OnBtnCanClose(object value) {
            return true;
        }
        void OnBtnChangeLicenseClicked(object value) {
            EnterLicense l = new EnterLicense(datamodel.LicenseString);
            // ShowDialog blocks until the licence window closes, so the licence read afterwards
            // reflects anything it saved.
            l.ShowDialog();
            using (var lck = new SharedConfigLock()) {
                datamodel.SetLicense(lck.Instance.License);
                // Channel-count listeners are notified from the licence just read, whether or not
                // it changed.
                lck.Instance.SetStimulatorChannelsEvent(lck.Instance.License.NumberOfChannels);
            }
        }
        bool OnBtnCanChangeLicense(object value) {
            return true;
        }

        void RadWindow_Closed(object sender, WindowClosedEventArgs e) {
            using (var lck = new SharedConfigLock()) {
                // The application exits only if the licence is invalid at the moment the window
                // closes.
                if (!lck.Instance.License.HasValidLicense) {
                    Application.Current.Shutdown();
                }
            }
        }
    }
}
