/*
 * Hosts the main ribbon window: it wires every ribbon button to a command, opens tool and protocol
 * panes in the main view's graph pane group, and starts, pauses or stops stimulator channels. Most
 * handlers read or change the shared configuration inside a short SharedConfigLock scope, and
 * dialogs are mostly shown after that scope has ended. A PropertyChanged event from the shared
 * configuration drives re-evaluation of the ribbon commands and the status bar. Panes that hold a
 * protocol diagram push its channel data into the ribbon context model when activated, and the
 * Protocols tab handlers act on whichever such pane is selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using System.ComponentModel;
using MyoPULSE32.Models;
using Telerik.Windows.Controls.Docking;
using OBRAZO.DataModels;
using MyoPULSE32.Views;

namespace MyoPULSE3
    {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RadRibbonWindow
        {
        /// <summary>
        /// Created once in the constructor and used as the status bar's DataContext;
        /// MainWindow_PropertyChanged asks it to refresh.
        /// </summary>
        private MyoPULSE32.Models.StatusBarViewModel _statusbarViewModel;

        /// <summary>
        /// Read-only; the instance is never replaced after construction, so the status bar binding
        /// set in the constructor stays valid.
        /// </summary>
        public MyoPULSE32.Models.StatusBarViewModel StatusbarViewModel
            {
            get { return this._statusbarViewModel; }
            }

        public MainWindow()
            {
            // InitializeComponent must run first, because the named ribbon, status bar and main
            // view controls it creates are used by every following line.
            this.InitializeComponent();
            this._statusbarViewModel = new MyoPULSE32.Models.StatusBarViewModel();
            this.statusbar.DataContext = StatusbarViewModel;
            // MainWindowRibbonContextModel is a field initializer, so it already exists when the
            // constructor body runs and both pulse-type groups bind to the same instance.
            this.ribbonGroupPulseType.DataContext = MainWindowRibbonContextModel;
            this.ribbonGroupPulseTypeSimplified.DataContext = MainWindowRibbonContextModel;

            // Each Simplified button receives the same command object as its full-layout twin, so
            // one InvalidateCanExecute call refreshes both buttons. Start is guarded by
            // StartAllChannelsCanClick, while Pause and Stop share StopAllChannelsCanClick.
            this.ribbonStartAllChannels.Command = new DelegateCommand(StartAllChannelsClick, StartAllChannelsCanClick);
            this.ribbonStartAllChannelsSimplified.Command = this.ribbonStartAllChannels.Command;
            this.ribbonPauseAllChannels.Command = new DelegateCommand(PauseAllChannelsClick, StopAllChannelsCanClick);
            this.ribbonPauseAllChannelsSimplified.Command = this.ribbonPauseAllChannels.Command;
            this.ribbonStopAllChannels.Command = new DelegateCommand(StopAllChannelsClick, StopAllChannelsCanClick);
            this.ribbonStopAllChannelsSimplified.Command = this.ribbonStopAllChannels.Command;
            // Force voltage, single pulse, input triggers, open, save, both exports and the
            // channels grid all share RibbonSinglePulse_CanClick, so they are enabled together
            // whenever any device is connected.
            this.ribbonForceVoltageButton.Command = new DelegateCommand(RibbonForceVoltage_Click, RibbonSinglePulse_CanClick);
            this.ribbonForceVoltageButtonSimplified.Command = this.ribbonForceVoltageButton.Command;
            this.ribbonSinglePulseButton.Command = new DelegateCommand(RibbonSinglePulse_Click, RibbonSinglePulse_CanClick);
            this.ribbonSinglePulseButtonSimplified.Command = this.ribbonSinglePulseButton.Command;
            this.ribbonConfigureInputTriggers.Command = new DelegateCommand(RibbonConfigureInputTriggersClicked, RibbonSinglePulse_CanClick);
            this.ribbonConfigureInputTriggersSimplified.Command = this.ribbonConfigureInputTriggers.Command;
            this.ribbonOpenButton.Command = new DelegateCommand(RibbonOpenCommandExecute, RibbonSinglePulse_CanClick);
            this.ribbonOpenButtonSimplified.Command = this.ribbonOpenButton.Command;
            this.ribbonSaveButton.Command = new DelegateCommand(RibbonSaveCommandExecute, RibbonSinglePulse_CanClick);
            this.ribbonSaveButtonSimplified.Command = this.ribbonSaveButton.Command;
            this.ribbonExportToPDFButton.Command = new DelegateCommand(RibbonExportToPDFCommandExecute, RibbonSinglePulse_CanClick);
            this.ribbonExportToPDFButtonSimplified.Command = this.ribbonExportToPDFButton.Command;
            this.ribbonExportToTextButton.Command = new DelegateCommand(RibbonExportToTextCommandExecute, RibbonSinglePulse_CanClick);
            this.ribbonExportToTextButtonSimplified.Command = this.ribbonExportToTextButton.Command;
            this.ribbonChannelsGrid.Command = new DelegateCommand(OnRibbonButtonChannelsGridClick, RibbonSinglePulse_CanClick);
            this.ribbonChannelsGridSimplified.Command = this.ribbonChannelsGrid.Command;
            this.ribbonProtocolsSave.Command = new DelegateCommand(OnRibbonProtocolsSave_Clicked, OnRibbonProtocolsSave_CanClick);
            this.ribbonProtocolsSaveSimplified.Command = this.ribbonProtocolsSave.Command;
            // Commands built with o => true are always enabled, which is why
            // InvalidateAllDelegateCommands does not need to refresh them.
            this.ribbonProtocolsOpen.Command = new DelegateCommand(OnRibbonProtocolsOpen_Clicked, o => true);
            this.ribbonProtocolsOpenSimplified.Command = this.ribbonProtocolsOpen.Command;
            this.ribbonUploadToStimulator.Command = new DelegateCommand(OnRibbonUploadToStimulator_Clicked, OnRibbonUploadToStimulator_CanClick);
            this.ribbonUploadToStimulatorSimplified.Command = this.ribbonUploadToStimulator.Command;
            this.ribbonProtocolsExportToPDF.Command = new DelegateCommand(OnRibbonProtocolsExportToPDFClicked, o => true);
            this.ribbonProtocolsExportToPDFSimplified.Command = this.ribbonProtocolsExportToPDF.Command;

            this.ribbonGroupPulseTypeSingle.Command = new DelegateCommand(OnRibbonGroupPulseTypeSingleClicked, o => true);
            this.ribbonGroupPulseTypeSingleSimplified.Command = this.ribbonGroupPulseTypeSingle.Command;
            this.ribbonGroupPulseTypeCont.Command = new DelegateCommand(OnRibbonGroupPulseTypeContClicked, o => true);
            this.ribbonGroupPulseTypeContSimplified.Command = this.ribbonGroupPulseTypeCont.Command;
            this.ribbonGroupPulseTypeTrain.Command = new DelegateCommand(OnRibbonGroupPulseTypeTrainClicked, o => true);
            this.ribbonGroupPulseTypeTrainSimplified.Command = this.ribbonGroupPulseTypeTrain.Command;

            this.ribbonHelpThemeLightMode.Command = new DelegateCommand(OnRibbonHelpThemeLightModeClicked, OnRibbonHelpThemeLightModeCanClick);
            this.ribbonHelpThemeLightModeSimplified.Command = this.ribbonHelpThemeLightMode.Command;
            this.ribbonHelpThemeDarkMode.Command = new DelegateCommand(OnRibbonHelpThemeDarkModeClicked, OnRibbonHelpThemeDarkModeCanClick);
            this.ribbonHelpThemeDarkModeSimplified.Command = this.ribbonHelpThemeDarkMode.Command;
            this.ribbonHelpAbout.Command = new DelegateCommand(OnRibbonHelpAboutClicked, o => true);
            this.ribbonHelpAboutSimplified.Command = this.ribbonHelpAbout.Command;
            this.ribbonHelpUpdateCheck.Command = new DelegateCommand(OnRibbonHelpSoftwareUpdateCheckClicked, o => true);
            this.ribbonHelpUpdateCheckSimplified.Command = this.ribbonHelpUpdateCheck.Command;

            // Simplified is applied before the LayoutModeChanged subscription, so this starting
            // value is never written to the user configuration.
            this.mainRadRibbonView.LayoutMode = RibbonLayout.Simplified;
            this.mainRadRibbonView.LayoutModeChanged += MainRadRibbonView_LayoutModeChanged;

            // Subscribes to the shared configuration's change notifications and then applies the
            // layout stored in the user configuration, replacing the Simplified default set above.
            using (var config = new SharedConfigLock())
                {
                config.Instance.PropertyChanged += MainWindow_PropertyChanged;
                this.mainRadRibbonView.LayoutMode = config.Instance.UserConfig.LayoutMode;
                }
            // Loaded runs after the window is shown; the license check and the ShowSettings
            // subscription are deferred to that point.
            Loaded += MainWindow_Loaded;

            }

        /// <summary>
        /// Every layout switch made by the user is written to the user configuration and saved at
        /// once, so the next start restores it through the constructor.
        /// </summary>
        private void MainRadRibbonView_LayoutModeChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
            {
            using (var config = new SharedConfigLock())
                {
                config.Instance.UserConfig.LayoutMode = this.mainRadRibbonView.LayoutMode;
                config.Instance.UserConfig.SaveConfig();
                }
            }

        public MainWindowRibbonContext MainWindowRibbonContextModel = new MainWindowRibbonContext();

 
        #region Ribbon tab: Protocols
        #region - Open
        /// <summary>
        /// Opens a .pls file through the shared configuration rather than through a protocol pane;
        /// the Protocols tab handlers further down use .plc files instead.
        /// </summary>
        private void RibbonOpenCommandExecute(object s)
            {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Set filter for file extension 
            dlg.Filter = "MyoPULSE protocols(*.pls)|*.pls";
            dlg.FilterIndex = 1;
            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();
            // Load the selected file 
            if (result == true)
                {
                // Runs only when the dialog returns true; Cancel or closing the dialog gives false
                // and nothing is loaded.
                LoadFileAsync(dlg.FileName);
                }
            }

        /// <summary>
        /// Hands the path to SendLoadFromFile inside a SharedConfigLock scope and returns when that
        /// call returns.
        /// </summary>
        private void LoadFileAsync(string filename)
            {
            using (var config = new SharedConfigLock())
                {
                config.Instance.SendLoadFromFile(filename);
                }
            }
        #endregion

        #region - Save
        /// <summary>
        /// Counterpart of RibbonOpenCommandExecute: the chosen .pls path goes to SendSaveToFile on
        /// the shared configuration.
        /// </summary>
        private void RibbonSaveCommandExecute(object s)
            {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Set filter for file extension 
            dlg.Filter = "MyoPULSE protocols(*.pls)|*.pls";
            dlg.FilterIndex = 1;
            // Display SaveFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();
            // Save to the selected file 
            if (result == true)
                {
                using (var config = new SharedConfigLock())
                {
                    config.Instance.SendSaveToFile(dlg.FileName);
                }
                }
            }

        #endregion
        #region - Export to PDF
        /// <summary>
        /// Takes a snapshot of the graph model's complete protocol and the live channel count under
        /// the lock, then shows the save dialog after the lock scope has ended.
        /// </summary>
        private void RibbonExportToPDFCommandExecute(object s)
            {
            CompleteProtocol cp;
            // The constant is only a starting value; it is always overwritten by NumberOfChannels
            // inside the lock scope below.
            int channels = OBRAZO.Constants.STIMULATOR_CHANNELS;
            using (var config = new SharedConfigLock())
                {
                cp = config.Instance.GraphModel.CompleteProtocol;
                channels = config.Instance.NumberOfChannels;
                }
            // With no complete protocol loaded, no dialog appears and nothing is exported.
            if (cp != null)
                {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "PDF file (*.pdf)|*.pdf";

                if (cp != null)
                    {
                    bool? result = dlg.ShowDialog();
                    if (result == true)
                        {
                        // Name stays empty and CreatedDate is the time of export; Channels carries
                        // the count read from the device so the export knows how many channels the
                        // protocol covers.
                        MyoPULSE32.ProtocolExport.ExportToTextOrPdf etop = new MyoPULSE32.ProtocolExport.ExportToTextOrPdf
                            {
                            CreatedDate = DateTime.Now,
                            ExportFormat = MyoPULSE32.ProtocolExport.ExportToTextOrPdf.ExportTypes.PDF,
                            Name = "",
                            FileName = dlg.FileName,
                            Protocol = cp,
                            Channels = channels
                            };
                        etop.Export();
                        }
                    }
                }
            }

        /// <summary>
        /// Same flow as the PDF export above, differing only in the file filter and
        /// ExportTypes.Text.
        /// </summary>
        private void RibbonExportToTextCommandExecute(object s)
            {
            CompleteProtocol cp;
            int channels = OBRAZO.Constants.STIMULATOR_CHANNELS;
            using (var config = new SharedConfigLock())
                {
                cp = config.Instance.GraphModel.CompleteProtocol;
                channels = config.Instance.NumberOfChannels;
                }
            if (cp != null)
                {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "Text file (*.txt)|*.txt";

                if (cp != null)
                    {
                    bool? result = dlg.ShowDialog();
                    if (result == true)
                        {
                        MyoPULSE32.ProtocolExport.ExportToTextOrPdf etop = new MyoPULSE32.ProtocolExport.ExportToTextOrPdf
                            {
                            CreatedDate = DateTime.Now,
                            ExportFormat = MyoPULSE32.ProtocolExport.ExportToTextOrPdf.ExportTypes.Text,
                            Name = "",
                            FileName = dlg.FileName,
                            Protocol = cp,
                            Channels = channels
                            };
                        etop.Export();
                        }
                    }
                }
            }

        #endregion
        #endregion

        /// <summary>
        /// Selects the Home ribbon tab.
        /// </summary>
        public void SetActiveRibbonGroup()
            {
            this.ribbonHome.IsSelected = true;
            }

        #region Wire up on 'Graf' button click



        private void OnRibbonButtonGraphClick(object sender, RoutedEventArgs e)
            {
            // Activating the graph pane brings it to the front of its group.
            this.mainview.GraphRadPane.IsActive = true;
            }

        /// <summary>
        /// Showing the grid is left entirely to the main view.
        /// </summary>
        private void OnRibbonButtonChannelsGridClick(object sender)
            {
            this.mainview.ShowChannelsGrid();
            }
        #endregion

        #region Ribbon tab 'Protocols'
        /// <summary>
        /// Each click adds another untitled protocol pane; the diagram starts on channel 0 with no
        /// model passed in.
        /// </summary>
        private void OnRibbonButtonProtocolsClick(object sender, RoutedEventArgs e)
            {
            RadPane protocol = new RadPane();
            // Activation and deactivation keep the ribbon's pulse-type model pointed at this
            // pane's diagram.
            protocol.Activated += Protocols_Activated;
            protocol.Deactivated += Protocols_Deactivated;
            protocol.Header = "New protocol";
            protocol.Content = new ProtocolDiagram.MainWindow(0, null);
            this.mainview.GraphRadPaneGroup.Items.Add(protocol);
            }

        /// <summary>
        /// Only panes whose content is a ProtocolDiagram.MainWindow are subscribed to this handler,
        /// which is what the two casts rely on.
        /// </summary>
        private void Protocols_Activated(object sender, EventArgs e)
            {
            RadPane sndr = sender as RadPane;
            ProtocolDiagram.MainWindow pdmw = sndr.Content as ProtocolDiagram.MainWindow;

            // Points the ribbon's pulse-type group at the active diagram's channel data, then
            // switches to the Protocols tab.
            this.MainWindowRibbonContextModel.ProtocolsPulseTypeModel.ChannelData = pdmw.ProtocolOverview.ChannelDataModel;
            this.ribbonProtocols.IsSelected = true;
            }

        /// <summary>
        /// Clears the ribbon's channel data so the pulse-type group no longer refers to a diagram
        /// that has lost focus.
        /// </summary>
        private void Protocols_Deactivated(object sender, EventArgs e)
            {
            this.MainWindowRibbonContextModel.ProtocolsPulseTypeModel.ChannelData = null;
            }

        #endregion


        /// <summary>
        /// Raises the voltage by one step and fires a single pulse on the selected channel; the
        /// sender is the ForeVoltageRelationship view model passed as the command parameter.
        /// </summary>
        private void RibbonForceIncrementVoltageCommand(object sender)
            {
            MyoPULSE32.ViewModels.ForeVoltageRelationship forceVoltage = sender as MyoPULSE32.ViewModels.ForeVoltageRelationship;

            // 20 is the upper limit. For example, at 19.95 with a 0.1 step the sum is 20.05, so
            // the voltage stays 19.95, yet the pulse below is still sent at 19.95.
            if ((forceVoltage.Voltage + forceVoltage.IncrementVoltage) <= 20)
                {
                forceVoltage.Voltage += forceVoltage.IncrementVoltage;
                }

            List<int> channels = new List<int>();
            // ChannelNumber is 1-based, as built in RibbonForceVoltage_Click, and goes to
            // SendSinglePulse unchanged.
            channels.Add(forceVoltage.ChannelsList[forceVoltage.SelectedChannel].ChannelNumber);

            using (var config = new SharedConfigLock())
                {
                config.Instance.SendSinglePulse(channels, forceVoltage.Voltage, forceVoltage.PulseWidth);
                }
            }

        /// <summary>
        /// Serves as CanExecute for both the increment and decrement commands.
        /// </summary>
        private bool RibbonForceVoltageCommandCanExecute(object sender) // Force voltage 'Can increment' and 'Can decrement'
            {
            // WPF may query CanExecute before a command parameter is bound, so a null sender
            // simply disables the buttons.
            if (sender == null) return false;

            MyoPULSE32.ViewModels.ForeVoltageRelationship forceVoltage = sender as MyoPULSE32.ViewModels.ForeVoltageRelationship;

            // An empty list means no channel was idle with its output on when the pane opened, so
            // there is nothing to pulse.
            if (forceVoltage.ChannelsList.Count <= 0) return false;

            using (var config = new SharedConfigLock())
                {
                // GetStimulatorChannelInfo takes a 0-based index, so the 1-based ChannelNumber is
                // reduced by one; channel 3, for example, reads index 2.
                var channelInfo = config.Instance.GraphModel.GetStimulatorChannelInfo(forceVoltage.ChannelsList[forceVoltage.SelectedChannel].ChannelNumber - 1);
                // Enabled only while the channel's output switch is on and the channel has no
                // pulse running, the same test used to build the channel list.
                var r = (channelInfo.OutputSwitch && channelInfo.Status == StimulatorStatus.STATUS_NOPULSE);
                return r;
                }

            }

        /// <summary>
        /// Mirror of the increment command with a floor of 0: at 0.05 with a 0.1 step the
        /// difference is -0.05, so the voltage is left unchanged but a pulse is still sent.
        /// </summary>
        private void RibbonForceDecrementVoltageCommand(object sender)
            {
            MyoPULSE32.ViewModels.ForeVoltageRelationship forceVoltage = sender as MyoPULSE32.ViewModels.ForeVoltageRelationship;

            if ((forceVoltage.Voltage - forceVoltage.IncrementVoltage) >= 0)
                {
                forceVoltage.Voltage -= forceVoltage.IncrementVoltage;
                }

            List<int> channels = new List<int>();
            channels.Add(forceVoltage.ChannelsList[forceVoltage.SelectedChannel].ChannelNumber);

            using (var config = new SharedConfigLock())
                {
                config.Instance.SendSinglePulse(channels, forceVoltage.Voltage, forceVoltage.PulseWidth);
                }
            }
  
        /// <summary>
        /// Builds a Force Voltage Relationship pane listing only the channels that are idle with
        /// their output on, and opens it in the graph pane group.
        /// </summary>
        private void RibbonForceVoltage_Click(object sender)
            {
            try {
            // The channel list and the pane are built while the lock scope is open, and the pane
            // is added before the scope ends.
            using (var config = new SharedConfigLock())
                {
                MyoPULSE32.Views.ForceVoltageRelationship forceVoltage = new MyoPULSE32.Views.ForceVoltageRelationship();
                var gm = config.Instance.GraphModel;

                List<MyoPULSE32.ViewModels.ForceVoltageRelationShip_Channel> items = new List<MyoPULSE32.ViewModels.ForceVoltageRelationShip_Channel>();

                // Walks the live channel count, not the constant, so a device with fewer channels
                // lists only its own.
                for (int i = 0; i < config.Instance.NumberOfChannels; i++)
                    {
                    var sci = gm.GetStimulatorChannelInfo(i);
                    if (sci.OutputSwitch == true && sci.Status == StimulatorStatus.STATUS_NOPULSE)
                        {
                        // The loop index i is 0-based, while ChannelNumber and the label are
                        // 1-based: i = 0 becomes "Channel 1".
                        var item = new MyoPULSE32.ViewModels.ForceVoltageRelationShip_Channel { ChannelNumber = i + 1, Text = String.Format("Channel {0}", i + 1) };
                        items.Add(item);
                        }
                    }

                // Starts at 0 volts with a 0.1 step and pulse width 20 on the first listed
                // channel; the RelayCommands re-query CanExecute through
                // CommandManager.RequerySuggested.
                var fvr = new MyoPULSE32.ViewModels.ForeVoltageRelationship
                    {
                    SelectedChannel = 0,
                    ChannelsList = items,
                    Voltage = 0,
                    PulseWidth = 20,
                    IncrementVoltage = 0.1,
                    IncrementVoltageCommand = new Helpers.RelayCommand(RibbonForceIncrementVoltageCommand, RibbonForceVoltageCommandCanExecute),
                    DecrementVoltageCommand = new Helpers.RelayCommand(RibbonForceDecrementVoltageCommand, RibbonForceVoltageCommandCanExecute)
                    };
                forceVoltage.DataContext = fvr;
                

                // A new pane is added on each click, so several force-voltage panes can be open at
                // once.
                RadPane force = new RadPane();
                force.Header = "Force Voltage Relationship";
                force.Content = forceVoltage;
                this.mainview.GraphRadPaneGroup.Items.Add(force);
                }
            }
            catch (NullReferenceException)
                {
                }

            }

        /// <summary>
        /// Reads the static SharedConfig.AnyDeviceConnected flag directly, without opening a
        /// SharedConfigLock.
        /// </summary>
        private bool RibbonSinglePulse_CanClick(object o)
            {
            var r = SharedConfig.AnyDeviceConnected;

            return r;
            }


        /// <summary>
        /// The pane's content is a fresh SinglePulseUserControl; no DataContext is set here.
        /// </summary>
        private void RibbonSinglePulse_Click(object sender)
            {
            MyoPULSE32.Views.SinglePulseUserControl spuc = new MyoPULSE32.Views.SinglePulseUserControl();

            RadPane singlePulse = new RadPane();
            singlePulse.Header = "Single Pulse";
            singlePulse.Content = spuc;
            this.mainview.GraphRadPaneGroup.Items.Add(singlePulse);
            }

        #region 'General status' and 'Status bar' update on device connect/disconnect and pulse status changes
        /// <summary>
        /// Any property change on the shared configuration re-queries every ribbon command and
        /// refreshes the status bar, so buttons follow device connects and disconnects as well as
        /// channel status changes.
        /// </summary>
        private void MainWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            InvalidateAllDelegateCommands();
            StatusbarViewModel.Invalidate();
            }

        #endregion

        /// <summary>
        /// Starts every channel that is idle or paused and has its output switch on, deriving the
        /// run status from the channel's pulse type.
        /// </summary>
        private void StartAllChannelsClick(Object o)
            {
            using (var config = new SharedConfigLock())
                {
                var sharedConfig = config.Instance;
                var pusi = sharedConfig.PeriodicUpdateStimulatorInfo;

                // channel is incremented before use, so the first entry of Channels is sent as
                // channel 1 and the third as channel 3.
                int channel = 0;
                // Only idle or paused channels can be started; channels already running are
                // skipped.
                StimulatorStatus[] permissiveMask = { StimulatorStatus.STATUS_NOPULSE, StimulatorStatus.STATUS_PAUSE };
                foreach (var it in pusi.Channels)
                    {
                    channel++;
                    if (permissiveMask.Contains(it.Status) && it.OutputSwitch == true)
                        {
                        // If the pulse type matches none of the cases (UnknownPulse, for example),
                        // the status stays STATUS_NOPULSE, so that channel is effectively not
                        // started.
                        StimulatorStatus statusNew = StimulatorStatus.STATUS_NOPULSE;
                        switch (it.PulseType)
                            {
                            case StimulatorPulseType.SinglePulse: statusNew = StimulatorStatus.STATUS_SINGLE; break;
                            case StimulatorPulseType.ContinousPulse: statusNew = StimulatorStatus.STATUS_CONTINUE; break;
                            case StimulatorPulseType.TrainPulse: statusNew = StimulatorStatus.STATUS_TRAIN; break;
                            }
                        // For example, a paused channel whose pulse type is TrainPulse is set to
                        // STATUS_TRAIN.
                        sharedConfig.SetChannelStatus(channel, statusNew, it.PulseType);
                        }
                    }
                }
            }

        /// <summary>
        /// Because Start is disabled while any channel is started, the user can only start from a
        /// state where no channel is running.
        /// </summary>
        private bool StartAllChannelsCanClick(Object o)
            {
            // Only if any device is connected and if any pulse status that is in run at the moment is turned off 
            using (var config = new SharedConfigLock())
                {
                return (config.Instance.AnyConnected && !config.Instance.AnyStartedChannels);
                }
            }

        /// <summary>
        /// Pauses only continuous and train channels; a channel in STATUS_SINGLE is left alone.
        /// </summary>
        private void PauseAllChannelsClick(Object o)
            {
            using (var config = new SharedConfigLock())
                {
                var sharedConfig = config.Instance;
                var pusi = sharedConfig.PeriodicUpdateStimulatorInfo;

                int channel = 0;
                StimulatorStatus[] permissiveMask = { StimulatorStatus.STATUS_CONTINUE, StimulatorStatus.STATUS_TRAIN };
                foreach (var it in pusi.Channels)
                    {
                    channel++;
                    if (permissiveMask.Contains(it.Status))
                        {
                        sharedConfig.SetChannelStatus(channel, StimulatorStatus.STATUS_PAUSE, it.PulseType);
                        }
                    }
                }
            }

        /// <summary>
        /// Returns every running or paused channel to STATUS_NOPULSE, keeping its pulse type.
        /// </summary>
        private void StopAllChannelsClick(Object o)
            {
            using (var config = new SharedConfigLock())
                {
                var sharedConfig = config.Instance;
                var pusi = sharedConfig.PeriodicUpdateStimulatorInfo;

                int channel = 0;
                StimulatorStatus[] permissiveMask = { StimulatorStatus.STATUS_PAUSE, StimulatorStatus.STATUS_SINGLE, StimulatorStatus.STATUS_CONTINUE, StimulatorStatus.STATUS_TRAIN };
                foreach (var it in pusi.Channels)
                    {
                    channel++;
                    if (permissiveMask.Contains(it.Status))
                        {
                        sharedConfig.SetChannelStatus(channel, StimulatorStatus.STATUS_NOPULSE, it.PulseType);
                        }
                    }
                }
            }

        /// <summary>
        /// Also guards Pause, so Pause and Stop are enabled exactly when Start is disabled while a
        /// device is connected.
        /// </summary>
        private bool StopAllChannelsCanClick(Object o)
            {
            // Only if any device is connected and if any pulse status that is in run at the moment is on
            using (var config = new SharedConfigLock())
                {
                return (config.Instance.AnyConnected && config.Instance.AnyStartedChannels);
                }
            }

        #region 'Configure input triggers'
        /// <summary>
        /// Opens the input-trigger dialog modally over this window.
        /// </summary>
        private void RibbonConfigureInputTriggersClicked(object o)
            {
            bool eightChannels = false;
            using (var config = new SharedConfigLock())
                {
                // True only when the device reports the full STIMULATOR_CHANNELS count; any
                // smaller count gives false.
                eightChannels = (config.Instance.NumberOfChannels == OBRAZO.Constants.STIMULATOR_CHANNELS);
                }

            MyoPULSE32.Views.ConfigureInputTriggersWindow managecit = new MyoPULSE32.Views.ConfigureInputTriggersWindow(eightChannels);
            managecit.Owner = this;
            managecit.ShowDialog();
            }
        #endregion

        #region 'Main window starup' and 'Main window was shown'
        /// <summary>
        /// Switches the icon set, schedules the delayed license check, subscribes to ShowSettings
        /// and selects the second ribbon tab.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
            {
            Telerik.Windows.Controls.IconSources.ChangeIconsSet(Telerik.Windows.Controls.IconsSet.VectorIcons);



            // Loaded runs on the UI thread, so this is the window's dispatcher; the background
            // task needs it to get back onto that thread.
            Dispatcher o = Dispatcher.CurrentDispatcher;

            // The task waits one second and then runs the whole license block on the UI thread, so
            // the window is already visible when any dialog appears.
            Task.Factory.StartNew(() =>
                {
                System.Threading.Thread.Sleep(1000);
                      o.Invoke(() =>
                {
                bool invalidLicense = false;
                using (var config = new SharedConfigLock())
                    {
                    Dahomey.Cbor.ObjectModel.CborObject license = config.Instance.GetLicense();
                    // The license is invalid when GetLicense returns null or when its "license"
                    // entry is not a CBOR map.
                    invalidLicense = (license == null) || (!(license["license"] is Dahomey.Cbor.ObjectModel.CborObject));

                    if (!invalidLicense)
                        {
                        var cc = (license["license"] as Dahomey.Cbor.ObjectModel.CborObject);
                        // The "stimulator_channels" value from the license is handed to
                        // SetStimulatorChannelsEvent to set the channel count.
                        int channelCnt = cc["stimulator_channels"].Value<int>();
                        config.Instance.SetStimulatorChannelsEvent(channelCnt);
                        }
                    }

                // This check runs after the first lock scope has ended, so the modal About dialog
                // is shown without holding the lock.
                if (invalidLicense)
                    {
                    new MyoPULSE32.Views.AboutDialog
                        {
                        Owner = this
                        }.ShowDialog();
                    }
                else
                    {
                    using (var config = new SharedConfigLock())
                        {
                        // The start-up update check runs only with a valid license and only when
                        // the user has enabled it; it passes false, unlike the Help button's call.
                        if (config.Instance.UserConfig.AutomaticUpdateCheckOnStart)
                            {
                            config.Instance.ProgramUpdateCheck(false);
                            }
                        }
                    }
                });
                });

            // This subscription runs immediately in Loaded, before the delayed license task.
            using (var config = new SharedConfigLock())
                {
                config.Instance.ShowSettings += MainWindow_ShowSettings;
                }

            // Runs before the delayed license block, so the second tab is already selected when
            // that block starts.
            this.mainRadRibbonView.SelectedIndex = 1;
            }
        #endregion

        #region 'Open in new window' command
        /// <summary>
        /// Handles the shared configuration's ShowSettings event by opening the given channel's
        /// protocol in a fixed pane inside the graph pane group.
        /// </summary>
        private void MainWindow_ShowSettings(object sender, int channel, string filename)
            {
            using (var config = new SharedConfigLock())
                {
                var cpm = config.Instance.CompleteModel;
                RadPane protocol = new RadPane();
                protocol.Activated += Protocols_Activated;
                // The pane cannot be pinned, floated or moved into the document host, and its
                // header is collapsed, so the filename header is not displayed.
                protocol.CanUserPin = false;
                protocol.CanFloat = false;
                protocol.CanDockInDocumentHost = false;
                protocol.PaneHeaderVisibility = Visibility.Collapsed;
                protocol.Deactivated += Protocols_Deactivated;
                protocol.Header = filename;
                // The diagram is built from the shared complete model for the requested channel,
                // and the Activated and Deactivated handlers keep the ribbon in step with it.
                protocol.Content = new ProtocolDiagram.MainWindow(channel, cpm.Model);
                this.mainview.GraphRadPaneGroup.Items.Add(protocol);
                }
            }
        #endregion

        #region 'Ribbon preselect Help->Theme' and 'Apploy & Save theme'
        /// <summary>
        /// After the theme change the user configuration's ThemeMode is expected to read LightMode,
        /// so re-querying disables this button and enables the dark-mode button.
        /// </summary>
        private void OnRibbonHelpThemeLightModeClicked(object o)
            {
            (Application.Current as App).SetCurrentTheme(App.ThemeModes.LightMode);
            InvalidateAllDelegateCommands();
            }

        /// <summary>
        /// Enabled only while dark mode is current, so the button for the theme already in use is
        /// greyed out.
        /// </summary>
        private bool OnRibbonHelpThemeLightModeCanClick(object o)
            {
            using (var config = new SharedConfigLock())
                {
                return config.Instance.UserConfig.ThemeMode == App.ThemeModes.DarkMode;
                }
            }

        /// <summary>
        /// Counterpart of the light-mode handler, swapping which theme button is enabled.
        /// </summary>
        private void OnRibbonHelpThemeDarkModeClicked(object o)
            {
            (Application.Current as App).SetCurrentTheme(App.ThemeModes.DarkMode);
            InvalidateAllDelegateCommands();
            }

        private bool OnRibbonHelpThemeDarkModeCanClick(object o)
            {
            using (var config = new SharedConfigLock())
                {
                return config.Instance.UserConfig.ThemeMode == App.ThemeModes.LightMode;
                }
            }
        #endregion

        #region 'Upload'
        /// <summary>
        /// Upload needs a connected device and at least one entry in
        /// DeviceChannelsInfoViewModel.Channels; either missing keeps the button disabled.
        /// </summary>
        private bool OnRibbonUploadToStimulator_CanClick(object o)
            {
            using (var config = new SharedConfigLock())
                {
                bool any = config.Instance.AnyConnected;
                bool svg = config.Instance.DeviceChannelsInfoViewModel.Channels.Count > 0;
                return any && svg;
                }
            }

        #endregion



        private void OnRibbonHelpAboutClicked(object o)
            {
            AboutDialog ad = new AboutDialog();
            ad.Owner = this;
            // Centred over this window and modal, so the ribbon is blocked until it closes.
            ad.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ad.ShowDialog();
            }

        /// <summary>
        /// Manual update check, called without the false argument that the start-up check passes.
        /// </summary>
        private void OnRibbonHelpSoftwareUpdateCheckClicked(object o)
            {
            using (var config = new SharedConfigLock())
                {
                config.Instance.ProgramUpdateCheck();
                }
            }

        #region 'Protocols ribbon tab'
        #region 'Switch pulse types'
        /// <summary>
        /// Replaces the pane's diagram with a new one of the requested pulse type, after the user
        /// confirms.
        /// </summary>
        private void SwitchProtocolsPulseType(RadPane pane, StimulatorPulseType type)
            {
            // A null pane or a pane that holds no protocol diagram is ignored without any message.
            if (pane != null)
                {
                var pdmw = pane.Content as ProtocolDiagram.MainWindow;
                if (pdmw != null)
                    {
                    // The channel is copied before the dialog opens because the Closed callback
                    // runs later and builds the new diagram from it.
                    int channel = pdmw.Channel;

                    // Choosing the pulse type the diagram already has does nothing and shows no
                    // dialog.
                    if (pdmw.ProtocolOverview.ChannelDataModel.ChannelData.Info.PulseType != type)
                        {
                        RadWindow.Confirm(
                            new DialogParameters()
                                {
                                Owner = Application.Current.MainWindow,
                                Content = "Are you sure you want to change pulse type ?",
                                Closed = (s, e) =>
                                    {
                                    // DialogResult is a nullable bool, so only an explicit
                                    // confirmation replaces the diagram.
                                    if (e.DialogResult == true)
                                        {
                                        // The new diagram is built only from the channel and the
                                        // type, so none of the current diagram's settings carry
                                        // over.
                                        var ndmw = new ProtocolDiagram.MainWindow(channel, type);
                                        pane.Content = ndmw;
                                        // The pane stays active while its content changes, so the
                                        // ribbon's channel data is repointed here.
                                        this.MainWindowRibbonContextModel.ProtocolsPulseTypeModel.ChannelData = ndmw.ProtocolOverview.ChannelDataModel;
                                        }
                                    }
                                });
                        }
                    }
                }
            }
        #endregion

        #region 'Switch complete protocol'
        /// <summary>
        /// Replaces the pane's diagram with one built from a loaded complete protocol and retitles
        /// the pane with the file name.
        /// </summary>
        private void SwitchCompleteProtocol(RadPane pane, CompleteProtocol cp, string filename)
            {
            if (pane != null)
                {
                var pdmw = pane.Content as ProtocolDiagram.MainWindow;
                if (pdmw != null)
                    {
                                        var ndmw = new ProtocolDiagram.MainWindow(0, cp);
                                        // Marking it Dirty makes a later Open from this pane go
                                        // into a new pane instead of overwriting it.
                                        ndmw.Dirty = true;
                                        pane.Content = ndmw;
                                        // The header shows only the file name, while FileName
                                        // keeps the full path for later saves and uploads.
                                        pane.Header = System.IO.Path.GetFileName(filename);
                                        ndmw.FileName = filename;
                                        this.MainWindowRibbonContextModel.ProtocolsPulseTypeModel.ChannelData = ndmw.ProtocolOverview.ChannelDataModel;
                    }
                }
            }
        #endregion

        #region 'Pulse type changed'
        /// <summary>
        /// Each pulse-type button passes the selected pane of the graph group; a null group gives a
        /// null pane, which SwitchProtocolsPulseType ignores.
        /// </summary>
        private void OnRibbonGroupPulseTypeTrainClicked(object obj)
            {
            RadPane current = this.mainview.GraphRadPaneGroup?.SelectedPane;
            SwitchProtocolsPulseType(current, StimulatorPulseType.TrainPulse);
            }

        private void OnRibbonGroupPulseTypeContClicked(object obj)
            {
            RadPane current = this.mainview.GraphRadPaneGroup?.SelectedPane;
            SwitchProtocolsPulseType(current, StimulatorPulseType.ContinousPulse);
            }

        private void OnRibbonGroupPulseTypeSingleClicked(object obj)
            {
            RadPane current = this.mainview.GraphRadPaneGroup?.SelectedPane;
            SwitchProtocolsPulseType(current, StimulatorPulseType.SinglePulse);
            }

        #endregion

        #region 'Export to PDF'
        /// <summary>
        /// Exports the selected protocol diagram after converting it with ToCompleteProtocol; when
        /// the selected pane holds no diagram, nothing happens.
        /// </summary>
        private void OnRibbonProtocolsExportToPDFClicked(object s)
            {
            ProtocolDiagram.MainWindow current = this.mainview.GraphRadPaneGroup?.SelectedPane?.Content as ProtocolDiagram.MainWindow;
            if (current != null)
                {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "PDF file (*.pdf)|*.pdf";

                bool? result = dlg.ShowDialog();
                if (result == true)
                    {
                    MyoPULSE32.ProtocolExport.ExportToTextOrPdf etop = new MyoPULSE32.ProtocolExport.ExportToTextOrPdf
                        {
                        CreatedDate = DateTime.Now,
                        ExportFormat = MyoPULSE32.ProtocolExport.ExportToTextOrPdf.ExportTypes.PDF,
                        Name = "",
                        FileName = dlg.FileName,
                        Protocol = current.ToCompleteProtocol()
                        };
                    etop.Export();
                    }
                }
            }

        private void OnRibbonProtocolsExportToTextClicked(object s)
            {
            }
        #endregion

        #region 'Upload to stimulator'
        /// <summary>
        /// Opens the upload dialog for the selected diagram's channel with a snapshot of its
        /// protocol.
        /// </summary>
        private void OnRibbonUploadToStimulator_Clicked(object o)
            {
            ProtocolDiagram.MainWindow current = this.mainview.GraphRadPaneGroup?.SelectedPane?.Content as ProtocolDiagram.MainWindow;
            if (current != null)
                {
                // Used when the diagram has no file name; otherwise the file name without its
                // extension is shown, so "leg.plc" becomes "leg".
                string shownFn = "OBRAZO test protocol";
                if (current.FileName.Length > 0)
                    {
                    shownFn = System.IO.Path.GetFileNameWithoutExtension(current.FileName);
                    }

                // The dialog receives the converted protocol, the full path, the display name and
                // the diagram's channel, and is modal over the main window.
                var upd = new MyoPULSE32.ProtocolOverview.UploadProtocolDialog(current.Channel)
                    {
                    Protocol = current.ToCompleteProtocol(),
                    FileName = current.FileName,
                    ShownFileName = shownFn,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                upd.ShowDialog();
                }
            }


        #endregion

        #region Save current protocol into file
        /// <summary>
        /// Opens a .plc protocol file either into the selected diagram or into a new pane,
        /// depending on the diagram's Dirty flag.
        /// </summary>
        private void OnRibbonProtocolsOpen_Clicked(object obj)
            {
            ProtocolDiagram.MainWindow current = this.mainview.GraphRadPaneGroup?.SelectedPane?.Content as ProtocolDiagram.MainWindow;

            // Without a selected protocol pane, an empty one is created and selected first, so the
            // file dialog always has a target; if the user then cancels, the empty pane stays.
            if (current == null)
                {
                current = new ProtocolDiagram.MainWindow(0, null);

                RadPane scpm = new RadPane();
                scpm.Activated += Protocols_Activated;
                scpm.Deactivated += Protocols_Deactivated;
                scpm.Header = "New protocol";
                scpm.Content = current;
                this.mainview.GraphRadPaneGroup.Items.Add(scpm);
                scpm.IsSelected = true;
                }

            if (current != null)
                {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                // Set filter for file extension 
                dlg.Filter = "MyoPULSE protocols(*.plc)|*.plc";
                dlg.FilterIndex = 1;
                // Display OpenFileDialog by calling ShowDialog method 
                bool? result = dlg.ShowDialog();
                // Open the selected file 
                if (result == true)
                    {
                    // A diagram that is not Dirty is replaced through SwitchCompleteProtocol; one
                    // that is Dirty, such as any diagram filled from a file, is kept and the file
                    // opens in a new pane.
                    if (current.Dirty == false) // Open into existing
                        {
                        // A null result means nothing was loaded, and the pane is left unchanged.
                        CompleteProtocol cp = current.Open(dlg.FileName);
                        if (cp != null)
                            {
                            SwitchCompleteProtocol(this.mainview.GraphRadPaneGroup.SelectedPane, cp, dlg.FileName);
                            }
                        }
                    else // Open into new
                        {
                        // Uses OpenProtocol rather than Open here; again a null result adds no
                        // pane.
                        CompleteProtocol cp = current.OpenProtocol(dlg.FileName);
                        if (cp != null)
                            {
                            ProtocolDiagram.MainWindow pdmw = new ProtocolDiagram.MainWindow(0, cp);
                            RadPane scpm = new RadPane();
                            scpm.Activated += Protocols_Activated;
                            scpm.Deactivated += Protocols_Deactivated;
                            scpm.Header = Path.GetFileName(dlg.FileName);
                            scpm.Content = pdmw;
                            pdmw.FileName = dlg.FileName;
                            // The new pane is added but not selected, so the previously selected
                            // pane stays in front.
                            pdmw.Dirty = true;
                            this.mainview.GraphRadPaneGroup.Items.Add(scpm);
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Saves the selected diagram to a .plc file, which only train protocols are allowed to do.
        /// </summary>
        private void OnRibbonProtocolsSave_Clicked(object o)
            {
            ProtocolDiagram.MainWindow current = this.mainview.GraphRadPaneGroup?.SelectedPane?.Content as ProtocolDiagram.MainWindow;
            if (current != null)
                {
                // Any other pulse type shows an error naming that type and opens no dialog; for
                // example, a continuous diagram reports "Continue pulse type cannot be saved to
                // file."
                if (current.PulseType != StimulatorPulseType.TrainPulse)
                    {
                    string pulseText = String.Empty;
                    switch (current.PulseType)
                        {
                        case StimulatorPulseType.UnknownPulse: pulseText = "Unknown"; break;
                        case StimulatorPulseType.SinglePulse: pulseText = "Single"; break;
                        case StimulatorPulseType.ContinousPulse: pulseText = "Continue"; break;
                        default: pulseText = "?"; break;
                        }
                    MessageBox.Show(String.Format("{0} pulse type cannot be saved to file.\nTrain is the only pulse that can be saved to file", pulseText), "Save to file error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                else
                    {

                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                    // Set filter for file extension 
                    dlg.Filter = "MyoPULSE protocols(*.plc)|*.plc";
                    dlg.FilterIndex = 1;

                    // Display SaveFileDialog by calling ShowDialog method 
                    bool? result = dlg.ShowDialog();

                    // Save to the selected file 
                    if (result == true)
                        {
                        // After saving, the selected pane is retitled with the chosen file name.
                        current.Save(dlg.FileName);
                        RadPane rp = this.mainview.GraphRadPaneGroup?.SelectedPane;
                        rp.Header = Path.GetFileName(dlg.FileName);

                        }
                    }
                }
            }

        /// <summary>
        /// Always enabled; the pulse-type check is done in the click handler, where it can explain
        /// the refusal.
        /// </summary>
        private bool OnRibbonProtocolsSave_CanClick(object o)
            {
            return true;
            }
        #endregion

        #endregion

        /// <summary>
        /// Each of these commands was created as a DelegateCommand in the constructor, so the casts
        /// hold; because the Simplified buttons share the same instances, they refresh as well.
        /// </summary>
        private void InvalidateAllDelegateCommands()
            {
            (this.ribbonStartAllChannels.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonPauseAllChannels.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonStopAllChannels.Command as DelegateCommand).InvalidateCanExecute();

            (this.ribbonOpenButton.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonSaveButton.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonForceVoltageButton.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonConfigureInputTriggers.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonChannelsGrid.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonSinglePulseButton.Command as DelegateCommand).InvalidateCanExecute();

            (this.ribbonUploadToStimulator.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonProtocolsSave.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonExportToPDFButton.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonExportToTextButton.Command as DelegateCommand).InvalidateCanExecute();

            (this.ribbonHelpThemeLightMode.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonHelpThemeDarkMode.Command as DelegateCommand).InvalidateCanExecute();
            (this.ribbonHelpAbout.Command as DelegateCommand).InvalidateCanExecute();
            }
        }
    }
