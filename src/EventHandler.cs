/*
 * These are the event handler shapes: sender alone, or sender plus a text value.
 */
namespace PRL0HA216V1
{
    public delegate void EventHandler1(object Sender);

    public delegate void EventHandler2(object Sender, string Value);
}
