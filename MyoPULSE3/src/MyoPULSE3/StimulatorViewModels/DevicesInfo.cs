/*
 * Wraps a plain public list of DeviceInfo; adding or removing items raises no notifications.
 */
using System.Collections.Generic;
using Telerik.Windows.Controls;

namespace MyoPULSE3.StimulatorViewModels
{
    public class DevicesInfo : ViewModelBase
    {
        public List<DeviceInfo> Info = [];

        public DevicesInfo()
        {

        }
    }
}
