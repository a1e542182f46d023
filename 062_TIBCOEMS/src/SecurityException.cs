using System;

namespace TIBCO.EMS
{
	/// <summary>
	/// Thrown to indicate that a security exception has occurred.
	/// </summary>
	public class SecurityException : EMSException
	{
		///
		/// <summary>
		/// Constructs a SecurityException with the specified message and error code.
		/// </summary>
		///
		/// <param name="reason">
		///     The reason for throwing the exception.
		///	</param>
		/// <param name="errorCode">
		///     The error code.
		///	</param>
		///
		public SecurityException(String reason, String errorCode) : base(reason,errorCode)
		{
		}

		///
		/// <summary>
		/// Constructs a SecurityException with the specified message and no error code.
		/// </summary>
		///
		/// <param name="reason">
		///     The reason for throwing the exception.
		///	</param>
		///
		public SecurityException(String reason) : base(reason)
		{
		}
	}
}
