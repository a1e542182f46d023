/*
 * Plain data holder for one filter menu entry: a name, a value, a description, and an enabled flag
 * that starts out true.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class FiltersMenuItem
    {
        public FiltersMenuItem()
        {
            IsEnabled = true;
        }
        #region [Properties]

        public string FilterName { get; set; }
        public string FilterValue { get; set; }
        public string FilterDescription { get; set; }
        public bool IsEnabled { get; set; }

        #endregion [Properties]
    }
}
