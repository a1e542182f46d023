namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Event arguments carrying one piece of data.
    /// </summary>
    /// <typeparam name="T">type of the data</typeparam>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T eventData)
        {
            EventData = eventData;
        }

        /// <summary>
        /// Gets the data the event carries.
        /// </summary>
        public T EventData { get; private set; }
    }
}
