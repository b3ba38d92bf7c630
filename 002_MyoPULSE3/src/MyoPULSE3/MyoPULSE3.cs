namespace MyoPULSE3
{
    public enum EmailStatus : int
    {
        Read,
        Unread
    }
    public enum PaneType : int
    {
        Normal,
        Restricted
    }
    public enum UpdateTypes : byte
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
}
