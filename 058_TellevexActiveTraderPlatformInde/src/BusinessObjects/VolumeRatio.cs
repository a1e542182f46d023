namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One named volume ratio of the option statistics reply (the element's name, e.g.
    /// "PutCallRatio").
    /// </summary>
    public class VolumeRatio
    {
        public string Key { get; set; }

        public float Numerator { get; set; }

        public float Denominator { get; set; }
    }
}
