namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Hints at whether a component supports a criteria.
    /// </summary>
    /// <typeparam name="T">Type of a criteria to support.</typeparam>
    public interface ISupports<in T>
    {
        /// <summary>
        /// Hint at whether a component supports a criteria.
        /// </summary>
        /// <param name="criteria">Criteria for determining whether a component supports a criteria.</param>
        /// <returns>Whether or not the component supports a criteria.</returns>
        bool Supports(T criteria);
    }
}
