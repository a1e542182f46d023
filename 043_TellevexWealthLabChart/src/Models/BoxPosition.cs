using System.Collections.Generic;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// A box of a point-and-figure chart: the index of its column (PnF bar) and its price. The
    /// chart groups fundamental items by the box they fall in.
    /// </summary>
    public class BoxPosition
    {
        public int BoxIndex { get; set; }

        public double BoxPrice { get; set; }

        /// <summary>
        /// Two positions are the same box when column and price are equal.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<BoxPosition>
        {
            public bool Equals(BoxPosition x, BoxPosition y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                return x.BoxIndex == y.BoxIndex && x.BoxPrice == y.BoxPrice;
            }

            public int GetHashCode(BoxPosition obj)
            {
                return obj == null ? 0 : obj.BoxIndex.GetHashCode() ^ obj.BoxPrice.GetHashCode();
            }
        }
    }
}
