using System;


namespace TIBCO.EMS
{
    /// <summary>TopicConnection is an active connection to EMS JMS Topic provider.
    /// It is created by TopicConnectionFactory object to start a connection with the
    /// JMS Topic provider. A TopicConnection can create TopicSession objects for
    /// publishing and subscribing to a JMS Topic.
    /// 
    /// <p> Normally, an application would create a TopicConnection, and all
    /// topic sessions using the connection's createTopicSession method.
    /// 
    /// </summary>
    public class TopicConnection:Connection
    {
        internal TopicConnection(CFImpl factory, System.String urlString, System.String clientID, System.String userName, System.String password, System.Collections.Hashtable properties) : base(factory, urlString, clientID, userName, password, properties)
        {

        }

        // ---------------------------------------
        /// <summary>create a topic session, specifying the sesion attributes.
        /// 
        /// </summary>
        /// <param name="transacted">if true, session has transaction option.    
        /// </param>
        /// <param name="acknowledgeMode">
        ///  	acknowledgement modes. valid modes:
        ///                   SessionTransacted, AutoAcknowledge,
        ///                   DupsOkAcknowledge
        /// </param>
        /// <returns> TopicSession object
        /// </returns>
        /// <exception cref="EMSException">     if an internal JMS error occurs
        /// </exception>
        public virtual TopicSession CreateTopicSession(bool transacted, int acknowledgeMode)
        {
            // The int is cast to SessionMode without a range check. A number outside the enum
            // passes through as an unnamed SessionMode value.
            return CreateTopicSession(transacted, (SessionMode)acknowledgeMode);
        }

        // ---------------------------------------
        /// <summary>create a topic session, specifying the sesion attributes.
        /// 
        /// </summary>
        /// <param name="transacted">if true, session has transaction option.    
        /// </param>
        /// <param name="acknowledgeMode">
        ///  	acknowledgement modes. valid modes:
        ///                   SessionTransacted, AutoAcknowledge,
        ///                   DupsOkAcknowledge
        /// </param>
        /// <returns> TopicSession object
        /// </returns>
        /// <exception cref="EMSException">     if an internal JMS error occurs
        /// </exception>
        public virtual TopicSession CreateTopicSession(bool transacted, SessionMode acknowledgeMode)
        {
            // _CreateSession's result is cast to TopicSession. A null result is turned into an
            // EMSException, so this method never returns null.
            TopicSession aSession = (TopicSession)_CreateSession(2, transacted, acknowledgeMode);
            
            if (aSession == null)
            {
                throw new EMSException("Failed to create topic session");
            }

            return aSession;
        }
    }
}
