/*
 * Holds one node of a sector tree. HasChildren is a stored flag set separately from Children, not
 * derived from the list.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class SectorsData
    {
        public SectorsData()
        { }

        public List<SectorsData> Children { get; set; }   // information about sectors
        public string Code { get; set; }
        public string Description { get; set; }// sector description
        public bool HasChildren { get; set; }
    }
}
