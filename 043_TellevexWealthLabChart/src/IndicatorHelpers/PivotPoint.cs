namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    /// <summary>
    /// Represents a pivot point, or when the price makes a 
    /// different directional move than is the norm.
    /// </summary>
    public class PivotPoint
    {
        /// <summary>
        /// Creates a new instance of the <see cref="PivotPoint" /> class and
        /// initializes it to default values.
        /// </summary>
        /// <param name="bar">The bar.</param>
        public PivotPoint(int bar)
            : this(bar, PivotPointDirection.Up)
        {

        }

        /// <summary>
        /// Creates a new instance of the <see cref="PivotPoint" /> class and
        /// initializes it to the given values.
        /// </summary>
        /// <param name="bar">The bar.</param>
        /// <param name="direction">The direction.</param>
        public PivotPoint(int bar, PivotPointDirection direction)
        {
            // Bar can only be set here, while Direction stays settable so that a caller can create
            // the point first and assign its direction afterwards.
            Bar = bar;
            Direction = direction;
        }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public PivotPointDirection Direction { get; set; }

        /// <summary>
        /// Gets the bar.
        /// </summary>
        /// <value>The bar.</value>
        public int Bar { get; private set; }

        /// <summary>
        /// Gets the tooltip for this pivot point.
        /// </summary>
        /// <value>The tooltip.</value>
        public string Tooltip
        {
            // An Up pivot is labelled as a low and a Down pivot as a high, because the arrow
            // points away from the extreme. Any other direction returns an empty string.
            get
            {
                if (Direction == PivotPointDirection.Up)
                {
                    return "Pivot Point Low";
                }
                else if (Direction == PivotPointDirection.Down)
                {
                    return "Pivot Point High";
                }

                return string.Empty;
            }
        }
    }
}
