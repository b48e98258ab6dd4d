namespace PRL0HA216V1
{
    /// <summary>
    /// The icon shown beside a message on the device's screen, sent upper-cased.
    /// </summary>
    public enum MessageBoxIcon
    {
        None,
        Information,
        Warning,
        Error
    }
}
