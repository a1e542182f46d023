/*
 * Static helpers that search, copy and sort lists of wire descriptions. Most find methods scan
 * each top-level wire and then its direct children, and deeper descendants are never reached. They
 * return true with the first match in the out parameter, or false with null. IsEntitledCode builds
 * on FindWireInfo, and the sort methods reorder the passed list in place and return that same
 * list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorraNo.IxlaNex.API.News {
	public sealed class WireSources {
		private WireSources() { }

		/// <summary>
		/// False comes back both when the code is absent and when the found wire is not entitled.
		/// wireInfo tells the two apart, being null only in the first case.
		/// </summary>
		public static bool IsEntitledCode(List<IWireInfo> wires, String wirecode, out IWireInfo wireInfo) {
			wireInfo = null;
			IWireInfo wiretemp;
			if (FindWireInfo(wires, wirecode, out wiretemp)) {
				wireInfo = wiretemp;
				return wireInfo.Entitled;
			}
			return false;
		}

		/// <summary>
		/// Unlike FindWireInfo, only top-level wires are compared here, never their children.
		/// </summary>
		public static bool FindBaseWireInfo(List<IWireInfo> wires, String basecode, out IWireInfo baseWireInfo) {
			baseWireInfo = null;
			foreach (IWireInfo wire in wires) {
				if (wire.Code.Equals(basecode)) {
					baseWireInfo = wire;
					return true;
				}
			}
			return false;
		}

		public static bool FindWireInfo(List<IWireInfo> wires, String wirecode, out IWireInfo wireInfo) {
			wireInfo = null;
			foreach (IWireInfo wire in wires) {
				if (wire.Code.Equals(wirecode)) {
					wireInfo = wire;
					return true;
				}

				// A parent is checked before its children, so a parent and child sharing a code
				// resolve to the parent.
				if (wire.HasChildren) {
					foreach (IWireInfo swire in wire.Children) {
						if (swire.Code.Equals(wirecode)) {
							wireInfo = swire;
							return true;
						}
					}
				}
			}
			return false;
		}

		public static bool FindWireInfoByProviderSrv(List<IWireInfo> wires, String providersvc, out IWireInfo wireInfo) {
			wireInfo = null;
			foreach (IWireInfo wire in wires) {
				if (wire.ProviderSvc.Equals(providersvc)) {
					wireInfo = wire;
					return true;
				}

				if (wire.HasChildren) {
					foreach (IWireInfo swire in wire.Children) {
						if (swire.ProviderSvc.Equals(providersvc)) {
							wireInfo = swire;
							return true;
						}
					}
				}
			}
			return false;
		}

		public static bool FindWireInfoByProvider(List<IWireInfo> wires, String providersvc, out IWireInfo wireInfo) {
			wireInfo = null;
			// Only the first eight characters, the provider part, are compared, so a wire of any
			// service from that provider matches. An argument shorter than eight characters makes
			// Substring throw ArgumentOutOfRangeException.
			String provider = providersvc.Substring(0, 8);
			foreach (IWireInfo wire in wires) {
				if (wire.ProviderName.Equals(provider)) {
					wireInfo = wire;
					return true;
				}

				if (wire.HasChildren) {
					foreach (IWireInfo swire in wire.Children) {
						if (swire.ProviderName.Equals(provider)) {
							wireInfo = swire;
							return true;
						}
					}
				}
			}
			return false;
		}

		public static List<IWireInfo> Clone(List<IWireInfo> wires) {
			List<IWireInfo> clones = new List<IWireInfo>();
			foreach (IWireInfo wire in wires) {
				// Each element is replaced by its own Clone result, so reordering or adding to the
				// returned list leaves the input list untouched.
				clones.Add(wire.Clone());
			}
			return clones;
		}

		public static List<IWireInfo> Sort(List<IWireInfo> wires, bool ascending) {
			if (ascending) {
				// The comparison uses upper-cased descriptions, so case is ignored, and the
				// descending branch just swaps x and y.
				wires.Sort(delegate(IWireInfo x, IWireInfo y) { return x.Description.ToUpper().CompareTo(y.Description.ToUpper()); });
			}
			else {
				wires.Sort(delegate(IWireInfo x, IWireInfo y) { return y.Description.ToUpper().CompareTo(x.Description.ToUpper()); });
			}
			return wires;
		}

		public static List<IWireInfo> SortByWireCode(List<IWireInfo> wires, bool ascending) {
			if (ascending) {
				wires.Sort(delegate(IWireInfo x, IWireInfo y) { return x.Code.ToUpper().CompareTo(y.Code.ToUpper()); });
			}
			else {
				wires.Sort(delegate(IWireInfo x, IWireInfo y) { return y.Code.ToUpper().CompareTo(x.Code.ToUpper()); });
			}
			return wires;
		}

		public static List<IWireInfo> SortByDisplayWireCode(List<IWireInfo> wires, bool ascending) {
			if (ascending) {
				wires.Sort(delegate(IWireInfo x, IWireInfo y) { return x.DisplayCode.ToUpper().CompareTo(y.DisplayCode.ToUpper()); });
			}
			else {
				wires.Sort(delegate(IWireInfo x, IWireInfo y) { return y.DisplayCode.ToUpper().CompareTo(x.DisplayCode.ToUpper()); });
			}
			return wires;
		}
	}
}
