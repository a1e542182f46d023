/*
 * Carries the result of a multi-symbol headline search. It holds headlines grouped under string
 * keys, an error, a cancelled flag, the caller's token and a name, all fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News {
	public class MultiSymbolSearchCompletedEventArgs : EventArgs {

		private Dictionary<String, List<IHeadline>> m_HeadlinesExt;
		private List<IHeadline> m_Headlines = null;
		private Exception m_Error;
		private bool m_Cancelled;
		private object m_UserToken;
		private string m_Name;

		public MultiSymbolSearchCompletedEventArgs(Dictionary<String, List<IHeadline>> hls, Exception err, bool cancelled, object usertoken, string name) {
			m_HeadlinesExt = hls;
			m_Error = err;
			m_Cancelled = cancelled;
			m_UserToken = usertoken;
			m_Name = name;
		}

		public Dictionary<String, List<IHeadline>> HeadlinesExt {
			get {
				return m_HeadlinesExt;
			}
		}

		public List<IHeadline> Headlines {
			get {
				// The flat list is built on first read by concatenating every non-empty list in
				// HeadlinesExt in the dictionary's enumeration order. It is then cached, so later
				// changes to the dictionary are not reflected.
				if (m_Headlines == null) {
					m_Headlines = new List<IHeadline>();
					foreach (KeyValuePair<String, List<IHeadline>> kvp in m_HeadlinesExt) {
						if (kvp.Value.Count > 0) {
							m_Headlines.AddRange(kvp.Value);
						}
					}
				}
				return m_Headlines;
			}
		}

		public Exception Error {
			get {
				return m_Error;
			}
		}

		public object UserToken {
			get {
				return m_UserToken;
			}
		}

		public bool Cancelled {
			get {
				return m_Cancelled;
			}
		}

		public string Name {
			get {
				return m_Name;
			}
		}
	}
}
