/*
 * Models a stimulator session as the engine reports it in session-data updates, which
 * DeserializePeriodicUpdates exposes as StimulatorSession. PulseTrainData and PulseGroupData hold
 * the timing of trains and groups. PulseGroupDataList wraps one list of groups. ChannelValues and
 * TimerGroupData hold running times and timer values. StimulatorSession gathers all of these with
 * the session's flags and path. None of these classes initialise their lists, so every collection
 * is null until it is set.
 */
using Dahomey.Cbor.ObjectModel;
using System;
using System.Collections.Generic;

namespace OBRAZO.DataModels.Session
{
    /// <summary>
    /// Timing of one pulse train in a session, with the times stored as unsigned counts and the
    /// voltage and pulse times as doubles.
    /// </summary>
    public class PulseTrainData
    {
        public ulong PulseTrainPause { get; set; }
        public double Voltage { get; set; }
        public ulong PulseCount { get; set; }

        public ulong TrainTime { get; set; }
        public ulong StartTime { get; set; }
        public double LowPulseTime { get; set; }
        public double HighPulseTime { get; set; }
    }

    /// <summary>
    /// Pulse Group Data for Stimulator
    /// </summary>
    public class PulseGroupData
    {
        /// <summary>
        /// Pulsed Train Data
        /// </summary>
        public List<PulseTrainData> PulseTrainData { get; set; }
        /// <summary>
        /// Start Time of Group
        /// </summary>
        public ulong StartTime { get; set; }
        /// <summary>
        /// Effect OF IDPauseCmd
        /// </summary>
        public ulong PulseGroupPause { get; set; }
        /// <summary>
        /// Total Time of Group
        /// </summary>
        public ulong GroupTime { get; set; }
        /// <summary>
        /// Pause to Next Group
        /// </summary>
        public ulong PauseBeforeStartOfNextGroup { get; set; }
        /// <summary>
        /// Stored as a plain Int16, unlike the PulseShape enum that PulseGroup2 uses for its shape.
        /// </summary>
        public Int16 Shape { get; set; }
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
    /// Wraps one list of groups, so StimulatorSession.PulseGroups nests two levels deep.
    /// </summary>
    public class PulseGroupDataList
    {
        /// <summary>
        /// A public field rather than a property; it is null until assigned.
        /// </summary>
        public List<PulseGroupData> GroupData;
    }

    /// <summary>
    /// Channel Values for Stimulator
    /// </summary>
    public class ChannelValues
    {
        /// <summary>
        /// Total Running Time for the Stimulator
        /// </summary>
        public ulong TrainRunningTime { get; set; }
        /// <summary>
        /// Timer Value
        /// </summary>
        public ulong TimerValue { get; set; }
        /// <summary>
        /// Channel Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Channel Filename
        /// </summary>
        public string FileName { get; set; }
    }
    /// <summary>
    /// Timer Group Data
    /// </summary>
    public class TimerGroupData
    {
        /// <summary>
        /// Like CurrentGroupValues below, this has no initialiser and starts as null.
        /// </summary>
        public List<ulong> TimerGroupValues { get; set; }
        /// <summary>
        /// Timer Group Values for the Current Sessions
        /// </summary>
        public List<ulong> CurrentGroupValues { get; set; }
    }
    /// <summary>
    /// Every list and reference property here starts null, so code reading a decoded session must
    /// allow for missing parts. PulseGroups and CurrentGroupWhenRunning hold separate
    /// PulseGroupData lists.
    /// </summary>
    public class StimulatorSession
    {
        /// <summary>
        /// Dual Channel Mode
        /// </summary>
        public bool DualMode { get; set; }
        /// <summary>
        /// Channel Values
        /// </summary>
        public List<ChannelValues> Values { get; set; }
        /// <summary>
        /// Current Data Version
        /// </summary>
        public Int16 Version { get; set; }
        /// <summary>
        /// Current Stimulator Count
        /// </summary>
        public int StimulatorCount { get; set; }
        /// <summary>
        /// Defined Pulse Group Data 
        /// </summary>
        public List<PulseGroupDataList> PulseGroups { get; set; }
        /// <summary>
        /// The Timer Group Data
        /// </summary>
        public TimerGroupData TimerGroupData { get; set; }
        /// <summary>
        /// Last Save Directory
        /// </summary>
        public string LastSavedPath { get; set; }
        /// <summary>
        /// Active Session Variables 
        /// </summary>
        public List<ulong> LabchartTimers { get; set; }
        /// <summary>
        /// Timer Values for the Whole Protocol
        /// </summary>
        public List<ulong> TimerValues { get; set; }
        /// <summary>
        /// Train RunningTime Array
        /// </summary>
        public List<ulong> TrainRunningTime { get; set; }
        /// <summary>
        /// Current Pulse Group Data
        /// </summary>
        public List<PulseGroupData> CurrentGroupWhenRunning { get; set; }
        /// <summary>
        /// Whether We are Loading Session from File
        /// </summary>
        public bool IsLoadingFromFile { get; set; }
    }
}
