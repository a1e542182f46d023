/*
 * Holds a set of high, low, current and percentile numbers plus display settings as dependency
 * properties on a bare FrameworkElement, and turns each change of the four numbers into a bubbling
 * routed event. A change runs from SetValue, through the callback registered in the property
 * metadata, into the matching protected On...Changed method. That method raises the event with
 * this element as source, so ancestors in the element tree can react without binding to each
 * property. The header text, the inversion flag and the two brushes are stored but raise no event.
 */
using System.Windows;
using System.Windows.Media;

// ReSharper disable CheckNamespace
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
// ReSharper restore CheckNamespace
{
    public class HiLoSeries: FrameworkElement
    {
        /// <summary>
        /// IsInverted, QuartileDividerBrush and SeriesBrush have no CLR wrappers, so they are read
        /// and written through GetValue/SetValue or bindings by their registered names.
        /// </summary>
        public static readonly DependencyProperty IsInvertedProperty =
            DependencyProperty.Register("IsInverted", typeof (bool), typeof (HiLoSeries), new PropertyMetadata(false));

        /// <summary>
        /// A metadata default value is shared by every HiLoSeries, so each instance that never sets
        /// this property uses the same brush object.
        /// </summary>
        public static readonly DependencyProperty QuartileDividerBrushProperty =
            DependencyProperty.Register(
            "QuartileDividerBrush",
            typeof (Brush),
            typeof (HiLoSeries),
            new PropertyMetadata(new SolidColorBrush(Constants.ColorConstants.White)));

        public static readonly DependencyProperty SeriesBrushProperty =
            DependencyProperty.Register(
            "SeriesBrush",
            typeof (Brush),
            typeof (HiLoSeries),
            new PropertyMetadata(new SolidColorBrush(Constants.ColorConstants.Blue)));

        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register(
            "HeaderText",
            typeof (string),
            typeof (HiLoSeries),
            new PropertyMetadata(null));


        /// <summary>
        /// WPF invokes this callback only when the effective value actually changes, so setting
        /// Percentile to the value it already has raises no PercentileChanged. The old and new
        /// values in e are discarded, so handlers must read the property.
        /// </summary>
        public static readonly DependencyProperty PercentileProperty =
            DependencyProperty.Register(
            "Percentile",
            typeof (double),
            typeof (HiLoSeries),
            new PropertyMetadata(
                0.0, (s, e) => ((HiLoSeries) s).OnPercentileChanged()));

        public static readonly DependencyProperty CurrentProperty =
            DependencyProperty.Register(
            "Current",
            typeof (double),
            typeof (HiLoSeries),
            new PropertyMetadata(
                0.0, (s, e) => ((HiLoSeries) s).OnCurrentChanged()));

        /// <summary>
        /// Low and High start at -1.0, while Current and Percentile start at 0.0. Assigning -1.0 to
        /// a fresh instance is not a change and raises no event.
        /// </summary>
        public static readonly DependencyProperty LowProperty =
            DependencyProperty.Register(
            "Low",
            typeof (double),
            typeof (HiLoSeries),
            new PropertyMetadata(
                -1.0, (s, e) => ((HiLoSeries) s).OnLowChanged()));

        public static readonly DependencyProperty HighProperty =
            DependencyProperty.Register(
            "High",
            typeof (double),
            typeof (HiLoSeries),
            new PropertyMetadata(
                -1.0, (s, e) => ((HiLoSeries) s).OnHighChanged()));

        #region Routed Event Definitions

        /// <summary>
        /// With Bubble routing the event travels from this element up through its ancestors, so one
        /// handler on a container can observe the high value of every HiLoSeries inside it.
        /// </summary>
        public static readonly RoutedEvent HighChangedEvent =
            EventManager.RegisterRoutedEvent(
                "HighChangedEvent", RoutingStrategy.Bubble,
                typeof (RoutedEventHandler), typeof (HiLoSeries));

        /// <summary>
        /// AddHandler and RemoveHandler keep the handlers in the element's own handler store rather
        /// than in a delegate field, which is where RaiseEvent finds them during routing.
        /// </summary>
        public event RoutedEventHandler HighChanged
        {
            add { AddHandler(HighChangedEvent, value); }
            remove { RemoveHandler(HighChangedEvent, value); }
        }

        public static readonly RoutedEvent LowChangedEvent =
            EventManager.RegisterRoutedEvent(
                "LowChangedEvent", RoutingStrategy.Bubble,
                typeof (RoutedEventHandler), typeof (HiLoSeries));

        public event RoutedEventHandler LowChanged
        {
            add { AddHandler(LowChangedEvent, value); }
            remove { RemoveHandler(LowChangedEvent, value); }
        }

        public static readonly RoutedEvent CurrentChangedEvent =
            EventManager.RegisterRoutedEvent(
                "CurrentChangedEvent", RoutingStrategy.Bubble,
                typeof (RoutedEventHandler), typeof (HiLoSeries));

        public event RoutedEventHandler CurrentChanged
        {
            add { AddHandler(CurrentChangedEvent, value); }
            remove { RemoveHandler(CurrentChangedEvent, value); }
        }

        public static readonly RoutedEvent PercentileChangedEvent =
            EventManager.RegisterRoutedEvent(
                "PercentileChangedEvent", RoutingStrategy.Bubble,
                typeof (RoutedEventHandler), typeof (HiLoSeries));

        public event RoutedEventHandler PercentileChanged
        {
            add { AddHandler(PercentileChangedEvent, value); }
            remove { RemoveHandler(PercentileChangedEvent, value); }
        }

        #endregion
        public string HeaderText
        {
            get { return (string) GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public double Percentile
        {
            get { return (double) GetValue(PercentileProperty); }
            set { SetValue(PercentileProperty, value); }
        }

        public double Current
        {
            get { return (double) GetValue(CurrentProperty); }
            set { SetValue(CurrentProperty, value); }
        }

        public double Low
        {
            get { return (double) GetValue(LowProperty); }
            set { SetValue(LowProperty, value); }
        }

        public double High
        {
            get { return (double) GetValue(HighProperty); }
            set { SetValue(HighProperty, value); }
        }

        /// <summary>
        /// RaiseEvent returns only after every handler along the route has run, and this all
        /// happens inside the SetValue call that changed Current.
        /// </summary>
        protected void OnCurrentChanged()
        {
            RaiseEvent(new RoutedEventArgs(CurrentChangedEvent, this));
        }

        protected void OnHighChanged()
        {
            RaiseEvent(new RoutedEventArgs(HighChangedEvent, this));
        }

        protected void OnLowChanged()
        {
            RaiseEvent(new RoutedEventArgs(LowChangedEvent, this));
        }

        protected void OnPercentileChanged()
        {
            RaiseEvent(new RoutedEventArgs(PercentileChangedEvent, this));
        }
    }
}
