using Tellevex.Ralrivik.Commons.Services.Omniture;

namespace Tellevex.AdvancedChart
{
    /// <summary>
    /// Carries a chart usage record to whoever sends records to the Omniture service.
    /// </summary>
    public class OmnitureSubject
    {
        public OmnitureRecord OmnitureRecord { get; set; }
    }
}
