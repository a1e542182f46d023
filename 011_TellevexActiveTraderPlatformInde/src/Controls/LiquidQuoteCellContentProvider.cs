/*
 * A WPF content control for one cell of a quote grid: it builds its visual content from a
 * DataTemplate, binds that content to a data item and tracks a selection flag that drives named
 * visual states. Left clicks toggle the selection and right clicks set it, each raising Selected,
 * but only when a handler is attached and no drag is in progress. Hover changes the visual state
 * only while the cell is not selected. Each instance gets its own Guid, which is its identity for
 * Equals, and Dispose detaches the click handlers and clears the data references.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// A control template for this class should define these four states in these two groups,
    /// because the code below switches to them by name.
    /// </summary>
    [System.Windows.TemplateVisualState(Name = SelectedVisualStateName, GroupName = "SelectionStates")]
    [System.Windows.TemplateVisualState(Name = NormalVisualStateName, GroupName = "SelectionStates")]
    [System.Windows.TemplateVisualState(Name = MouseEnterVisualStateName, GroupName = "CommonStates")]
    [System.Windows.TemplateVisualState(Name = MouseLeaveVisualStateName, GroupName = "CommonStates")]
    public class LiquidQuoteCellContentProvider : ContentControl, INotifyPropertyChanged, IDisposable, IEquatable<LiquidQuoteCellContentProvider>
    {
        private const string SelectedVisualStateName = "Selected";
        private const string NormalVisualStateName = "Normal";
        private const string MouseEnterVisualStateName = "MouseEnter";
        private const string MouseLeaveVisualStateName = "MouseLeave";

        #region fields and constructor

        private object _dataContextOfParent;
        private bool _isSelected;
        private Guid _id;
        private object _data;

        /// <summary>
        /// A null template leaves Content unset. LoadContent builds a new element tree on each
        /// call, and the "as" cast yields null content if the template's root is not a
        /// FrameworkElement. The data item becomes the DataContext so that bindings in the template
        /// resolve against it.
        /// </summary>
        public LiquidQuoteCellContentProvider(object data, DataTemplate template, object dataContextOfParent, bool resizesToWidth)
        {

            if (template != null)
            {
                FrameworkElement contentTemplate = template.LoadContent() as FrameworkElement;
                Content = contentTemplate;
            }

            Data = data;
            DataContext = data;

            DataContextOfParent = dataContextOfParent;
            ResizesToWidth = resizesToWidth;

            _id = Guid.NewGuid();

            // Passing true means these handlers run even after another element has marked the
            // click as handled, so child controls in the template cannot swallow selection clicks.
            AddHandler(LiquidQuoteCellContentProvider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
            AddHandler(LiquidQuoteCellContentProvider.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnMouseRightButtonDown), true);
        }

        #endregion

        #region public members
        /// <summary>
		/// Fired when one of the public properties has changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<LiquidQuoteItemSelectionEventArgs> Selected; 

        /// <summary>
        /// Only stored here; the constructor sets it from its argument.
        /// </summary>
        public bool ResizesToWidth { get; set; }

        /// <summary>
        /// Unlike DataContextOfParent and IsSelected, changing this raises no PropertyChanged.
        /// </summary>
        public object Data
        {
            get { return _data; }
            set
            {
                _data = value;
            }
        }

        public object DataContextOfParent
        {
            get { return _dataContextOfParent; }
            set
            {
                _dataContextOfParent = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DataContextOfParent"));
            }
        }
        
        public bool IsSelected
        {
            get { return _isSelected; }
            // The visual state switch and the notification run on every assignment, even when the
            // value is unchanged. The false argument applies the state without animated
            // transitions.
            set 
            {
                _isSelected = value;

                if (_isSelected)
                    VisualStateManager.GoToState(this, SelectedVisualStateName, false);
                else
                    VisualStateManager.GoToState(this, NormalVisualStateName, false);

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }



        #region IEquatable member


        /// <summary>
        /// Equality depends only on the Guid made in the constructor, so two instances showing the
        /// same data are still unequal.
        /// </summary>
        public bool Equals(LiquidQuoteCellContentProvider other)
        {
            if (other == null)
            {
                return false;
            }

            return other._id == _id;
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Setting DataContextOfParent to null here raises PropertyChanged one last time.
        /// </summary>
        public void Dispose()
        {

            RemoveHandler(LiquidQuoteCellContentProvider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown));
            RemoveHandler(LiquidQuoteCellContentProvider.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnMouseRightButtonDown));
            Data = null;
            DataContext = null;
            DataContextOfParent = null;
        }

        #endregion



        #endregion

        #region protected and private methods
        /// <summary>
        /// While selected, hovering leaves the Selected visual state in place.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if(!IsSelected)
                VisualStateManager.GoToState(this, MouseEnterVisualStateName, false);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (!IsSelected)
                VisualStateManager.GoToState(this, MouseLeaveVisualStateName, false);
        }

        /// <summary>
        /// When no Selected handler is attached, clicks change nothing. For example, left-clicking
        /// a selected cell sets IsSelected to false, moves it to the Normal state and raises
        /// Selected with a null item.
        /// </summary>
        private void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Ignore left and right click when dragging
            if (DragDropHelper.Instance.IsDragging) return;

            if ( Selected != null )
            {
                IsSelected = !IsSelected;

                if ( IsSelected )
                    Selected( this, new LiquidQuoteItemSelectionEventArgs( this ) );

                else
                    Selected( this, new LiquidQuoteItemSelectionEventArgs( null ) ); 
            }
        }

        /// <summary>
        /// A right click never deselects: on a cell that is already selected it still re-raises
        /// Selected with this cell.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignore left and right click when dragging
            if (DragDropHelper.Instance.IsDragging) return;

            if (Selected != null)
            {
                IsSelected = true;

                Selected( this, new LiquidQuoteItemSelectionEventArgs( this ) );
            }
        }

        #endregion
    }

    /// <summary>
    /// Item is null when a left click has just deselected the sending cell.
    /// </summary>
    public class LiquidQuoteItemSelectionEventArgs : EventArgs
    {
        private LiquidQuoteCellContentProvider _item;

        public LiquidQuoteItemSelectionEventArgs(LiquidQuoteCellContentProvider item)
        {
            _item = item;
        }

        public LiquidQuoteCellContentProvider Item
        {
            get
            {
                return _item;
            }
        }
    }
    
}
