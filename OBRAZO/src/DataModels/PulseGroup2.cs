/*
 * Models a stimulator protocol. PulseGroup2 holds one group's pulse, train, pause and digital line
 * settings. ChannelData2 holds one channel's settings, status, train and ordered list of groups,
 * with an index marking the current group. CompleteProtocol holds every channel's data, returns
 * the current group of a channel, and makes deep copies. PeriodicUpdateEvent is the decoded form
 * of one engine update; its event type decides which of its payloads DeserializePeriodicUpdates
 * reads.
 */
using System;
using System.Collections.Generic;

namespace OBRAZO.DataModels
{
    public class PulseGroup2
    {
        /// <summary>
        /// The Simple-prefixed values describe the pulse itself; no shown code checks their ranges.
        /// </summary>
        public float SimplePulseVoltage { get; set; }
        public float SimpleHighPulseTime { get; set; }
        public float SimpleLowPulseTime { get; set; }
        public PulseShape SimplePulseShape { get; set; }
        // Common to all Types
        public int IncrementDecrementPauseBetweenGroups { get; set; }
        // Simple Train item
        public Int16 NumberOfPulsesInTrain { get; set; }
        // Group Train Item
        public Int16 NumberOfTrains { get; set; }
        /// <summary>
        /// Several settings from here down share names with PulseTrain, but they are separate
        /// values; a channel's Train and each of its groups are copied independently.
        /// </summary>
        public int PauseBeforeStartOfNextGroup { get; set; }
        public Int16 RepeatGroupOfTrains { get; set; }
        public int PauseBetweenTrainGroups { get; set; }
        public int PulseTrainPause { get; set; }
        public int IncrementDecrementPauseBetweenTrains { get; set; }
        public byte IncrementDecrementBetweenTrainOrGroup { get; set; }
        public Int16 IncrementDecrementNumberOfPulsesInTrain { get; set; }
        public byte PulsesIncrementDecrementTrainOrGroup { get; set; }
        /// <summary>
        /// Digital Delay Time
        /// </summary>
        public int TimerDelayDigitalOutput { get; set; }
        /// <summary>
        /// Defines the Digital Output Line to Use 
        /// </summary>
        public sbyte DigitalOutputSelect { get; set; }
        /// <summary>
        /// Digital Input Wait for Time
        /// </summary>
        public int TimerDelayDigitalInput { get; set; }
        /// <summary>
        /// Defines the Digital Input Line to Use
        /// </summary>
        public sbyte DigitalInputSelect { get; set; }

    }
    /// <summary>
    /// One channel's full protocol. Clone requires Info, Train and PulseGroup2 to be non-null.
    /// </summary>
    public class ChannelData2
    {
        public byte Channel { get; set; }
        public Boolean Enabled { get; set; }
        public StimulatorInfo Info { get; set; }
        public PulseTrain Train { get; set; }
        /// <summary>
        /// An index into PulseGroup2 that GetCurrentGroup reads, so it must be below
        /// PulseGroup2.Count. As a byte it reaches at most 255.
        /// </summary>
        public byte CurrentPulseGroup { get; set; }
        /// <summary>
        /// Set separately from the list; no shown code keeps it equal to PulseGroup2.Count.
        /// </summary>
        public byte PulseGroupCount { get; set; }
        /// <summary>
        /// Has no initialiser, so it is null on a new instance until it is assigned.
        /// </summary>
        public List<PulseGroup2> PulseGroup2 { get; set; }

        public sbyte MasterTrigger { get; set; }

        public float IncrementDecrementVoltage { get; set; }
        public float IncrementDecrementTimerHigh { get; set; }
        public float IncrementDecrementTimerLow { get; set; }

        public sbyte IncrementDecrementVoltageTrainOrGroup { get; set; }
        public sbyte IncrementDecrementTimerHighTrainOrGroup { get; set; }
        public sbyte IncrementDecrementTimerLowTrainOrGroup { get; set; }

        /// <summary>
        /// Shares its name with the int property on PulseGroup2 but is a separate sbyte value.
        /// </summary>
        public sbyte IncrementDecrementPauseBetweenGroups { get; set; }
    }

    /// <summary>
    /// No shown code keeps Channels equal to Protocols.Count; each value is set and copied on its
    /// own.
    /// </summary>
    public class CompleteProtocol : ICloneable
    {
        /// <summary>
        /// Defines the Number of Stimulator Channels
        /// </summary>
        public int Channels { get; set; }
        /// <summary>
        /// Array Containing the Data for Each of the Channels
        /// </summary>
        public List<ChannelData2> Protocols { get; set; } = new List<ChannelData2>();

        /// <summary>
        /// The channel argument is a position in Protocols, not a ChannelData2.Channel value. For
        /// example, with channel 2 and Protocols[2].CurrentPulseGroup equal to 1, this returns that
        /// channel's second group. An index out of range throws ArgumentOutOfRangeException, and a
        /// null PulseGroup2 throws NullReferenceException.
        /// </summary>
        public PulseGroup2 GetCurrentGroup(int channel)
        {
            ChannelData2 t = Protocols[channel];
            return t.PulseGroup2[t.CurrentPulseGroup];
        }

        /// <summary>
        /// Make a Clone of the Protocol Class
        /// </summary>
        /// <returns>Copy of the Protocol Class</returns>
        public object Clone()
        {
            // Makes a deep copy: every list, channel, StimulatorInfo, PulseTrain and PulseGroup2
            // is new, so changing the clone never alters the source. Any property added to these
            // classes must be added here too, or the clone will hold its default value.
            CompleteProtocol cp = new CompleteProtocol()
            {
                Channels = this.Channels,
                Protocols = new List<ChannelData2>()
            };

            foreach (ChannelData2 cl in this.Protocols)
            {
                ChannelData2 pData = new ChannelData2()
                {
                    Channel = cl.Channel,
                    Enabled = cl.Enabled,
                    CurrentPulseGroup = cl.CurrentPulseGroup,
                    PulseGroupCount = cl.PulseGroupCount,
                    MasterTrigger = cl.MasterTrigger,
                    IncrementDecrementVoltage = cl.IncrementDecrementVoltage,
                    IncrementDecrementTimerHigh = cl.IncrementDecrementTimerHigh,
                    IncrementDecrementTimerLow = cl.IncrementDecrementTimerLow,
                    IncrementDecrementVoltageTrainOrGroup = cl.IncrementDecrementVoltageTrainOrGroup,
                    IncrementDecrementTimerHighTrainOrGroup = cl.IncrementDecrementTimerHighTrainOrGroup,
                    IncrementDecrementTimerLowTrainOrGroup = cl.IncrementDecrementTimerLowTrainOrGroup,
                    IncrementDecrementPauseBetweenGroups = cl.IncrementDecrementPauseBetweenGroups,
                    Info = new StimulatorInfo()
                    {
                        Status = cl.Info.Status,
                        PulseType = cl.Info.PulseType,
                        OutputSwitch = cl.Info.OutputSwitch,
                        HighVoltStatus = cl.Info.HighVoltStatus,
                        OutputOverload = cl.Info.OutputOverload,
                        DigitalIn = cl.Info.DigitalIn,
                        DigitalOut = cl.Info.DigitalOut
                    },
                    Train = new PulseTrain()
                    {
                        PulseTrainPause = cl.Train.PulseTrainPause,
                        IncrementDecrementPauseBetweenTrains = cl.Train.IncrementDecrementPauseBetweenTrains,
                        IncrementDecrementBetweenTrainOrGroup = cl.Train.IncrementDecrementBetweenTrainOrGroup,
                        NumberOfPulsesInTrain = cl.Train.NumberOfPulsesInTrain,
                        IncrementDecrementNumberOfPulsesInTrain = cl.Train.IncrementDecrementNumberOfPulsesInTrain,
                        PulsesIncrementDecrementTrainOrGroup = cl.Train.PulsesIncrementDecrementTrainOrGroup,
                    }
                };
                // A fresh list is created even when the source list is empty. A null source list
                // makes the loop below throw.
                pData.PulseGroup2 = new List<PulseGroup2>();
                // Add PulseGroup Data
                foreach (PulseGroup2 pg in cl.PulseGroup2)
                {
                    PulseGroup2 pg2 = new PulseGroup2()
                    {
                        SimplePulseVoltage = pg.SimplePulseVoltage,
                        SimpleHighPulseTime = pg.SimpleHighPulseTime,
                        SimpleLowPulseTime = pg.SimpleLowPulseTime,
                        SimplePulseShape = pg.SimplePulseShape,
                        IncrementDecrementPauseBetweenGroups = pg.IncrementDecrementPauseBetweenGroups,
                        NumberOfPulsesInTrain = pg.NumberOfPulsesInTrain,
                        NumberOfTrains = pg.NumberOfTrains,
                        PauseBeforeStartOfNextGroup = pg.PauseBeforeStartOfNextGroup,
                        RepeatGroupOfTrains = pg.RepeatGroupOfTrains,
                        PauseBetweenTrainGroups = pg.PauseBetweenTrainGroups,
                        PulseTrainPause = pg.PulseTrainPause,
                        IncrementDecrementPauseBetweenTrains = pg.IncrementDecrementPauseBetweenTrains,
                        IncrementDecrementBetweenTrainOrGroup = pg.IncrementDecrementBetweenTrainOrGroup,
                        IncrementDecrementNumberOfPulsesInTrain = pg.IncrementDecrementNumberOfPulsesInTrain,
                        PulsesIncrementDecrementTrainOrGroup = pg.PulsesIncrementDecrementTrainOrGroup,
                        TimerDelayDigitalOutput = pg.TimerDelayDigitalOutput,
                        DigitalOutputSelect = pg.DigitalOutputSelect,
                        TimerDelayDigitalInput = pg.TimerDelayDigitalInput,
                        DigitalInputSelect = pg.DigitalInputSelect,
                    };
                    // Groups keep their source order, so CurrentPulseGroup still points to the
                    // matching group in the copy.
                    pData.PulseGroup2.Add(pg2);
                }
                cp.Protocols.Add(pData);
            }
            return cp;
        }
    }

    /// <summary>
    /// Periodic Update Event 
    /// </summary>
    public class PeriodicUpdateEvent 
    {
        /// <summary>
        /// Event Time
        /// </summary>
        public ulong Time { get; set; }
        /// <summary>
        /// Device Information
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }
        /// <summary>
        /// Update Event Type
        /// </summary>
        public PeriodicUpdateEventTypes UpdateEventType { get; set; }
        /// <summary>
        /// Complete Stimulator Protocol
        /// </summary>
        public CompleteProtocol CompleteProtcol { get; set; }
        /// <summary>
        /// Stimulator Channel Information
        /// </summary>
        public PeriodicUpdateStimulatorInfo StimulatorInfo { get; set; }
        /// <summary>
        /// Stimulator Session Data
        /// </summary>
        public Session.StimulatorSession Session { get; set; }
    }
}
