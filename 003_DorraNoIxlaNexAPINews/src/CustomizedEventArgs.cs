/*
 * Immutable event-argument types that carry data between the network layer and message contexts:
 * the channel and text of each payload with its direction, the started or stopped state of the
 * connection, one received message with its error, begin and end flags, and the channel ID of a
 * context being closed. Each value is set once in the constructor and only read through getters.
 */
using System;
namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// This class contains all info about data in/out activity.
	/// </summary>
	internal class DataActivityEventArgs : EventArgs
	{
		private int m_Channel;
		private string m_Data;
		private bool m_InBound;

		public DataActivityEventArgs(int channel, string data, bool inbound)
		{
			m_Channel = channel;
			m_Data = data;
			// True for data read from the connection; MessageMgr raises these with true for every
			// received payload.
			m_InBound = inbound;
		}

		public bool InBound
		{
			get { return m_InBound; }
		}
		public int Channel
		{
			get { return m_Channel; }
		}
		public string Data
		{
			get { return m_Data; }
		}
	}

	/// <summary>
	/// This class conveys state (started/stopped) of communication
	/// </summary>
	internal class StateChangedEventArgs : EventArgs
	{
		private bool m_Started;
		public StateChangedEventArgs(bool started)
		{
			m_Started = started;
		}


		public bool Started
		{
			get { return m_Started; }
		}
	}

	/// <summary>
	/// This class holds the flags of a quip message and its logical payload.
	/// </summary>
	internal class Message : EventArgs
	{
		private string m_Data;
		private bool m_Error;
		private bool m_Begin;
		private bool m_End;

		public Message(string data, bool err, bool begin, bool end)
		{
			m_Data = data;
			// A Message with empty data and the error flag set is also used to end a wait when
			// sending or receiving fails.
			m_Error = err;
			m_Begin = begin;
			m_End = end;
		}

		public string Data
		{
			get { return m_Data; }
		}

		public bool Error
		{
			get { return m_Error; }
		}

		public bool Begin
		{
			get { return m_Begin; }
		}
		public bool End
		{
			get { return m_End; }
		}
	}

	/// <summary>
	/// This class conveys the channel ID of a message context
	/// </summary>
	internal class MessageContextEventArgs : EventArgs
	{
		private int m_ChannelID;

		public MessageContextEventArgs(int channelID)
		{
			m_ChannelID = channelID;
		}

		public int ChannelID
		{
			get { return m_ChannelID; }
		}
	}
}
