/*
 * Holds the reader's enable flag, which is pushed to the device, and the last card the device
 * reported. The SDK passes each unsolicited card message to SetCard. SetCard drops cards that
 * arrive inside a hold-off window and announces only cards found in the SDK's card list.
 */
using System;

namespace PRL0HA216V1
{
    public class Reader
    {
        #region " Variables "

        public bool Enabled { get; set; }
        private Data.Card card { get; set; }
        private SDK SDK { get; set; }
        private System.DateTime Time { get; set; }
        private byte ReadCardTime { get; set; }
        #endregion

        #region " Properties "

        public Data.Card Card
        {
            get { return this.card; }
        }
        #endregion

        #region " Events "
        public event EventHandler2 CardRecevied;
        public event EventHandler1 EnabledUpdated;
        #endregion

        #region " Constructor "

        public Reader(SDK SDK, byte ReadCardTime = 3)
        {
            this.SDK = SDK;
            this.ReadCardTime = ReadCardTime;
            // MinValue puts the first card outside the hold-off window.
            this.Time = System.DateTime.MinValue;
        }
        #endregion

        #region " Methods "

        public void SetEnabled()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "READER"));
            Command.Add(new Data.Parameter("ENABLED", this.Enabled.ToString().ToUpper()));
            Command.TimeOut = 1000;

            Command.Received += ((Sender) =>
            {
                if (Command.Result == "OK" && this.EnabledUpdated != null)
                {
                    this.EnabledUpdated(this);
                }
            });

            this.SDK.Add(Command);
        }

        internal void SetCard(Data.Card Card)
        {
            if (Card != null)
            {
                if (CardRecevied != null)
                {
                    // With the default ReadCardTime of 3, any card that arrives 2.5 seconds after
                    // the last announced one is dropped. Time moves only when a card is announced,
                    // so unlisted cards do not restart the window. With no CardRecevied
                    // subscriber, nothing is stored.
                    if ((System.DateTime.Now - Time).TotalSeconds < ReadCardTime) return;

                    this.card = Card;

                    if (this.SDK.Cards != null && this.SDK.Cards.IndexOf(Card.Number) > -1)
                    {
                        this.Time = System.DateTime.Now;
                        this.CardRecevied(this.SDK, Card.Number);
                    }
                }
            }
        }
        #endregion
    }
}
