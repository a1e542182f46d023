namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// What a click on the depth-of-book grid does: the pair of actions a bid or ask click fills in.
    /// </summary>
    public class BookActionsItem
    {
        public BookActionsItem(Trade.BookActions key, string description)
        {
            Key = key;
            Description = description;
        }

        public Trade.BookActions Key { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
