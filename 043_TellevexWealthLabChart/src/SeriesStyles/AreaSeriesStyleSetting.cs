/*
 * Plain settings bag read by AreaSeriesStyle. Color and Opacity form the fill, with Opacity
 * multiplied by 255 into the alpha byte. Up chooses which side of Level is filled, and Level is
 * the baseline value.
 */
using System.Windows.Media;
namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    public class AreaSeriesStyleSetting
    {

        private Color _color;

        public Color Color
        {
            get { return this._color; }
            set { this._color = value; }
        }
       
        private double _opacity;

        public double Opacity
        {
            get { return this._opacity; }
            set { this._opacity = value; }
        }

        private bool _up;

        public bool Up
        {
            get { return this._up; }
            set { this._up = value; }
        }       

        private double _level;

        public double Level
        {
            get { return this._level; }
            set { this._level = value; }
        }
        
    }
}
