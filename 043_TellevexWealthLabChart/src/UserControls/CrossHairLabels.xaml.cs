/*
 * Shows a crosshair's date and numeric value in two text blocks, and re-declares Background and
 * Foreground so colors also reach the inner layout root and both text blocks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Diagnostics.CodeAnalysis;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public partial class CrossHairLabels : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CrossHairLabels()
        {
            InitializeComponent();
        }

        #region Public Interface

        /// <summary>
        /// Because this hides the base property with new, only code that holds a CrossHairLabels
        /// reference reaches this setter and recolors LayoutRoot.
        /// </summary>
        public new Brush Background
        {
            get
            {
                return base.Background;
            }
            set
            {
                base.Background = value;
                LayoutRoot.Background = value;
            }
        }

        public new Brush Foreground
        {
            get
            {
                return base.Foreground;
            }
            set
            {
                base.Foreground = value;
                tbkDate.Foreground = value;
                tbkValue.Foreground = value;
            }
        }

        public string Date
        {
            get
            {
                return this.tbkDate.Text;
            }
            set
            {
                this.tbkDate.Text = value;
            }
        }

        public double Value
        {
            get
            {
                // Reads back the formatted text, so 1234.567 set earlier returns 1234.57 under
                // en-US culture; text that is not a number makes this throw.
                return Double.Parse(this.tbkValue.Text);
            }
            set
            {
                this.tbkValue.Text = value.ToString("N2");
            }
        }

        #endregion
    }
}
