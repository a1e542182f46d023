using System;

namespace TIBCO.EMS
{
   /// <summary>
   /// A queue destination. Like Topic it is identified by its address alone.
   /// </summary>
   [System.Serializable]
   public class Queue : Destination, ICloneable
   {
      internal Queue() : base()
      {
      }

      public Queue(String name) : base(name)
      {
      }

      internal Queue(String name, String jndiName) : base(name, jndiName)
      {
      }

      public override Object Clone()
      {
         Queue retd = (Queue)base.Clone();
         return retd;
      }

      public override bool Equals(Object obj)
      {
         Queue other = obj as Queue;
         if (other == null)
         {
            return false;
         }
         String a = this.Address;
         String b = other.Address;
         // Two unnamed queues are equal; a null address never equals a named one.
         if (a == null || b == null)
         {
            return a == null && b == null;
         }
         return a.Equals(b);
      }

      public override int GetHashCode()
      {
         return (this.Address == null) ? 0 : this.Address.GetHashCode();
      }

      public String QueueName
      {
         get
         {
            return this.Address;
         }
      }

      public override String ToString()
      {
         return "Queue[" + base.ToString() + "]";
      }
   }
}
