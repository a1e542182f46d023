namespace TIBCO.EMS
{
    /// <summary>
    /// A consumer of a topic. A durable subscriber carries the durable name it was created with;
    /// noLocal asks the server not to deliver messages published on the same connection.
    /// </summary>
    public class TopicSubscriber : MessageConsumer
    {
        internal TopicSubscriber(Session session, Topic topic, string selector,
                                 string durableName, bool noLocal)
            : base(session, topic, selector, durableName, noLocal)
        {
        }
    }
}
