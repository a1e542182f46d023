/*
 * Holds one message as raw XML text with a numeric timestamp, plus a historical flag that the
 * constructor sets to false unless a caller passes true.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ATPMessage
    {
        public ATPMessage(long timestamp, string xmlData, bool labelAsHistorical = false)
        {
            this.TimeStamp = timestamp;
            this.XMLData = xmlData;
            this.LabelAsHistorical = labelAsHistorical;
        }

        public long TimeStamp { get; set; }

        public string XMLData { get; set; }

        public bool LabelAsHistorical { get; set; }
    }
}
