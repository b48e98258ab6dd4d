namespace PRL0HA216V1.Data
{
    /// <summary>
    /// One KEY=VALUE field of a command line; the value is written with its ToString.
    /// </summary>
    public class Parameter
    {
        public string Key;
        public object Value;

        public Parameter(string Key, object Value)
        {
            this.Key = Key;
            this.Value = Value;
        }
    }
}
