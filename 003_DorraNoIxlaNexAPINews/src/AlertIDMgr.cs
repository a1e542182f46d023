/*
 * Hands out integer IDs from an inclusive range fixed at construction and takes them back, keeping
 * the free ones in a list guarded by one lock. Callers take the next free ID with BorrowID or
 * claim a specific one with BorrowID(int), then give it back with ReturnID. The count properties
 * read the same list under the same lock, so they agree with concurrent borrowing.
 */
using System;
using System.Collections.Generic;
namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// AlertIDMgr distributes and collects Profile IDs
	/// </summary>
	internal class AlertIDMgr
	{
		static internal int InvalidProfileID
		{
			get
			{
				// Sentinel returned by BorrowID when the pool is empty.
				return -1;
			}
		}
		internal int StillAvailableCount
		{
			get
			{
				int avialableCount = 0;
				lock (m_SyncLock)
				{
					avialableCount = m_IDs.Count;
				}
				return avialableCount;
			}
		}

		internal int InUseCount
		{
			get
			{
				int inuseCount = 0;
				lock (m_SyncLock)
				{
					if (LastAlertID != FirstAlertID)
					{
						// Used IDs are the range size minus the free ones: with first 1, last 10
						// and 3 free, 10 - 1 + 1 - 3 = 7. When first equals last the count stays
						// 0.
						inuseCount = LastAlertID - FirstAlertID + 1 - m_IDs.Count;
					}
				}
				return inuseCount;
			}
		}
		internal int TotalAllowed
		{
			get
			{
				int total= 0;
				lock (m_SyncLock)
				{
					if (LastAlertID != FirstAlertID)
					{
						total= LastAlertID - FirstAlertID + 1;
					}
				}
				return total;
			}
		}

		// synchronize
		private object m_SyncLock = new object();
		private int FirstAlertID = 0;
		private int LastAlertID = 0;
		/// container of available IDs
		private List<int> m_IDs = new List<int>();

		/// <summary>
		/// Class constructor.
		/// </summary>
		internal AlertIDMgr(int first, int last)
		{
			FirstAlertID = first;
			LastAlertID = last;

			// The pool starts with every ID from first to last inclusive, in ascending order; if
			// last is below first it starts empty.
			for (int i = FirstAlertID; i <= LastAlertID; i++)
			{
				m_IDs.Add(i);
			}
		}

		/// <summary>
		/// Borrow a Profile ID
		/// </summary>
		/// <returns>a Profile ID</returns>
		internal int BorrowID()
		{
			int result = InvalidProfileID;
			lock (m_SyncLock)
			{
				if (m_IDs.Count > 0)
				{
					// IDs are taken from the front and ReturnID appends at the back, so a returned
					// ID is handed out again only after every ID that was already free.
					result = m_IDs[0];
					m_IDs.RemoveAt(0);
				}
			}
			return result;
		}
		internal bool BorrowID(int borrowingID)
		{

			bool result = false;
			lock (m_SyncLock)
			{
				if (m_IDs.Count > 0)
				{
					// Returns false when the ID is not free, whether borrowed or outside the
					// range, and also when the pool is empty.
					if(-1 != m_IDs.IndexOf(borrowingID))
					{
						m_IDs.Remove(borrowingID);
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Return Profile ID to manager
		/// </summary>
		/// <param name="id">a borrowed Profile ID</param>
		internal void ReturnID(int id)
		{
			lock (m_SyncLock)
			{
				// Only the range is checked, so returning an ID that is still free adds it a
				// second time.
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
			if (id < FirstAlertID || id > LastAlertID)
			{
				return false;
			}

			return true;
		}
	}
}
