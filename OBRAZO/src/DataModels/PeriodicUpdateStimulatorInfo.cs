/*
 * Carries per-channel status flags from channel-info updates; each StimulatorInfo entry in
 * Channels describes one channel's state.
 */
using System.Collections.Generic;

namespace OBRAZO.DataModels
{
    public class PeriodicUpdateStimulatorInfo
    {
        /// <summary>
        /// Starts as an empty list, so a new instance has no channels rather than a null list.
        /// </summary>
        public List<StimulatorInfo> Channels { get; set; } = new List<StimulatorInfo>();
    }
    public class StimulatorInfo
    {
        public StimulatorStatus Status { get; set; }
        public StimulatorPulseType PulseType { get; set; }
        public bool OutputSwitch { get; set; }
        public bool HighVoltStatus { get; set; }
        public bool OutputOverload { get; set; }
        public bool DigitalIn { get; set; }
        public bool DigitalOut { get; set; }
    }
}
