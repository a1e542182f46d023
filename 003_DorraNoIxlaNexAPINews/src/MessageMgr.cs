/*
 * Multiplexes message contexts over one socket. Each context borrows a channel ID, its sends go
 * out as a header block plus a payload block, and received messages are routed back to it by the
 * channel in their header. Receiving is a two-state loop driven by NetworkIOCompleted: it reads a
 * fixed-length header, reads exactly that header's payload length, hands the message off, and asks
 * for the next header. All shared state is guarded by m_SyncLock. Start must be given a connected
 * socket before anything is received. Stop ends the loop silently, while an I/O or parse error
 * ends it and sends every open context an empty error message so their waits end.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// MessageMgr handles Quip protocol. With message context created via this interface,
	/// client of IxlaNex API can send requests/commands to IxlaNex server. All responses
	/// of commands and requested story contents will be delivered via those message contexts.
	/// </summary>
	internal class MessageMgr
	{
		/// A socket handle used to communicate with IxlaNex server
		private Socket m_NetworkSocket = null;
		/// An IEventLogger instance for logging
		private IEventLogger m_Logger = null;
		/// A channel ID manager to issue and book channel IDs
		private ChannelIDMgr m_ChannelIDMgr = new ChannelIDMgr();
		/// A dictionary contains all message contexts created by client
		private Dictionary<int, MessageContext> m_MessageContexts = new Dictionary<int, MessageContext>();
		/// A internal resource for synchronization 
		private Object m_SyncLock = new Object();
		/// An internal buffer used to deal with incoming network data
		private byte[] m_RxBuffer = new byte[1024 * 100];
		/// An internal variable to keep track of current data buffer offset
		private int m_RxBufferOffSet = 0;
		/// An internal variable to keep track of currently processing quip header
		private QuipHeader m_QuipHeader = null;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="logger">
		/// An IEventLogger instance for logging
		/// </param>
		public MessageMgr(IEventLogger logger)
		{
			m_Logger = logger;
		}

		/// <summary>
		/// Start communication by initiate a wait for incoming data
		/// </summary>
		/// <param name="socket">
		/// A Socket instance to communicate with IxlaNex server
		/// </param>
		public void Start(Socket socket)
		{
			lock (m_SyncLock)
			{
				m_NetworkSocket = socket;

				// initiate a wait for incoming data
				try
				{
					// Resetting offset and header makes a restart begin at a header boundary; the
					// first read asks for exactly one header's bytes.
					m_RxBufferOffSet = 0;
					m_QuipHeader = null;
					m_NetworkSocket.BeginReceive(
						m_RxBuffer,
						0,
						QuipHeader.HeaderLength,
						SocketFlags.None,
						new AsyncCallback(NetworkIOCompleted),
						new AsyncContext(this, m_NetworkSocket));

					// Notify that data communication just started
					OnStateChanged(new StateChangedEventArgs(true));
				}
				catch (Exception ex)
				{
					// If BeginReceive throws, the error is only logged: the socket stays assigned
					// and no started event is raised.
					m_Logger.LogError(ModuleLogID.MessageMgr, ex.Message);
				}
			}
		}

		/// <summary>
		/// Stop data communication and reject all new incoming request from client.
		/// </summary>
		/// Mostly, the network connection is lost or explicit closed.
		public void Stop()
		{
			lock (m_SyncLock)
			{
				// With no socket this returns without raising a second stopped event. Clearing
				// m_NetworkSocket is what makes pending callbacks on the old socket be ignored;
				// the socket itself is not closed here.
				if (null == m_NetworkSocket)
				{
					return;
				}

				m_NetworkSocket = null;
				m_RxBufferOffSet = 0;
				m_QuipHeader = null;

				// Notify that data communication just stopped
				OnStateChanged(new StateChangedEventArgs(false));
			}
		}

		/// <summary>
		/// This interface is called to create a message context on which message
		/// are sent to and received from IxlaNex server via QUIP.
		/// </summary>
		/// <returns>
		/// A IMessageContext instance
		/// </returns>
		public IMessageContext CreateMessageContext()
		{
			// The channel is borrowed before m_SyncLock is taken. With all 513 channels in use
			// this throws OutOfCommChannelException instead of returning a context.
			int channel = m_ChannelIDMgr.BorrowID();
			if (ChannelIDMgr.InvalidChannelID == channel)
			{
				m_Logger.LogError(ModuleLogID.Error, "Failed to borrow channelID.");
				throw new OutOfCommChannelException("There are not any more communication channels available.");
			}

			MessageContext context = new MessageContext(channel, m_Logger);
			context.Closing += this.OnMessageContextClosing;
			context.Sending += this.OnMessageContextSending;

			lock (m_SyncLock)
			{
				// The key is the channel that ProcessRxQuipMessage matches incoming headers
				// against.
				m_MessageContexts.Add(channel, context);
			}

			return context;
		}

		/// <summary>
		/// This event is raised when there is any incoming data.
		/// </summary>
		public event EventHandler<DataActivityEventArgs> InBoundDataAvailable;
		/// <summary>
		/// Raise inbound data event to client
		/// </summary>
		/// <param name="e">
		/// A DataActivityEventArgs instance
		/// </param>
		private void OnInBoundDataAvailable(DataActivityEventArgs e)
		{
			// The delegate is copied before the null test, so an unsubscribe between test and call
			// cannot make it null. Handlers are handed to MyThreadPool.Execute instead of being
			// called inline.
			var copy = this.InBoundDataAvailable;
			if (null != copy)
			{
				MyThreadPool.Execute((state) => { copy(this, e); });
			}
		}

		/// <summary>
		/// This event is raised when the login state change.
		/// </summary>
		public event EventHandler<StateChangedEventArgs> StateChanged;
		/// <summary>
		/// Raise state changed event to client
		/// </summary>
		/// <param name="e"></param>
		private void OnStateChanged(StateChangedEventArgs e)
		{
			var copy = this.StateChanged;
			if (null != copy)
			{
				// Same copy-then-invoke pattern; Start and Stop call this while holding
				// m_SyncLock.
				MyThreadPool.Execute((state) => { copy(this, e); });
			}
		}

		/// <summary>
		/// Event handler for MessageContext's Closing event. It is called when client want to
		/// close the given message context.
		/// </summary>
		/// <param name="sender">an IMessageContext interface</param>
		/// <param name="e">a MessageContextEventArgs instance</param>
		private void OnMessageContextClosing(object sender, MessageContextEventArgs e)
		{
			lock (m_SyncLock)
			{
				int channel = e.ChannelID;
				// Closing an unknown or already closed channel does nothing, so the same channel
				// ID is never returned to the pool twice. Unsubscribing removes the context's
				// references to this manager's handlers.
				if(m_MessageContexts.ContainsKey(channel))
				{
					MessageContext context = m_MessageContexts[channel];
					m_MessageContexts.Remove(channel);
					m_ChannelIDMgr.ReturnID(channel);

					context.Closing -= this.OnMessageContextClosing;
					context.Sending -= this.OnMessageContextSending;
				}
			}
		}

		/// <summary>
		/// Event handler for MessageContext's Sending event. It is called when client want to
		/// send message through a given message context.
		/// </summary>
		/// <param name="sender">an IMessageContext interface</param>
		/// <param name="e">a Message2SendeventArgs instance</param>
		private void OnMessageContextSending(object sender, Message2SendEventArgs e)
		{
			lock (m_SyncLock)
			{
				// Before Start or after Stop there is no socket, so the sending context at once
				// receives an empty error message instead of waiting for a reply.
				if (null == m_NetworkSocket)
				{
					Message msg = new Message(String.Empty, true, false, false);
					MessageContext fake = sender as MessageContext;
					fake.HandleNewMessage(msg);
					return;
				}

				// send out the QUIP header and QUIP payload
				try
				{
					List<ArraySegment<byte>> blocks = new List<ArraySegment<byte>>(2);
					blocks.Add(new ArraySegment<byte>(e.HeaderBlock));
					blocks.Add(new ArraySegment<byte>(e.PayloadBlock));
					// Header and payload go out in one Send call under m_SyncLock, so sends from
					// this manager's contexts cannot interleave their blocks. The log shows the
					// header as hex and the payload decoded as UTF-8.
					int dataSent = m_NetworkSocket.Send(blocks);
					m_Logger.LogInfo(ModuleLogID.SocketTxByte, String.Format("{0} bytes sent Header[{1}] Payload[{2}]",
						dataSent,
						BitConverter.ToString(e.HeaderBlock).Replace("-", string.Empty),
						Encoding.UTF8.GetString(e.PayloadBlock)));
				}
				catch (Exception)
				{
					// no network connection
					m_Logger.LogError(ModuleLogID.Error, "Failed to send message.");
					// A failed send is reported to the sender the same way as a missing socket,
					// and the socket is left as it is.
					Message msg = new Message(String.Empty, true, false, false);
					MessageContext context = sender as MessageContext;
					context.HandleNewMessage(msg);
				}
			}
		}

		/// <summary>
		/// Handler for any network io error. It sends empty error messages
		/// to message contexts to stop msg waiting
		/// </summary>
		private void HandleNetworkIOError()
		{
			// Notify message contexts that communication just encountered error
			lock (m_SyncLock)
			{
				// The contexts are copied under the lock, and the error messages are delivered
				// from MyThreadPool.Execute rather than inside this lock block. No new receive is
				// started, so receiving stays stopped until Start is called again.
				if(0 == m_MessageContexts.Count)
				{
					return;
				}

				List<MessageContext> backingOf = new List<MessageContext>(m_MessageContexts.Values);
				MyThreadPool.Execute((state) =>
				{
					Message msg = new Message(String.Empty, true, false, false);
					foreach (var context in backingOf)
					{
						context.HandleNewMessage(msg);
					}
				});
			}
		}
		/// <summary>
		/// Process incoming messages one by one
		/// </summary>
		/// <param name="header">
		/// A QuipHeader instance
		/// </param>
		/// <param name="payload">
		/// Raw quip payload in UTF-8 string
		/// </param>
		private void ProcessRxQuipMessage(QuipHeader header, string payload)
		{
			// put this whole process into a thread pool thread so that it doesn't block
			//  the network io in async completion thread context
			MyThreadPool.Execute((state) =>
			{
				// The lock orders delivery against context creation and closing. The data event is
				// raised for every payload, even on a channel with no open context, which then
				// gets no Message.
				lock (m_SyncLock)
				{
					int channelID = header.ChannelID;

					// raise data activity event
					OnInBoundDataAvailable(new DataActivityEventArgs(channelID, payload, true));

					if(m_MessageContexts.ContainsKey(channelID))
					{
						MessageContext context = m_MessageContexts[channelID];

						// The header's error, begin and end flags travel with the payload, so the
						// context sees whether the command failed and which part this is.
						Message msg = new Message(payload, header.IsCommandError, header.IsMessageBegin, header.IsMessageEnd);

						context.HandleNewMessage(msg);
					}
				}
			});
		}

		/// <summary>
		/// This call back is invoked whenever an IO pending operation complete.
		/// </summary>
		/// <param name="ar">
		/// an implementation-body object contains all info about the finished operation.
		/// </param>
		private void NetworkIOCompleted(IAsyncResult ar)
		{
			lock (m_SyncLock)
			{
				// check whether this IO operation is current or obsolete
				AsyncContext context = ar.AsyncState as AsyncContext;
				// Each receive carries the socket it was started on. Callbacks from a socket that
				// Stop cleared or Start replaced are ignored and never touch the shared buffer.
				if (context.OperatingSocket != m_NetworkSocket)
				{
					// obsolete and just return
					return;
				}

				int dataReceived = 0;
				try
				{
					// If EndReceive fails, the contexts are told and the loop ends without another
					// BeginReceive.
					dataReceived = m_NetworkSocket.EndReceive(ar);
				}
				catch (Exception)
				{
					// just handle the error and return
					HandleNetworkIOError();
					return;
				}

				// try to process the data we received
				try
				{
					m_Logger.LogInfo(ModuleLogID.SocketRxByte, String.Format("{0} bytes received", dataReceived));

					// quit if there is no data received
					if (0 == dataReceived)
					{
						// Zero bytes means the remote side closed the connection.
						m_Logger.LogError(ModuleLogID.Error, "Received 0 byte - remote socket closed.");
						HandleNetworkIOError();
						return;
					}

					// determine the # of data (or bytes) we should have plus the offest to previous data
					int dataNeeded = QuipHeader.HeaderLength;
					// With no header parsed yet the loop is collecting header bytes, otherwise
					// payload bytes; m_RxBufferOffSet counts the bytes of the current item
					// received so far.
					if (null != m_QuipHeader)
					{
						dataNeeded = (int)m_QuipHeader.PayloadLength;
					}

					// increase the data offset so we keep track of data we have collected
					int dataOffSet = m_RxBufferOffSet + dataReceived;
					m_RxBufferOffSet = dataOffSet;

					// A partial read is continued at the current offset for only the missing
					// bytes: with a 300-byte payload and 120 bytes so far, the next read writes
					// 180 bytes at offset 120.
					if (dataOffSet < dataNeeded)
					{
						// not enough data were received, continue to receive remaining data
						int dataRemain = dataNeeded - dataOffSet;

						// initiate an async receive
						m_NetworkSocket.BeginReceive(
							m_RxBuffer,
							m_RxBufferOffSet,
							dataRemain,
							SocketFlags.None,
							new AsyncCallback(NetworkIOCompleted),
							new AsyncContext(this, m_NetworkSocket));

						return;
					}

					// OK. Enough data received, proceed.
					// Determine step, parse QUIP header or process QUIP payload?
					if (null == m_QuipHeader)
					{
						// which means we should have collected enough data for QUIP header
						// if not, raise error
						QuipHeader header = QuipHeader.Create(m_RxBuffer, QuipHeader.HeaderLength);
						// A null from Create is logged with the header bytes in hex and ends the
						// loop like a socket error.
						if (null == header)
						{
							m_Logger.LogError(ModuleLogID.Error, String.Format("Invalid QUIP header (in hex)[{0}]", BitConverter.ToString(m_RxBuffer, 0, QuipHeader.HeaderLength)));
							HandleNetworkIOError();
							return;
						}

						// the payload length must be representable as a buffer size
						if (header.PayloadLength > int.MaxValue)
						{
							m_Logger.LogError(ModuleLogID.Error, String.Format("Invalid QUIP payload length [{0}]", header.PayloadLength));
							HandleNetworkIOError();
							return;
						}

						// OK. We got it
						m_QuipHeader = header;
						// The payload is collected from the buffer's start, overwriting the header
						// bytes that are no longer needed.
						m_RxBufferOffSet = 0;

						// an empty payload needs no further data, deliver it and wait for next header
						if (0 == m_QuipHeader.PayloadLength)
						{
							// An empty payload is delivered at once as an empty string, so no
							// 0-byte read is issued, which the check above would take for a closed
							// connection.
							ProcessRxQuipMessage(m_QuipHeader, String.Empty);
							m_QuipHeader = null;
							m_NetworkSocket.BeginReceive(
								m_RxBuffer,
								0,
								QuipHeader.HeaderLength,
								SocketFlags.None,
								new AsyncCallback(NetworkIOCompleted),
								new AsyncContext(this, m_NetworkSocket));
							return;
						}

						// adjust RX buffer if necessary
						if (m_QuipHeader.PayloadLength > m_RxBuffer.Length)
						{
							// The buffer starts at 102400 bytes and is replaced by a larger one
							// for a bigger payload. It never shrinks, so later reads reuse the
							// larger buffer.
							m_RxBuffer = new byte[m_QuipHeader.PayloadLength];
						}


						// initiate an async receive for payload
						m_NetworkSocket.BeginReceive(
							m_RxBuffer,
							0,
							(int)m_QuipHeader.PayloadLength,
							SocketFlags.None,
							new AsyncCallback(NetworkIOCompleted),
							new AsyncContext(this, m_NetworkSocket));
					}
					else
					{
						// which means we should have collected payload data, proceed to process the data
						// get the index we should trim off extra '\0'
						int dataLengthForUTF8Parsing = (int)m_QuipHeader.PayloadLength;
						if (0 != dataLengthForUTF8Parsing)
						{
							// Only one trailing zero byte is dropped before UTF-8 decoding.
							if (m_RxBuffer[dataLengthForUTF8Parsing - 1] == 0)
							{
								dataLengthForUTF8Parsing--;
							}
						}

						// convert the byte array to a UTF8 string
						ProcessRxQuipMessage(m_QuipHeader, UTF8Encoding.UTF8.GetString(m_RxBuffer, 0, dataLengthForUTF8Parsing));
						// Clearing the header switches the loop back to reading the next header at
						// buffer offset 0.
						m_QuipHeader = null;
						m_RxBufferOffSet = 0;

						// initiate an async receive for QUIP header
						m_NetworkSocket.BeginReceive(
							m_RxBuffer,
							0,
							QuipHeader.HeaderLength,
							SocketFlags.None,
							new AsyncCallback(NetworkIOCompleted),
							new AsyncContext(this, m_NetworkSocket));
					}
				}
				catch (Exception ex)
				{
					// Any exception while parsing or starting the next receive ends the loop and
					// fails all waiting contexts.
					m_Logger.LogError(ModuleLogID.Error, ex.Message);
					HandleNetworkIOError();
				}
			}
		}
	}
}
