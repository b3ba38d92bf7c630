/*
 * Exposes ribbon state for data binding: three enable flags that raise change notifications when
 * set, a pulse-type protocol model, and a connection flag read from the shared configuration. The
 * constructor subscribes to the shared configuration's change events and passes on only its
 * AnyConnected change, so bindings then re-read the flag.
 */
using OBRAZO;
using MyoPULSE32.Models;

namespace MyoPULSE3 {
    /// <summary>
    /// Provides a data context for the MainWindowRibbon user control that enables/disables ribbon bar controls
    /// </summary>
    public class MainWindowRibbonContext : NotifyPropertyChanged {
        private bool enabledGraph = true;
        private bool enabledChannelsGrid = true;
        private bool enabledProtocols = true;

        /// <summary>
        /// There is no backing field: each read opens a SharedConfigLock and returns the shared
        /// value at that moment.
        /// </summary>
        public bool AnyConnected {
            get {
                using(var config = new MyoPULSE3.SharedConfigLock()) {
                    return config.Instance.AnyConnected;
                }
            }
        }

        public RibbonProtocolsPulseTypeModel ProtocolsPulseTypeModel { get; set; }

        public bool GraphEnabled {
            get {
                return enabledGraph;
            }
            set {
                // The notification is raised on every set, even when the value is unchanged.
                enabledGraph = value;
                OnNotifyPropertyChanged("GraphEnabled");
            }
        }

        public bool ChannelsGridEnabled {
            get {
                return enabledChannelsGrid;
            }
            set {
                enabledChannelsGrid = value;
                OnNotifyPropertyChanged("ChannelsGridEnabled");
            }
        }

        public bool ProtocolsEnabled {
            get {
                return enabledProtocols;
            }
            set {
                enabledProtocols = value;
                OnNotifyPropertyChanged("ProtocolsEnabled");
            }
        }

        public MainWindowRibbonContext() {
            using(var config = new MyoPULSE3.SharedConfigLock()) {
                config.Instance.PropertyChanged += SharedConfig_PropertyChanged;
            }
            ProtocolsPulseTypeModel = new RibbonProtocolsPulseTypeModel();
        }

        private void SharedConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Other shared-config property names are ignored, since only this one has a matching
            // property here.
            if(e.PropertyName == "AnyConnected") {
                OnNotifyPropertyChanged("AnyConnected");
            }
        }
    }
}
