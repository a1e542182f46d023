/*
 * Names a group of account numbers. Equality and hashing use GroupId only, so groups with the same
 * id match whatever their names or members, and GroupId must be non-null to hash.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class AccountGroup
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public List<string> AccountNumbers { get; set; }

        public override bool Equals(object obj)
        {
            var asGroup = obj as AccountGroup;

            if (asGroup != null)
                return GroupId == asGroup.GroupId;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return GroupId.GetHashCode();
        }
    }
}
