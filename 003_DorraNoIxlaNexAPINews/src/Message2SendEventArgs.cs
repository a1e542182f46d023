using System;

namespace DorraNo.IxlaNex.API.News {
	/// <summary>
	/// Constructor needed byte[] header and byte[] payload, property
	/// HeaderBlock and PayloadBlock are not writable
	/// </summary>
	class Message2SendEventArgs : EventArgs {
		private byte[] m_HeaderBlock;
		private byte[] m_PayloadBlock;

		public Message2SendEventArgs(byte[] header, byte[] payload) {
			// The arrays are stored as given, not copied, so later changes by the caller show
			// through.
			m_HeaderBlock = header; m_PayloadBlock = payload;
		}

		public byte[] HeaderBlock { get { return m_HeaderBlock; } }
		public byte[] PayloadBlock { get { return m_PayloadBlock; } }
	}
}
