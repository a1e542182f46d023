/*
 * Pairs a symbol with a flag that marks its streaming request as primary.
 */
namespace Tellevex.WealthLab.Models
{
    public class StreamingRequest
    {
        public bool IsPrimary { get; set; }

        public string Symbol { get; set; }
    }
}
