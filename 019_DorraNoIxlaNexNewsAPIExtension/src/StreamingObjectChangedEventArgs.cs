/*
 * Tells StreamingObjectChanged handlers which streaming object changed and whether it was created,
 * deleted or had a property change.
 */
using System;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
	public class StreamingObjectChangedEventArgs : System.EventArgs
	{
		private IStreaming m_StreamingObject;
		private StreamingObjectChangedType m_ChangedType;

		public StreamingObjectChangedEventArgs(IStreaming so, StreamingObjectChangedType changedtype)
		{
			m_StreamingObject = so;
			m_ChangedType = changedtype;
		}

		public StreamingObjectChangedType ChangedType
		{
			get
			{
				return m_ChangedType;
			}
		}

		public IStreaming StreamingObject
		{
			get
			{
				return m_StreamingObject;
			}
		}
	}
}
