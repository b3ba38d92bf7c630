/*
 * The one shared configuration of the program, reached through SharedConfigLock. It reads the user
 * configuration, starts the device engine and polls its periodic updates on the UI thread, handing
 * each one to the models the views bind to. Commands go to the engine as {command, data} maps
 * through StimulatorCommand.Send; a missing reply counts as one with rc 0. It also keeps the file
 * name of each channel's protocol and the licence that the engine reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ConsoleApp1;
using Dahomey.Cbor.ObjectModel;
using MyoPULSE3.StimulatorViewModels;
using MyoPULSE32;
using MyoPULSE32.StimulatorSharedConfig;
using OBRAZO;
using OBRAZO.DataModels;

namespace MyoPULSE3
{
    /// <summary>
    /// Views bind to AnyConnected, IsBusy, NumberOfChannels, PeriodicUpdateStimulatorInfo,
    /// AnyStartedChannels and License. Their change notifications are raised with literal name
    /// strings, so a renamed property must also be renamed in those strings.
    /// </summary>
    public class SharedConfig : NotifyPropertyChanged
    {
        /// <summary>
        /// The name shown for a channel whose protocol has no file name.
        /// </summary>
        public static string DefaultFileName = "OBRAZO test protocol";

        /// <summary>
        /// The channel number comes from the clicked DeviceChannel, and those are numbered from 1
        /// in SetStimulatorChannelsEvent. The file name is the one that DeviceChannel passes with
        /// its click.
        /// </summary>
        public delegate void ShowSettingsEventHandler(object sender, int channel, string filename);

        /// <summary>
        /// Raised when a channel's settings button is clicked.
        /// </summary>
        public event ShowSettingsEventHandler ShowSettings;

        /// <summary>
        /// Set by the first call to Instance() and kept for the life of the process.
        /// </summary>
        static SharedConfig _instance;

        /// <summary>
        /// Creates the instance lazily and returns that same object on every later call. The check
        /// itself takes no lock. The async helpers below reach the instance through
        /// SharedConfigLock.Instance instead.
        /// </summary>
        public static SharedConfig Instance()
        {
            if (_instance == null)
                _instance = new SharedConfig();
            return _instance;
        }

        /// <summary>
        /// Reading this also creates the instance if nothing has asked for it yet.
        /// </summary>
        public static bool AnyDeviceConnected => Instance().AnyConnected;

        /// <summary>
        /// Handle to the engine. It stays zero until CreateConfig runs. A non-zero value means the
        /// engine has already been started, so a second CreateConfig call only rereads the user
        /// configuration.
        /// </summary>
        IntPtr _dse = IntPtr.Zero;
        /// <summary>
        /// A DispatcherTimer ticks on the thread that created it, so OnTimerTick and HandleUpdate
        /// change the bound models on the UI thread.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// Created on first use through the Checksum property.
        /// </summary>
        ProtocolChecksum _checksum;
        bool _anyConnected;
        bool _isBusy;

        public string AppDir => AppContext.BaseDirectory;

        /// <summary>
        /// Each read rebuilds the path under LocalApplicationData and calls CreateDirectory. That
        /// call does nothing when the folder exists, so callers can write into it at once.
        /// </summary>
        public string LocalDataDir
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyoPULSE3");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public UserConfig UserConfig { get; } = new UserConfig();
        public License License { get; } = new License();

        public GraphModel GraphModel { get; } = new GraphModel();
        public CompleteProtocolsModel CompleteModel { get; } = new CompleteProtocolsModel();
        public DevicesInfo DevicesInfoModel { get; } = new DevicesInfo();
        public DeviceChannelViewModel DeviceChannelsViewModel { get; } = new DeviceChannelViewModel();
        public StimulatorChannelInfoViewModel DeviceChannelsInfoViewModel { get; } = new StimulatorChannelInfoViewModel();
        public StimulatorUpdatesModel StimulatorUpdates { get; } = new StimulatorUpdatesModel();
        /// <summary>
        /// Replaced as a whole by each channel info update. It starts as an empty instance, so
        /// AnyStartedChannels and OnChannelClicked have channels to read before the first update
        /// arrives.
        /// </summary>
        public PeriodicUpdateStimulatorInfo PeriodicUpdateStimulatorInfo { get; private set; } = new PeriodicUpdateStimulatorInfo();

        /// <summary>
        /// Written only by SetStimulatorChannelsEvent.
        /// </summary>
        public int NumberOfChannels { get; private set; }
        public bool ShowChannelView { get; set; } = true;
        public bool ZoomVoltageScale { get; set; }

        public bool AnyConnected
        {
            get { return _anyConnected; }
            private set
            {
                // Notifies only on a real change, so repeated updates with the same connection
                // state raise nothing.
                if (_anyConnected != value)
                {
                    _anyConnected = value;
                    OnNotifyPropertyChanged("AnyConnected");
                }
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // As with AnyConnected, repeated Busy updates notify only once.
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnNotifyPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// True while a channel gives single, continuous or train pulses; a paused channel is not in run.
        /// </summary>
        public bool AnyStartedChannels => PeriodicUpdateStimulatorInfo.Channels.Any(c => c.Status >= StimulatorStatus.STATUS_SINGLE && c.Status <= StimulatorStatus.STATUS_TRAIN);

        /// <summary>
        /// The ??= creates the ProtocolChecksum on first access and then returns the same object.
        /// </summary>
        ProtocolChecksum Checksum => _checksum ??= new ProtocolChecksum();

        /// <summary>
        /// Reads the user configuration from the local data folder, writing defaults first when it
        /// is missing, then starts the engine, whose updates are polled every TimerInterval ms.
        /// </summary>
        public void CreateConfig()
        {
            // The file path is set before ReadConfig so the configuration comes from the local
            // data folder. This step runs on every call, even when the engine is already running.
            UserConfig.ConfigFile = Path.Combine(LocalDataDir, "MyoPULSE3.config");
            UserConfig.ReadConfig();
            if (_dse != IntPtr.Zero)
                return;
            // The engine is created, given the current stimulator interface and switched to
            // periodic updates, all before Start.
            _dse = DSEInterface.CreateInterface();
            DSEInterface.AddInterface(_dse, Constants.DSE_DEVICE_CURRENT_STIMULATOR);
            DSEInterface.UsePeriodicUpdates(_dse, true);
            DSEInterface.Start(_dse);
            // The interval comes from the configuration read above, so ReadConfig must run before
            // this line.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(UserConfig.TimerInterval) };
            _timer.Tick += OnTimerTick;
            _timer.Start();
            // On exit the timer stops before the engine is stopped and destroyed. Exit and Tick
            // both run on the UI thread, so no tick can poll the handle once it has been
            // destroyed.
            Application.Current.Exit += (s, e) =>
            {
                _timer.Stop();
                DSEInterface.Stop(_dse);
                DSEInterface.DestroyInterface(_dse);
            };
        }

        /// <summary>
        /// Drains every update queued in the engine within one tick. GetPeriodicUpdates fills data
        /// while an update is pending. The update is deserialized, then PopPeriodicUpdates removes
        /// it from the engine's queue. It is handled under SharedConfigLock, the same lock the
        /// async command helpers take.
        /// </summary>
        void OnTimerTick(object sender, EventArgs e)
        {
            SerializedData data = new SerializedData();
            while (DSEInterface.GetPeriodicUpdates(_dse, ref data))
            {
                // The update is deserialized before PopPeriodicUpdates removes it from the queue.
                var dpu = new DeserializePeriodicUpdates(data);
                DSEInterface.PopPeriodicUpdates(_dse);
                using (new SharedConfigLock())
                {
                    HandleUpdate(dpu);
                }
            }
        }

        /// <summary>
        /// Dispatches on the update's DataType. Whatever the type, including types not listed and
        /// the early break for missing channel info, control reaches StimulatorUpdates.UpdateValues
        /// after the switch.
        /// </summary>
        void HandleUpdate(DeserializePeriodicUpdates dpu)
        {
            switch ((PeriodicUpdateEventTypes)dpu.DataType)
            {
                case PeriodicUpdateEventTypes.DeviceConnected:
                case PeriodicUpdateEventTypes.DeviceDisconnected:
                    // Devices are matched on both id and type. A device seen for the first time is
                    // added, so a disconnect from an unknown device adds it as not connected.
                    var device = DevicesInfoModel.Info.FirstOrDefault(d => d.DeviceId == dpu.DeviceInfo.Id && d.DeviceType == dpu.DeviceInfo.Type);
                    if (device == null)
                    {
                        device = new StimulatorViewModels.DeviceInfo { DeviceType = dpu.DeviceInfo.Type, DeviceId = dpu.DeviceInfo.Id };
                        DevicesInfoModel.Info.Add(device);
                    }
                    device.Connected = dpu.DataType == (byte)PeriodicUpdateEventTypes.DeviceConnected;
                    // Recomputed over all known devices. If one of two connected devices
                    // disconnects, this stays true.
                    AnyConnected = DevicesInfoModel.Info.Any(d => d.Connected);
                    break;
                case PeriodicUpdateEventTypes.Data_Stimulator_Initialized:
                    GraphModel.CompleteProtocol = dpu.CompleteProtocol;
                    CompleteModel.Model = dpu.CompleteProtocol;
                    break;
                case PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info:
                    // Without channel info the current state is kept, but StimulatorUpdates still
                    // gets the update.
                    if (dpu.StimulatorInfo == null)
                        break;
                    // The property is replaced before UpdateDeviceChannels runs, because that
                    // method reads it.
                    PeriodicUpdateStimulatorInfo = dpu.StimulatorInfo;
                    GraphModel.PeriodicUpdateStimulatorInfo = dpu.StimulatorInfo;
                    DeviceChannelsInfoViewModel.Update(dpu.StimulatorInfo);
                    UpdateDeviceChannels();
                    OnNotifyPropertyChanged("PeriodicUpdateStimulatorInfo");
                    // AnyStartedChannels is computed, not stored, so its change is raised here by
                    // hand.
                    OnNotifyPropertyChanged("AnyStartedChannels");
                    break;
                case PeriodicUpdateEventTypes.Data_Stimulator_Session_Data:
                    GraphModel.StimulatorSession = dpu.StimulatorSession;
                    break;
                case PeriodicUpdateEventTypes.Busy:
                case PeriodicUpdateEventTypes.NotBusy:
                    IsBusy = dpu.DataType == (byte)PeriodicUpdateEventTypes.Busy;
                    break;
            }
            StimulatorUpdates.UpdateValues(dpu);
        }

        /// <summary>
        /// Pairs reported channel info with overview channels by index and stops at the shorter
        /// list. Example: with 4 infos and 2 overview channels, only indexes 0 and 1 are updated.
        /// Started covers the SINGLE to TRAIN range of the enum, the same range AnyStartedChannels
        /// uses. Pause is true only for STATUS_PAUSE.
        /// </summary>
        void UpdateDeviceChannels()
        {
            var infos = PeriodicUpdateStimulatorInfo.Channels;
            for (int i = 0; i < Math.Min(infos.Count, DeviceChannelsViewModel.Channels.Count); i++)
            {
                var channel = DeviceChannelsViewModel.Channels[i];
                channel.SetOutputSwitch(infos[i].OutputSwitch);
                channel.Started = infos[i].Status >= StimulatorStatus.STATUS_SINGLE && infos[i].Status <= StimulatorStatus.STATUS_TRAIN;
                channel.Pause = infos[i].Status == StimulatorStatus.STATUS_PAUSE;
            }
        }

        /// <summary>
        /// Sets the number of channels the licence allows and builds the overview's channels,
        /// numbered from 1.
        /// </summary>
        public void SetStimulatorChannelsEvent(int channels)
        {
            NumberOfChannels = channels;
            // Rebuilds the overview from scratch, so calling again with a new count replaces the
            // earlier channel objects.
            DeviceChannelsViewModel.Channels.Clear();
            for (int i = 1; i <= channels; i++)
            {
                // Each new channel takes the protocol file name remembered for its number.
                var channel = new DeviceChannel { Channel = i, Name = $"Channel {i}", Filename = GetChannelFileName(i) };
                channel.ClickedEvent += OnChannelClicked;
                DeviceChannelsViewModel.Channels.Add(channel);
            }
            // Fills the new channels from the last received channel info, without waiting for the
            // next update.
            DeviceChannelsInfoViewModel.Update(PeriodicUpdateStimulatorInfo);
            UpdateDeviceChannels();
            OnNotifyPropertyChanged("NumberOfChannels");
        }

        /// <summary>
        /// The channel number is 1-based, so channel 2 reads index 1. A channel above the reported
        /// count gets UnknownPulse. For "start", the pulse type picks the running status: Single
        /// gives SINGLE, Continous gives CONTINUE, Train gives TRAIN. Any other type keeps NOPULSE,
        /// so start then sends the same status as stop. An unknown clicked string does nothing.
        /// </summary>
        void OnChannelClicked(object sender, string clicked, int channel, string filename)
        {
            StimulatorPulseType pulseType = channel <= PeriodicUpdateStimulatorInfo.Channels.Count
                ? PeriodicUpdateStimulatorInfo.Channels[channel - 1].PulseType : StimulatorPulseType.UnknownPulse;
            switch (clicked)
            {
                case "start":
                    StimulatorStatus status = StimulatorStatus.STATUS_NOPULSE;
                    switch (pulseType)
                    {
                        case StimulatorPulseType.SinglePulse: status = StimulatorStatus.STATUS_SINGLE; break;
                        case StimulatorPulseType.ContinousPulse: status = StimulatorStatus.STATUS_CONTINUE; break;
                        case StimulatorPulseType.TrainPulse: status = StimulatorStatus.STATUS_TRAIN; break;
                    }
                    SetChannelStatus(channel, status, pulseType);
                    break;
                case "pause":
                    SetChannelStatus(channel, StimulatorStatus.STATUS_PAUSE, pulseType);
                    break;
                case "stop":
                    SetChannelStatus(channel, StimulatorStatus.STATUS_NOPULSE, pulseType);
                    break;
                case "settings":
                    ShowSettings?.Invoke(sender, channel, filename);
                    break;
            }
        }

        /// <summary>
        /// Sends {command, data} to the engine and returns its reply; without one, a reply of rc 0.
        /// </summary>
        public CborObject SendCommand(string command, CborObject data)
        {
            // The command and its data are wrapped as one map. A null reply becomes {rc: 0}, so
            // Done reads false instead of failing on null.
            var reply = StimulatorCommand.Send(_dse, new CborObject { ["command"] = command, ["data"] = data });
            return reply ?? new CborObject { ["rc"] = 0 };
        }

        /// <summary>
        /// Success means rc is exactly 1. Any other number counts as failure.
        /// </summary>
        static bool Done(CborObject reply)
        {
            return reply["rc"].Value<int>() == 1;
        }

        /// <summary>
        /// Converts in enumeration order. An empty input gives an empty array. The c =&gt; c style
        /// lambdas rely on implicit conversion of int and bool to CborValue.
        /// </summary>
        static CborArray ToCborArray<T>(IEnumerable<T> values, Func<T, CborValue> convert)
        {
            var array = new CborArray();
            foreach (var v in values)
                array.Add(convert(v));
            return array;
        }

        /// <summary>
        /// Channels are numbered from 1.
        /// </summary>
        public bool SetChannelStatus(int channel, StimulatorStatus status, StimulatorPulseType pulseType)
        {
            // Status and pulse type are sent as their integer enum values.
            return Done(SendCommand("SetChannelStatus", new CborObject { ["channel"] = channel, ["status"] = (int)status, ["pulsetype"] = (int)pulseType }));
        }

        public bool SendSinglePulse(List<int> channels, double voltage, double pulseWidth)
        {
            var data = new CborObject { ["channels"] = ToCborArray(channels, c => c), ["voltage"] = voltage, ["pulsewidth"] = pulseWidth };
            return Done(SendCommand("SinglePulse", data));
        }

        /// <summary>
        /// Runs on a pool thread, so the caller is not blocked while the lock is taken or while it
        /// waits for a timer tick that holds it.
        /// </summary>
        public static Task<bool> SendSinglePulseAsync(List<int> channels, double voltage, double pulseWidth)
        {
            return Task.Run(() =>
            {
                using (var config = new SharedConfigLock())
                {
                    return config.Instance.SendSinglePulse(channels, voltage, pulseWidth);
                }
            });
        }

        /// <summary>
        /// Reads whether each of the given digital inputs (0 to 7) triggers its channels.
        /// </summary>
        public static Task<DigitalValues> GetDigitalInputTriggersAsync(params int[] inputs)
        {
            return Task.Run(() =>
            {
                using (var config = new SharedConfigLock())
                {
                    var reply = config.Instance.SendCommand("GetDigitalInputTriggers", new CborObject { ["inputs"] = ToCborArray(inputs, i => i) });
                    // On failure Enabled is an empty list, not null. The entries of the reply's
                    // enabled array are read in the order the reply gives.
                    var result = new DigitalValues { Ok = Done(reply), Enabled = new List<bool>() };
                    if (result.Ok)
                        result.Enabled.AddRange(((CborArray)reply["enabled"]).Select(v => v.Value<bool>()));
                    return result;
                }
            });
        }

        public static Task<bool> SetDigitalInputTriggersAsync(params bool[] enabled)
        {
            return Task.Run(() =>
            {
                using (var config = new SharedConfigLock())
                {
                    return Done(config.Instance.SendCommand("SetDigitalInputTriggers", new CborObject { ["enabled"] = ToCborArray(enabled, e => e) }));
                }
            });
        }

        /// <summary>
        /// Loads a protocol file into the stimulator.
        /// </summary>
        public bool SendLoadFromFile(string filename)
        {
            // Loads the file into the stimulator without returning the protocol.
            // MainWindow.OpenProtocol uses the opposite flags to read a protocol without touching
            // the stimulator.
            var data = new CborObject { ["filename"] = filename, ["return_protocol"] = false, ["update_stimulator"] = true, ["channel"] = 0 };
            return Done(SendCommand("LoadFromFile", data));
        }

        /// <summary>
        /// Saves the stimulator's protocol into a file.
        /// </summary>
        public bool SendSaveToFile(string filename)
        {
            return Done(SendCommand("SaveToFile", new CborObject { ["filename"] = filename }));
        }

        public bool UploadProtocolToStimulator(int[] channels, CompleteProtocol protocol)
        {
            // The protocol is converted to CBOR by CBORToMessage and sent together with the target
            // channel numbers.
            var data = new CborObject
            {
                ["channels"] = ToCborArray(channels, c => c),
                ["completeprotocol"] = new OBRAZO.Messages.CBORToMessage().CompleteModelToCbor(protocol)
            };
            return Done(SendCommand("UploadProtocol", data));
        }

        /// <summary>
        /// Remembers the file name of the protocol in each channel (numbered from 1).
        /// </summary>
        public void SetFileNameInChannel(int[] channels, string filename)
        {
            // Names are stored at zero-based indexes, so channel 1 goes to index 0. All writes
            // happen inside the using block, before the object from Create is disposed. Only
            // overview channels whose number is in the list get the new file name.
            using (var data = Checksum.Create())
            {
                foreach (int channel in channels)
                    data.SetName(channel - 1, filename);
            }
            foreach (var channel in DeviceChannelsViewModel.Channels.Where(c => channels.Contains(c.Channel)))
                channel.Filename = filename;
        }

        public string GetChannelFileName(int channel)
        {
            // Converts the 1-based channel to the store's zero-based index, as
            // SetFileNameInChannel does.
            return Checksum.GetName(channel - 1);
        }

        /// <summary>
        /// Asks the engine whether a newer program exists and tells the answer; with
        /// showWhenCurrent false only a newer version is told.
        /// </summary>
        public void ProgramUpdateCheck(bool showWhenCurrent = true)
        {
            // Sends the entry assembly's Version as its dotted string form.
            var version = Assembly.GetEntryAssembly().GetName().Version;
            var reply = SendCommand("ProgramUpdateCheck", new CborObject { ["version"] = version.ToString() });
            // The newer-version message needs both rc 1 and update_available true. Otherwise, with
            // showWhenCurrent true, the user sees either the up-to-date message or the failure
            // message. With showWhenCurrent false, a failed check says nothing.
            if (Done(reply) && reply["update_available"].Value<bool>())
                MessageBox.Show($"MyoPULSE {reply["latest_version"].Value<string>()} is available.", "Software update", MessageBoxButton.OK, MessageBoxImage.Information);
            else if (showWhenCurrent)
                MessageBox.Show(Done(reply) ? $"MyoPULSE {version} is the latest version." : "The update check failed.", "Software update", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The engine's licence reply, or null when it has none; License is set from it.
        /// </summary>
        public CborObject GetLicense()
        {
            var reply = SendCommand("GetLicense", new CborObject());
            // A licence is taken only when rc is 1 and "license" holds a map. The as cast gives
            // null for anything else.
            var license = Done(reply) ? reply["license"] as CborObject : null;
            // Without a licence every field is reset to false, empty or 0, so no earlier licence
            // data stays in License.
            License.HasValidLicense = license != null;
            License.CompanyName = license != null ? license["company"].Value<string>() : "";
            License.LicenseString = license != null ? license["license"].Value<string>() : "";
            License.NumberOfChannels = license != null ? license["stimulator_channels"].Value<int>() : 0;
            OnNotifyPropertyChanged("License");
            // Returns the whole reply, not only its inner licence map.
            return license != null ? reply : null;
        }

        public bool ValidateLicense(string license)
        {
            return Done(SendCommand("ValidateLicense", new CborObject { ["license"] = license }));
        }

        /// <summary>
        /// Gives the engine a new licence, then reads the licence back into License.
        /// </summary>
        public bool SetLicense(string license)
        {
            // The result reflects the SetLicense reply. GetLicense is called even when that fails,
            // so License mirrors what the engine now holds.
            bool done = Done(SendCommand("SetLicense", new CborObject { ["license"] = license }));
            GetLicense();
            return done;
        }
    }
}
