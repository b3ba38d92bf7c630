/*
 * Query layer over three inputs that are assigned from outside: the loaded protocol, the latest
 * device status poll and the running session. Callers ask it, per zero-based channel index, for
 * counts, groups, trains and timing. Protocol totals are computed from the PulseGroup2 parameters,
 * while the live position comes from the session's timer and group arrays. Most methods index
 * these collections directly, so the matching input must be set and the indices must be in range.
 * Only a few methods guard and return 0, null or an empty object instead. Notify re-raises the
 * session change when the session was changed in place.
 */
using OBRAZO;
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;
using System;
using System.Linq;
using Telerik.Windows.Controls;

namespace MyoPULSE3.StimulatorViewModels
{
    public class GraphModel : ViewModelBase
    {
        private CompleteProtocol _completeProtocol;

        public CompleteProtocol CompleteProtocol
        {
            get
            {
                return _completeProtocol;
            }
            set
            {
                _completeProtocol = value;
                this.OnPropertyChanged("CompleteProtocol");
            }
        }

        private OBRAZO.DataModels.PeriodicUpdateStimulatorInfo periodicupdatestimulatorinfo = null;
        public OBRAZO.DataModels.PeriodicUpdateStimulatorInfo PeriodicUpdateStimulatorInfo
        {
            get
            {
                return periodicupdatestimulatorinfo;
            }
            set
            {
                periodicupdatestimulatorinfo = value;
                this.OnPropertyChanged("PeriodicUpdateStimulatorInfo");
            }
        }

        private OBRAZO.DataModels.Session.StimulatorSession stimulatorsession = null;
        public OBRAZO.DataModels.Session.StimulatorSession StimulatorSession
        {
            get
            {
                return stimulatorsession;
            }
            set
            {
                stimulatorsession = value;
                this.OnPropertyChanged("StimulatorSession");
            }
        }

        /// <summary>
        /// This lets bindings refresh after the existing session object was mutated, without
        /// assigning a new one.
        /// </summary>
        public void Notify()
        {
            this.OnPropertyChanged("StimulatorSession");
        }

        /// <summary>
        /// Returns 0 until the first status poll has been assigned; CalculatePulseTime relies on
        /// this as its bound.
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                if (PeriodicUpdateStimulatorInfo == null)
                    return 0;
                else
                    return this.PeriodicUpdateStimulatorInfo.Channels.Count;
            }
        }

        public OBRAZO.DataModels.StimulatorInfo GetStimulatorChannelInfo(int channel)
        {
            return this.PeriodicUpdateStimulatorInfo.Channels[channel];
        }

        /// <summary>
        /// Returns null when there is no session or the list is still empty; otherwise the channel
        /// index must be in range.
        /// </summary>
        public OBRAZO.DataModels.Session.PulseGroupData? GetCurrentRunningGroup(int channel)
        {
            if (this.StimulatorSession != null && this.StimulatorSession.CurrentGroupWhenRunning.Count > 0)
                return this.StimulatorSession.CurrentGroupWhenRunning[channel];
            else
                return null;
        }

        /// <summary>
        /// Returns 0 when there is no session or no timer data yet; otherwise it converts the
        /// session's raw counter to double without scaling.
        /// </summary>
        public double CalculateRunningTime(int channel)
        {
            ulong time = 0;
            if (this.StimulatorSession != null && this.StimulatorSession.TrainRunningTime.Count > 0)
            {
                time = this.StimulatorSession.TrainRunningTime[channel];
            }
            return time;
        }

        /// <summary>
        /// If the protocol or the channel entry is null, the expression yields a null int?, and the
        /// cast to int then throws InvalidOperationException instead of returning 0.
        /// </summary>
        public int GetGroupCount(int channel)
        {
            return (int)(_completeProtocol?.Protocols[channel]?.PulseGroupCount!);
        }

        /// <summary>
        /// The channel status is read before the channel bound is checked, so the index must
        /// already be valid for Channels. The refs first get the device's own timer and group
        /// values. The group scan then overrides them: a group that contains the running time gives
        /// its start and index and returns true; the first group still in the future gives its
        /// start and index and returns false; each passed group leaves its start in prevTimer.
        /// Example: groups at 0 (length 100) and 150 (length 50), running 120: prevTimer 0,
        /// currentTimer 150, group 1, false. At running 160 the result is group 1 and true.
        /// </summary>
        public bool GetCurrentGroupAndTimer(int channel, ref ulong currentTimer, ref ulong currentGroup, ref ulong prevTimer)
        {
            bool isRunning = false;
            if (PeriodicUpdateStimulatorInfo.Channels[channel].Status != (OBRAZO.DataModels.StimulatorStatus.STATUS_NOPULSE) && channel < Constants.STIMULATOR_CHANNELS)
            {
                currentTimer = StimulatorSession.TimerGroupData.TimerGroupValues[channel];
                currentGroup = StimulatorSession.TimerGroupData.CurrentGroupValues[channel];
                UInt64 runningTime = StimulatorSession.TimerValues[channel];
                int groups = StimulatorSession.PulseGroups[channel].GroupData.Count;

                for (int ix = 0; ix < groups; ix++)
                {
                    PulseGroupData d = StimulatorSession.PulseGroups[channel].GroupData[ix];
                    if (d.StartTime <= runningTime && (d.StartTime + d.GroupTime) > runningTime)
                    {
                        currentTimer = d.StartTime;
                        currentGroup = (UInt64)ix;
                        isRunning = true;
                        break;
                    }
                    else if (d.StartTime > runningTime)
                    {
                        currentTimer = d.StartTime;
                        currentGroup = (UInt64)ix;
                        break;
                    }
                    else
                    {
                        prevTimer = d.StartTime;
                    }
                }
            }
            return isRunning;
        }

        /// <summary>
        /// Returns the end of the inter-group pause that contains the time, or 0 when the time is
        /// inside a group, before the first group or past the last pause. Example: a group starting
        /// at 0 with length 100 and pause 50 gives 150 for time 120 and 0 for time 90.
        /// </summary>
        public UInt64 IsCurrentTimePauseBetweenGroups(int channel, UInt64 time)
        {
            UInt64 result = 0;
            foreach (PulseGroupData d in this.StimulatorSession.PulseGroups[channel].GroupData)
            {
                if (time >= d.StartTime)
                {
                    UInt64 groupend = d.StartTime + d.GroupTime;

                    if (time < groupend)
                    {
                        break;
                    }

                    UInt64 end = groupend + d.PauseBeforeStartOfNextGroup;

                    if (time < end)
                    {
                        result = end;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An index past the end gives a new empty group instead of throwing. A negative index
        /// still reaches the indexer and throws.
        /// </summary>
        public OBRAZO.DataModels.Session.PulseGroupData GetPulseGroup(int channel, int group)
        {
            if (group >= this.StimulatorSession.PulseGroups[channel].GroupData.Count)
            {
                return new OBRAZO.DataModels.Session.PulseGroupData();
            }
            return this.StimulatorSession.PulseGroups[channel].GroupData[group];
        }

        /// <summary>
        /// A group past the end counts as 0 trains.
        /// </summary>
        public int GetTrainCount(int channel, int group)
        {
            if (group >= this.StimulatorSession.PulseGroups[channel].GroupData.Count)
            {
                return 0;
            }
            return this.StimulatorSession.PulseGroups[channel].GroupData[group].PulseTrainData.Count;
        }

        /// <summary>
        /// Either index past its end gives an empty train object.
        /// </summary>
        public OBRAZO.DataModels.Session.PulseTrainData GetPulseTrain(int channel, int group, int train)
        {
            if (group >= this.StimulatorSession.PulseGroups[channel].GroupData.Count ||
                train >= this.StimulatorSession.PulseGroups[channel].GroupData[group].PulseTrainData.Count)
            {
                return new OBRAZO.DataModels.Session.PulseTrainData();
            }
            return this.StimulatorSession.PulseGroups[channel].GroupData[group].PulseTrainData[train];
        }

        /// <summary>
        /// With the default -1, the device's current group is clamped to the last protocol group;
        /// for example, with 3 groups and a device report of 5, group 2 is used. An explicit group
        /// is not clamped, and a protocol with no groups makes the clamped index -1.
        /// </summary>
        public OBRAZO.DataModels.PulseGroup2 GetCurrentGroup(int channel, int group = -1)
        {
            if (group == -1)
            {
                group = (int)(this.StimulatorSession.TimerGroupData.CurrentGroupValues[channel]);
                group = Math.Min(this.CompleteProtocol.Protocols[channel].PulseGroup2.Count - 1, group);
            }
            return this.CompleteProtocol.Protocols[channel].PulseGroup2[group];
        }

        /// <summary>
        /// Per group, the total is pulse periods times pulses times trains, plus one train pause
        /// per train, plus the between-groups pause, all multiplied by the repeat count; pauses
        /// before the next group are added except after the last group. Example: high 1, low 9, 10
        /// pulses, 3 trains, train pause 20, group pause 50, repeat 2 gives (300 + 60 + 50) × 2 =
        /// 820.
        /// </summary>
        public float CalculateTotalRunningTime(int channel)
        {
            float total = 0;
            ChannelData2 chData = this.CompleteProtocol.Protocols[channel];
            int groups = chData.PulseGroupCount;
            for (int ix = 0; ix < groups; ix++)
            {
                PulseGroup2 g = chData.PulseGroup2[ix];
                float time = ((g.SimpleHighPulseTime + g.SimpleLowPulseTime) * g.NumberOfPulsesInTrain) * g.NumberOfTrains;
                time += g.PulseTrainPause * g.NumberOfTrains;
                time += g.PauseBetweenTrainGroups;
                time *= g.RepeatGroupOfTrains;
                total += time;

                if (ix < groups - 1)
                    total += g.PauseBeforeStartOfNextGroup;
            }
            return total;
        }

        /// <summary>
        /// Unlike the method above, this drops the trailing low time of each train, the trailing
        /// train pause and the trailing between-groups pause. With the same example, (100 − 9 + 20)
        /// × 3 = 333, minus 20 is 313, plus 50 is 363, times 2 is 726, minus 50 gives 676.
        /// </summary>
        public double AlternativeCalculateTotalRunningTime(int channel)
        {
            double total = 0;
            ChannelData2 chData = this.CompleteProtocol.Protocols[channel];
            int groups = chData.PulseGroupCount;
            for (int ix = 0; ix < groups; ix++)
            {
                PulseGroup2 g = chData.PulseGroup2[ix];

                double time = (double)((g.SimpleHighPulseTime + g.SimpleLowPulseTime) * g.NumberOfPulsesInTrain - g.SimpleLowPulseTime + g.PulseTrainPause) * g.NumberOfTrains;
                time -= g.PulseTrainPause;
                time += g.PauseBetweenTrainGroups;
                time *= g.RepeatGroupOfTrains;
                time -= g.PauseBetweenTrainGroups;
                total += time;

                if (ix + 1 < groups)
                    total += g.PauseBeforeStartOfNextGroup;
            }
            return total;
        }

        /// <summary>
        /// An out-of-range channel or an unlisted pulse type (such as unknown) gives 0. A single
        /// pulse uses the first group's high time. Continuing and train types sum high plus low
        /// over all groups, doubling it for first-negative shapes. Example: 2+8 and a
        /// first-negative 3+7 give 10 + 20 = 30. The result is floored, so 12.7 becomes 12.
        /// </summary>
        public float CalculatePulseTime(int channel)
        {
            float time = 0;
            if (channel >= 0 && channel < NumberOfChannels)
            {
                switch (this.PeriodicUpdateStimulatorInfo.Channels[channel].PulseType)
                {
                    case StimulatorPulseType.SinglePulse:
                        time = this.CompleteProtocol.Protocols[channel].PulseGroup2[0].SimpleHighPulseTime;
                        break;
                    case StimulatorPulseType.ContinousPulse:
                    case StimulatorPulseType.TrainPulse:
                        for (int ix = 0; ix < this.CompleteProtocol.Protocols[channel].PulseGroupCount; ix++)
                        {
                            PulseGroup2 g = this.CompleteProtocol.Protocols[channel].PulseGroup2[ix];
                            float t = g.SimpleHighPulseTime + g.SimpleLowPulseTime;
                            if (g.SimplePulseShape == PulseShape.Bipolar)
                                t *= 2;
                            time += t;
                        }
                        break;
                }
            }
            return (float)Math.Floor(time);
        }

        public GraphModel()
        {

        }
    }
}
