using System.Collections;
using System.Runtime;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;

namespace TIBCO.EMS
{
    /// <summary>
    /// Class QueueSender
    /// </summary>
    public class QueueSender : MessageProducer
	{
        internal QueueSender(Session session, long prodid, Queue queue) : base(session, prodid, queue)
		{
		}

		/// <summary>
		/// property: Queue
		/// </summary>
		/// <value>
		/// type: Queue
		/// read-only: true
		/// indexed: false
		/// </value>
		public Queue Queue {
			get {
				// Reading the queue of a closed producer throws rather than returning the stale
				// destination.
				if (IsClosed) {
					throw new IllegalStateException("Producer is closed");     
				}	
				return (Queue)_destination;
			}
		}

		/// <summary>
		/// override: public void Send(Message message)
		/// </summary>
		public override void Send(Message message) {
			// A null destination sends to the queue this sender was created with, using its
			// default mode, priority and time to live.
			_Publish(null, message, _mdeliveryMode, _priority, _ttl, false);		    
		}

		/// <summary>
		/// override: public void Send(Message message, int deliveryMode, int priority, long timeToLive)
		/// </summary>
		public override void Send(Message message, int deliveryMode, int priority, long timeToLive) {
			// The int mode is cast without a range check; values outside the enum are passed
			// through.
			Send(message, (MessageDeliveryMode)deliveryMode, priority, timeToLive);
		}

		/// <summary>
		/// override: public void Send(Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive)
		/// </summary>
		public override void Send(Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive) {
			// The last argument true marks that explicit mode, priority and time to live are
			// supplied instead of the producer defaults.
			_Publish(null, message, deliveryMode, priority, timeToLive, true);				
		}

		/// <summary>
		/// method: public void Send(Queue queue, Message message)
		/// </summary>
		public void Send(Queue queue, Message message) {
			// Sends to the given queue with this producer's default settings; false marks that the
			// defaults apply.
			_Publish(queue, message, _mdeliveryMode, _priority, _ttl, false);							
		}

		/// <summary>
		/// method: public void Send(Queue queue, Message message, int deliveryMode, int priority, long timeToLive)
		/// </summary>
		public void Send(Queue queue, Message message, int deliveryMode, int priority, long timeToLive) {
			// The int mode is cast without a range check; values outside the enum are passed
			// through.
			Send(queue, message, (MessageDeliveryMode)deliveryMode, priority, timeToLive);
		}

		/// <summary>
		/// method: public void Send(Queue queue, Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive)
		/// </summary>
		public void Send(Queue queue, Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive) {
			_Publish(queue, message, deliveryMode, priority, timeToLive, true);					
		}


	}
}
