/*
 * Static helpers for lists of wires: lookups by code, base code, provider service or provider
 * name, plus cloning and in-place sorting. The lookups scan the list in order and return the first
 * match through an out value. They check each top-level wire before its direct children and look
 * no deeper. String matches use string.Equals, which is ordinal and case-sensitive.
 */
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public sealed class WireSources
    {
        /// <summary>
        /// The private constructor means the class is used only through its static members.
        /// </summary>
        private WireSources()
        {
        }

        public static bool IsEntitledCode(System.Collections.Generic.List<IWireInfo> wires, string wirecode, out IWireInfo wireInfo)
        {
            // Returns false both when no wire has the code and when the wire found is not
            // entitled. In the second case wireInfo still holds that wire.
            if (WireSources.FindWireInfo(wires, wirecode, out wireInfo))
            {
                return wireInfo.Entitled;
            }
            return false;
        }

        public static bool FindBaseWireInfo(System.Collections.Generic.List<IWireInfo> wires, string basecode, out IWireInfo baseWireInfo)
        {
            baseWireInfo = null;
            // Unlike FindWireInfo, this checks only top-level wires, so a child with the code is
            // not found.
            foreach (IWireInfo wi in wires)
            {
                if (wi.Code.Equals(basecode))
                {
                    baseWireInfo = wi;
                    return true;
                }
            }
            return false;
        }

        public static bool FindWireInfo(System.Collections.Generic.List<IWireInfo> wires, string wirecode, out IWireInfo wireInfo)
        {
            wireInfo = null;
            foreach (IWireInfo wi in wires)
            {
                // A parent whose code matches is returned before its children are looked at. If
                // parent P and its child C both have code X, the result is P.
                if (wi.Code.Equals(wirecode))
                {
                    wireInfo = wi;
                    return true;
                }
                else if (wi.HasChildren)
                {
                    // Only direct children are searched, so a grandchild with the code is not
                    // found.
                    foreach (IWireInfo childwi in wi.Children)
                    {
                        if (childwi.Code.Equals(wirecode))
                        {
                            wireInfo = childwi;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool FindWireInfoByProviderSrv(System.Collections.Generic.List<IWireInfo> wires, string providersvc, out IWireInfo wireInfo)
        {
            wireInfo = null;

            foreach (IWireInfo wi in wires)
            {
                // Uses the same order as FindWireInfo but matches ProviderSvc exactly instead of
                // Code.
                if (wi.ProviderSvc.Equals(providersvc))
                {
                    wireInfo = wi;
                    return true;
                }
                else if (wi.HasChildren)
                {
                    foreach (IWireInfo childwi in wi.Children)
                    {
                        if (childwi.ProviderSvc.Equals(providersvc))
                        {
                            wireInfo = childwi;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool FindWireInfoByProvider(System.Collections.Generic.List<IWireInfo> wires, string providersvc, out IWireInfo wireInfo)
        {
            wireInfo = null;
            // Compares only the first eight characters: for "ABCDEFGHIJ" the name sought is
            // "ABCDEFGH". An argument shorter than eight characters makes Substring throw
            // ArgumentOutOfRangeException.
            string providerName = providersvc.Substring(0,8);
            foreach (IWireInfo wi in wires)
            {
                if (wi.ProviderName.Equals(providerName))
                {
                    wireInfo = wi;
                    return true;
                }
                else if (wi.HasChildren)
                {
                    foreach (IWireInfo childwi in wi.Children)
                    {
                        if (childwi.ProviderName.Equals(providerName))
                        {
                            wireInfo = childwi;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static System.Collections.Generic.List<IWireInfo> Clone(System.Collections.Generic.List<IWireInfo> wires)
        {
            System.Collections.Generic.List<IWireInfo> wirelist = new System.Collections.Generic.List<IWireInfo>();
            foreach (IWireInfo wi in wires)
            {
                // Builds a new list of the per-item Clone results. How deep each copy goes depends
                // on the IWireInfo implementation.
                wirelist.Add((IWireInfo)wi.Clone());
            }

            return wirelist;
        }

        public static System.Collections.Generic.List<IWireInfo> Sort(System.Collections.Generic.List<IWireInfo> wires, bool ascending)
        {
            // Sorts the given list in place and returns that same list. Descriptions are compared
            // in upper case with culture-aware CompareTo. List.Sort is not stable, so wires with
            // equal descriptions may change order.
            if (ascending)
            {
                wires.Sort(
                    delegate(IWireInfo x, IWireInfo y)
                    {
                        return x.Description.ToUpper().CompareTo(y.Description.ToUpper());
                    }
                );
            }
            else
            {
                // Swapping x and y gives descending order directly instead of sorting and then
                // reversing.
                wires.Sort(
                    delegate(IWireInfo x, IWireInfo y)
                    {
                        return y.Description.ToUpper().CompareTo(x.Description.ToUpper());
                    }
                );   
            }
            return wires;
        }

        public static System.Collections.Generic.List<IWireInfo> SortByWireCode(System.Collections.Generic.List<IWireInfo> wires, bool ascending)
        {
            if (ascending)
            {
                // Uses the same scheme as Sort, keyed on Code, so "abc" and "ABC" compare equal.
                wires.Sort(
                    delegate(IWireInfo x, IWireInfo y)
                    {
                        return x.Code.ToUpper().CompareTo(y.Code.ToUpper());
                    }
                );
            }
            else
            {
                wires.Sort(
                    delegate(IWireInfo x, IWireInfo y)
                    {
                        return y.Code.ToUpper().CompareTo(x.Code.ToUpper());
                    }
                );
            }
            return wires;
        }

        public static System.Collections.Generic.List<IWireInfo> SortByDisplayWireCode(System.Collections.Generic.List<IWireInfo> wires, bool ascending)
        {
            if (ascending)
            {
                // Uses the same scheme keyed on DisplayCode. The input list is reordered as well
                // as returned.
                wires.Sort(
                    delegate(IWireInfo x, IWireInfo y)
                    {
                        return x.DisplayCode.ToUpper().CompareTo(y.DisplayCode.ToUpper());
                    }
                );
            }
            else
            {
                wires.Sort(
                    delegate(IWireInfo x, IWireInfo y)
                    {
                        return y.DisplayCode.ToUpper().CompareTo(x.DisplayCode.ToUpper());
                    }
                );
            }
            return wires;
        }


    }
}
