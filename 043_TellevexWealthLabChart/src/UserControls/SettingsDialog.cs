/*
 * Builds a modal WPF settings dialog from a helper's parameter types, labels and defaults,
 * previews each edit on the chart, and reads the edited values back. CreateUserInterface must run
 * first: it fills gridControls with label/control pairs in parameter order, and GetParameterValues
 * and PopulateFields find each parameter's control by its child index in that grid. Each editable
 * control's change event ends in OnParameterChanged, which acts only once _fullyCreated is true.
 * It then hands the dialog to the IndicatorManager, or applies the values to the drawing object in
 * Cdo through its helper. LineStyle combos enable or dim the thickness combo at the same position
 * across three parallel lists. Cancel and close undo the preview, Apply keeps it, and Remove rolls
 * back indicator changes and sets RemoveWasPressed for the caller.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Tellevex.Components;
    using Tellevex.WealthLab.Chart.DrawingObjectHelpers;
    using Tellevex.WealthLab.Chart.Enums;
    using Tellevex.WealthLab.Chart.IndicatorHelpers;
    using Tellevex.WealthLab.Chart.Models;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Settings Dialog.
    /// </summary>
    public partial class SettingsDialog
    {
        // Has the control interface fully been created ?
        private bool _fullyCreated;

        // for Edit mode of Drawing objects
        private HelperBase _helper;

        /// <summary>
        /// Descriptor of the indicator being edited. It may be null; CreateUserInterface then
        /// leaves each control's IsEnabled alone, and RefreshCoreDataSeriesCombos ignores a null
        /// descriptor and keeps this one.
        /// </summary>
        private IndicatorDescriptor _indDesc;

        // Overlays the indicators on a chart and manages them.
        private IndicatorManager _mgr;

        /// <summary>
        /// Parallel to _lineThicknessComboBoxs: holds the label of each Int row whose label
        /// contains THICKNESS, so EnableLineThickness can dim the label together with its combo.
        /// </summary>
        private List<TextBlock> _lintThicknessLabels;
        /// <summary>
        /// Thickness combos in parameter order; the n-th one is paired with the n-th entry of
        /// _lineStyleComboBoxs.
        /// </summary>
        private List<ChartComboBox> _lineThicknessComboBoxs;
        /// <summary>
        /// LineStyle combos in parameter order. CmbSelectionChanged and PopulateFields use a
        /// combo's position in this list as the index of the thickness combo to toggle.
        /// </summary>
        private List<ChartComboBox> _lineStyleComboBoxs;

        /// <summary>
        /// Spacing for labels and for controls that don't span the row: 5 above and below each row,
        /// 9 to the right.
        /// </summary>
        private readonly Thickness _margin = new Thickness(0, 5, 9, 5);
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsDialog" /> class.
        /// </summary>
        public SettingsDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Helper passed to the last CreateUserInterface call; null before the first call.
        /// </summary>
        internal HelperBase Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Drawing object being edited. When set, each change is applied to it and the chart is
        /// regenerated, and Cancel or close restore its saved parameters.
        /// </summary>
        internal ChartDrawingObject Cdo { get; set; }

        /// <summary>
        /// Descriptor from CreateUserInterface, replaced when RefreshCoreDataSeriesCombos receives
        /// a non-null one.
        /// </summary>
        internal IndicatorDescriptor IndicatorDescriptor
        {
            get { return _indDesc; }
        }

        /// <summary>
        /// Gets or sets whether the Remove button has been clicked.
        /// </summary>
        /// <value><c>true</c> if remove was pressed; otherwise, <c>false</c>.</value>
        public bool RemoveWasPressed { get; set; }

        /// <summary>
        /// Shows the dialogue box as a modal window
        /// </summary>
        public new void Show()
        {
            // Cleared on every showing so a Remove from an earlier session doesn't carry over;
            // RemoveClick sets it again.
            RemoveWasPressed = false;
            // The owner is the application's main window when there is one, so CenterOwner places
            // the dialog over it; with no main window no owner is set.
            Window parent = Application.Current.MainWindow;
            if (parent != null)
            {
                this.Owner = parent;
            }
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Blocks until a button handler sets DialogResult, which closes the window.
            this.ShowDialog();
        }

        /// <summary>
        /// Creates the user interface.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="indDesc">The ind desc.</param>
        /// <param name="mgr">The MGR.</param>
        public void CreateUserInterface(HelperBase helper, IndicatorDescriptor indDesc, IndicatorManager mgr)
        {
            // Clearing rows and children first allows the method to be called again on the same
            // dialog. The child order rebuilt below, a label and then a control per parameter, is
            // what GetParameterValues and PopulateFields index into.
            this.gridControls.RowDefinitions.Clear();
            this.gridControls.Children.Clear();
            _indDesc = indDesc;
            _helper = helper;
            _mgr = mgr;
            // New lists on each build, so pairing indices start from zero again.
            _lintThicknessLabels = new List<TextBlock>();
            _lineThicknessComboBoxs = new List<ChartComboBox>();
            _lineStyleComboBoxs = new List<ChartComboBox>();

            ParameterType[] paramTypes = _helper.ParameterTypes;

            // The title is set even when the helper has no parameters.
            TextBlockTitle.Text = _helper.FriendlyName;
            TextBlockTitle.Style = Application.Current.Resources["TellevexChartTextBlockStyle"] as Style;

            // A helper without parameter types gets only the title: no rows are added, the buttons
            // keep their XAML visibility, and _fullyCreated is not set by this call.
            if (paramTypes == null)
            {
                return;
            }

            object[] paramDefaults = _helper.ParamDefaults;
            string[] paramLabels = _helper.ParameterLabels;

            for (int i = 0; i < paramTypes.Length; i++)
            {
                // One auto-height row per parameter; the row index equals the parameter index i.
                var row = new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) };
                this.gridControls.RowDefinitions.Add(row);

                // since we are creating the settings dialog, assume the OK and Cancel buttons will always be visible
                this.applyButton.Visibility = Visibility.Visible;
                this.cancelButton.Visibility = Visibility.Visible;

                TextBlock lbl = null;

                // check if is the description label
                if (paramTypes[i] != ParameterType.Custom || helper is GannFanHelper)
                {
                    // Every non-Custom parameter gets a label in column 0. GannFanHelper's Custom
                    // parameter also gets one, which is why the index calculation in
                    // GetParameterValues and PopulateFields tests for GannFanHelper.
                    lbl = new TextBlock
                        {
                            Margin = _margin,
                            Text = paramLabels[i],
                            VerticalAlignment = VerticalAlignment.Center,
                            Style = Application.Current.Resources["TellevexChartLabelTextBlockStyle"] as Style
                        };
                    Grid.SetRow(lbl, i);

                    this.gridControls.Children.Add(lbl);
                    // A label reading exactly "Gann Lines" is still added, so it keeps its child
                    // slot, but it is hidden and moved to the top.
                    if (lbl.Text == "Gann Lines")
                    {
                        lbl.VerticalAlignment = VerticalAlignment.Top;
                        lbl.Margin = new Thickness(20, 20, 0, 0);
                        lbl.Visibility = Visibility.Collapsed;
                    }
                    //This for hides the StackPanelLineType
                    StackPanelLineType.Visibility = Visibility.Collapsed;
                }

                else
                {
                    //This for show the StackPanelLineType
                    StackPanelLineType.Visibility = Visibility.Visible;
                }

                // StackPanelLineType is rewritten on every pass, so the last parameter decides.
                // The panel ends up visible only if that parameter is Custom and the helper is not
                // GannFanHelper.
                FrameworkElement el;
                switch (paramTypes[i])
                {
                    case ParameterType.Color:
                        {
                            var cbx = new ColorComboBox
                            {
                                Style = Application.Current.Resources["TellevexChartColorComboBoxStyle"] as Style
                            };
                            cbx.SelectionChanged += this.CmbSelectionChanged;
                            cbx.Height = 20;
                            cbx.Width = 100;
                            cbx.HorizontalAlignment = HorizontalAlignment.Left;
                            cbx.ItemTemplate = this.Resources["ColorComboTemplate"] as DataTemplate;
                            // The default must be a boxed Color; the unboxing cast throws
                            // InvalidCastException for any other type.
                            cbx.SelectedColor = ((Color)paramDefaults[i]); 
                            el = cbx;
                        }

                        break;
                    case ParameterType.DataSeries:
                        {
                            var cbx = new CoreDataSeriesComboBox();
                            cbx.SelectionChanged += this.CmbSelectionChanged;
                            // Selecting an item only works against items the combo already holds,
                            // so Refresh loads it before the default is selected.
                            cbx.Refresh(mgr, indDesc);
                            cbx.SelectedItem = paramDefaults[i];
                            cbx.Height = 20;
                            cbx.Width = 100;
                            cbx.HorizontalAlignment = HorizontalAlignment.Left;
                            cbx.Style = Application.Current.Resources["TellevexChartCoreDataSeriesComboBoxStyle"] as Style;

                            el = cbx;
                        }

                        break;
                    case ParameterType.Double:
                        {
                            // Labels are matched case-insensitively: any label containing
                            // "opacity" gets a slider, and every other double gets a text box.
                            if (paramLabels[i].ToUpper().Contains("OPACITY"))
                            {
                                var sld = new OpacitySlider();
                                sld.ValueChanged += this.Sld_ValueChanged;
                                sld.Value = Convert.ToDouble(paramDefaults[i]);
                                el = sld;
                            }
                            else
                            {
                                var tbx = new TextBox();
                                tbx.Style = Application.Current.Resources["TellevexChartTextBoxStyle"] as Style;
                                tbx.TextChanged += this.TxtTextChanged;
                                // N2 formats with the current culture and two decimals; for
                                // example, 1234.5 becomes "1,234.50" under en-US, and
                                // GetParameterValues parses it back. The cast needs a boxed
                                // double, so a boxed int default throws.
                                tbx.Text = ((double)paramDefaults[i]).ToString("N2");
                                el = tbx;
                            }
                        }

                        break;
                    case ParameterType.Int:
                        {
                            // An Int whose label contains "thickness" becomes a fixed combo of 1
                            // to 7 and is recorded for line style pairing. lbl is never null here,
                            // because every Int parameter gets a label.
                            if (paramLabels[i].ToUpper().Contains("THICKNESS"))
                            {
                                ChartComboBox cbx = new ChartComboBox();
                                cbx.Style = Application.Current.Resources["TellevexChartComboBoxStyle"] as Style;
                                cbx.SelectionChanged += this.CmbSelectionChanged;
                                cbx.Height = 20;
                                cbx.ItemTemplate = this.Resources["LineThicknessComboTemplate"] as DataTemplate;
                                cbx.Items.Add(1);
                                cbx.Items.Add(2);
                                cbx.Items.Add(3);
                                cbx.Items.Add(4);
                                cbx.Items.Add(5);
                                cbx.Items.Add(6);
                                cbx.Items.Add(7);
                                // SelectedItem matches boxed ints by value. A default outside 1 to
                                // 7 selects nothing, and GetParameterValues then reads
                                // Convert.ToInt32(null), which is 0.
                                cbx.SelectedItem = Convert.ToInt32(paramDefaults[i]);
                                cbx.Width = 100;
                                cbx.HorizontalAlignment = HorizontalAlignment.Left;
                                el = cbx;
                                _lineThicknessComboBoxs.Add(cbx);
                                _lintThicknessLabels.Add(lbl);
                            }
                            else
                            {
                                var nud = new RadNumericUpDown();
                                nud.Style = Application.Current.Resources["TellevexChartNumericUpDownStyle"] as Style;

                                int max = Int32.MaxValue;
                                int min = Int32.MinValue;
                                // The out arguments overwrite both initial values, so the range
                                // comes entirely from the helper for parameter i; note that max is
                                // passed first, then min.
                                helper.GetIntParameterRange(i, out max, out min);

                                nud.Maximum = max;
                                nud.Minimum = min;
                                nud.ValueChanged += this.NudValueChanged;
                                nud.Height = 20;
                                nud.Width = 100;
                                nud.IsInteger = true;
                                nud.NumberDecimalDigits = 0;
                                // A cleared box reads back in GetParameterValues as this
                                // NullValue, which is the minimum; with min 1, for example, an
                                // emptied field yields 1.
                                nud.NullValue = min.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                nud.HorizontalAlignment = HorizontalAlignment.Left;
                                nud.Value = Convert.ToInt32(paramDefaults[i]);
                                el = nud;
                            }
                        }

                        break;
                    case ParameterType.Enum:
                        {
                            ChartComboBox cbx = new ChartComboBox();
                            cbx.Style = Application.Current.Resources["TellevexChartComboBoxStyle"] as Style;
                            cbx.SelectionChanged += this.CmbSelectionChanged;
                            // The items are all values of the default's enum type. A default that
                            // isn't an enum leaves the combo empty. Nothing is selected here;
                            // PopulateFields makes the selection.
                            Enum valueDefault = _helper.ParamDefaults[i] as Enum;
                            if (valueDefault != null)
                            {
                                object[] enumValues = EnumHelper.GetValues(valueDefault.GetType());
                                foreach (object e in enumValues)
                                {
                                    cbx.Items.Add(e);
                                }
                            }

                            cbx.Height = 20;
                            cbx.Width = 100;
                            cbx.HorizontalAlignment = HorizontalAlignment.Left;
                            el = cbx;
                        }

                        break;
                    case ParameterType.LineStyle:
                        {
                            ChartComboBox cbx = new ChartComboBox();
                            cbx.Style = Application.Current.Resources["TellevexChartComboBoxStyle"] as Style;
                            cbx.SelectionChanged += this.CmbSelectionChanged;
                            cbx.Height = 20;
                            cbx.Width = 100;
                            cbx.HorizontalAlignment = HorizontalAlignment.Left;
                            ObservableCollection<LineStyleInfo>
                                list = GetLineStyleList(helper);
                            cbx.ItemsSource = list;
                            cbx.ItemTemplate = this.Resources["LineStyleComboTemplate"] as DataTemplate;
                            // Selects the first style equal to the default. If the helper doesn't
                            // accept the default style, nothing is selected, and
                            // GetParameterValues falls back to the helper's default.
                            cbx.SelectedItem =
                                (from lsi in list where lsi.LineStyle == ((LineStyleType)paramDefaults[i]) select lsi)
                                    .FirstOrDefault();
                            el = cbx;
                            //store this combo box so we can change the line thickness depending on the whether the LineStyleType
                            //is one that should have a thickness adjustment
                            _lineStyleComboBoxs.Add(cbx);
                        }

                        break;
                    case ParameterType.String:
                        {
                            var tbx = new TextBox();
                            tbx.Style = Application.Current.Resources["TellevexChartTextBoxStyle"] as Style;
                            tbx.TextChanged += this.TxtTextChanged;
                            tbx.Width = 140;
                            // The cast throws if the default is not a string.
                            tbx.Text = (string)paramDefaults[i];
                            el = tbx;
                        }

                        break;
                    case ParameterType.StringReadOnly:
                        {
                            // read-only strings are meant for description labels
                            var txt = new TextBlock
                            {
                                Width = 140,
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Text = (string)paramDefaults[i],
                                Style = Application.Current.Resources["TellevexChartLabelTextBlockStyle"] as Style
                            };
                            // A TextBlock has no change event and is not a Control, so it never
                            // triggers a preview and the enable step below skips it.
                            el = txt;
                        }

                        break;
                    case ParameterType.Bool:
                        {
                            var cbx = new CheckBox
                            {
                                Style = Application.Current.Resources["TellevexChartCheckBoxStyle"] as Style
                            };
                            // Checked and Unchecked both go to the same handler, so a toggle in
                            // either direction is previewed.
                            cbx.Checked += this.CbxChecked;
                            cbx.Unchecked += this.CbxChecked;
                            cbx.IsChecked = (bool)paramDefaults[i];
                            cbx.Margin = new Thickness(0, 1, 9, 1);
                            el = cbx;
                        }

                        break;
                    default:
                        // Custom, and any type without its own case, asks the helper for a
                        // settings part. Anything that isn't an ICustomSettingsPart, including
                        // null, ends in an ArgumentException.
                        el = helper.GetSettingsPart(paramDefaults[i], indDesc);
                        if (!(el is ICustomSettingsPart))
                        {
                            el = null;
                        }

                        if (el == null)
                        {
                            throw new ArgumentException("Unknown ParameterType: " + paramTypes[i]);
                        }

                        ICustomSettingsPart customPart = el as ICustomSettingsPart;
                        if (customPart != null)
                        {
                            // Changes made inside the part flow to OnParameterChanged like those
                            // of the built-in controls, and GetParameterValues later reads the
                            // part's Settings back.
                            customPart.SettingsChanged += this.PartValueChanged;
                            customPart.Settings = paramDefaults[i];
                        }

                        break;
                }
                Grid.SetRow(el, i);
                // Custom parts of these four helpers take the whole row across three columns from
                // column 0. Every other control sits in column 1 beside its label, with the shared
                // margin.
                if ((paramTypes[i] == ParameterType.Custom) &&
                     ((helper is GannFanHelper)
                     || (helper is FibRetracementHelper)
                     || (helper is OscillatorHelper)
                     || (helper is KSTSMAHelper)))
                {
                    Grid.SetColumnSpan(el, 3);
                    Grid.SetColumn(el, 0);
                }
                else
                {
                    el.Margin = _margin;
                    Grid.SetColumn(el, 1);
                }

                // Only Control-derived elements can be disabled. The descriptor decides by the
                // parameter's label.
                Control lbx = el as Control;
                if (lbx != null && indDesc != null)
                {
                    lbx.IsEnabled = indDesc.IsParameterEnabled(helper.ParameterLabels[i]);
                }

                // Added after its label, keeping the label/control pairs in parameter order.
                this.gridControls.Children.Add(el);
            }

            // From here on, control events are forwarded by OnParameterChanged.
            _fullyCreated = true;
        }

        #region Line Thickness
        /// <summary>
        /// Copies, in collection order, each entry of the shared LineStyleInfoCollection that the
        /// helper accepts into a new list, which becomes one combo's ItemsSource.
        /// </summary>
        private ObservableCollection<LineStyleInfo> GetLineStyleList(HelperBase helper)
        {
            ObservableCollection<LineStyleInfo> list = new ObservableCollection<LineStyleInfo>();
            LineStyleInfoCollection.Instance.Where(lsi => helper.IsLineStyleAppliable(lsi.LineStyle)).
                ToList().ForEach(lst => list.Add(lst));
            return list;
        }

        #endregion

        #region Events

        /// <summary>
        /// Every change handler ends in OnParameterChanged, so the _fullyCreated check lives in one
        /// place.
        /// </summary>
        private void PartValueChanged(object sender, RoutedEventArgs e)
        {
            OnParameterChanged();
        }

        private void CbxChecked(object sender, RoutedEventArgs e)
        {
            OnParameterChanged();
        }

        private void NudValueChanged(object sender, EventArgs e)
        {
            // only allow the updates to display if the Settings Dialog has fully been created
            // and therefore all fields initialized.
            OnParameterChanged();
        }

        private void Sld_ValueChanged(object sender, RoutedEventArgs e)
        {
            OnParameterChanged();
        }

        /// <summary>
        /// A change in a LineStyle combo finds that combo's position in _lineStyleComboBoxs.
        /// Choosing Histogram dims the thickness combo at the same position; for example, the
        /// second style combo set to Histogram disables the second thickness combo. Other combos
        /// find no match and only trigger the preview.
        /// </summary>
        private void CmbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_fullyCreated && _lineStyleComboBoxs != null)
            {
                for (int i = 0; i < _lineStyleComboBoxs.Count; i++)
                {
                    ChartComboBox cb = _lineStyleComboBoxs[i];

                    if ((cb != null) && cb == sender && ((cb).SelectedItem != null))
                    {
                        LineStyleType ls = (cb.SelectedItem as LineStyleInfo).LineStyle;

                        EnableLineThickness(i, ls == LineStyleType.Histogram ? false : true);
                    }
                }
            }

            OnParameterChanged();
        }

        private void TxtTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            OnParameterChanged();
        }

        #endregion

        /// <summary>
        /// Does nothing until _fullyCreated is true. The manager, if present, gets the whole dialog
        /// to read values from; a drawing object, if present, is updated and redrawn. Both can run
        /// on the same change.
        /// </summary>
        private void OnParameterChanged()
        {
            if (_fullyCreated)
            {
                // display change using Indicator Manager
                if (_mgr != null)
                {
                    _mgr.DisplayParameterChange(this);
                }

                if (Cdo != null)
                {
                    ShowChangeInCdo(); // display change
                }
            }
        }

        /// <summary>
        /// Gets the values of the Settings Dialog in the order of the helper's definition.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <returns>An array of parameter values.</returns>
        internal object[] GetParameterValues(HelperBase helper)
        {
            // One slot per parameter; a slot whose control is not of the expected type stays null.
            object[] paramValues = new object[helper.ParameterTypes.Length];

            ParameterType[] paramTypeList = helper.ParameterTypes;

            for (
                int i = 0;
                i < paramTypeList.Length; i++
            )
            {
                // custom fields are not actually prepended by a description label, so we must check the type of
                // the parameter to determine the offset between the index of the parameter and element in the
                // settings dialog
                int gridChildIndex = (i * 2) + 1;
                // Example: for parameters Int and Color the children are label, box, label, combo,
                // so parameter 1 is read at 1*2+1 = 3. A single Custom parameter of a helper other
                // than GannFanHelper sits at index 0.
                if ((paramTypeList[i] == ParameterType.Custom) && !(helper is GannFanHelper))
                {
                    gridChildIndex = i * 2; // custom fields don't have a label, so use the even index
                }

                // Reads directly from gridControls.Children, so the grid must still hold the
                // children that CreateUserInterface built for this same helper.
                FrameworkElement el = this.gridControls.Children[gridChildIndex] as FrameworkElement;
                switch (paramTypeList[i])
                {
                    case ParameterType.Color:
                        {
                            ColorComboBox cbx = el as ColorComboBox;
                            if (cbx != null)
                            {
                                paramValues[i] = cbx.SelectedColor;
                            }
                        }

                        break;
                    case ParameterType.DataSeries:
                        {
                            CoreDataSeriesComboBox cbx = el as CoreDataSeriesComboBox;
                            if (cbx != null)
                            {
                                paramValues[i] = cbx.SelectedItem;
                            }
                        }

                        break;
                    case ParameterType.Double:
                        {
                            TextBox tb = el as TextBox;
                            try
                            {
                                if (tb != null)
                                {
                                    // Double.Parse uses the current culture and accepts the group
                                    // separators that N2 wrote. Text that won't parse, such as
                                    // "abc", yields 2.0 through the catch, as does an element that
                                    // is neither a text box nor a slider.
                                    paramValues[i] = Double.Parse(tb.Text);
                                }
                                else
                                {
                                    OpacitySlider sld = el as OpacitySlider;
                                    if (sld != null)
                                    {
                                        // The slider value is rounded to two decimals, e.g. 0.456
                                        // becomes 0.46.
                                        paramValues[i] = Math.Round(Convert.ToDouble(sld.Value), 2);
                                    }
                                    else
                                        paramValues[i] = 2.0;
                                }

                            }
                            catch
                            {
                                paramValues[i] = 2.0;
                            }
                        }

                        break;
                    case ParameterType.Int:
                        {
                            RadNumericUpDown nud = el as RadNumericUpDown;
                            if (nud != null)
                            {
                                // A cleared numeric box has a null Value and yields its NullValue,
                                // the range minimum. The thickness combo yields its selected
                                // number, or 0 when nothing is selected.
                                paramValues[i] = nud.Value != null ?
                                                 Convert.ToInt32(nud.Value) :
                                                 Convert.ToInt32(nud.NullValue);
                            }
                            else
                            {
                                ChartComboBox cbx = el as ChartComboBox;
                                if (cbx != null)
                                {
                                    paramValues[i] = Convert.ToInt32(cbx.SelectedItem);
                                }

                            }
                        }
                        break;
                    case ParameterType.Enum:
                        {
                            ChartComboBox cbx = el as ChartComboBox;
                            if (cbx != null)
                            {
                                // The selected enum value is returned as is; null when nothing is
                                // selected.
                                paramValues[i] = cbx.SelectedItem;
                            }
                        }

                        break;
                    case ParameterType.LineStyle:
                        {
							ChartComboBox cbx = el as ChartComboBox;
                            if (cbx != null)
                            {
                                LineStyleInfo lsi = cbx.SelectedItem as LineStyleInfo;
                                // Falls back to the helper's default style when nothing is
                                // selected.
                                paramValues[i] = lsi != null ? lsi.LineStyle : helper.ParamDefaults[i];
                            }
						}
						break;
                  
                    case ParameterType.String:
                        {
                            TextBox tbx = el as TextBox;
                            if (tbx != null)
                            {
                                paramValues[i] = tbx.Text;
                            }
                        }

                        break;
                    case ParameterType.StringReadOnly:
                        {
                            TextBlock txt = el as TextBlock;
                            if (txt != null)
                            {
                                paramValues[i] = txt.Text;
                            }
                        }

                        break;
                    case ParameterType.Bool:
                        {
                            CheckBox cbx = el as CheckBox;
                            if (cbx != null)
                            {
                                // Comparing with true turns an indeterminate (null) state into
                                // false.
                                paramValues[i] = (cbx.IsChecked == true);
                            }
                        }

                        break;
                    case ParameterType.Custom:
                        {
                            // The part is reached through UserControl, so a part that is not a
                            // UserControl leaves the slot null.
                            UserControl customEl = el as UserControl;
                            ICustomSettingsPart part = customEl as ICustomSettingsPart;
                            if (part != null)
                            {
                                paramValues[i] = part.Settings;
                            }
                        }

                        break;
                    default:
                        // Reading an unknown type throws, while PopulateFields skips one.
                        throw new ArgumentException("Unknown ParameterType: " + paramTypeList[i]);
                }
            }

            return paramValues;
        }

        #region Line Thickness

        /// <summary>
        /// Does nothing unless all three lists exist, have equal lengths and contain index. A
        /// helper with two line styles but only one thickness combo, for example, never has its
        /// thickness toggled. A disabled combo and its label are also drawn at half opacity.
        /// </summary>
        private void EnableLineThickness(int index, Boolean enable)
        {
            if (_lintThicknessLabels == null ||
                _lineThicknessComboBoxs == null ||
                _lineStyleComboBoxs == null ||
                (_lintThicknessLabels.Count != _lineStyleComboBoxs.Count) ||
                (_lintThicknessLabels.Count != _lineThicknessComboBoxs.Count) ||
                (index > _lintThicknessLabels.Count - 1))
                return;

            ChartComboBox cbx = _lineThicknessComboBoxs[index];
            TextBlock lbl = _lintThicknessLabels[index];

            if (cbx == null || lbl == null)
                return;

            cbx.IsEnabled = enable;

            if (enable)
            {
                cbx.Opacity = 1;
                lbl.Opacity = 1;
            }
            else
            {
                cbx.Opacity = .5;
                lbl.Opacity = .5;
            }
        }
   
        #endregion

        /// <summary>
        /// Populates controls in the Settings Dialog with values provided.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="parameters">The parameters.</param>
        internal void PopulateFields(HelperBase helper, List<object> parameters)
        {
            /* do not display parameter changes when populating fields, or this will cause
             * a continuous flicker on the chart
             */
            _fullyCreated = false;

            // Loops over the supplied values and looks up each type at the same index, so
            // parameters must not be longer than the helper's type list.
            ParameterType[] paramTypeList = helper.ParameterTypes;
            // Counts the LineStyle parameters seen so far. _lineStyleComboBoxs was filled in the
            // same order, so this count is the index of the thickness combo to toggle.
            int cbxIndex = 0;

            for (
                int i = 0;
                i < parameters.Count; i++
            )
            {
                // custom fields are not actually prepended by a description label, so we must check the type of
                // the parameter to determine the offset between the index of the parameter and element in the
                // settings dialog
                int gridChildIndex = (i * 2) + 1;
                // Same child index rule as GetParameterValues.
                if ((paramTypeList[i] == ParameterType.Custom) && !(helper is GannFanHelper))
                {
                    gridChildIndex = i * 2; // custom fields don't have a label, so use the even index
                }

                FrameworkElement el = this.gridControls.Children[gridChildIndex] as FrameworkElement;
                switch (paramTypeList[i])
                {
                    case ParameterType.Color:
                        {
                             ColorComboBox cbx = el as ColorComboBox;
                            if (cbx != null)
                            {
                                // The casts in this method need the exact boxed types (Color,
                                // double, string, bool, LineStyleType) and throw otherwise.
                                cbx.SelectedColor = ((Color)parameters[i]);
                            }
                        }

                        break;
                    case ParameterType.DataSeries:
                        {
                            CoreDataSeriesComboBox cbx = el as CoreDataSeriesComboBox;
                            if (cbx != null)
                            {
                                cbx.SelectedItem = parameters[i];
                            }
                        }

                        break;
                    case ParameterType.Double:
                        {
                            TextBox tb = el as TextBox;
                            if (tb != null)
                            {
                                // Same N2 formatting as CreateUserInterface, so the text parses
                                // back through GetParameterValues.
                                tb.Text = ((double)parameters[i]).ToString("N2");
                            }
                            else
                            {
                                OpacitySlider sld = el as OpacitySlider;
                                if (sld != null)
                                {
                                    sld.Value = Convert.ToDouble(parameters[i]);
                                }
                            }
                        }
                        break;
                    case ParameterType.Int:
                        {
                            RadNumericUpDown nud = el as RadNumericUpDown;
                            if (nud != null)
                            {
                                nud.Value = Convert.ToInt32(parameters[i]);
                            }
                            else
                            {
                                ChartComboBox cbx = el as ChartComboBox;
                                if (cbx != null)
                                {
                                    // Thickness is selected by value among 1 to 7; any other
                                    // number selects nothing.
                                    cbx.SelectedItem = Convert.ToInt32(parameters[i]);
                                }
                            }
                        }

                        break;
                    case ParameterType.Enum:
                        {
                            ChartComboBox cbx = el as ChartComboBox;
                            if (cbx != null)
                            {
                                cbx.SelectedItem = parameters[i];
                            }
                        }

                        break;
                    case ParameterType.LineStyle:
                        {
                            ChartComboBox cbx = el as ChartComboBox;
                            if (cbx != null)
                            {
                                // _fullyCreated is false here, so CmbSelectionChanged doesn't
                                // toggle the thickness; it is done explicitly on the next line.
                                cbx.SelectedItem = LineStyleInfoCollection.Instance.Find((LineStyleType)parameters[i]);
                                //enable/disable selection of line thickness in comboboxes
                                EnableLineThickness(cbxIndex, ((LineStyleType)parameters[i] == LineStyleType.Histogram) ? false : true);
                                cbxIndex++;
                            }
                        }

                        break;
                    case ParameterType.String:
                        {
                            TextBox tbx = el as TextBox;
                            if (tbx != null)
                            {
                                tbx.Text = (string)parameters[i];
                            }
                        }

                        break;
                    case ParameterType.StringReadOnly:
                        {
                            TextBlock txt = el as TextBlock;
                            if (txt != null)
                            {
                                txt.Text = (string)parameters[i];
                            }
                        }

                        break;
                    case ParameterType.Bool:
                        {
                            CheckBox cbx = el as CheckBox;
                            if (cbx != null)
                            {
                                cbx.IsChecked = (bool)parameters[i];
                            }
                        }

                        break;
                    case ParameterType.Custom:
                        {
                            UserControl customEl = el as UserControl;
                            ICustomSettingsPart part = customEl as ICustomSettingsPart;
                            if (part != null)
                            {
                                part.Settings = parameters[i];
                            }
                        }

                        break;
                    default:
                        // Types without a case are skipped rather than rejected.
                        continue;
                }
            }

            // restore drawing via the helper
            _fullyCreated = true;
        }

        /// <summary>
        /// Keeps whatever was previewed. DialogResult true closes the modal window and makes
        /// ShowDialog return true.
        /// </summary>
        private void ApplyBtnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Undoes the preview on both paths, the manager's rollback and the drawing object's saved
        /// parameters, before closing with false.
        /// </summary>
        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            if (_mgr != null)
            {
                _mgr.RollbackParameterChange();
            }

            if (Cdo != null)
            {
                RestoreParametersCdo();
            }

            this.DialogResult = false;
        }

        /// <summary>
        /// Refreshes the core data series combos -- use sparingly to avoid flicker
        /// </summary>
        /// <param name="indDesc">The ind desc.</param>
        internal void RefreshCoreDataSeriesCombos(IndicatorDescriptor indDesc)
        {
            // A null descriptor leaves the combos and the stored descriptor untouched.
            if (indDesc == null)
            {
                return;
            }

            _indDesc = indDesc;

            // Refreshing can move the combos' selections; with the flag off, those changes are not
            // previewed one by one.
            _fullyCreated = false;
            foreach (var child in this.gridControls.Children)
            {
                if (child is CoreDataSeriesComboBox)
                {
                    var cbx = child as CoreDataSeriesComboBox;
                    cbx.Refresh(_mgr, _indDesc);
                }
            }

            _fullyCreated = true;
        }

        /// <summary>
        /// Unlike Cancel, only indicator changes are rolled back, and a drawing object keeps its
        /// previewed parameters. ShowDialog returns false, and the caller tells this apart from
        /// Cancel through RemoveWasPressed.
        /// </summary>
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (_mgr != null)
            {
                _mgr.RollbackParameterChange();
            }

            RemoveWasPressed = true;
            this.DialogResult = false;
        }

        #region CDO Code

        /// <summary>
        /// Looks up the helper registered for Cdo on its chart instead of using _helper, reads the
        /// dialog's values with it, applies them to the drawing object and regenerates the chart.
        /// </summary>
        private void ShowChangeInCdo()
        {
            Chart chart = Cdo.Pane.Chart;
            var helper = chart.DrawingObjects.FindHelper(Cdo);

            object[] parameters = GetParameterValues(helper);

            helper.ApplyParameterValues(Cdo, parameters);

            chart.Regenerate();
        }

        /// <summary>
        /// Restores the parameters.
        /// </summary>
        private void RestoreParametersCdo()
        {
            // Reverts the drawing object to its saved parameters, then redraws its chart.
            Cdo.RestoreParameters();

            Chart chart = Cdo.Pane.Chart;
            chart.Regenerate();
        }

        #endregion
        private void closeChartSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            if (_mgr != null)
            {
                // The close button rolls back indicator changes, and a drawing object gets back
                // its saved parameters, as with Cancel.
                _mgr.RollbackParameterChange();
            }

            if (Cdo != null)
            {
                RestoreParametersCdo();
            }

            // Setting DialogResult closes the window with false, the same result Cancel gives.
            this.DialogResult = false;
        }
    }
}
