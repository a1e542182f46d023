using System;

namespace TIBCO.EMS
{
   /// <summary>
   /// <p>Event Info class that contains event details in the _msg object.
   /// </summary>
   public class EMSMessageEventArgs:EventArgs
   {


	   /// <summary>
	   /// Holds the message delivered with the event; no copy is made, so handlers see the same
	   /// instance.
	   /// </summary>
	   private Message _msg = null;

	   /// <summary>
	   ///<br>
	   /// Constructor that accepts a Message as argument.
	   ///</br>
	   ///</p>
	   /// </summary>
	   public EMSMessageEventArgs(Message msg) : base()
	   {
			_msg = msg;
	   }

		public Message Message
		{
			get {return _msg;}
		}
   }
}
