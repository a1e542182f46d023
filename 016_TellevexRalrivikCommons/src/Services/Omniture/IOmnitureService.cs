namespace Tellevex.Ralrivik.Commons.Services.Omniture
{
    /// <summary>
    /// Describes a means of recording Omniture stat records.
    /// </summary>
    public interface IOmnitureService
    {
        /// <summary>
        /// Records an omniture event and commits it to the appropriate services.
        /// </summary>
        /// <param name="record">record to commit</param>
        void Record(OmnitureRecord record);
    }
}
