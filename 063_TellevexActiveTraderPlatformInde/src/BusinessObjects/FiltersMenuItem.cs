/*
 * Plain data holder for one filter entry, carrying its name, value and description plus an enabled
 * flag that new instances set true.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class FiltersMenuItem 
    {
        public FiltersMenuItem()
        {
            IsEnabled = true;
        }
        
        public string FilterName { get; set; }
        public string FilterValue { get; set; }
        public string FilterDescription { get; set; }
        public bool IsEnabled { get; set; }
    }
}
