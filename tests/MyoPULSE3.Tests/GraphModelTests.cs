/*
 * Checks GraphModel's timing arithmetic on one-channel protocols built by Group and Channel, which
 * ExportTests also uses. Model pairs the protocol with a periodic channel info of the same pulse
 * type in STATUS_TRAIN. SessionModel adds a session of two groups, one from 0 to 100 followed by a
 * 50 pause and one from 150 to 200, for the group and pause lookups. The expected numbers follow
 * from Group's defaults: 10 pulses a train, 3 trains, pauses of 20 and 50, and 2 repeats.
 */
using System.Collections.Generic;
using MyoPULSE3.StimulatorViewModels;
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;
using Xunit;

namespace MyoPULSE3.Tests
{
    public class GraphModelTests
    {
        /// <summary>
        /// Every group gets a voltage of 12.5; ExportTests expects "12.5 V" from it.
        /// </summary>
        internal static PulseGroup2 Group(float high, float low, short pulses = 10, short trains = 3, int trainPause = 20,
            int groupPause = 50, short repeat = 2, PulseShape shape = PulseShape.PositiveMonopolar, int pauseBeforeNext = 0) =>
            new PulseGroup2
            {
                SimpleHighPulseTime = high, SimpleLowPulseTime = low, NumberOfPulsesInTrain = pulses, NumberOfTrains = trains,
                PulseTrainPause = trainPause, PauseBetweenTrainGroups = groupPause, RepeatGroupOfTrains = repeat,
                SimplePulseShape = shape, PauseBeforeStartOfNextGroup = pauseBeforeNext, SimplePulseVoltage = 12.5f
            };

        /// <summary>
        /// PulseGroupCount is copied from the number of groups, so code that adds a group must
        /// raise it as well, as the first test does.
        /// </summary>
        internal static ChannelData2 Channel(byte channel, StimulatorPulseType type, params PulseGroup2[] groups) =>
            new ChannelData2
            {
                Channel = channel, Info = new StimulatorInfo { PulseType = type }, PulseGroup2 = new List<PulseGroup2>(groups),
                PulseGroupCount = (byte)groups.Length
            };

        private static GraphModel Model(StimulatorPulseType type, params PulseGroup2[] groups)
        {
            GraphModel m = new GraphModel { CompleteProtocol = new CompleteProtocol { Channels = 1 } };
            m.CompleteProtocol.Protocols.Add(Channel(0, type, groups));
            m.PeriodicUpdateStimulatorInfo = new PeriodicUpdateStimulatorInfo();
            m.PeriodicUpdateStimulatorInfo.Channels.Add(new StimulatorInfo { PulseType = type, Status = StimulatorStatus.STATUS_TRAIN });
            return m;
        }

        [Fact]
        public void TotalRunningTimesFollowTheCommentExampleAndSkipPauseAfterLastGroup()
        {
            GraphModel m = Model(StimulatorPulseType.TrainPulse, Group(1, 9, pauseBeforeNext: 30));
            // 820 counts every pulse as 1 + 9 = 10, so a train is 100. Three trains, each followed
            // by a 20 pause, take 360, and two repeats, each followed by a 50 pause, take 820. The
            // 30 pause after the only group is left out.
            Assert.Equal(820f, m.CalculateTotalRunningTime(0));
            // 676 leaves out the pauses that end each level: a train is 10 highs and 9 lows, or
            // 91. Three trains with two pauses of 20 give 313, and two repeats with one 50 pause
            // give 676.
            Assert.Equal(676d, m.AlternativeCalculateTotalRunningTime(0));

            m.CompleteProtocol.Protocols[0].PulseGroup2.Add(Group(1, 9, pauseBeforeNext: 30));
            m.CompleteProtocol.Protocols[0].PulseGroupCount = 2;
            // With two groups, the 30 pause is counted once, between them, and not after the last
            // group.
            Assert.Equal(820f * 2 + 30, m.CalculateTotalRunningTime(0));
            Assert.Equal(676d * 2 + 30, m.AlternativeCalculateTotalRunningTime(0));
        }

        private static GraphModel SessionModel(StimulatorStatus status, ulong running)
        {
            GraphModel m = Model(StimulatorPulseType.TrainPulse);
            m.PeriodicUpdateStimulatorInfo.Channels[0].Status = status;
            // running becomes channel 0's timer. The group data give the two spans, and 7 and 5
            // are the values handed back once the time is past the last group.
            m.StimulatorSession = new StimulatorSession
            {
                TimerValues = new List<ulong> { running },
                TimerGroupData = new TimerGroupData { TimerGroupValues = new List<ulong> { 7 }, CurrentGroupValues = new List<ulong> { 5 } },
                PulseGroups = new List<PulseGroupDataList>
                {
                    new PulseGroupDataList
                    {
                        GroupData = new List<PulseGroupData>
                        {
                            new PulseGroupData { StartTime = 0, GroupTime = 100, PauseBeforeStartOfNextGroup = 50 },
                            new PulseGroupData { StartTime = 150, GroupTime = 50 }
                        }
                    }
                }
            };
            return m;
        }

        /// <summary>
        /// At 120, in the pause after the first group, the result is false with the next group's
        /// start 150, group 1 and a previous time of 0. At 160, inside the second group, it is true
        /// with the same values. At 300, past both groups, it is false with 7 and 5 from the group
        /// data and 150. Under STATUS_NOPULSE nothing is written.
        /// </summary>
        [Theory]
        [InlineData(StimulatorStatus.STATUS_TRAIN, 120UL, false, 150UL, 1UL, 0UL)]
        [InlineData(StimulatorStatus.STATUS_TRAIN, 160UL, true, 150UL, 1UL, 0UL)]
        [InlineData(StimulatorStatus.STATUS_TRAIN, 300UL, false, 7UL, 5UL, 150UL)]
        [InlineData(StimulatorStatus.STATUS_NOPULSE, 160UL, false, 99UL, 99UL, 99UL)]
        public void GetCurrentGroupAndTimerScansTheSessionGroups(StimulatorStatus status, ulong running, bool expected,
            ulong timer, ulong group, ulong prev)
        {
            // 99 marks a value the call left alone; the STATUS_NOPULSE row expects all three still
            // at 99.
            ulong currentTimer = 99, currentGroup = 99, prevTimer = 99;
            bool result = SessionModel(status, running).GetCurrentGroupAndTimer(0, ref currentTimer, ref currentGroup, ref prevTimer);
            Assert.Equal((expected, timer, group, prev), (result, currentTimer, currentGroup, prevTimer));
        }

        /// <summary>
        /// 120 lies in the pause from 100 to 150 and gives that pause's end. 90 lies inside the
        /// first group and 175 inside the second, which has no pause after it, so both give 0.
        /// </summary>
        [Theory]
        [InlineData(120UL, 150UL)]
        [InlineData(90UL, 0UL)]
        [InlineData(175UL, 0UL)]
        public void IsCurrentTimePauseBetweenGroupsGivesTheEndOfThePause(ulong time, ulong expected)
        {
            Assert.Equal(expected, SessionModel(StimulatorStatus.STATUS_TRAIN, 0).IsCurrentTimePauseBetweenGroups(0, time));
        }

        [Fact]
        public void CalculatePulseTimeFollowsPulseTypeAndShape()
        {
            GraphModel train = Model(StimulatorPulseType.TrainPulse, Group(2, 8), Group(3, 7, shape: PulseShape.Bipolar));
            Assert.Equal(30f, train.CalculatePulseTime(0));
            Assert.Equal(0f, train.CalculatePulseTime(1));
            // A single pulse with a high time of 12.7 is expected as 12, with the fraction
            // dropped.
            Assert.Equal(12f, Model(StimulatorPulseType.SinglePulse, Group(12.7f, 8)).CalculatePulseTime(0));
            Assert.Equal(0f, Model(StimulatorPulseType.UnknownPulse, Group(2, 8)).CalculatePulseTime(0));
        }
    }
}
