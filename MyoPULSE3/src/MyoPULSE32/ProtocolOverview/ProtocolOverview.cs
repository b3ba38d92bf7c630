/*
 * Runs a dialog where the user picks stimulator channels and uploads a protocol to them.
 * ChannelsViewModel holds a list of rows: row 0 is an "All channels" master and each later row is
 * one channel. The view model keeps the master in step with the channel rows, and re-raises every
 * row change as a general change notification. UploadProtocolDialog fills the rows from the shared
 * configuration and listens for those notifications to refresh its Upload and Cancel commands. On
 * Upload it passes the 1-based numbers of the checked rows, with Protocol and FileName, to the
 * shared configuration and closes; Protocol and FileName are read only at that point.
 */
using OBRAZO.DataModels;
using MyoPULSE3;
using MyoPULSE3.StimulatorViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysClipboard = System.Windows.Clipboard;
using Telerik.Windows.Controls;

namespace MyoPULSE32.ProtocolOverview
{
    public class ChannelDataModel : OBRAZO.NotifyPropertyChanged
    {
        string _name = "";
        bool _active;
        bool _enabled;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnNotifyPropertyChanged(nameof(Name));
            }
        }
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
                OnNotifyPropertyChanged(nameof(Active));
            }
        }
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                OnNotifyPropertyChanged(nameof(Enabled));
            }
        }
    }
    public class ChannelsViewModel : OBRAZO.NotifyPropertyChanged
    {
        ObservableCollection<ChannelDataModel> _channeldata;
        /// <summary>
        /// Set while Ci_PropertyChanged writes Active on other rows, so the change events those
        /// writes raise return early instead of recursing.
        /// </summary>
        bool _alreadyInNotification;
        string _shownFileName;

        public ChannelsViewModel()
        {
            ChannelItems = new ObservableCollection<ChannelDataModel>();
        }
        public ObservableCollection<ChannelDataModel> ChannelItems
        {
            get
            {
                return _channeldata;
            }
            private set
            {
                _channeldata = value;
                _channeldata.CollectionChanged += _channeldata_CollectionChanged;
                OnNotifyPropertyChanged(nameof(ChannelItems));
            }
        }

        /// <summary>
        /// Only Add actions subscribe the new row to the master sync; other collection actions do
        /// nothing here.
        /// </summary>
        private void _channeldata_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                _channeldata[e.NewStartingIndex].PropertyChanged += Ci_PropertyChanged;
            }
        }

        private void Ci_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name signals that every property may have changed, which makes the
            // dialog re-check its commands. It is raised before the guard, so nested changes raise
            // it too.
            OnNotifyPropertyChanged(string.Empty);

            if (e.PropertyName == nameof(ChannelDataModel.Active))
            {
                if (_alreadyInNotification)
                {
                    return;
                }
                _alreadyInNotification = true;
                // Row 0 is the master: changing it copies its value to every channel row, so
                // checking it with channel rows [false, true, false] makes all three true.
                if (sender == _channeldata[0])
                {
                    var master_value = _channeldata[0].Active;
                    foreach (var ch in _channeldata.Skip(1))
                    {
                        if (ch.Active != master_value)
                            ch.Active = master_value;
                    }
                }
                else
                {
                    // A channel row changed: the master becomes true only if this row is true and
                    // every channel row matches it. With three channels all true, unchecking
                    // Channel 2 clears the master; checking it again sets the master.
                    bool master_value = (sender as ChannelDataModel).Active;
                    bool all_are_the_same = true;
                    foreach (var ch in _channeldata.Skip(1))
                    {
                        if (ch.Active != master_value)
                        {
                            all_are_the_same = false;
                            break;
                        }
                    }
                    master_value = all_are_the_same && master_value;
                    if (_channeldata[0].Active != master_value)
                        _channeldata[0].Active = master_value;
                }
                _alreadyInNotification = false;
            }
        }

        public string ShownFileName
        {
            get
            {
                return _shownFileName;
            }
            set
            {
                _shownFileName = value;
                OnNotifyPropertyChanged(nameof(ShownFileName));
            }
        }

        public ICommand UploadCommand { get; set; }
        public ICommand CancelCommand { get; set; }
    }
    public partial class UploadProtocolDialog : RadWindow
    {
        /// <summary>
        /// defaultChannel is the 1-based number of the channel to preselect, and a value outside
        /// 1..NumberOfChannels preselects none. Active is set in the initializer before Add
        /// subscribes the row, so preselecting does not run the master sync.
        /// </summary>
        public UploadProtocolDialog(int defaultChannel)
        {
            Channels = new ChannelsViewModel();
            Channels.UploadCommand = new DelegateCommand(OnUploadClick, OnUploadCanClick);
            Channels.CancelCommand = new DelegateCommand(OnCancelClick, OnCancelCanClick);
            using (var sc = new SharedConfigLock())
            {
                int channels = 0;
                Channels.ChannelItems.Add(new ProtocolOverview.ChannelDataModel { Name = "All channels", Active = false, Enabled = true });
                int numChannels = sc.Instance.NumberOfChannels;
                foreach (var ch in sc.Instance.DeviceChannelsInfoViewModel.Channels.Take(numChannels))
                {
                    channels++;
                    bool selected = channels == defaultChannel;
                    Channels.ChannelItems.Add(new ProtocolOverview.ChannelDataModel { Name = $"Channel {channels}", Active = selected, Enabled = true });
                }
            }
            // DataContext is set before InitializeComponent so markup bindings resolve against
            // Channels at once. The buttons exist only after InitializeComponent, so their
            // commands are assigned after it.
            this.DataContext = Channels;
            InitializeComponent();
            btnUpload.Command = Channels.UploadCommand;
            btnCancel.Command = Channels.CancelCommand;
            Channels.PropertyChanged += Channels_PropertyChanged;
            this.SizeToContent = true;
        }

        public ChannelsViewModel Channels { get; set; }
        public OBRAZO.DataModels.CompleteProtocol Protocol { get; set; }
        public string FileName { get; set; }
        public string ShownFileName { get { return Channels.ShownFileName; } set { Channels.ShownFileName = value; } }
        /// <summary>
        /// Runs for any change on Channels, including the empty-name notification from row changes,
        /// so Upload becomes enabled as soon as a channel is checked.
        /// </summary>
        private void Channels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            (btnUpload.Command as DelegateCommand).InvalidateCanExecute();
            (btnCancel.Command as DelegateCommand).InvalidateCanExecute();
        }
        /// <summary>
        /// index counts channel rows from 1, skipping the master, so it equals the number in the
        /// row name: with Channel 1 and Channel 3 checked the list is [1, 3]. The protocol is
        /// uploaded before the file name is recorded, both under one SharedConfigLock. With nothing
        /// checked nothing is sent, and the dialog closes either way.
        /// </summary>
        private void OnUploadClick(object s)
        {
            var checked_list = new List<int>();
            int index = 0;
            foreach (var ch in Channels.ChannelItems.Skip(1))
            {
                index++;
                if (ch.Active)
                {
                    checked_list.Add(index);
                }
            }
            if (checked_list.Count > 0)
            {
                using (var sc = new SharedConfigLock())
                {
                    var channel_list = checked_list.ToArray();
                    sc.Instance.UploadProtocolToStimulator(channel_list, Protocol);
                    sc.Instance.SetFileNameInChannel(channel_list, FileName);
                }
            }
            Close();
        }
        private void OnCancelClick(object s)
        {
            Close();
        }

        private bool OnCancelCanClick(object s)
        {
            return true;
        }
        /// <summary>
        /// anyChecked is overwritten on each pass, but the loop stops at the first Active row. The
        /// result is true if any channel row is checked, and false when none are or when there are
        /// no channel rows.
        /// </summary>
        private bool OnUploadCanClick(object s)
        {
            bool anyChecked = false;
            foreach (var ch in Channels.ChannelItems.Skip(1))
            {
                anyChecked = ch.Active;
                if (anyChecked)
                {
                    break;
                }
            }
            return anyChecked;
        }
    }
}
