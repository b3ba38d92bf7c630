/*
 * Exposes device-connection state for binding, with ChannelOverviewEnabled mirroring
 * AnyDeviceConnected, and passes through the shared configuration's channel view model.
 */
using MyoPULSE3;
using Telerik.Windows.Controls;

namespace MyoPULSE32.ViewModels
{
    public class StimulatorDevicesViewModel : ViewModelBase
    {
        bool anydeviceconnected = true;
        public bool AnyDeviceConnected
        {
            get
            {
                return anydeviceconnected;
            }
            set
            {
                anydeviceconnected = value;
                OnPropertyChanged("AnyDeviceConnected");
                // ChannelOverviewEnabled has no field of its own, so its change is raised here
                // alongside AnyDeviceConnected.
                OnPropertyChanged("ChannelOverviewEnabled");
            }
        }
        public bool ChannelOverviewEnabled
        {
            get
            {
                return anydeviceconnected;
            }
        }

        public ViewModelBase DeviceChannelsModel { get { return SharedConfig.Instance().DeviceChannelsViewModel; } }
    }
}
