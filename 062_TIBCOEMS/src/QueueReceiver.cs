namespace TIBCO.EMS
{
    /// <summary>A QueueReceiver is used to receive messages that have been sent to a
    /// Queue. </summary>
    public class QueueReceiver:MessageConsumer
    {
        /// <summary>Queue accesor </summary>
        public Queue Queue
        {
            get
            {
                Destination dest = this.Dest;

                // Throws rather than returning null when the consumer's destination is not a
                // Queue.
                Queue tmpsolution = dest as Queue;
                bool notQueue = tmpsolution == null;
                
                if (notQueue)
                {
                    throw new EMSException("Invalid destination");
                }
                return tmpsolution;
            }
        }


        internal QueueReceiver(Session session, Destination destination, System.String selector) : base(session, destination, selector, null, false)
        {

        }

    }
}
