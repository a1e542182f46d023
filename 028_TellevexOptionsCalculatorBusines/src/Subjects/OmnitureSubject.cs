namespace Tellevex.OptionsCalculator.BusinessLogic.Subjects
{
    using Tellevex.Ralrivik.Commons.Services.Omniture;

    /// <summary>
    /// Subject that is used by the Omniture service to
    /// do analytics tracking
    /// </summary>
    public class OmnitureSubject
    {
        /// <summary>
        /// Gets or sets the omniture record queued for omniture output
        /// </summary>
        public OmnitureRecord OmnitureRecord { get; set; }
    }
}
