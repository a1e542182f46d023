/*
 * Transacted session that creates one XAResource bound to itself at construction; GetXAResource
 * returns that resource and GetSession returns the session itself.
 */
namespace TIBCO.EMS
{
    public class XASession : Session
    {
        internal XAResource _xaResource; //XARes associated with the session

        internal Session GetSession()
        {
            return this;
        }

        internal XASession(Connection connection, long sessid)
            : base(connection, sessid, SessionMode.SessionTransacted, false, true, true)
        {
            _xaResource = new XAResource(this);
        }
        internal XAResource GetXAResource()
        {
            return _xaResource;
        }
    }
}
