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
}
