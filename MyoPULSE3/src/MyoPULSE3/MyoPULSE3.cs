namespace MyoPULSE3
{
    public enum EmailStatus : int
    {
        Read,
        Unread
    }
    /// <summary>
    /// A message row; EmailRowStyleSelector shows unread ones in bold.
    /// </summary>
    public class Email
    {
        public EmailStatus Status { get; set; }
    }
    public enum PaneType : int
    {
        Normal,
        Restricted
    }
}
