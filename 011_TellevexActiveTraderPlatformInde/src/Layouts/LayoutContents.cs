/*
 * Serializable wrapper for a set of layouts. The constructor turns each LayoutProperties into a
 * LayoutPropertiesXml, and CopyTo turns them back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    [DataContract]
    public class LayoutContents
    {
        [DataMember]
        public ObservableCollection<LayoutPropertiesXml> Layouts;

        public LayoutContents(List<LayoutProperties> layouts)
        {
            Layouts = new ObservableCollection<LayoutPropertiesXml>();
            foreach (var t in layouts)
            {
                Layouts.Add(new LayoutPropertiesXml(t));
            }
        }

        public void CopyTo(List<LayoutProperties> layouts)
        {
            // Converted layouts are appended to the given list, which is not cleared first, so
            // calling this twice on the same list duplicates every layout.
            foreach (var t in Layouts)
            {
                var copy = new LayoutProperties();
                t.CopyTo(copy);
                layouts.Add(copy);
            }
        }
    }
}
