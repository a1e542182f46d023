namespace Tellevex.AdvancedChart.Views
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Tellevex.AdvancedChart.Models;
    using Tellevex.AdvancedChart.ViewModels;

    /// <summary>
    /// Implements the symbol popup list of AdvanedChart.
    /// </summary>
    public partial class SymbolPopup
    {
        /// <summary>
        /// Receives the chosen symbol through SymbolSelected when the user confirms a row.
        /// </summary>
        private readonly AdvancedChartViewModel _chartViewContainer;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolPopup"/> class.
        /// </summary>
        /// <param name="chartViewContainer">The chart view container.</param>
        public SymbolPopup(AdvancedChartViewModel chartViewContainer)
        {
            // The view model is stored before InitializeComponent so it is already set if any
            // handler runs during loading.
            _chartViewContainer = chartViewContainer;
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control is focused.
        /// </summary>
        public bool IsFocused { get; set; }

        /// <summary>
        /// IsFocused tracks whether the pointer is over the list, so the owner can tell whether
        /// focus leaving the search box means the user is moving into the popup.
        /// </summary>
        private void mouseEnter(object sender, MouseEventArgs e)
        {
            IsFocused = true;
        }

        private void mouseLeave(object sender, MouseEventArgs e)
        {
            IsFocused = false;
        }

        /// <summary>
        /// Listbox mouse left button up event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReturnSelectedSymbol();
        }

        /// <summary>
        /// Listbox key up event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ListBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Return confirms the selection and Escape closes the popup; every other key is left
            // to the ListBox for navigation.
            if (e.Key == Key.Return)
            {
                ReturnSelectedSymbol();
            }
            else if (e.Key == Key.Escape)
            {
                this.IsFocused = false;
                // Closing assumes the control is hosted directly as the Child of a Popup; with any
                // other parent the cast yields null.
                var popUp = this.Parent as Popup;
                popUp.IsOpen = false;
            }
        }

        /// <summary>
        /// Gets selected symbol text.
        /// </summary>
        private void ReturnSelectedSymbol()
        {
            // SelectedIndex is -1 when nothing is selected, for example a click on empty space
            // below the last row, so nothing is returned.
            if (lbSymbol == null || lbSymbol.SelectedIndex == -1)
            {
                return;
            }

            var symbolInfo = lbSymbol.SelectedItem as SymbolInfo;
            // IsFocused is cleared before the view model is notified, so the owner sees the popup
            // as no longer focused while it handles the selection.
            this.IsFocused = false;
            _chartViewContainer.SymbolSelected(symbolInfo.Symbol);
        }

        /// <summary>
        /// Stack Panel Loaded Event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void StackPanelLoaded(object sender, RoutedEventArgs e)
        {
            // FindName is called on the template's root panel so each row finds its own two
            // TextBlocks inside the template namescope.
            var grid = sender as StackPanel;
            var tbkSymbol = grid.FindName("tbkSymbol") as TextBlock;
            var tbkSecurityName = grid.FindName("tbkSecurityName") as TextBlock;
            SetHighlightedText(tbkSymbol);
            SetHighlightedText(tbkSecurityName);
        }

        /// <summary>
        /// Sets Text Highlighting for search textblock is matched with symbol/security name.
        /// </summary>
        /// <param name="txt">The TextBlock.</param>
        private void SetHighlightedText(TextBlock txt)
        {
            // The match ignores case, and a null SearchText is treated as an empty
            // string. With an empty string IndexOf returns 0, so the row still splits with an
            // empty bold part.
            var searchText = this.SearchText ?? string.Empty;
            var index = txt.Text.ToLower().IndexOf(searchText.ToLower());
            // A match counts only at the start of the text or right after a space. For search
            // "app", "Apple Inc" bolds "App", but "Snapple" is left plain.
            if (index >= 0 && (index == 0 || txt.Text.Substring(index - 1, 1) == " "))
            {
                var run1 = new Run();
                run1.Text = txt.Text.Substring(0, index);
                var run2 = new Run();
                // The length of SearchText is used because the lowercase copy has the same length
                // as the original text, so the bold run covers exactly the matched characters. For
                // "Apple Inc" and "app": "" + bold "App" + "le Inc".
                run2.Text = txt.Text.Substring(index, searchText.Length);
                run2.FontWeight = FontWeights.Bold;
                var run3 = new Run();
                run3.Text = txt.Text.Substring(index + searchText.Length);
                // Clearing the Inlines replaces the plain Text binding output with the three runs;
                // the binding no longer drives this row's display afterwards.
                txt.Inlines.Clear();
                txt.Inlines.Add(run1);
                txt.Inlines.Add(run2);
                txt.Inlines.Add(run3);
            }
        }
    }
}
