/*
 * Keeps a flag telling the views whether a device is connected. SharedConfig passes every periodic
 * update to UpdateValues, which sets the flag from whether that update carries device info and
 * raises change notifications for both properties that read it.
 */
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace MyoPULSE32.StimulatorSharedConfig
{
    public class StimulatorUpdatesModel : Telerik.Windows.Controls.ViewModelBase
    {
        bool anydeviceconnected;
        public bool AnyDeviceConnected
        {
            get
            {
                return anydeviceconnected;
            }
        }
        public bool ChannelOverviewEnabled
        {
            get
            {
                return anydeviceconnected;
            }
        }
        public Telerik.Windows.Controls.ViewModelBase DeviceChannelsModel { get { return MyoPULSE3.SharedConfig.Instance().DeviceChannelsViewModel; } }

        void UpdateAnyDeviceConnected(bool connected)
        {
            if (anydeviceconnected != connected)
            {
                anydeviceconnected = connected;
                OnPropertyChanged("AnyDeviceConnected");
                OnPropertyChanged("ChannelOverviewEnabled");
            }
        }
        public void UpdateValues(OBRAZO.DeserializePeriodicUpdates dpu)
        {
            // Each update overwrites the flag, so any update that carries no DeviceInfo sets it
            // back to false.
            UpdateAnyDeviceConnected(dpu.DeviceInfo is not null);

        }
    }
}
