using System;

namespace TIBCO.EMS
{
	/// <summary>
	/// Event Argument class for the EMSException event.
	/// </summary>
	public class EMSExceptionEventArgs:EventArgs
	{
			   
		/// <summary>
		/// Holds the exception that raised the event; it may be null if the constructor was given
		/// null.
		/// </summary>
		private EMSException e = null;
		
	   /// <summary>
	   /// <p>Constructor expects an EMSException object as argument.
	   /// </summary>
	   /// 
		public EMSExceptionEventArgs(EMSException emse) : base()
		{
			e = emse;
	   }

		public EMSException Exception
		{
			get { return e; }
		}															 
	}
}
