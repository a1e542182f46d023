/*
 * Describes one news toolbar entry with name, value and description strings and a separator flag.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewsToolbarItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public bool IsSeparator { get; set; }
        public string text { get; set; }
    }
}
