/*
 * Holds a card number; ToString returns it unchanged for command lines.
 */
namespace PRL0HA216V1.Data
{
    public class Card
    {
        public string Number;

        public Card(string Number)
        {
            this.Number = Number;
        }

        public override string ToString()
        {
            return this.Number;
        }
    }
}
