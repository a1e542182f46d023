/*
 * A modal window that lists tax lots in a grid, with a quantity text box in each row, and steers
 * keyboard focus between those boxes. Return or Tab in a quantity box moves to the next row, or
 * the previous row when Shift is held, and past either end focus goes to the return button. Tab on
 * that button re-enters the grid at the first row, or the last with Shift. _textboxIndex holds the
 * current row so that the load handlers can restore focus to it. Closing detaches the handlers the
 * constructor attached.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using TextBox = System.Windows.Controls.TextBox;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    //Note: the PartCreationPolicy.NonShared is necessary here since the modal window can be opened 
    // repeatedly and we don't want to reuse the instance.
    [Export("TaxLotsView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TaxLotsView : ATModalWindow
    {
        #region Data members

        /// <summary>
        /// Row whose quantity box should get focus; the key handlers set it, and OnLayoutRootLoaded
        /// and OnTxtQuantityLoaded reuse it.
        /// </summary>
        private int _textboxIndex;
        /// <summary>
        /// Lets only the first loaded quantity box set focus; SetFocusOnQuantity resets it when the
        /// row has no container yet, so a later load retries.
        /// </summary>
        private bool _isLoaded;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public TaxLotsView()
        {
            InitializeComponent();
            btnReturnToTrade.KeyDown += OnReturnToTradeKeyDown;
            LayoutRoot.Loaded += OnLayoutRootLoaded;
            Closing += OnTaxLotsViewClosing;
        }

        #endregion

        #region Event Handlers

        
        private void OnLayoutRootLoaded(object sender, RoutedEventArgs e)
        {
            this.SetFocusOnQuantity(_textboxIndex);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
       {
           DialogResult = false;
       }

        private void OnTxtQuantityLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
                this.SetFocusOnQuantity(_textboxIndex);
            }
        }

        private void OnReturnToTradeKeyDown(object sender, KeyEventArgs e)
        {
            // With an empty grid there is no row to enter, so the key is left unhandled and Tab
            // behaves normally.
            if (e.Key == Key.Tab && taxLotsGrid.Items.Count > 0)
            {
                int taxLotIndex = 0;
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    taxLotIndex = taxLotsGrid.Items.Count - 1;
                }
                this.ScrollToSelectedCell(taxLotIndex);
                e.Handled = true;
            }
        }

        private void OnTxtQuantityKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Returns -1 when leaving the grid: on the last of 3 rows, 2 + 1 = 3 is out of
                // range, so focus goes to the button.
                _textboxIndex = this.GetNextQuantityInFocus(sender as TextBox);
                if (_textboxIndex != -1)
                {
                    this.ScrollToSelectedCell(_textboxIndex);
                }
                else
                {
                    btnReturnToTrade.Focus();
                }
                // Marking the key handled stops the default Tab or Return handling from moving
                // focus again.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches the handlers the constructor attached; the null checks guard against missing
        /// named elements.
        /// </summary>
        private void OnTaxLotsViewClosing(object sender, CancelEventArgs e)
        {
            if (btnReturnToTrade != null)
                btnReturnToTrade.KeyDown -= OnReturnToTradeKeyDown;

            if (LayoutRoot != null)
                LayoutRoot.Loaded -= OnLayoutRootLoaded;
        }

        #endregion

        #region Private Methods

        private void SetFocusOnQuantity(int textboxIndex)
        {
            // ContainerFromIndex yields null when no row container exists for the index, which is
            // handled in the else branch.
            var gridViewRow = taxLotsGrid.ItemContainerGenerator.ContainerFromIndex(textboxIndex) as GridViewRow;
            if (gridViewRow != null)
            {
                var taxLotTextBox = gridViewRow.ChildrenOfType<TextBox>().FirstOrDefault();
                if (taxLotTextBox != null)
                {
                    taxLotTextBox.Focus();
                }
            }
            else
            {
                _isLoaded = false;
            }
        }

        private int GetNextQuantityInFocus(TextBox quantityTextBox)
        {
            var cell = quantityTextBox.FindParent<GridViewCell>();
            if (cell == null || cell.ParentRow == null)
            {
                return -1;
            }

            var selectedIndex = this.taxLotsGrid.ItemContainerGenerator.IndexFromContainer(cell.ParentRow);
            // Shift is read from Keyboard.Modifiers, so Shift+Return also moves backwards.
            selectedIndex += Keyboard.Modifiers == ModifierKeys.Shift ? -1 : 1;

            if (selectedIndex < 0 || this.taxLotsGrid.Items.Count <= selectedIndex)
            {
                return -1;
            }

            return selectedIndex;
        }

        private void ScrollToSelectedCell(int textboxIndex)
        {
            _textboxIndex = textboxIndex;
            // Selecting and scrolling happen before focusing, so the row lookup runs after the row
            // has been brought into view.
            this.taxLotsGrid.SelectedItem = this.taxLotsGrid.Items[textboxIndex];
            this.taxLotsGrid.ScrollIndexIntoView(textboxIndex);
            this.SetFocusOnQuantity(textboxIndex);
        }

        #endregion
    }
}
