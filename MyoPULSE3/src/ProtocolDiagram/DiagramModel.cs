/*
 * View models around the OBRAZO protocol data used by the protocol diagram. DiagramModel stores
 * the result of Clone() on the CompleteProtocol it is given, along with the selected channel, and
 * hands that channel's ChannelData2 to its ChannelDataModel. ChannelDataModel derives each pulse
 * group's running time and the total, and keeps one ChannelDataGroupModel wrapper per PulseGroup2
 * for binding. Moves, deletions and additions change the group list and set a dirty flag, and the
 * next recalculation rebuilds the wrappers. DiagramModelTest builds a protocol from a
 * DefaultProtocol.json file or, failing that, a minimal one-group protocol.
 */
using OBRAZO;
using OBRAZO.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;

namespace ProtocolDiagram
{
    public class ChannelDataGroupModel : NotifyPropertyChanged
    {
        private PulseGroup2 group;

        public PulseGroup2 Group
        {
            get { return group; }
            set
            {
                group = value;
                this.OnNotifyPropertyChanged("Group");
            }
        }

        /// <summary>
        /// Lets a caller raise a change for Group after editing the wrapped group in place, since
        /// the setter raises it only on assignment.
        /// </summary>
        public void Notify(string name = "Group")
        {
            this.OnNotifyPropertyChanged(name);
        }
    }
    public class ChannelDataModel : OBRAZO.NotifyPropertyChanged
    {
        private List<ulong> runningtime;
        private ulong totalrunningtime;
        private ChannelData2 channeldata;
        /// <summary>
        /// Set by group edits; it forces the next UpdateInternalValues to rebuild the wrapper list
        /// even when the group count is unchanged, as after a swap.
        /// </summary>
        private bool dirty;
        private List<ChannelDataGroupModel> channeldatagroups = new List<ChannelDataGroupModel>();

        public ChannelDataModel()
        {
            // Because the model listens to its own notifications, raising "ChannelDataModel"
            // through the ChannelData setter or Notify() recalculates the derived values.
            this.PropertyChanged += ChannelDataModel_PropertyChanged;
        }

        private void ChannelDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelDataModel")
            {
                UpdateInternalValues();
            }
        }

        public ChannelData2 ChannelData
        {
            get { return this.channeldata; }
            set
            {
                this.channeldata = value;
                this.OnNotifyPropertyChanged("ChannelDataModel");
            }
        }

        public int Channel
        {
            get { return channeldata.Channel; }
        }

        public List<ulong> RunningTime
        {
            get { return this.runningtime; }
        }

        public ulong TotalRunningTime
        {
            get { return this.totalrunningtime; }
        }

        public void UpdateValues()
        {
            UpdateInternalValues();
        }

        private void UpdateInternalValues()
        {
            // Needs ChannelData to be set; the total is the plain sum of the per-group times.
            this.runningtime = CalculateGroupRunningTimes();
            this.totalrunningtime = 0;
            foreach (ulong x in runningtime)
                this.totalrunningtime += x;

            // bei count-Unterschied oder geänderten Gruppen die Modell-Liste neu erzeugen
            if (channeldata.PulseGroup2.Count != channeldatagroups.Count || dirty)
            {
                // Fresh wrapper objects replace the old ones, so bound views get new instances.
                channeldatagroups.Clear();

                foreach (var pulsegroup in channeldata.PulseGroup2)
                {
                    channeldatagroups.Add(new ChannelDataGroupModel { Group = pulsegroup });
                }

                this.SetDirty(false);
            }

            // These notifications are raised on every call, whether or not the wrappers were
            // rebuilt.
            this.OnNotifyPropertyChanged("ChannelDataGroups");
            this.OnNotifyPropertyChanged("RunningTime");
            this.OnNotifyPropertyChanged("TotalRunningTime");
        }

        /// <summary>
        /// Swaps group with its left neighbour: [A,B,C] with C becomes [A,C,B] and returns [B,C]. A
        /// group at index 0 or not in the list is never matched and yields an empty list. The dirty
        /// flag is set either way, and the derived values are not recalculated here.
        /// </summary>
        public List<PulseGroup2> MoveGroupLeft(PulseGroup2 group)
        {
            List<PulseGroup2> moved = new List<PulseGroup2>();
            for (int i = 0; i < channeldata.PulseGroup2.Count - 1; i++)
            {
                // Hat Index i+1 den Wert group -> tauschen mit Index i, ansonsten Tausch verweigern
                PulseGroup2 pulsegroup = channeldata.PulseGroup2[i + 1];
                if (pulsegroup == group)
                {
                    PulseGroup2 temp = channeldata.PulseGroup2[i];
                    channeldata.PulseGroup2[i] = pulsegroup;
                    channeldata.PulseGroup2[i + 1] = temp;
                    moved.Add(channeldata.PulseGroup2[i + 1]);
                    moved.Add(channeldata.PulseGroup2[i]);
                    break;
                }
            }
            SetDirty(true);
            return moved;
        }

        /// <summary>
        /// Swaps group with its right neighbour: [A,B,C] with A becomes [B,A,C] and returns [B,A].
        /// The loop stops before the last index, so the last group or a missing one returns an
        /// empty list. As in MoveGroupLeft, only the dirty flag is set.
        /// </summary>
        public List<PulseGroup2> MoveGroupRight(PulseGroup2 group)
        {
            List<PulseGroup2> moved = new List<PulseGroup2>();
            for (int i = 0; i < channeldata.PulseGroup2.Count - 1; i++)
            {
                PulseGroup2 pulsegroup = channeldata.PulseGroup2[i];
                if (pulsegroup == group)
                {
                    PulseGroup2 temp = channeldata.PulseGroup2[i + 1];
                    channeldata.PulseGroup2[i] = temp;
                    channeldata.PulseGroup2[i + 1] = pulsegroup;
                    moved.Add(channeldata.PulseGroup2[i]);
                    moved.Add(channeldata.PulseGroup2[i + 1]);
                    break;
                }
            }
            SetDirty(true);
            return moved;
        }

        public void DeleteGroup(PulseGroup2 group)
        {
            // PulseGroupCount is decremented only when Remove found the group; recalculation is
            // left to the caller.
            if (channeldata.PulseGroup2.Remove(group))
                channeldata.PulseGroupCount--;
            SetDirty(true);
        }

        /// <summary>
        /// With null, an empty default group is appended, and the wrappers are rebuilt because the
        /// count changed.
        /// </summary>
        public void AddGroup(PulseGroup2 group)
        {
            // Es wird keine Gruppe übergeben
            if (group == null)
            {
                this.channeldata.PulseGroup2.Add(new PulseGroup2());
                this.channeldata.PulseGroupCount++;
                UpdateInternalValues();
                return;
            }

            // At MAX_MYOPULSE_PROTOCOL_GROUPS groups or more, nothing is added and nothing is
            // raised.
            if (this.channeldata.PulseGroup2.Count < Constants.MAX_MYOPULSE_PROTOCOL_GROUPS)
            {
                // Only the properties listed here are copied from group.
                var newgroup = new PulseGroup2
                {
                    // Werte aus Gruppe übernehmen
                    DigitalOutputSelect = group.DigitalOutputSelect,
                    TimerDelayDigitalOutput = group.TimerDelayDigitalOutput,
                    PulsesIncrementDecrementTrainOrGroup = group.PulsesIncrementDecrementTrainOrGroup,
                    IncrementDecrementNumberOfPulsesInTrain = group.IncrementDecrementNumberOfPulsesInTrain,
                    IncrementDecrementBetweenTrainOrGroup = group.IncrementDecrementBetweenTrainOrGroup,
                    IncrementDecrementPauseBetweenTrains = group.IncrementDecrementPauseBetweenTrains,
                    PulseTrainPause = group.PulseTrainPause,
                    PauseBetweenTrainGroups = group.PauseBetweenTrainGroups,
                    RepeatGroupOfTrains = group.RepeatGroupOfTrains,
                    PauseBeforeStartOfNextGroup = group.PauseBeforeStartOfNextGroup,
                    NumberOfTrains = group.NumberOfTrains,
                    NumberOfPulsesInTrain = group.NumberOfPulsesInTrain,
                    IncrementDecrementPauseBetweenGroups = group.IncrementDecrementPauseBetweenGroups,
                    SimplePulseShape = group.SimplePulseShape,
                    SimpleLowPulseTime = group.SimpleLowPulseTime,
                    SimpleHighPulseTime = group.SimpleHighPulseTime,
                    SimplePulseVoltage = group.SimplePulseVoltage,
                    TimerDelayDigitalInput = group.TimerDelayDigitalInput,
                    DigitalInputSelect = group.DigitalInputSelect
                };
                // PulseGroup2 in der Liste finden und die neue Gruppe dahinter einfügen,
                // sonst am Ende anhängen:
                bool inserted = false;
                // The copy goes right after the source group, found with ==; if the source is not
                // in this channel's list, the copy is appended.
                for (int i = 0; i < this.channeldata.PulseGroup2.Count; i++)
                { 
                    if (this.channeldata.PulseGroup2[i] == group)
                    { 
                        this.channeldata.PulseGroup2.Insert(i + 1, newgroup);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                    this.channeldata.PulseGroup2.Add(newgroup);

                this.channeldata.PulseGroupCount++;
                this.SetDirty();
                UpdateInternalValues();
                Notify("AddedPulseGroup");
                // Raising "ChannelDataModel" triggers the model's own change handler, so the
                // values are calculated again after the call above.
                Notify("ChannelDataModel");
            }
        }

        /// <summary>
        /// Per group, one train lasts (high + low) × pulses, minus the trailing low time when there
        /// is more than one pulse. Trains are joined by NumberOfTrains − 1 PulseTrainPause gaps and
        /// repetitions by RepeatGroupOfTrains − 1 PauseBetweenTrainGroups gaps, and every group but
        /// the last adds PauseBeforeStartOfNextGroup. Fallback group below: (20+60)×6−60=420,
        /// ×3=1260, +3×500−500=2260, +2000=4260, ×5=21300, −2000=19300; as the only group, it adds
        /// no 8000.
        /// </summary>
        private List<ulong> CalculateGroupRunningTimes()
        {
            List<OBRAZO.DataModels.PulseGroup2> groups = this.ChannelData.PulseGroup2;
            List<ulong> groupTimes = new List<ulong>(groups.Count);
            for (int i = 0; i < groups.Count; i++)
                groupTimes.Add(0);


            int icount = groups.Count;
            for (int i = 0; i < icount; i++)
            {
                PulseGroup2 group = groups[i];

                groupTimes[i] = 0;
                float groupTime = (group.SimpleHighPulseTime + group.SimpleLowPulseTime) * group.NumberOfPulsesInTrain;
                if (group.NumberOfPulsesInTrain > 1)
                    groupTime -= group.SimpleLowPulseTime;
                groupTime *= group.NumberOfTrains;
                groupTime += (group.PulseTrainPause * group.NumberOfTrains);
                groupTime -= group.PulseTrainPause;
                groupTime += group.PauseBetweenTrainGroups;
                groupTime *= group.RepeatGroupOfTrains;
                groupTime -= group.PauseBetweenTrainGroups;
                // The cast truncates the float result toward zero.
                groupTimes[i] += (ulong)groupTime;

                if (i < icount - 1)
                    groupTimes[i] += (ulong)group.PauseBeforeStartOfNextGroup;
            }
            return groupTimes;
        }

        public List<ChannelDataGroupModel> ChannelDataGroups
        {
            get { return this.channeldatagroups; }
        }

        /// <summary>
        /// The default name triggers the recalculation handler.
        /// </summary>
        public void Notify(string name = "ChannelDataModel")
        {
            this.OnNotifyPropertyChanged(name);
        }

        private void SetDirty(bool dirty = true)
        { 
            this.dirty = dirty;
        }
    }

    public class DiagramModel : OBRAZO.NotifyPropertyChanged
    {
        /// <summary>
        /// Zero-based channel index; it is 0 when allChannels is set.
        /// </summary>
        private int channel;
        private bool allChannels;

        private CompleteProtocol completeprotocol;
        public CompleteProtocol Protocol
        {
            get
            {
                return completeprotocol;
            }
            set
            {
                // Stores the result of value.Clone() as the protocol.
                this.completeprotocol = value.Clone() as CompleteProtocol ;
                // Picks the protocol at the selected channel index when Protocols has that many
                // entries, and otherwise the first: index 2 with a single protocol selects index
                // 0. Channel must be set before Protocol, because changing Channel later does not
                // reselect.
                channeldatamodel.ChannelData = completeprotocol.Protocols[(completeprotocol.Protocols.Count >= this.channel + 1) ? this.channel : 0];
                this.channeldatamodel.Notify("ChannelDataModel");
                OnNotifyPropertyChanged("Protocol");
            }
        }

        private ChannelDataModel channeldatamodel = new ChannelDataModel();
        public ChannelDataModel ChannelDataModel
        {
            get { return this.channeldatamodel; }
        }

        /// <summary>
        /// External numbering: 0 means all channels, and 1 to N selects index N−1. Setting 3 gives
        /// index 2 and reads back 3; setting 0 gives index 0 with allChannels and reads back 0.
        /// </summary>
        public int Channel
        {
            get {
                if (!allChannels)
                    return channel + 1;
                else
                    return channel;
            }
            set
            {
                if (value==0)
                {
                    channel = 0;
                    allChannels = true;
                }
                else
                {
                    allChannels = false;
                    channel = value - 1;
                }
                // Accepts external values from 0 to STIMULATOR_CHANNELS; anything else throws.
                if (channel<0 || channel>=Constants.STIMULATOR_CHANNELS)
                    throw new ArgumentOutOfRangeException("Channel");
                OnNotifyPropertyChanged("Channel");
                OnNotifyPropertyChanged("IndexChannel");
            }
        }

        // Interne Channel
        public int IndexChannel
        { get { return this.channel; } }

    }

    public static class DiagramModelTest
    {
        /// <summary>
        /// DefaultProtocol.json is looked up only for e4PulsesType4: first in AppDir and, only when
        /// that file does not exist, in LocalDataDir. A read or parse error is swallowed and leads
        /// to the fallback. The channel argument is used only by the fallback.
        /// </summary>
        public static CompleteProtocol CreateCompleteProtocol(int channel, StimulatorPulseType type)
        {
            // NEU: Protocol laden, falls vorhanden:
            CompleteProtocol completeprotocol = null;


            // The shared configuration is held only for the path lookup and file read, and is
            // released before the fallback is built.
            using (MyoPULSE3.SharedConfigLock config = new MyoPULSE3.SharedConfigLock())
            {
                if (type == StimulatorPulseType.e4PulsesType4)
                {
                    // Default-Protokol ?
                    string defPath = System.IO.Path.Combine(config.Instance.AppDir, "DefaultProtocol.json");
                    try
                    {
                        if (System.IO.File.Exists(defPath))
                        {
                            completeprotocol = System.Text.Json.JsonSerializer.Deserialize<CompleteProtocol>(System.IO.File.ReadAllText(defPath));
                        }
                        else
                        {
                            defPath = System.IO.Path.Combine(config.Instance.LocalDataDir, "DefaultProtocol.json");
                            if (System.IO.File.Exists(defPath))
                                completeprotocol = System.Text.Json.JsonSerializer.Deserialize<CompleteProtocol>(System.IO.File.ReadAllText(defPath));
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            // The fallback is one enabled channel with one bipolar group, whose running time works
            // out to 19300 (see CalculateGroupRunningTimes).
            if (completeprotocol == null)
            {
                // Es wurde kein passendes DefaultProtocol erzeugt, -> ein minimales reicht:
                completeprotocol = new CompleteProtocol()
                {
                    Channels = 1,
                    Protocols = new List<ChannelData2>()
                };

                ChannelData2 channeldata = new ChannelData2()
                {
                    Channel = (byte)channel,
                    Enabled = true,
                    PulseGroup2 = new List<PulseGroup2>(),
                    PulseGroupCount = 1,
                    Info = new StimulatorInfo
                    {
                        PulseType = type,
                        Status = StimulatorStatus.STATUS_NOPULSE
                    },
                    Train = new PulseTrain(),
                };

                completeprotocol.Protocols.Add(channeldata);

                PulseGroup2 group0 = new PulseGroup2
                {
                    DigitalOutputSelect = 0,
                    TimerDelayDigitalOutput = 0,
                    PulsesIncrementDecrementTrainOrGroup = 0,
                    IncrementDecrementNumberOfPulsesInTrain = 0,
                    IncrementDecrementBetweenTrainOrGroup = 0,
                    IncrementDecrementPauseBetweenTrains = 0,
                    PulseTrainPause = 500,
                    PauseBetweenTrainGroups = 2000,
                    RepeatGroupOfTrains = 5,
                    PauseBeforeStartOfNextGroup = 8000,
                    NumberOfTrains = 3,
                    NumberOfPulsesInTrain = 6,
                    IncrementDecrementPauseBetweenGroups = 0,
                    SimplePulseShape = PulseShape.Bipolar,
                    SimpleLowPulseTime = 60,
                    SimpleHighPulseTime = 20,
                    SimplePulseVoltage = 10,
                    TimerDelayDigitalInput = 0,
                    DigitalInputSelect = 0
                };
                channeldata.PulseGroup2.Add(group0);
            }
            return completeprotocol;
        }
    }
}
