using System;
using System.Runtime.CompilerServices;

namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// One QUIP channel borrowed from MessageMgr. SendMessage wraps a message element into its QUIP
	/// header and payload and hands both to the manager through Sending; the manager passes every
	/// message received on this channel to HandleNewMessage, which raises NewMessage. Close (or
	/// Dispose) raises Closing once, so the manager can take the channel back.
	/// </summary>
	internal class MessageContext : IMessageContext
	{
		private int m_ChannelID;
		private IEventLogger m_Logger;
		private bool m_Closed = false;
		private object m_SyncLock = new object();
		private EventHandler<Message> m_NewMessage;

		public MessageContext(int channelID, IEventLogger logger)
		{
			m_ChannelID = channelID;
			m_Logger = logger;
		}

		/// <summary>
		/// Raised on a Close, so the manager removes this context and returns its channel.
		/// </summary>
		public event EventHandler<MessageContextEventArgs> Closing;

		/// <summary>
		/// Raised with the built QUIP header and payload; the manager writes them to the socket.
		/// </summary>
		public event EventHandler<Message2SendEventArgs> Sending;

		public event EventHandler<Message> NewMessage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_NewMessage += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_NewMessage -= value; }
		}

		public object Tag { get; set; }

		public string Name { get; set; }

		public int ChannelID
		{
			get { return m_ChannelID; }
		}

		/// <summary>
		/// The element learns its channel first, then header and payload are built from it. The
		/// header's account field is the element's account number.
		/// </summary>
		public void SendMessage(IMessageElement message)
		{
			message.ChannelID = m_ChannelID;
			byte[] payload = message.Payload;
			byte[] header = QuipHeader.CreateQuipHeaderBuffer(
				(ushort)m_ChannelID,
				message.SpecialFlag,
				(uint)payload.Length,
				message.HeaderCommand,
				(ushort)message.AccountNumb,
				message.Port);

			m_Logger.LogInfo(ModuleLogID.QuipTxPayload, String.Format("Channel[{0}] Payload[{1}]", m_ChannelID, System.Text.Encoding.UTF8.GetString(payload)));

			EventHandler<Message2SendEventArgs> copy = Sending;
			if (null != copy)
			{
				copy(this, new Message2SendEventArgs(header, payload));
			}
		}

		/// <summary>
		/// Handlers run on the caller's thread; the subscribers hand their work to the pool.
		/// </summary>
		internal void HandleNewMessage(Message msg)
		{
			m_Logger.LogInfo(ModuleLogID.QuipRxPayload, String.Format("Channel[{0}] Payload[{1}]", m_ChannelID, msg.Data));
			EventHandler<Message> copy = m_NewMessage;
			if (null != copy)
			{
				copy(this, msg);
			}
		}

		public void Close()
		{
			lock (m_SyncLock)
			{
				if (m_Closed)
				{
					return;
				}
				m_Closed = true;
			}

			EventHandler<MessageContextEventArgs> copy = Closing;
			if (null != copy)
			{
				copy(this, new MessageContextEventArgs(m_ChannelID));
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
