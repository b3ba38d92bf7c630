/*
 * Bindable record for one device: connection and run flags, a type string and a 64-bit id. Each
 * setter stores the value and notifies unconditionally, so assigning an unchanged value still
 * raises PropertyChanged.
 */
using System;
using Telerik.Windows.Controls;

namespace MyoPULSE3.StimulatorViewModels
{
    public class DeviceInfo : OBRAZO.NotifyPropertyChanged
    {
        /// <summary>
        /// Both flags start false, so a new instance reads as disconnected and idle until it is
        /// updated.
        /// </summary>
        private bool _connected = false;
        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                _connected = value;
                this.OnNotifyPropertyChanged("Connected");
            }
        }

        private bool _started = false;
        public bool Started
        {
            get
            {
                return _started;
            }
            set
            {
                _started = value;
                this.OnNotifyPropertyChanged("Started");
            }
        }

        private string _devicetype = string.Empty;
        public string DeviceType
        {
            get
            {
                return _devicetype;
            }
            set
            {
                _devicetype = value;
                this.OnNotifyPropertyChanged("DeviceType");
            }
        }

        private UInt64 _deviceid = 0;
        public UInt64 DeviceId
        {
            get
            {
                return _deviceid;
            }
            set
            {
                _deviceid = value;
                this.OnNotifyPropertyChanged("DeviceId");
            }
        }

    }
}
