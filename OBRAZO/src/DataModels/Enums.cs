/*
 * The enums that the protocol, the channel information and the engine's periodic updates share,
 * one name a value; their values are the numbers that cross to and from the engine.
 */
namespace OBRAZO.DataModels
{
    /// <summary>
    /// Pulse shape of a group; ProtocolNodeSettings indexes its list of three names with it.
    /// </summary>
    public enum PulseShape
    {
        Bipolar = 0,
        PositiveMonopolar = 1,
        NegativeMonopolar = 2
    }

    public enum StimulatorPulseType
    {
        UnknownPulse = 0,
        SinglePulse = 1,
        ContinousPulse = 2,
        TrainPulse = 3,
        e4PulsesType4 = 4
    }

    public enum StimulatorStatus
    {
        STATUS_NOPULSE = 0,
        STATUS_PAUSE = 1,
        STATUS_SINGLE = 2,
        STATUS_CONTINUE = 3,
        STATUS_TRAIN = 4,
        NONE = 5
    }

    /// <summary>
    /// The type of a periodic update from the engine.
    /// </summary>
    public enum PeriodicUpdateEventTypes : byte
    {
        None,
        Start,
        Stop,
        DeviceConnected,
        DeviceDisconnected,
        Data_752ForceAndTemp,
        Data_751ForceAndTemp,
        Data_Stimulator_Initialized,
        Data_Stimulator_Channel_Info,
        Data_Stimulator_Session_Data,
        Busy,
        NotBusy
    }

    /// <summary>
    /// Kind of a Message.
    /// </summary>
    public enum MessageTypes
    {
        None
    }

    /// <summary>
    /// Values of a group's DigitalInputSelect: 0 starts without waiting for a digital input.
    /// </summary>
    public static class DigitalIn
    {
        public const sbyte InputOff = 0;
    }
}
