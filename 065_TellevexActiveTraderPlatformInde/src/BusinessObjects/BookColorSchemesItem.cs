/*
 * Pairs a book colour-scheme key with a caption. ToString returns the caption, so any control that
 * shows the item as text displays it.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// A colour scheme of the depth-of-book grid.
    /// </summary>
    public class BookColorSchemesItem
    {
        public BookColorSchemesItem(Trade.BookColorSchemes key, string description)
        {
            Key = key;
            Description = description;
        }

        public Trade.BookColorSchemes Key { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
