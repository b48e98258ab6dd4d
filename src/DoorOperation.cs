namespace PRL0HA216V1
{
    /// <summary>
    /// Sent upper-cased and read back as "OPEN" and "COMMAND".
    /// </summary>
    public enum DoorOperation
    {
        Open,
        Command
    }
}
