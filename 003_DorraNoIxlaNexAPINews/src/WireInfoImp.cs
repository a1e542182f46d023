using System;
using System.Collections.Generic;
using System.Text;

namespace DorraNo.IxlaNex.API.News {

	/// <summary>
	/// WireInfo has the structure as following:
	///    <WireInfo> 
	///		 <Code></Code> 
	///	     <DisplayCode></DisplayCode> 
	///      <Description></Description> 
	///      <Provider></Provider> 
	///      <Service></Service> 
	///      <Entitlement></Entitlement> 
	///      <Users></Users> 
    ///      <AllowUsersModify></AllowUsersModify>  if this parameter is included in wireinfo, the UI logo should be disabled for users number modification.
    ///      <WireInfo> 
    ///		  <Code></Code> 
    ///	      <DisplayCode></DisplayCode> 
    ///       <ExtDisplayCode></ExtDisplayCode>
    ///       <Description></Description> 
    ///       <Provider></Provider> 
    ///       <Service></Service> 
    ///       <Entitlement></Entitlement> 
    ///       <Default></Default>
    ///       <Common></Common>
    ///       <Users></Users> 
    ///       <UsersLimit></UsersLimit>
    ///       <AllowUsersModify></AllowUsersModify>  if this parameter is included in wireinfo, the UI logo should be disabled for users number modification.
    ///      </WireInfo> 
    ///        <WireInfo> ...
    ///   Each of these node in above tree is represented by object WireInfoImp.  
	///   </WireInfo> 
	/// </summary>
	internal class WireInfoImp : IWireInfo {

		/// <summary>
		/// Actual CID.  ie. -> AA00000020
		/// </summary>
		private String m_Code;

		/// <summary>
		/// Displayed by UI
		/// </summary>
		private String m_DisplayCode;
		private String m_ExtDisplayCode;

		/// <summary>
		/// Description of the wire
		/// </summary>
		private String m_Description;

		/// <summary>
		/// 16 bytes form Provider[8Bytes] and Service[8Bytes]
		/// </summary>
		private String m_ProviderSvc;

		/// <summary>
		/// Provider name
		/// </summary>
		private String m_ProviderName;

		/// <summary>
		/// Service name
		/// </summary>
		private String m_ServiceName;

		/// <summary>
		/// If this subscription wire entitled for user.
		/// </summary>
		private bool m_Entitled;

		/// <summary>
		/// Whether or not the wire is a subwire
		/// </summary>
		private bool m_IsSubWire;

		/// <summary>
		/// Number of users that can be provided access.
		/// </summary>
		private uint m_Users;

		/// <summary>
		/// Whether allow the users to modify the number
		/// </summary>
		private bool m_AllowUsersModify;

		/// <summary>
		/// This is for a UI to manage the subwires.  Accept as informative or input as party
		/// of the request to AdminServ.
		/// </summary>
		private bool m_Checked;

		/// <summary>
		/// Base wireinfo used to claim if this wire is a subwire.
		/// </summary>
		/// 
		private IWireInfo m_BaseWireInfo;

		/// <summary>
		/// Grants access to store UI specific information.
		/// </summary>
		private object m_Tag = null;

		#region implementation iwireinfo
		/// <summary>
		/// Actual CID
		/// </summary>
		public String Code {
			get { return m_Code; }
			internal set { m_Code = value; }
		}

		public String DisplayCode {
			get { return m_DisplayCode; }
			internal set { m_DisplayCode = value; }
		}

		public string ExtDisplayCode {
			get { return m_ExtDisplayCode; }
			internal set { m_ExtDisplayCode = value; }
		}

		public String Description {
			get { return m_Description; }
			internal set { m_Description = value; }
		}

		public String ProviderSvc {
			get {
				return m_ProviderSvc;
			}
			internal set {
				m_ProviderSvc = value;
				// Provider and service names are set only for a value of exactly 16 characters.
				// For any other length they keep their earlier values, and a null value throws.
				if (16 == m_ProviderSvc.Length) {
					m_ProviderName = m_ProviderSvc.Substring(0, 8);
					m_ServiceName = m_ProviderSvc.Substring(8, 8);
				}
			}
		}
		public String ProviderName {
			get { return m_ProviderName; }
		}
		public String ServiceName {
			get { return m_ServiceName; }
		}
		public bool Entitled {
			get { return m_Entitled; }
			internal set { m_Entitled = value; }
		}
		public bool IsSubWire {
			get { return m_IsSubWire; }
		}

		public uint Users {
			get { return m_Users;}
			// Users has a public setter while most other fields are internal set, so UI code can
			// edit user counts.
			set { m_Users = value;}
		}
		public bool AllowUsersModify {
			get { return m_AllowUsersModify; }
			internal set { m_AllowUsersModify = value; }
		}
		/// <summary>
		/// Checked is set by the UI and can be read back or sent as part of a request.
		/// </summary>
		public bool Checked {
			get { return m_Checked; }
			set { m_Checked = value; }
		}

		public bool HasChildren {
			// True once at least one sub-wire has been added to Children.
			get { return m_Children.Count == 0 ? false : true; }
		}

		public IWireInfo BaseWireInfo {
			get { return m_BaseWireInfo; }
			// Setting a base wire marks this wire as a sub-wire, and clearing it to null unmarks
			// it. IsSubWire has no setter of its own.
			internal set { m_BaseWireInfo = value; m_IsSubWire = (null == m_BaseWireInfo) ? false : true; }
		}
		private List<IWireInfo> m_Children = new List<IWireInfo>();
		public List<IWireInfo> Children {
			// The live list is returned, so callers add or remove children directly.
			get { return m_Children;}
		}

		public IWireInfo Clone() {
			// MemberwiseClone copies the fields, so the clone would share the children list. A new
			// list of cloned children is built instead. Tag and BaseWireInfo are still shared with
			// the original.
			WireInfoImp clone = (WireInfoImp)MemberwiseClone();
			clone.m_Children = new List<IWireInfo>();
			foreach (IWireInfo wirePair in m_Children) {
				clone.Children.Add(wirePair.Clone());
			}
			return clone;
		}

		/// <summary>
		/// Grants access to store UI specific information.
		/// </summary>
		public object Tag {
			get { return m_Tag; }
			set { m_Tag = value; }
		}

		/// <summary>
		/// Overriden ToString()
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// Format is "Description -- Code -- ExtDisplayCode". Null fields show as empty text.
			return String.Format("{0} -- {1} -- {2}", this.Description, this.Code, this.ExtDisplayCode);
		}

		/// <summary>
		/// Other ToString() conditions.  True for debugging information.
		/// </summary>
		/// <param name="debug"></param>
		/// <returns></returns>
		public string ToString(bool debug) {
			if (!debug)
				return ToString();

			// Debug output is one tab-indented line per wire, followed by each child's own debug
			// output.
			StringBuilder strbld = new StringBuilder();
			strbld.AppendLine(String.Format("\t[Entitled:{0}, Checked:{1}, Users:{2}] {3} -- {4} -- {5}",
				Entitled, Checked, Users, Description, Code, ExtDisplayCode));

			foreach (IWireInfo child in Children) {
				strbld.Append("\t" + child.ToString(true));
			}
			return strbld.ToString();
		}

		public String Serialize() {
			// This always returns an empty string.
			return "";
		}

        public String ToStringExt() {
            return String.Format("{0} -- {1} -- {2} -- {3} -- {4}", this.Description, this.ProviderName, this.ServiceName, this.Code, this.ExtDisplayCode);
        }
		#endregion
	}
}
