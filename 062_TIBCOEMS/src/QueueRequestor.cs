/*
 * Does request/reply over a named queue. The constructor creates a temporary queue plus a sender
 * for the target and a receiver on the temporary queue. Request sends the message and waits for a
 * reply on that receiver.
 */
namespace TIBCO.EMS
{
    /// <summary>QueueRequestor is a utility class to simplify request/reply between
    /// a send/receive on a named queue. </summary>
    public class QueueRequestor
    {
        QueueSession  session;
        Queue  queue;
        TemporaryQueue  tempQueue;
        QueueSender     sender;
        QueueReceiver   receiver;

        //--------------------------------------

        public QueueRequestor(QueueSession session, Queue queue)
        {
            this.session  = session;
            this.queue    = queue;
            tempQueue     = session.CreateTemporaryQueue();
            sender        = session.CreateSender(queue);
            receiver      = session.CreateReceiver(tempQueue);
        }

        //--------------------------------------

        public Message Request(Message message)
        {
            // This overwrites any ReplyTo the caller set, so the reply comes back to the temporary
            // queue.
            message.ReplyTo = tempQueue;

            sender.Send(message);

            return receiver.Receive();
        }

        //--------------------------------------

        public void Close()
        {
            // The session is closed before the temporary queue is deleted.
            session.Close();
            tempQueue.Delete();
        }

    }
}
