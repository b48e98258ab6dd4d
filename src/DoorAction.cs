namespace PRL0HA216V1
{
    /// <summary>
    /// Sent upper-cased, as the device's door statuses OPEN and CLOSE.
    /// </summary>
    public enum DoorAction
    {
        Open,
        Close
    }
}
