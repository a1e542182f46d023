namespace TIBCO.EMS
{
	/// <summary>
	/// This exception is thrown when a JMS client supplies an invalid
	/// message selector.
	/// </summary>    
  public class InvalidSelectorException : EMSException
  {
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="reason">Reason</param>
	/// <param name="errorCode">ErrorCode</param>
    public InvalidSelectorException(string reason, string errorCode) : base(reason,errorCode)
    {
    }

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="reason">Reason</param>
    public InvalidSelectorException(string reason) : base(reason)
    {
    }
  }
}
