/*
 * Exposes device connection state to the status bar as a flag and a message that is empty when
 * connected and reads Not connected otherwise. Invalidate polls SharedConfig.AnyDeviceConnected,
 * and the setter raises notifications for both properties only when the flag actually changes,
 * because Connected is derived from it.
 */
using MyoPULSE3;

namespace MyoPULSE32.Models
{
    public class StatusBarViewModel : OBRAZO.NotifyPropertyChanged
    {
        bool _isconnected = false;

        public string Connected
        {
            get
            {
                if (_isconnected == true)
                    return "";
                else
                    return "Not connected";
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isconnected;
            }
            set
            {
                if (_isconnected != value)
                {
                    _isconnected = value;
                    OnNotifyPropertyChanged(nameof(IsConnected));
                    OnNotifyPropertyChanged(nameof(Connected));
                }
            }
        }

        public void Invalidate()
        {
            IsConnected = SharedConfig.AnyDeviceConnected;
        }
    }
}
