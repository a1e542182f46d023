/*
 * A WPF label that shows an indicator's name, colour swatches and current values in a chart pane,
 * and opens a popup menu for adding, modifying or deleting indicators. Labels are pooled in a
 * static queue: RetainInstance clears a label's references and enqueues it, and CreateInstance
 * either dequeues one and resets its visuals or constructs a new one. Descriptor should be set
 * before Indicator, because the Indicator setter reads Descriptor.Helper and Descriptor.Indicators
 * to choose its text layout. UpdateLabels rewrites the values for a given bar, and RememberValues
 * and RestoreValues save and put back the three value texts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
  /// <summary>
  /// Interaction logic for IndicatorLabel.xaml
  /// </summary>
  public partial class IndicatorLabel : UserControl
  {
    /// <summary>
    /// Static, so one pool is shared by every IndicatorLabel; it holds labels handed back through
    /// RetainInstance until CreateInstance reuses them.
    /// </summary>
    private static readonly Queue<IndicatorLabel> _instances = new Queue<IndicatorLabel>();

    private IndicatorDescriptor _descriptor;
    private DataSeries _indicator;
    private IndicatorPopupMenu _menu;
    private IndicatorLabelMode _mode;
    private Popup _popup;
    /// <summary>
    /// Snapshots written by RememberValues; they stay null until it is first called, so an earlier
    /// RestoreValues sets the three texts to null.
    /// </summary>
    private string _txt1;
    private string _txt2;
    private string _txt3;

    public IndicatorLabel(Chart chart, IndicatorDescriptor descriptor)
    {
      // Set after InitializeComponent, so the setter finds the swatches and colours them, as it
      // does for pooled labels when CreateInstance sets Descriptor again.
      InitializeComponent();
      Descriptor = descriptor;

      Chart = chart;
    }

    public Chart Chart { get; set; }

    public IndicatorLabelMode Mode
    {
      get { return _mode; }
      // Only the elements each case names are changed: Simple and PricePane leave VolumeTooltip as
      // it was, and switching from PricePane to another mode does not restore IndBackground or the
      // margin, which CreateInstance resets for pooled labels. The menu is updated only if a click
      // has already created it.
      set
      {
        switch (value)
        {
          case IndicatorLabelMode.Normal:
            if (_menu != null)
            {
              _menu.ShowAddDeleteOnly = false;
            }
            arrow.Visibility = Visibility.Visible;
            rectColor.Visibility = Visibility.Visible;
            VolumeTooltip.Visibility = Visibility.Collapsed;
            break;
          case IndicatorLabelMode.Volume:
            if (_menu != null)
            {
              _menu.ShowAddDeleteOnly = true;
            }
            arrow.Visibility = Visibility.Visible;
            rectColor.Visibility = Visibility.Collapsed;
            VolumeTooltip.Visibility = Visibility.Visible;
            break;
          case IndicatorLabelMode.Simple:
            if (_menu != null)
            {
              _menu.ShowAddDeleteOnly = false;
            }
            arrow.Visibility = Visibility.Collapsed;
            rectColor.Visibility = Visibility.Collapsed;
            break;
          case IndicatorLabelMode.PricePane:
            if (_menu != null)
            {
              _menu.ShowAddDeleteOnly = false;
            }
            arrow.Visibility = Visibility.Collapsed;
            rectColor.Visibility = Visibility.Collapsed;
            IndBackground.Visibility = Visibility.Collapsed;
            pnlMain.Margin = new Thickness(-2, 0, 0, 0);
            break;
        }
        _mode = value;
      }
    }

    /// <summary>
    /// Declared with new, so it hides UserControl.Foreground; setting Foreground through a
    /// base-class reference skips the three child text elements.
    /// </summary>
    public new Brush Foreground
    {
      get { return base.Foreground; }
      set
      {
        base.Foreground = value;
        txtIndicator.Foreground = value;
        SubItemFirstName.Foreground = value;
        SubItemSecondName.Foreground = value;
      }
    }

    public string Text
    {
      get { return txtIndicator.Text; }
      set { txtIndicator.Text = value; }
    }

    public IndicatorDescriptor Descriptor
    {
      get { return _descriptor; }
      // Colours the main swatch from Helper.GetColor; for a MultipleStyle helper with at least two
      // series it shows the first two sub-item swatches and the third only with three or more. It
      // never hides a swatch, so reused labels depend on CreateInstance collapsing them first. The
      // null checks guard the XAML elements, which exist only after InitializeComponent.
      set
      {
        _descriptor = value;

        if (_descriptor != null && _descriptor.Helper != null)
        {
          if (rectColor != null)
          {
            rectColor.Stroke = new SolidColorBrush(Colors.Black);
            rectColor.Fill = new SolidColorBrush(_descriptor.Helper.GetColor(_descriptor));
          }

          // display sub item colors
          if (
            _descriptor.Helper.MultipleStyle &&
            _descriptor.Indicators.Count >= 2 &&
            rectColorSubItemFirst != null &&
            rectColorSubItemSecond != null &&
            rectColorSubItemThird != null)
          {
            // first row
            rectColorSubItemFirst.Visibility = Visibility.Visible;
            rectColorSubItemFirst.Stroke = new SolidColorBrush(Colors.Black);
            rectColorSubItemFirst.Fill =
              new SolidColorBrush(_descriptor.Helper.GetSubItemColorList(_descriptor)[0]);

            // second row
            rectColorSubItemSecond.Visibility = Visibility.Visible;
            rectColorSubItemSecond.Stroke = new SolidColorBrush(Colors.Black);
            rectColorSubItemSecond.Fill =
              new SolidColorBrush(_descriptor.Helper.GetSubItemColorList(_descriptor)[1]);

            // third row (some indicators like Ichimoku has 3 rows of sub items)
            if (_descriptor.Indicators.Count >= 3)
            {
              rectColorSubItemThird.Visibility = Visibility.Visible;
              rectColorSubItemThird.Stroke = new SolidColorBrush(Colors.Black);
              rectColorSubItemThird.Fill =
                new SolidColorBrush(_descriptor.Helper.GetSubItemColorList(_descriptor)[2]);
            }
          }
        }
      }
    }

    public DataSeries Indicator
    {
      get { return _indicator; }
      // Picks one of four layouts: MultipleStyle with three or more series, MultipleStyle with
      // exactly two, DualStyle, or a single value. Each shows the last element of the series it
      // reads, indexing each series by its own Count - 1.
      set
      {
        _indicator = value;
        if (_indicator != null)
        {
          IndicatorHelper ind = null;
          if (Descriptor != null)
          {
            ind = Descriptor.Helper;
          }

          // primary indicator text
          if (ind != null && ind.MultipleStyle && Descriptor.Indicators.Count >= 3) // at least 3 sub items (Ichimoku)
          {
            txtIndicator.Text = _indicator.Description;

            if (_indicator.Count > 0)
            {
              rectColor.Visibility = Visibility.Collapsed;
              // Values are shown in series order 0, 2, 1: the second line shows Indicators[2] and
              // the third shows Indicators[1], the same mapping UpdateLabels uses.
              SubItemFirstValue.Text = Descriptor.Indicators[0][Descriptor.Indicators[0].Count - 1].ToString("N2");
              SubItemSecondValue.Text = Descriptor.Indicators[2][Descriptor.Indicators[2].Count - 1].ToString("N2");
              SubItemSecondValue.Visibility = Visibility.Visible;
              SubItemThirdValue.Text = Descriptor.Indicators[1][Descriptor.Indicators[1].Count - 1].ToString("N2");
              SubItemThirdValue.Visibility = Visibility.Visible;
            }
          }
          else if (ind != null && ind.MultipleStyle && Descriptor.Indicators.Count == 2)
          {
            var h = ind as AroonHelper;
            if (h != null)
            {
              // Aroon helpers get a text built from their own name, sources and period rather than
              // the series description.
              txtIndicator.Text = String.Format("{0}({1},{2},{3})",
                                                h.FriendlyName, h.AroonUpSource.Description,
                                                h.AroonDownSource, h.Period);
            }
            else
            {
              txtIndicator.Text = _indicator.Description;
            }

            if (_indicator.Count > 0)
            {
              rectColor.Visibility = Visibility.Collapsed;
              SubItemFirstValue.Text = Descriptor.Indicators[0][Descriptor.Indicators[0].Count - 1].ToString("N2");
              SubItemSecondValue.Text = Descriptor.Indicators[1][Descriptor.Indicators[1].Count - 1].ToString("N2");
              SubItemSecondValue.Visibility = Visibility.Visible;
            }
          }

          // dual indicator text
          else if (ind != null && ind.DualStyle)
          {
            var desc = _indicator.Description;
            // A result of -1 means no bracket; 0 would keep the whole string anyway, so only a
            // positive index trims the name. Example: description "XYZ(Close,14)" with
            // DualAbbreviation "AB" becomes "AB(Close,14)".
            var indexOfBracket = desc.IndexOf('(');
            if (indexOfBracket > 0)
            {
              desc = _indicator.Description.Substring(indexOfBracket, desc.Length - indexOfBracket);
            }
            txtIndicator.Text = ind.DualAbbreviation + desc;

            SubItemFirstName.Text = ind.DualFirstName;
            SubItemFirstName.Visibility = Visibility.Visible;
            SubItemSecondName.Text = ind.DualSecondName;
            SubItemSecondName.Visibility = Visibility.Visible;
            if (_indicator.Count > 0)
            {
              SubItemFirstValue.Text = _indicator[_indicator.Count - 1].ToString("N2");
              // Indexes the second series with the first series' last index, so both series are
              // expected to have the same length.
              SubItemSecondValue.Text = Descriptor.Indicators[1][_indicator.Count - 1].ToString("N2");
              SubItemSecondValue.Visibility = Visibility.Visible;
            }
          }
          else
          {
            txtIndicator.Text = _indicator.Description;
            if (_indicator.Count > 0)
              SubItemFirstValue.Text = _indicator[_indicator.Count - 1].ToString("N2");
          }
        }
      }
    }

    /// <summary>
    /// A pooled label is reset to Normal first; its menu is null after RetainInstance, so only
    /// visuals change. The remaining lines undo what other modes and setters may have changed, and
    /// Descriptor is assigned after the sub-item swatches are collapsed, so its setter shows again
    /// only the ones the new descriptor needs.
    /// </summary>
    public static IndicatorLabel CreateInstance(Chart chart, IndicatorDescriptor descriptor)
    {
      if (_instances.Count > 0)
      {
        var il = _instances.Dequeue();

        //Since instance will be taken from the queue, set default mode to Normal
        il.Mode = IndicatorLabelMode.Normal;

        // override properties set
        il.border.BorderBrush = chart.IndicatorMenuArrowBrush;
        il.IndBackground.Visibility = Visibility.Visible;
        il.pnlMain.Margin = new Thickness(5, 0, 5, 0);
        il.SubItemFirstName.Visibility = Visibility.Collapsed;
        il.SubItemSecondName.Visibility = Visibility.Collapsed;
        il.SubItemSecondValue.Visibility = Visibility.Collapsed;
        il.SubItemThirdName.Visibility = Visibility.Collapsed;
        il.SubItemThirdValue.Visibility = Visibility.Collapsed;
        il.rectColorSubItemFirst.Visibility = Visibility.Collapsed;
        il.rectColorSubItemSecond.Visibility = Visibility.Collapsed;
        il.rectColorSubItemThird.Visibility = Visibility.Collapsed;


        il.Chart = chart;
        il.Descriptor = descriptor;
        il.VolumeTooltip.Visibility = Visibility.Visible;
        il.Visibility = Visibility.Visible;
        return il;
      }
      else
      {
        // A new label keeps the XAML defaults for its mode visuals, since Mode is not assigned
        // here.
        var il = new IndicatorLabel(chart, descriptor);
        return il;
      }
    }

    /// <summary>
    /// Clears the fields directly rather than through the setters, so the label keeps its old text,
    /// swatch colours and saved _txt values until it is reused; it is not hidden or detached here.
    /// </summary>
    public static void RetainInstance(IndicatorLabel lbl)
    {
      lbl._descriptor = null;
      lbl._menu = null;
      lbl._popup = null;
      lbl._indicator = null;
      lbl.Chart = null;

      _instances.Enqueue(lbl);
    }

    public IndicatorReference GetIndicatorReference()
    {
      // Volume mode builds a descriptor holding only the current series, so the reference index is
      // always 0.
      if (Mode == IndicatorLabelMode.Volume)
      {
        // we have exactly 1 indicator here, not support multiple indicator for volume
        var indDescriptor = new IndicatorDescriptor(null, null)
                              {
                                Indicators = {Indicator}
                              };
        return new IndicatorReference(indDescriptor, 0);
      }
      else
      {
        // Requires a non-null Descriptor; IndexOf yields -1 when Indicator is not among its
        // series.
        return new IndicatorReference(Descriptor, Descriptor.Indicators.IndexOf(Indicator));
      }
    }

    public void CloseIndicatorLabelPopups()
    {
      // The reference is dropped only when the popup is open; a closed popup stays referenced.
      if (_popup != null && _popup.IsOpen)
      {
        _popup.IsOpen = false;
        _popup = null;
      }
    }

    /// <summary>
    /// The bar index is passed straight to each series' indexer, so isBarAvailable true requires
    /// _indicator to be set and bar to lie within every series read. Volume values are formatted
    /// with no decimals (N0), all others with two (N2).
    /// </summary>
    public void UpdateLabels(int bar, bool isBarAvailable)
    {
      if (isBarAvailable)
      {
        if (Mode == IndicatorLabelMode.Volume)
        {
          SubItemFirstValue.Text = _indicator[bar].ToString("N0");
        }
        else
        {
          SubItemFirstValue.Text = _indicator[bar].ToString("N2");
        }

        // A DualStyle helper and a MultipleStyle helper with two series both take the second value
        // from Indicators[1].
        if (Descriptor != null && Descriptor.Helper != null && Descriptor.Helper.DualStyle)
        {
          SubItemSecondValue.Text = Descriptor.Indicators[1][bar].ToString("N2");
        }

        if (Descriptor != null && Descriptor.Helper != null && Descriptor.Helper.MultipleStyle &&
            Descriptor.Indicators.Count == 2)
        {
          SubItemSecondValue.Text = Descriptor.Indicators[1][bar].ToString("N2");
        }
        else if (Descriptor != null && Descriptor.Helper != null && Descriptor.Helper.MultipleStyle &&
                 Descriptor.Indicators.Count >= 3)
        {
          // three multiple indicator
          SubItemSecondValue.Text = Descriptor.Indicators[2][bar].ToString("N2");
          SubItemThirdValue.Text = Descriptor.Indicators[1][bar].ToString("N2");
        }
      }
      else
      {
        // handle Ichimoku
        if (Descriptor != null && Descriptor.Helper is IchimokuHelper)
        {
          // When no bar is available, an Ichimoku helper shows the first two series at their
          // LastValidBar instead of zeros; all other labels show "0.00" in every value.
          SubItemFirstValue.Text = Descriptor.Indicators[0][Descriptor.Indicators[0].LastValidBar].ToString("N2");
          SubItemSecondValue.Text = Descriptor.Indicators[1][Descriptor.Indicators[1].LastValidBar].ToString("N2");
          SubItemThirdValue.Text = "0.00";
        }
        else
        {
          SubItemFirstValue.Text = "0.00";
          SubItemSecondValue.Text = "0.00";
          SubItemThirdValue.Text = "0.00";
        }
      }
    }

    public void RememberValues()
    {
      // Saves the displayed values so RestoreValues can put them back after UpdateLabels has
      // overwritten them.
      _txt1 = SubItemFirstValue.Text;
      _txt2 = SubItemSecondValue.Text;
      _txt3 = SubItemThirdValue.Text;
    }

    public void RestoreValues()
    {
      SubItemFirstValue.Text = _txt1;
      SubItemSecondValue.Text = _txt2;
      SubItemThirdValue.Text = _txt3;
    }

    #region Event Handlers

    /// <summary>
    /// Does nothing without a chart or in Simple and PricePane modes. Each click builds a new popup
    /// and menu and replaces the earlier references, so CloseIndicatorLabelPopups only reaches the
    /// latest popup.
    /// </summary>
    private void pnlMain_Click(object sender, MouseButtonEventArgs e)
    {
      if (Chart == null) return;
      if (Mode == IndicatorLabelMode.Simple) return;
      if (Mode == IndicatorLabelMode.PricePane) return;

      _popup = new Popup {AllowsTransparency = true};
      _popup.Placement = PlacementMode.MousePoint;

      _menu = new IndicatorPopupMenu {Popup = _popup, Label = this, Manager = Chart.Indicators};
      _menu.ShowAddDeleteOnly = Mode == IndicatorLabelMode.Volume;
      // Labels whose helper derives from ComparisonIndicatorHelperBase lose the add item.
      if (_menu.lbiAddIndicator.Visibility == Visibility.Visible && _descriptor != null)
      {
        if (_descriptor.Helper is ComparisonIndicatorHelperBase)
        {
          _menu.lbiAddIndicator.Visibility = Visibility.Collapsed;
        }
      }
      _popup.Child = _menu;

      // The cast requires SubItemFirstValue.Foreground to be a SolidColorBrush; any other brush
      // type throws InvalidCastException.
      _menu.lbItems.Foreground = (SolidColorBrush)SubItemFirstValue.Foreground;
      if (!_popup.IsOpen)
      {
        _popup.HorizontalOffset = -8;
        _popup.VerticalOffset = -8;

        // Clearing the selection means no menu item shows as chosen when the popup opens.
        _menu.lbItems.SelectedIndex = -1;
        _popup.IsOpen = true;

        // Keeps the border highlighted while the menu is open; border_MouseLeave leaves it alone
        // as long as the popup is open.
        border.BorderBrush = Chart.IndicatorMenuArrowBrush;
      }
    }

    private void pnlMain_MouseUp(object sender, MouseButtonEventArgs e)
    {
      // Releases any mouse capture pnlMain holds once the button is released.
      pnlMain.ReleaseMouseCapture();
    }

    #endregion

    #region Internals

    internal void DeleteIndicator()
    {
      if (Chart == null || Chart.Bars == null) return;

      // The volume label is recognised by reference equality with Chart.Bars.Volume; it closes the
      // volume pane only when that pane exists and is visible.
      if (Indicator == Chart.Bars.Volume)
      {
        if (Chart.VolumePane != null && Chart.IsVolumePaneVisible)
        {
          Chart.VolumePane.ClosePane();
        }
      }
      else
      {
        if (Descriptor != null)
        {
          Chart.Indicators.DeleteIndicator(Descriptor, true);
        }
      }
    }

    internal void ModifyIndicator()
    {
      if (Chart != null)
      {
        // Passes Descriptor as it is, including null.
        Chart.Indicators.ModifyIndicator(Descriptor);
      }
    }

    #endregion

    #region Helpers

    private void border_MouseEnter(object sender, MouseEventArgs e)
    {
      // Highlights the border with the chart's arrow brush in every mode except Simple.
      if (Chart != null && Mode != IndicatorLabelMode.Simple)
      {
        border.BorderBrush = Chart.IndicatorMenuArrowBrush;
      }
    }

    private void border_MouseLeave(object sender, MouseEventArgs e)
    {
      if (_popup != null && _popup.IsOpen)
      {
        return;
      }

      if (Mode != IndicatorLabelMode.Simple)
      {
        border.BorderBrush = new SolidColorBrush(Colors.Transparent);
      }
    }

    /// <summary>
    /// White maps to black, and black or the ARGB colour 0xFF222222 maps to white; any other colour
    /// is returned as the same brush instance.
    /// </summary>
    private Brush getOppositeColor(SolidColorBrush brush)
    {
      //crude ...
      if (brush.Color.Equals(Colors.White))
        return new SolidColorBrush(Colors.Black);

      if (brush.Color.Equals(Colors.Black) || brush.Color.Equals(Color.FromArgb(0xff, 0x22, 0x22, 0x22))) //Color comparison using ==
        //operator doesn't work online.  Use equals only
        return new SolidColorBrush(Colors.White);

      return brush;
    }

    #endregion
  }
}
