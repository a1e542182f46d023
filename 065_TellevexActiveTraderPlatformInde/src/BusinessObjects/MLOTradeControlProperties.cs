namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using Kali.CommonUI.Services;

    /// <summary>
    /// Provides properties associated with the Multi-leg Option (MLO) Trade view.  These properties are used
    /// by the application shell when instantiating and displaying the view.  The properties represent default
    /// or initial values for the view.
    /// </summary>
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MLOTradeManagerControlProperties : IControlProperties
    {
        /// <summary>
        /// Indicates whether or not the control can be closed by the user.
        /// </summary>
        public Boolean CanClose
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates whether or not the control can be docked.
        /// </summary>
        public Boolean CanDock
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whhether or not the control can be floated as its own window.
        /// </summary>
        public Boolean CanFloat
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates whether or not the control can be linked.
        /// </summary>
        public Boolean CanLink
        {
            get { return true; }
        }

        /// <summary>
        /// Controls whether the control's tab be maximized.
        /// </summary>
        public Boolean CanMaximize
        {
            get { return false; }
        }

        /// <summary>
        /// Controls whether the control tab can be minimized.
        /// </summary>
        public Boolean CanMinimize
        {
            get { return true; }
        }

        /// <summary>
        /// Controls whether the control can be resized horizontally.
        /// </summary>
        public Boolean CanResizeHorizontally
        {
            get { return false; }
        }

        /// <summary>
        /// Controls whether the control can be resized vertically.
        /// </summary>
        public Boolean CanResizeVertically
        {
            get { return false; }
        }

        /// <summary>
        /// Controls whether the control can be collapsed.
        /// </summary>
        public Boolean CanCollapse
        {
            get { return true; }
        }

        /// <summary>
        /// The name of the MLO Trade contract.
        /// </summary>
        public String ContractName
        {
            // Names the view contract this property set goes with; changing it breaks the link to
            // that view.
            get { return "MLOTradeManagerView"; }
        }

        /// <summary>
        /// The name of the control to be displayed on the window's title bar.
        /// </summary>
        public String DisplayName
        {
            get { return "MLO TRADE"; }
        }

        /// <summary>
        /// The name of the header window to associated with the control.
        /// </summary>
        public String HeaderContractName
        {
            // The header view is looked up by this contract name, so it must match that view's
            // export.
            get { return "MLOTradeHeader"; }
        }

        /// <summary>
        /// The initial size of the control, once initialized.
        /// </summary>
        public Size InitialSize
        {
            // The view opens at 512 by 496 pixels. Resizing in both directions is off, so the size
            // is changed only by the view's own height rules.
            get { return new Size(MLOTradeManagerControlPropertiesConstants.InitialWidth, MLOTradeManagerControlPropertiesConstants.InitialHeight); }
        }

        /// <summary>
        /// The maximum number of instances of the control that can be associated with a workspace.
        /// </summary>
        public Int32 MaxInstanceCount
        {
            // Up to 20 of these views may be open in one workspace.
            get { return 20; }
        }

        /// <summary>
        /// Minimum Size overall for the control, in pixels.
        /// </summary>
        public Size MinimumSize
        {
            get { return new Size(100, 100); }
        }

        /// <summary>
        /// The height of the control, in pixels, when it's in collapsed mode.
        /// </summary>
        public Double CollapsedHeight
        {
            // Only the default collapsed height is given here; the taller collapsed and expanded
            // heights below are for leg counts and preview states.
            get { return MLOTradeManagerControlPropertiesConstants.DefaultCollapsedHeight; }
        }
    }

    /// <summary>
    /// Heights go up with more legs and with the preview shown. For example, expanded goes from 496
    /// to 516 with 4 legs and to 590 with 4 legs and preview, while collapsed goes from 365 to 385
    /// and to 466.
    /// </summary>
    public class MLOTradeManagerControlPropertiesConstants
    {
        /// <summary>
        /// Default height, in pixels, of the control in collapsed mode.
        /// </summary>
        public const Double DefaultCollapsedHeight = 365.0;
        /// <summary>
        /// Height, in pixels, of the control when 4 legs are displayed, but not the preview orders (collapsed mode).
        /// </summary>
        public const Double CollapsedHeightWhen4Legs = 385.0;
        /// <summary>
        /// Height, in pixels, of the control when preview orders are displayed with 3 or less legs (collapsed mode).
        /// </summary>
        public const Double CollapsedHeightWhenPreviewConfirm3OrLessLegs = 448.0;
        /// <summary>
        /// Height, in pixels, of the control when preview orders are displayed with 4 legs (collapsed mode).
        /// </summary>
        public const Double CollapsedHeightWhenPreviewConfirm4Legs = 466.0;
        /// <summary>
        /// Initial width, in pixels, of the control.
        /// </summary>
        public const Double InitialWidth = 512.0;
        /// <summary>
        /// Initial height, in pixels, of the control.
        /// </summary>
        public const Double InitialHeight = 496.0;

        /// <summary>
        /// Expanded heights that go with the collapsed ones above: 568 for preview with up to 3
        /// legs, 516 for 4 legs, and 590 for preview with 4 legs.
        /// </summary>
        public const Double HeightWhenPreviewConfirm3OrLessLegs = 568.0;
        public const Double HeightWhen4Legs = 516.0;
        public const Double HeightWhenPreviewConfirm4Legs = 590.0;
    }
}
