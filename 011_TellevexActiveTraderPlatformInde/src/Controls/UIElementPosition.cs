/*
 * Immutable rectangle describing where an element sits, stored as left, top, width and height,
 * with the right and bottom edges computed on read and the top-left corner convertible to a WPF
 * point.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public struct UIElementPosition
    {
        /// <summary>
        /// All four values are zero, the same as the struct's default value.
        /// </summary>
        public static readonly UIElementPosition Empty = new UIElementPosition(0, 0, 0, 0);
        private double _top;
        private double _left; 
        private double _height;
        private double _width;

        /// <summary>
        /// Arguments run left, width, top, height, which is not the field order, so positional
        /// calls must follow this order.
        /// </summary>
        public UIElementPosition(double left, double width, double top, double height)
        { 
            _top = top;
            _left = left;
            _height = height;
            _width = width;
        }
        public double Top
        {
            get { return _top; }
        }
        public double Left
        {
            get { return _left; }
        }
        public double Height
        {
            get { return _height; }
        }
        public double Width
        {
            get { return _width; }
        }
        /// <summary>
        /// Computed on every read, so Top 10 with Height 25 gives Bottom 35; Right works the same
        /// way from Left and Width.
        /// </summary>
        public double Bottom
        {
            get { return Top + Height; }
        }
        public double Right
        {
            get { return Left + Width; }
        }
        public System.Windows.Point ToPoint()
        {
            return new System.Windows.Point(_left, _top);
        }
    }
}
