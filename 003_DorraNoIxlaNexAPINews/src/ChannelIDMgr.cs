/*
 * Pools channel IDs 0 through 512 inclusive, 513 in all, so that each open message context can
 * hold its own channel. BorrowID takes the front entry under a lock on the list itself, and
 * ReturnID appends a range-checked ID at the back.
 */
using System.Collections.Generic;
namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// ChannelIDMgr distributes and collects channel IDs to/from MessageMgr
	/// </summary>
	internal class ChannelIDMgr
	{
		/// lowest ID available
		private static int FirstChannelID = 0;
		/// highest ID available
		private static int LastChannelID = 512;
		/// container of available IDs
		private List<int> m_IDs = new List<int>();

		/// <summary>
		/// value of an invalide channel ID
		/// </summary>
		internal static readonly int InvalidChannelID = 1024;

		/// <summary>
		/// Class constructor.
		/// </summary>
		internal ChannelIDMgr()
		{
			for (int i = FirstChannelID; i <= LastChannelID; i++)
			{
				m_IDs.Add(i);
			}
		}

		/// <summary>
		/// Borrow a channel ID
		/// </summary>
		/// <returns>a channel ID</returns>
		internal int BorrowID()
		{
			// 1024 lies outside 0..512, so callers compare against InvalidChannelID to detect an
			// exhausted pool.
			int result = InvalidChannelID;
			lock (m_IDs)
			{
				if (m_IDs.Count > 0)
				{
					result = m_IDs[0];
					m_IDs.RemoveAt(0);
				}
			}
			return result;
		}

		/// <summary>
		/// Return channel ID to manager
		/// </summary>
		/// <param name="id">a borrowed channel ID</param>
		internal void ReturnID(int id)
		{
			lock (m_IDs)
			{
				// Out-of-range IDs, InvalidChannelID among them, are dropped. A duplicate in-range
				// ID is appended again.
				if (ValidateID(id))
				{
					m_IDs.Add(id);
				}
			}
		}

		/// <summary>
		/// A helper method to validate a borrowing or returning ID
		/// </summary>
		/// <param name="id">a borrowing or returning ID</param>
		/// <returns>true or false to indicate whether ID is valid</returns>
		private bool ValidateID(int id)
		{
			if (id < FirstChannelID || id > LastChannelID)
			{
				return false;
			}

			return true;
		}
	}
}
