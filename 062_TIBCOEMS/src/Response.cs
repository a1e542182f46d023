/*
 * Holds the state of one pending request: a status byte, the reply message once it arrives, and an
 * optional callback.
 */
namespace TIBCO.EMS
{
	class Response
	{
		// status of a request that has had no reply yet
		internal const byte ZERO = 0;
	
		public byte Status
		{
			get
			{
				return status;
			}
			
			set
			{
				this.status = value;
			}
		}
		
		public Message Reply
		{
			get
			{
				return reply;
			}
			
			set
			{
				this.reply = value;
			}
		}
		
		public IResponseCallback Callback
		{
			get
			{
				return callback;
			}
			
			set
			{
				this.callback = value;
			}
		}
	
		private byte status = 0;
		private Message reply = null;
		private IResponseCallback callback = null;
	}
}
