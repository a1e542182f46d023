/*
 * Describes a chart markup for one Recognia event by adding the event, its glyph and a list of
 * related indicator descriptors to the base descriptor. Line styling is read by position from the
 * inherited Parameters, which must be a List<object> with at least three items, or the getters
 * throw.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using System.Windows.Media;
using Tellevex.AdvancedChart.Common;

namespace Tellevex.AdvancedChart.Models
{
    public class RecogniaEventMarkupDescriptor : IndicatorDescriptor, INotifyPropertyChanged
    {
        private List<IndicatorDescriptor> _indicators;

        public RecogniaEventMarkupDescriptor(IndicatorHelper helper, object[] parameters)
            : base(helper, parameters)
        {
            // Created here and exposed without a setter, so Indicators is never null and callers
            // fill the list in place.
            _indicators = new List<IndicatorDescriptor>();
        }

        public RecogniaEventModel RecogniaEvent { get; set; }

        public RecogniaEventMarkupGlyph Glyph { get; set; }

        public List<IndicatorDescriptor> Indicators
        {
            get { return _indicators; }
        }

        public Color LineColor
        {
            get { return (Color)((List<object>)Parameters)[0]; }
        }

        public double LineThickness
        {
            get { return System.Convert.ToDouble(((List<object>)Parameters)[1]); }
        }

        public LineStyleType LineStyle
        {
            get { return (LineStyleType)((List<object>)Parameters)[2]; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
