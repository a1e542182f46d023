/*
 * Keeps an editable list of time/price ratio pairs for a settings panel and shows the same list in
 * the list box lbTimePrice. The Ratios and Settings setters both refill the single _ratios
 * instance in place and then redraw the list box. The add and remove buttons change the collection
 * and the list box together, so both keep the same order.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using DrawingObjects;
    using UserControls;

    #endregion

    /// <summary>
    /// TimePriceRatioSettings
    /// </summary>
    public partial class TimePriceRatioSettings : ICustomSettingsPart
    {
        #region Fields

        private readonly Chart _chart;
        /// <summary>
        /// Created once and never replaced, because the setters clear and refill it. Any reference
        /// handed out by Ratios or Settings therefore sees later edits.
        /// </summary>
        private readonly TimePriceRatios _ratios = new TimePriceRatios();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePriceRatioSettings"/> class.
        /// </summary>
        /// <param name="chart">The chart.</param>
        public TimePriceRatioSettings(Chart chart)
        {
            this._chart = chart;

            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ratios.
        /// </summary>
        /// <value>The ratios.</value>
        public TimePriceRatios Ratios
        {
            get { return this._ratios; }
            set
            {
                this._ratios.Clear();
                foreach (TimePriceRatio tpr in value)
                    this._ratios.Add(tpr);

                this.PopulateUI();
            }
        }

        #endregion

        #region Methods
        private void PopulateUI()
        {
            this.lbTimePrice.Items.Clear();
            foreach (TimePriceRatio tpr in this._ratios)
                this.lbTimePrice.Items.Add(tpr);
        }

        #endregion

        #region Event Handlers

        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty numeric box counts as 1, so with both boxes empty the pair added is 1 and
            // 1.
            TimePriceRatio tpr = new TimePriceRatio(Convert.ToInt32(this.numTime.Value ?? 1), Convert.ToInt32(this.numPrice.Value ?? 1));
            // A pair that the collection's Contains already reports is skipped, and the list box
            // is left as it was.
            if (!this._ratios.Contains(tpr))
            {
                this._ratios.Add(tpr);
                this.PopulateUI();
            }
        }

        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.lbTimePrice.SelectedIndex == -1)
                return;

            // The selected item is read before RemoveAt because removing the row changes the
            // selection. Only that row is removed, rather than redrawing the whole list.
            TimePriceRatio tpr = (TimePriceRatio)this.lbTimePrice.SelectedItem;
            this.lbTimePrice.Items.RemoveAt(this.lbTimePrice.SelectedIndex);

            this._ratios.Remove(tpr);
        }

        #endregion

        #region ICustomSettingsPart Members

        /// <summary>
        /// Occurs when the part has settings that have changed.
        /// </summary>
        public event System.Windows.RoutedEventHandler SettingsChanged;

        /// <summary>
        /// Gets or sets the settings for the part.
        /// </summary>
        public object Settings
        {
            get { return this._ratios; }
            set
            {
                // A null value or a value of another type is ignored, and the current ratios and
                // list stay unchanged.
                TimePriceRatios ratios = value as TimePriceRatios;

                if (ratios != null)
                {
                    this._ratios.Clear();
                    this._ratios.AddRange(ratios);

                    PopulateUI();
                }
            }
        }

        #endregion
    }
}
