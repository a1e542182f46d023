namespace TIBCO.EMS
{
	/// <summary>
	/// The JMS client throws this exception when it encounters an improperly
	/// formatted message.
	/// </summary>
  public class MessageFormatException : EMSException
  {
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="reason">Reason</param>
	/// <param name="errorCode">ErrorCode</param>
    public MessageFormatException(string reason, string errorCode) : base(reason,errorCode)
    {
    }

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="reason">Reason</param>
    public MessageFormatException(string reason) : base(reason)
    {
    }
  }
}
