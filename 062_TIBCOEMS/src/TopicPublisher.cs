/*
 * A MessageProducer for topics. Every Publish overload ends in the base class _Publish, and int
 * arguments are cast to MessageDeliveryMode on the way.
 */
using System;

namespace TIBCO.EMS
{
	/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.xml" path='Class/Docs/*' />
	public class TopicPublisher : MessageProducer
	{
		internal TopicPublisher(Session session, long prodid, Topic topic) : base(session, prodid, topic)
		{
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Topic.xml" path='Property[@name="Topic"]/Description/*' />
		public Topic Topic
		{
			get
			{
				// Throws once the producer is closed, instead of returning the stored destination.
				if (IsClosed)
				{
					throw new IllegalStateException("Producer is closed");
				}
				return (Topic)_destination;
			}
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Publish__.xml" path='Method[@name="Publish"]/Description/*' />
		public void Publish(Message message)
		{
			// Uses the producer's stored delivery mode, priority and time to live, and passes null
			// for the topic. The final false marks that no explicit values were given.
			_Publish(null, message, _mdeliveryMode, _priority, _ttl, false);
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Publish__System.Int32__System.Int32__System.Int64.xml" path='Method[@name="Publish"]/Description/*' />
		public void Publish(Message message, int deliveryMode, int priority, long timeToLive)
		{
			// The int is cast to MessageDeliveryMode without range checking.
			Publish(message, (MessageDeliveryMode)deliveryMode, priority, timeToLive);
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Publish__System.Int32__System.Int32__System.Int64_2.xml" path='Method[@name="Publish"]/Description/*' />
		public void Publish(Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive)
		{
			// Passes the caller's delivery mode, priority and time to live with the final flag
			// true.
			_Publish(null, message, deliveryMode, priority, timeToLive, true);
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Publish__1.xml" path='Method[@name="Publish"]/Description/*' />
		public void Publish(Topic topic, Message message)
		{
			// Same defaults as Publish(message), but with an explicit topic instead of null.
			_Publish(topic, message, _mdeliveryMode, _priority, _ttl, false);
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Publish__2.xml" path='Method[@name="Publish"]/Description/*' />
		public void Publish(Topic topic, Message message, int deliveryMode, int priority, long timeToLive)
		{
			Publish(topic, message, (MessageDeliveryMode)deliveryMode, priority, timeToLive);
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TopicPublisher.Publish__3.xml" path='Method[@name="Publish"]/Description/*' />
		public void Publish(Topic topic, Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive)
		{
			// Explicit topic and explicit delivery values, so the final flag is true.
			_Publish(topic, message, deliveryMode, priority, timeToLive, true);
		}
	}
}
