/*
 * Turns a stored reference object into a live object. Topic and queue names become federated
 * destinations, and connection factory attributes become a federated factory of the matching type.
 * Any other input yields null.
 */
using System;
using System.Collections;

namespace TIBCO.EMS
{
	class ObjectFactory
	{
		internal static Object GetObjectInstance(Object obj, Hashtable prop)
		{
			if (obj is TopicName)
			{
				TopicName aTopicName = (TopicName) obj;

				// Either the name or the entry name is enough. Only both being null is rejected.
				if (aTopicName.Name == null && aTopicName.EntryName == null)
				{
					throw new Exception("Invalid Topic object reference");
				}
				else
				{
					return new FederatedTopic (aTopicName.Name, aTopicName.EntryName, prop);
				}
			}
			else if (obj is QueueName)
			{
				QueueName aQueueName = (QueueName) obj;

				if (aQueueName.Name == null && aQueueName.EntryName == null)
				{
					throw new Exception("Invalid Queue object reference");
				}
				else
				{
					return new FederatedQueue (aQueueName.Name, aQueueName.EntryName, prop);
				}
			}
			else if (obj is ConnectionFactoryAttributes)
			{
				ConnectionFactoryAttributes aConnFactAttributes = (ConnectionFactoryAttributes) obj;
				Type factoryType = aConnFactAttributes.FactoryType;
				String url = null;
				String clientID = null;
				String entryName = null;
				Hashtable myprop = null;

				url = aConnFactAttributes.ServerUrl;
				clientID = aConnFactAttributes.ClientID;
				entryName = aConnFactAttributes.EntryName;
				if (aConnFactAttributes.Properties != null)
				{
					// The attribute properties are copied into a new Hashtable, so the factory
					// does not share the stored table, while prop is passed through unchanged.
					myprop = new Hashtable (aConnFactAttributes.Properties);
				}
				// Type.Equals matches only those exact types. Any other factory type, subclasses
				// included, falls through to the generic FederatedConnectionFactory.
				if (factoryType.Equals(typeof(QueueConnectionFactory)))
				{
					return new FederatedQueueConnectionFactory(entryName, url, clientID, myprop, prop);
				}
				else if (factoryType.Equals(typeof(TopicConnectionFactory)))
				{
					return new FederatedTopicConnectionFactory(entryName, url, clientID, myprop, prop);
				}

				return new FederatedConnectionFactory(entryName, url, clientID, myprop, prop);
			}

			return null;
		}
	}
}
