// Stand-in for the outside library Telerik RadControls for WPF: the width of a grid column.
namespace Telerik.Windows.Controls
{
    using System.Globalization;

    /// <summary>
    /// A column width: a number of pixels, Auto (as wide as the widest of header and cells) or
    /// SizeToHeader (as wide as the header).
    /// </summary>
    public struct GridViewLength
    {
        private readonly double _value;
        private readonly GridViewLengthKind _kind;

        public GridViewLength(double pixels)
            : this(pixels, GridViewLengthKind.Pixel)
        {
        }

        private GridViewLength(double value, GridViewLengthKind kind)
        {
            _value = value;
            _kind = kind;
        }

        public static GridViewLength Auto
        {
            get { return new GridViewLength(1d, GridViewLengthKind.Auto); }
        }

        public static GridViewLength SizeToHeader
        {
            get { return new GridViewLength(1d, GridViewLengthKind.SizeToHeader); }
        }

        /// <summary>A number written where a width is expected is that many pixels.</summary>
        public static implicit operator GridViewLength(double pixels)
        {
            return new GridViewLength(pixels);
        }

        /// <summary>The pixels of a fixed width (1 for Auto and SizeToHeader).</summary>
        public double Value
        {
            get { return _value; }
        }

        public bool IsAuto
        {
            get { return _kind == GridViewLengthKind.Auto; }
        }

        internal bool IsAbsolute
        {
            get { return _kind == GridViewLengthKind.Pixel; }
        }

        internal bool IsSizeToHeader
        {
            get { return _kind == GridViewLengthKind.SizeToHeader; }
        }

        public static bool operator ==(GridViewLength left, GridViewLength right)
        {
            return left._kind == right._kind && left._value == right._value;
        }

        public static bool operator !=(GridViewLength left, GridViewLength right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is GridViewLength && this == (GridViewLength)obj;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode() ^ (int)_kind;
        }

        public override string ToString()
        {
            switch (_kind)
            {
                case GridViewLengthKind.Auto:
                    return "Auto";
                case GridViewLengthKind.SizeToHeader:
                    return "SizeToHeader";
                default:
                    return _value.ToString(CultureInfo.InvariantCulture);
            }
        }

        private enum GridViewLengthKind
        {
            Pixel,
            Auto,
            SizeToHeader
        }
    }
}
