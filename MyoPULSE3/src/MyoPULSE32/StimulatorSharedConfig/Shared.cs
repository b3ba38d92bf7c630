/*
 * Persists user settings as a compressed CBOR map in the file named by ConfigFile, and holds
 * licence details as change-notifying properties. ReadConfig writes a default file when none
 * exists, then decompresses and deserializes it. SaveConfig and CreateConfig serialize and then
 * compress, which is the reverse order. ConfigFile has to be set before any of these calls.
 */
using OBRAZO;
using MyoPULSE3;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Dahomey.Cbor.ObjectModel;
using Dahomey.Cbor;
namespace MyoPULSE32.StimulatorSharedConfig
{
    public class UserConfig
    {
        #region Properties
        public string ConfigFile { get; set; }
        public int TimerInterval { get; set; }
        public bool AutomaticUpdateCheckOnStart { get; set; }
        public MyoPULSE3.App.ThemeModes ThemeMode { get; set; }
        public Telerik.Windows.Controls.RibbonLayout LayoutMode { get; set; }
        #endregion
        #region Public methods
        public void ReadConfig()
        {
            // On first run, a default file is written so the read below finds every key.
            if (!File.Exists(ConfigFile))
            {
                CreateConfig();
            }
            // Decompressing and then deserializing mirrors the serialize-then-compress order used
            // when writing. Unlike themeMode and layoutMode below, timerInterval and
            // automaticUpdateCheckOnStart have no fallback.
            CborObject cborObject = OBRAZO.Serialization.FromByteArray<CborObject>(OBRAZO.Compression.Decompress(File.ReadAllBytes(ConfigFile)));
            TimerInterval = cborObject["timerInterval"].Value<int>();
            AutomaticUpdateCheckOnStart = cborObject["automaticUpdateCheckOnStart"].Value<bool>();
            // When the key is absent, themeMode falls back to LightMode and layoutMode to
            // Detailed, so files written without these keys still load. The stored int is cast
            // directly to the enum.
            try
            {
                ThemeMode = (MyoPULSE3.App.ThemeModes)cborObject["themeMode"].Value<int>();
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                ThemeMode = MyoPULSE3.App.ThemeModes.LightMode;
            }
            try
            {
                LayoutMode = (Telerik.Windows.Controls.RibbonLayout)cborObject["layoutMode"].Value<int>();
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                LayoutMode = Telerik.Windows.Controls.RibbonLayout.Detailed;
            }
        }
        public void SaveConfig()
        {
            // The enums are stored as their int values, matching the casts in ReadConfig, and the
            // whole file is overwritten.
            CborObject cborObject = new CborObject
            {
                ["timerInterval"] = TimerInterval,
                ["automaticUpdateCheckOnStart"] = AutomaticUpdateCheckOnStart,
                ["themeMode"] = (int)ThemeMode,
                ["layoutMode"] = (int)LayoutMode
            };
            byte[] cnf_bytes = Serialization.ToByteArray(cborObject);
            File.WriteAllBytes(ConfigFile, Compression.Compress(cnf_bytes));
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Writes the defaults: timer interval 50, update check on, and themeMode and layoutMode
        /// stored as 0.
        /// </summary>
        private void CreateConfig()
        {
            CborObject cborObject = new CborObject();
            cborObject.Add("timerInterval", 50);
            cborObject.Add("automaticUpdateCheckOnStart", true);
            cborObject.Add("themeMode", 0);
            cborObject.Add("layoutMode", 0);

            byte[] cnf_bytes = Serialization.ToByteArray(cborObject);
            File.WriteAllBytes(ConfigFile, Compression.Compress(cnf_bytes));
        }
        #endregion
    }

    /// <summary>
    /// Each setter raises its change on every set, even when the value is equal.
    /// </summary>
    public class License : OBRAZO.NotifyPropertyChanged
    {
        #region LicenseProperties private variables
        private bool checkserverforautomaticupdatesatstartup = true;
        private bool hasvalidlicense = false;
        private string companyname = "";
        private string license = "";
        private int numberofchannels = 0;
        #endregion

        #region LicenseProperties properties
        public bool HasValidLicense
        {
            get
            {
                return hasvalidlicense;
            }
            set
            {
                hasvalidlicense = value;
                OnNotifyPropertyChanged("HasValidLicense");
            }
        }
        public string CompanyName
        {
            get
            {
                return companyname;
            }
            set
            {
                companyname = value;
                OnNotifyPropertyChanged("CompanyName");
            }
        }
        public string LicenseString
        {
            get
            {
                return license;
            }
            set
            {
                license = value;
                OnNotifyPropertyChanged("LicenseString");
            }
        }
        public int NumberOfChannels
        {
            get
            {
                return numberofchannels;
            }
            set
            {
                numberofchannels = value;
                OnNotifyPropertyChanged("NumberOfChannels");
            }
        }
        #endregion
    }
}
