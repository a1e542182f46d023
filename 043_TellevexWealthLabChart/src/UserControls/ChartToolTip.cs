/*
 * Base controls for chart tooltips. ChartToolTip has a public UpdateToolTip that passes a bar
 * index to the subclass's Update. GlyphToolTip adds the data item the tooltip shows, which is set
 * once by its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public abstract class ChartToolTip : Control
    {
        static ChartToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChartToolTip),
                new FrameworkPropertyMetadata(typeof(ChartToolTip)));
        }

        public void UpdateToolTip(int bar)
        {
            Update(bar);
        }

        protected abstract void Update(int bar);
    }

    public abstract class GlyphToolTip<TData> : ChartToolTip
    {
        static GlyphToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GlyphToolTip<TData>),
                new FrameworkPropertyMetadata(typeof(GlyphToolTip<TData>)));
        }

        public GlyphToolTip(TData data)
        {
            DefaultStyleKey = typeof(GlyphToolTip<TData>);
            Data = data;
        }

        /// <summary>
        /// Data stays at default(TData) here, because its setter is private to this class.
        /// </summary>
        protected GlyphToolTip()
        {
            DefaultStyleKey = typeof(GlyphToolTip<TData>);
        }

        public TData Data { get; private set; }
    }
}
