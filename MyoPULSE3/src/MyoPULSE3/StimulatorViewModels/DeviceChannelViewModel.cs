/*
 * Holds the bindable channel list and the index of the selected channel, where -1 means none.
 * Setting SelectedChannel raises notifications for the index, HasSelectedChannel and
 * SelectedChannelObject together, so bound views refresh as one. HasValidData raises its
 * Visibility companion the same way.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Telerik.Windows.Controls;

namespace MyoPULSE3.StimulatorViewModels
{
    public class DeviceChannelViewModel : ViewModelBase
    {
        public ObservableCollection<DeviceChannel> Channels { get; set; } = [];
        private int selectedchannel = -1;
        /// <summary>
        /// This always returns Visible, whatever the selection.
        /// </summary>
        public Visibility HasSelectedChannel
        {
            get
            {
                return Visibility.Visible;
            }
        }
        private bool _hasValidData = false;
        public bool HasValidData
        {
            get
            {
                return _hasValidData;
            }
            set
            {
                _hasValidData = value;
                RaisePropertyChanged("HasValidData");
                RaisePropertyChanged("VisibleIfValidData");
            }
        }

        public Visibility VisibleIfValidData
        {
            get
            {
                return _hasValidData ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Any index other than -1 goes straight to the collection indexer, so an index outside
        /// Channels throws.
        /// </summary>
        public DeviceChannel? SelectedChannelObject
        {
            get
            {
                if (selectedchannel == -1)
                    return null;
                return Channels[selectedchannel];
            }
        }

        public int SelectedChannel
        {
            get
            {
                return selectedchannel;
            }
            set
            {
                // There is no range check, and every assignment notifies, even with an unchanged
                // value.
                selectedchannel = value;
                this.RaisePropertyChanged("SelectedChannel");
                this.RaisePropertyChanged("HasSelectedChannel");
                this.RaisePropertyChanged("SelectedChannelObject");
            }
        }

        public DeviceChannelViewModel()
        {

        }
    }
}
