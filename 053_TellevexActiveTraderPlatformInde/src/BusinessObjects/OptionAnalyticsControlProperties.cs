/*
 * Tells the hosting shell how the option analytics window may behave, through a single MEF export
 * of IControlProperties that the container shares among its imports. Every member returns a
 * constant, so the values never change at run time.
 */
using System.ComponentModel.Composition;
using Tellevex.Kali.CommonUI.Services;

using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionAnalyticsControlProperties : IControlProperties
    {
        #region Get
        /// <summary>
        /// Docking and collapsing are turned off, while linking, floating, maximizing, minimizing,
        /// closing and resizing in either direction are allowed.
        /// </summary>
        public bool CanDock
        {
            get { return false; }
        }

        public bool CanLink
        {
            get { return true; }
        }

        public bool CanFloat
        {
            get { return true; }
        }

        public bool CanMaximize
        {
            get { return true; }
        }

        public bool CanClose
        {
            get { return true; }
        }

        public bool CanMinimize
        {
            get { return true; }
        }

        public bool CanResizeHorizontally
        {
            get { return true; }
        }

        public bool CanResizeVertically
        {
            get { return true; }
        }

        public bool CanCollapse
        {
            get { return false; }
        }

        /// <summary>
        /// Returns NaN, so no collapsed height is given; this goes with CanCollapse being false.
        /// </summary>
        public double CollapsedHeight
        {
            get { return double.NaN; }
        }

        public string DisplayName
        {
            get { return "Option Analytics"; }
        }

        public string ContractName
        {
            get { return "OptionAnalyticsView"; }
        }

        public string HeaderContractName
        {
            get { return "OptionAnalyticsHeader"; }
        }

        /// <summary>
        /// 651 by 636 in WPF device-independent units: the same width as MinimumSize and 130 units
        /// taller than its 506.
        /// </summary>
        public Size InitialSize
        {
            get { return new Size(651d, 636d); }
        }

        public int MaxInstanceCount
        {
            get { return 4; }
        }

        public Size MinimumSize
        {
            get { return new Size(651d, 506d); }
        }
        #endregion Get
    }
}
