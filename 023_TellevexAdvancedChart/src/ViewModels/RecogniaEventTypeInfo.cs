/*
 * Keeps one event type's user selection of trend indications and derives from it a tri-state
 * checkbox value, an "all" flag and a visibility flag under a bindable filter.
 * SelectedTrendIndication is the only stored selection state, and IsSelected and IsAllSelected
 * both read and write through it. Its setter raises notifications for the derived properties.
 * Changes to the filter, a dependency property, go through a static callback that raises IsVisible
 * and IsSelected, because both getters read the filter.
 */
using Tellevex.Ralrivik.Commons.Services.Recognia;
using System.ComponentModel;
using System.Windows;

namespace Tellevex.AdvancedChart.ViewModels
{
    public class RecogniaEventTypeInfo : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to None, which IsSelected and IsSelected's setter treat the same as All, and
        /// under which IsVisible is true whenever the event type has any trend indication, since x
        /// &amp; None always equals None.
        /// </summary>
        public static readonly
            DependencyProperty TrendIndicationFilterProperty =
            DependencyProperty.Register("TrendIndicationFilter",
            typeof(RecogniaEventTrendIndications),
            typeof(RecogniaEventTypeInfo), new PropertyMetadata(RecogniaEventTrendIndications.None,
                OnSelectedTrendIndicationChanged));

        private RecogniaEventType _eventType;

        private RecogniaEventTrendIndications _selectedTrendIndication;

        public RecogniaEventTypeInfo(RecogniaEventType eventType)
        {
            _eventType = eventType;
        }

        public RecogniaEventType EventType
        {
            get { return _eventType; }
            set
            {
                if (_eventType != value)
                {
                    _eventType = value;
                    RaisePropertyChanged("EventType");
                }
            }
        }

        public bool? IsSelected
        {
            get
            {
                // An event type without trend indications can never be selected, whatever the
                // stored selection holds.
                if (EventType.TrendIndication == RecogniaEventTrendIndications.None)
                    return false;
                if (SelectedTrendIndication == RecogniaEventTrendIndications.All)
                    return true;
                // Without a specific filter the result is tri-state: false for nothing selected,
                // true for exactly the event's indications, and null for a partial selection shown
                // as an indeterminate checkbox.
                if (TrendIndicationFilter == RecogniaEventTrendIndications.All
                    || TrendIndicationFilter == RecogniaEventTrendIndications.None)
                {
                    if (SelectedTrendIndication == RecogniaEventTrendIndications.None)
                        return false;
                    if (SelectedTrendIndication == EventType.TrendIndication)
                        return true;
                    return null;
                }
                // With a specific filter, every filter bit must be selected; for example, with
                // filter A and selection A|B, (A|B) & A equals A, so the result is true.
                return (SelectedTrendIndication&TrendIndicationFilter)== TrendIndicationFilter;
            }
            set
            {
                // A null value is handled like false, so an indeterminate checkbox click clears
                // the selection.
                if (value != null && value.Value)
                {
                    if(TrendIndicationFilter == RecogniaEventTrendIndications.All
                        || TrendIndicationFilter == RecogniaEventTrendIndications.None)
                        SelectedTrendIndication = EventType.TrendIndication;
                    else
                        SelectedTrendIndication |= TrendIndicationFilter;
                }
                else
                {
                    if (TrendIndicationFilter == RecogniaEventTrendIndications.All
                        || TrendIndicationFilter == RecogniaEventTrendIndications.None)
                        SelectedTrendIndication = RecogniaEventTrendIndications.None;
                    else
                        SelectedTrendIndication &= ~TrendIndicationFilter;
                }
            }
        }

        public bool IsAllSelected
        {
            get { 
                if (EventType.TrendIndication == RecogniaEventTrendIndications.None)
                    return false;
                // Compares for exact equality, so a selection holding extra bits beyond the
                // event's indications reads as false.
                return (SelectedTrendIndication==EventType.TrendIndication);
            }
            set
            {
                if(value)
                    SelectedTrendIndication = EventType.TrendIndication;
                else
                    SelectedTrendIndication = RecogniaEventTrendIndications.None;
            }
        }

        public bool IsVisible
        {
            get
            {
                if (EventType.TrendIndication == RecogniaEventTrendIndications.None)
                    return false;
                if (TrendIndicationFilter == RecogniaEventTrendIndications.All)
                    return true;
                // Under a specific filter, the event type is visible only if its indications
                // contain every filter bit.
                return (EventType.TrendIndication & TrendIndicationFilter) == TrendIndicationFilter;
            }
        }

        /// <summary>
        /// Gets or sets the selected trend indications.
        /// </summary>
        /// <value>
        /// The selected trend indication.
        /// </value>
        public RecogniaEventTrendIndications SelectedTrendIndication
        {
            get { return _selectedTrendIndication; }
            set
            {
                // Skips notification when the value is unchanged, avoiding redundant refreshes of
                // bound views.
                if (_selectedTrendIndication != value)
                {
                    _selectedTrendIndication = value;
                    RaisePropertyChanged("SelectedTrendIndication");
                    // IsSelected and IsAllSelected are computed from this value, so bindings to
                    // them must be told to re-read it.
                    RaisePropertyChanged("IsSelected");
                    RaisePropertyChanged("IsAllSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets the trend indication filter.
        /// </summary>
        /// <value>
        /// The trend indication filter.
        /// </value>
        public RecogniaEventTrendIndications TrendIndicationFilter
        {
            
            get
            {
                return (RecogniaEventTrendIndications)this.GetValue(TrendIndicationFilterProperty);
            }
            set
            {
                this.SetValue(TrendIndicationFilterProperty, value);
            }
        }
        
        private static void OnSelectedTrendIndicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var color = d as RecogniaEventTypeInfo;
            // The callback is registered on this owner type, so the cast matches the instances
            // that carry this property.
            color.RaisePropertyChanged("IsVisible");
            color.RaisePropertyChanged("IsSelected");
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
