namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// Generic base class representing a single chart annotation.
    /// </summary>
    /// <typeparam name="TData">The type of data represented within this chart glyph.</typeparam>
    public abstract class ChartGlyph<TData> : ChartGlyph
    {
        /// <summary>
        /// Initializes this instance of the <see cref="ChartGlyph{TData}"/> class.
        /// </summary>
        /// <param name="data">The data this chart glyph represents.</param>
        public ChartGlyph(TData data)
        {
            // The value is stored as given with no null check, so Data may hold null or the
            // default of TData, and the public setter can replace it later.
            this.Data = data;
        }

        /// <summary>
        /// Gets or sets the data this chart glyph represents.
        /// </summary>
        public TData Data { get; set; }
    }
}
