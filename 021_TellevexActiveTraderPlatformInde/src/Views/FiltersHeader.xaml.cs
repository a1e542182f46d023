namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Telerik.Windows.Controls;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("FiltersHeader", typeof(UserControl))]
    public partial class FiltersHeader
    {
        #region Fields

        private double _previousWidth;

        #endregion
        
        #region Constructors and Destructors
    
        public FiltersHeader()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(OnLoaded);
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Event handler for the drop down's key down event.
        /// We can't use a key binding here because the drop down consumes the tab character.
        /// </summary>
        private void OnDropDownKeyDown(object sender, KeyEventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;

            // Only Tab or Space commit the highlighted entry; other keys keep their usual
            // drop-down behaviour.
            int highlightedIndex = GetHighlightedIndex(comboBox);
            if (highlightedIndex > -1)
            {
                if (e.Key == Key.Tab || e.Key == Key.Space)
                {
                    // The highlighted index becomes the selection before the drop-down closes, so
                    // closing does not drop what the keyboard pointed at.
                    comboBox.SelectedIndex = highlightedIndex;
                    comboBox.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// Helper method to find the item the user is trying to select in the RadComboBox
        /// </summary>
        private static int GetHighlightedIndex(RadComboBox comboBox)
        {
            for (int index = 0; index < comboBox.Items.Count; index++)
            {
                // ContainerFromIndex returns null for items whose container has not been
                // generated, as can happen with virtualized lists, so those items are skipped.
                RadComboBoxItem item = (RadComboBoxItem)comboBox.ItemContainerGenerator.ContainerFromIndex(index);

                if (item != null)
                {
                    if (item.IsHighlighted)
                    {
                        return index;
                    }
                }
            }

            // -1 means nothing is highlighted, and the key handler then leaves the combo box
            // alone.
            return -1;
        }
        
        /// <summary>
        /// On FiltersHeader SizeChanged
        /// </summary>
        private void OnFiltersHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newWidth = e.NewSize.Width;

            // A zero previous width comes from the first layout pass, so it is ignored and the
            // last stored width is kept.
            if (e.PreviousSize.Width != 0)
            {
                _previousWidth = e.PreviousSize.Width;
            }

            // We are only interested if the entire widget is being resized
            if (newWidth != 0 && newWidth != _previousWidth)
            {
                _previousWidth = newWidth;
                SetInitialMaxWidths(newWidth);
            }
        }

        private void SetInitialMaxWidths(double headerWidth)
        {
        }

        /// <summary>
        /// OnLoaded 
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached in Loaded rather than in the constructor, so size changes
            // made before the control loads are not handled.
            this.SizeChanged += new SizeChangedEventHandler(OnFiltersHeaderSizeChanged);

            // On Dialog Window load, do initial max width assignments
            if (ActualWidth > 0)
            {
                SetInitialMaxWidths(ActualWidth);
            }
        }

        #endregion
    }
}
