/*
 * Holds one shared, observable list of four line styles, each paired with a pattern string, built
 * on first use and never rebuilt by the code shown. Find looks up an entry by its style.
 */
using System;
using System.Linq;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
    public class LineStyleInfoCollection : System.Collections.ObjectModel.ObservableCollection<LineStyleInfo>
    {
        private static LineStyleInfoCollection _instance;

        public static LineStyleInfoCollection Instance
        {
            // Builds the list on the first read; later reads return that same object.
            get { return _instance ?? (_instance = new LineStyleInfoCollection()); }
        }

        private LineStyleInfoCollection()
        {
            this.Add(new LineStyleInfo(LineStyleType.Solid, String.Empty));
            this.Add(new LineStyleInfo(LineStyleType.Dotted, "1,5"));
            this.Add(new LineStyleInfo(LineStyleType.Dashed, "5,1"));
            this.Add(new LineStyleInfo(LineStyleType.Histogram, String.Empty));
        }

        public LineStyleInfo Find(LineStyleType lineStyle)
        {
            // Returns null when no entry has the style; if two entries share it, the one added
            // first wins.
            LineStyleInfo result = this.Where(lsi => lsi.LineStyle == lineStyle).FirstOrDefault();
            return result;
        }
    }
}
