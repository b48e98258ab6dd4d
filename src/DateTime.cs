/*
 * Pushes the host's current time and date to the device, sending each one only when it differs
 * from the value last sent. Refresh checks the minute first. The date check runs once the time
 * command is answered OK, or at once when the minute is unchanged. The constructor wires
 * TimeUpdated to that date check, so the date step always comes after the time step. Clean zeroes
 * both stored values so that the next Refresh resends them.
 */
using System;

namespace PRL0HA216V1
{
    public class DateTime
    {
        #region " Variables "

        /// <summary>
        /// Hold the values last queued to the device, not confirmed ones. They are replaced before
        /// the command is answered, so a failed send is not retried until the value changes again.
        /// </summary>
        private Data.Time TimeValue;
        private Data.Date DateValue;
        private SDK PGCV2;
        #endregion

        #region " Events "
        public event EventHandler1 TimeUpdated;
        public event EventHandler1 DateUpdated;
        #endregion

        #region " Constructor "

        public DateTime(SDK PGCV2)
        {
            this.PGCV2 = PGCV2;
            TimeValue = new Data.Time(0, 0, 0);
            DateValue = new Data.Date(0, 0, 0);
            this.TimeUpdated += DateTime_TimeUpdated;
        }
        #endregion

        #region " Methods "

        public void Clean()
        {
            TimeValue = new Data.Time(0, 0, 0);
            DateValue = new Data.Date(0, 0, 0);
        }

        private void SetTime()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "TIME"));
            // Hour and minute are zero-padded and joined with a dot, so 9:05 is sent as "09.05".
            Command.Add(new Data.Parameter("VALUE", (this.TimeValue.Hour < 10 ? "0" + this.TimeValue.Hour.ToString() : this.TimeValue.Hour.ToString()) + "." + (this.TimeValue.Minute < 10 ? "0" + this.TimeValue.Minute.ToString() : this.TimeValue.Minute.ToString())));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                if (Command.Result == "OK" && TimeUpdated != null)
                {
                    TimeUpdated.Invoke(this.PGCV2);
                }
            });

            this.PGCV2.Add(Command);
        }

        private void SetDate()
        {
            Command Command = new Command("CMD");
            Command.Add(new Data.Parameter("NAME", "DATE"));
            Command.Add(new Data.Parameter("VALUE", Font.TextGenerator.ConvertToString(this.DateValue.ToLongString())));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                if (Command.Result == "OK" && DateUpdated != null)
                {
                    DateUpdated(this.PGCV2);
                }
            });

            this.PGCV2.Add(Command);
        }

        public void Refresh()
        {
            var NewTimeValue = Data.Time.Now;

            // Compares whole minutes since midnight, so seconds never trigger a send; 14:07 gives
            // 847. After Clean the stored value is 0, so a current time of 00:00 is not resent.
            if (NewTimeValue.Hour * 60 + NewTimeValue.Minute != this.TimeValue.Hour * 60 + this.TimeValue.Minute)
            {
                this.TimeValue = NewTimeValue;
                this.SetTime();
            }
            else
            {
                this.DateTime_TimeUpdated(this.PGCV2);
            }
        }

        private void DateTime_TimeUpdated(object Sender)
        {
            var NewDateValue = Data.Date.Now;

            if (NewDateValue.ToString() != this.DateValue.ToString())
            {
                this.DateValue = NewDateValue;
                this.SetDate();
            }
        }
        #endregion
    }
}
