/*
 * A node in a tree of topic codes; HasChildren is stored separately and is not derived from
 * Children.
 */
using Tellevex.Kali.Common.PAL;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class NewsTopicCodes 
    {
        public ObservableCollection<NewsTopicCodes> Children { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public bool HasChildren { get; set; }      
    }
}
