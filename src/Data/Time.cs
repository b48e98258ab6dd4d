/*
 * Holds a time of day as hour, minute and second, with Now taken from the local clock.
 */
namespace PRL0HA216V1.Data
{
    public class Time
    {
        public int Hour;
        public int Minute;
        public int Second;

        public Time(int Hour, int Minute, int Second)
        {
            this.Hour = Hour;
            this.Minute = Minute;
            this.Second = Second;
        }

        public static Time Now
        {
            get
            {
                // The clock is read once, so all three fields come from the same instant.
                var Now = System.DateTime.Now;
                return new Time(Now.Hour, Now.Minute, Now.Second);
            }
        }
    }
}
