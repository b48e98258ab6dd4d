/*
 * Save builds a CMD;NAME=SALON;INDEX;VALUE command from the hall's current index and name and
 * hands it to the owning SDK through Add. A Received handler on that command raises Saved when the
 * reply is OK. Saved carries the SDK, not the Salon, as its sender.
 */
using System;

namespace PRL0HA216V1
{
    /// <summary>
    /// One of the four halls; its name is written to the device as hex text.
    /// </summary>
    public class Salon
    {
        #region " Variables "

        public int Index;
        public string Name;

        private SDK PGCV2;
        #endregion

        #region " Events "
        internal event EventHandler1 Saved;
        #endregion

        #region " Constructors "

        public Salon(int Index, string Name, SDK PGCV2)
        {
            this.Index = Index;
            this.Name = Name;
            this.PGCV2 = PGCV2;
        }
        #endregion

        #region " Methods "

        internal void Save()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "SALON"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("VALUE", Font.TextGenerator.ConvertToString(this.Name)));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                // ERROR, or a reply without VALUE (which leaves Result null), raises nothing, and
                // neither does a timeout.
                if (Command.Result == "OK" && Saved != null)
                {
                    Saved(this.PGCV2);
                }
            });

            this.PGCV2.Add(Command);
        }
        #endregion
    }
}
