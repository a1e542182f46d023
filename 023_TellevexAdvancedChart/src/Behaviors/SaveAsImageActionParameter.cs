/*
 * Carries the timestamp text that SaveAsImageAction writes into its template's Timestamp block.
 */
using Tellevex.Ralrivik.Commons.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class SaveAsImageActionParameter : IInteraction
    {
        public string TimeStamp
        {
            get;
            set;
        }
    }
}
