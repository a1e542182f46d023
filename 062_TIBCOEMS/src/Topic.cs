using System;

namespace TIBCO.EMS
{
   /// <summary>
   /// Defines an interface for a  message destination.
   /// </summary>
   /// <seealso cref="Session.CreateTopic(String)">
   /// <b>JMS API Reference:</b>
   /// Method notApi javax.jms.Session.createTopic
   /// </seealso>
   /// <seealso cref="TopicSubscriber.Topic">
   /// <b>JMS API Reference:</b>
   /// Method notApi javax.jms.TopicSubscriber.getTopic
   /// </seealso>
   /// <seealso cref="TopicPublisher.Topic">
   /// <b>JMS API Reference:</b>
   /// Method notApi javax.jms.TopicPublisher.getTopic
   /// </seealso>
   /// <seealso cref="Session.CreateTemporaryTopic()">
   /// <b>JMS API Reference:</b>
   /// Method notApi javax.jms.Session.createTemporaryTopic
   /// </seealso>
   /// <seealso cref="Consumer.Destination">
   /// <b>JMS API Reference:</b>
   /// Method notApi javax.jms.QueueReceiver.getQueue
   /// </seealso>
   /// <seealso cref="Producer.Destination">
   /// <b>JMS API Reference:</b>
   /// Method notApi javax.jms.QueueSender.getQueue
   /// </seealso>
   [System.Serializable]
   public class Topic : Destination, ICloneable
   {
      internal Topic() : base()
      {
      }

      /// <summary>
      /// Create a Topic with the specified name.
      /// </summary>
      /// <param name="name">Topic name.</param> 
      public Topic(String name) : base(name)
      {
      }

      internal Topic(String name,String jndiName) : base(name,jndiName)
      {
      }

      /// <summary>
      /// 
      /// This method is not a part of the EMS API.
      /// 
      /// </summary>
      /// <exclude/>
      public override Object Clone()
      {
         // The cast requires base.Clone to return a Topic; any other type throws
         // InvalidCastException.
         Topic retd = (Topic)base.Clone();
         return retd;
      }

      /// <summary>
      /// Check that this Topic is equal to another topic.
      /// </summary>
      /// <returns>true if this Topic is equal to the other Topic.</returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The is test also accepts subclasses of Topic, so they compare by address alone.
            if (!(obj is Topic))
            {
                return false;
            }
            String a = this.Address;
            String b = ((Topic)obj).Address;
            // Two topics whose Address is null count as equal, so unnamed topics match each other.
            if (a == null && b == null)
            {
                return true;
            }
            // Only one side is null here, and a null address never equals a named one.
            if (a == null || b == null)
            {
                return false;
            }
            // String.Equals is ordinal and case-sensitive, so addresses that differ only in case
            // are different topics.
            return a.Equals(b);
        }

      /// <summary>
      /// Kept in step with Equals so equal topics hash alike in dictionaries and sets.
      /// </summary>
      public override int GetHashCode()
      {
         return this.Address.GetHashCode();
      }

      /// <summary>
      /// Gets the name of this Topic.
      /// </summary>
      /// <value>Value of Address</value>
      public String TopicName
      {
         get
         {
            // TopicName is the Address itself, so it reads null whenever Address does.
            return this.Address;
         }
      }

      public override String ToString()
      {
         // Wraps the base text, giving the "Topic[...]" form.
         return "Topic["+base.ToString()+"]";
      }
      
   }

   internal class TopicName : DestinationName
   {
      internal TopicName(String name, String jndiName) : base(name,jndiName)
      {
      }
   }
}
