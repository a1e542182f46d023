/*
 * Shows the actions for one indicator label: delete and modify are passed on to the label, while
 * add builds and opens a second popup that lists indicator helpers. Popup and Label must be set
 * before the user interacts, because both handlers use them without checks. Leaving the list,
 * picking delete or modify, or clearing the selection closes the owning popup and resets the
 * label's border to transparent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.UserControls
{
  public partial class IndicatorPopupMenu : UserControl
  {
    private AddIndicatorPopupMenu _indicatorPopup;

    private Popup _popupAddIndicator;

    public IndicatorPopupMenu()
    {
      InitializeComponent();
    }

    public bool ShowAddDeleteOnly
    {
      // Add/delete-only mode is stored only as the collapsed state of the modify item, so the
      // getter reads false until that item exists.
      get { return lbiModify != null && lbiModify.Visibility == System.Windows.Visibility.Collapsed; }
      set { lbiModify.Visibility = value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }
    }

    internal Popup Popup { get; set; }
    internal IndicatorLabel Label { get; set; }
    public IndicatorManager Manager { get; set; }

    private void lbItems_MouseLeave(object sender, MouseEventArgs e)
    {
      Popup.IsOpen = false;
      Label.border.BorderBrush = new SolidColorBrush(Colors.Transparent);
    }

    private void lbItems_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
    {        
      var selectedItem = lbItems.SelectedItem as ListBoxItem;

      if (selectedItem == lbiDelete)
      {
        Label.DeleteIndicator();        
      }
      else if(selectedItem == lbiModify)
      {
        Label.ModifyIndicator();        
      }
      else if(selectedItem == lbiAddIndicator)
      {
        var indicators = new List<IndicatorHelper>();

        _indicatorPopup = new AddIndicatorPopupMenu();

        var loaderHelpers = new AssemblyLoader("IndicatorHelper", string.Empty);
        // Only helpers that have a data-series parameter are offered, and each is bound to the
        // label's chart before it is listed.
        foreach(var h in
            from t in loaderHelpers.Types select (IndicatorHelper)loaderHelpers.CreateInstance(t) into helper
            where helper.HasDataSeriesParameter select helper)
        {
          h.Chart = Label.Chart;                        
          indicators.Add(h);          
        }

        // The list order comes from IndicatorHelper's own comparison.
        indicators.Sort();

        foreach(var h in indicators)
          _indicatorPopup.lbIndicators.Items.Add(h);
        
        _popupAddIndicator = new Popup
        {
          AllowsTransparency = true,
          PlacementTarget = this,
          Placement = System.Windows.Controls.Primitives.PlacementMode.Right,
          Child = _indicatorPopup
        };
        
        _indicatorPopup.Popup = _popupAddIndicator;
        _indicatorPopup.Manager = Manager;
        _indicatorPopup.lbIndicators.SelectedIndex = -1;
        // Price-pane and volume labels pass a null reference, and every other mode passes the
        // label's own indicator reference to the add popup.
        _indicatorPopup.Reference = Label.Mode == IndicatorLabelMode.PricePane ||  Label.Mode == IndicatorLabelMode.Volume ? null : Label.GetIndicatorReference();

        _popupAddIndicator.HorizontalOffset = -8;
        _popupAddIndicator.VerticalOffset = -248;
        _popupAddIndicator.IsOpen = true;
        // Returning here skips the close below, so this menu stays open while the add popup opens
        // beside it.
        return;
      }
      Popup.IsOpen = false;
      Label.border.BorderBrush = new SolidColorBrush(Colors.Transparent);
    }
  }
}
