using System;

namespace TIBCO.EMS
{
   /// <summary>
   /// A destination reference as the naming service returns it: the destination's name and the
   /// name of the directory entry it was found under. ObjectFactory turns it into a federated
   /// Topic or Queue.
   /// </summary>
   internal class DestinationName
   {
      private String _name = null;
      private String _entryName = null;

      internal DestinationName(String name, String jndiName)
      {
         _name = name;
         _entryName = jndiName;
      }

      internal String Name
      {
         get { return _name; }
      }

      internal String EntryName
      {
         get { return _entryName; }
      }
   }

   internal class QueueName : DestinationName
   {
      internal QueueName(String name, String jndiName) : base(name, jndiName)
      {
      }
   }
}
