namespace DalbeBex.Calculator.Model
{
    /// <summary>
    /// One chart point read by Series. A date x value is held as ticks (see
    /// Converter.ToDoubleDate), so both kinds of axis share one double.
    /// </summary>
    public class ModelPoint
    {
        private double _x;
        private double _y;

        public ModelPoint(double x, double y)
        {
            _x = x;
            _y = y;
        }
        public double X { get { return _x; } }
        public double Y { get { return _y; } }
    }
}
