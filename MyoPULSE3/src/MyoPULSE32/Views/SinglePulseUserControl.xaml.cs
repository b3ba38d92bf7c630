/*
 * Lets the user send one test pulse to chosen channels. On load it builds a view model with pulse
 * width 10, voltage 1.0 and one entry per configured channel. A channel is enabled when the
 * stimulator reports its output switch on and its status below NONE. The control then listens to
 * the shared graph model so these flags follow periodic stimulator updates. Changes from either
 * model re-query whether the send button can run. Sending collects the one-based numbers of the
 * channels that are both enabled and active.
 */
using BusyIndicator;
using MyoPULSE32.ViewModels;
using MyoPULSE3;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MyoPULSE32.Views {
    /// <summary>
    /// Interaction logic for SinglePulseUserControl.xaml
    /// </summary>
    public partial class SinglePulseUserControl : UserControl {
        public SinglePulseUserControl() {
            Loaded += SinglePulseUserControl_Loaded;
            Unloaded += SinglePulseUserControl_Unloaded;
            InitializeComponent();
        }
        /// <summary>
        /// Any property change on the view model re-evaluates whether the send button can run.
        /// </summary>
        void Dc_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            (buttonSendSinglePulse.Command as DelegateCommand).InvalidateCanExecute();
        }

        void SinglePulseUserControl_Loaded(object sender, RoutedEventArgs e) {
            SinglePulseViewModel dc = new SinglePulseViewModel();
            dc.PulseWidth = 10;
            dc.Voltage = 1.0;
            dc.PropertyChanged += Dc_PropertyChanged;
            using(var lck = new MyoPULSE3.SharedConfigLock()) {
                int c = 0;
                // Take limits the list to NumberOfChannels, so a stimulator reporting more
                // channels adds only the first ones. Numbering starts at 1.
                foreach(var x in lck.Instance.GraphModel.PeriodicUpdateStimulatorInfo.Channels.Take(lck.Instance.NumberOfChannels)) {
                    c++;
                    SinglePulseViewModel.ChannelsModel channel = new SinglePulseViewModel.ChannelsModel { Active = false, Channel = c, Name = $"Channel {c}", Enabled = x.OutputSwitch && x.Status < OBRAZO.DataModels.StimulatorStatus.NONE };
                    channel.PropertyChanged += Dc_PropertyChanged;
                    dc.Channels.Add(channel);
                }
                lck.Instance.GraphModel.PropertyChanged += GraphModel_PropertyChanged;
            }
            DataContext = dc;
            buttonSendSinglePulse.Command = new DelegateCommand(SendPulseCommand_Clicked, SendPulseCommand_CanClick);
        }

        /// <summary>
        /// Stops listening to the shared graph model; a later load listens again.
        /// </summary>
        void SinglePulseUserControl_Unloaded(object sender, RoutedEventArgs e) {
            using(var lck = new MyoPULSE3.SharedConfigLock()) {
                lck.Instance.GraphModel.PropertyChanged -= GraphModel_PropertyChanged;
            }
        }

        void GraphModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            (buttonSendSinglePulse.Command as DelegateCommand).InvalidateCanExecute();
            if(e.PropertyName == "PeriodicUpdateStimulatorInfo") {
                using(var lck = new MyoPULSE3.SharedConfigLock()) {
                    SinglePulseViewModel dc = DataContext as SinglePulseViewModel;
                    int c = 0;
                    // Walks the channels in the same order as at load and no further than the
                    // entries created then, so position c matches the entry created then.
                    foreach(var x in lck.Instance.GraphModel.PeriodicUpdateStimulatorInfo.Channels.Take(dc.Channels.Count)) {
                        bool en = x.OutputSwitch && x.Status < OBRAZO.DataModels.StimulatorStatus.NONE;
                        // Writes only when the value differs, avoiding needless change
                        // notifications.
                        if(dc.Channels[c].Enabled != en)
                            dc.Channels[c].Enabled = en;
                        c++;
                    }
                }
            }
        }

        bool SendPulseCommand_CanClick(object o) {
            var dc = DataContext as SinglePulseViewModel;
            bool ok = false;
            foreach(var x in dc.Channels) {
                // The button becomes enabled as soon as one channel is both enabled and active.
                if(x.Enabled && x.Active) {
                    ok = true;
                    break;
                }
            }
            return ok;
        }
        async void SendPulseCommand_Clicked(object o) {
            var dc = DataContext as SinglePulseViewModel;
            dc.IsBusy = true;
            List<int> channels = new List<int>();
            int c = 0;
            foreach(var x in dc.Channels) {
                // The counter increments before the test, so numbers are one-based: selected
                // channels at positions 0 and 2 send 1 and 3.
                c++;
                if(x.Enabled && x.Active)
                    channels.Add(c);
            }
            await MyoPULSE3.SharedConfig.SendSinglePulseAsync(channels, dc.Voltage, dc.PulseWidth);
            dc.IsBusy = false;
        }
    }
}
