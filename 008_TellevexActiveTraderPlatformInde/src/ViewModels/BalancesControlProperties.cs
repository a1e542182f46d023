namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Windows;

    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    /// Represents Balances control properties
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class BalancesControlProperties : IControlProperties
    {
        /// <summary>
        /// Gets a value indicating whether this instance can close.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can close; otherwise, <c>false</c>.
        /// </value>
        public bool CanClose
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can dock.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can dock; otherwise, <c>false</c>.
        /// </value>
        public bool CanDock
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can float.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can float; otherwise, <c>false</c>.
        /// </value>
        public bool CanFloat
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can link.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can link; otherwise, <c>false</c>.
        /// </value>
        public bool CanLink
        {
            // The balances window takes no part in window linking.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can maximize.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can maximize; otherwise, <c>false</c>.
        /// </value>
        public bool CanMaximize
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can minimize.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can minimize; otherwise, <c>false</c>.
        /// </value>
        public bool CanMinimize
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can resize horizontally.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can resize horizontally; otherwise, <c>false</c>.
        /// </value>
        public bool CanResizeHorizontally
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can resize vertically.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can resize vertically; otherwise, <c>false</c>.
        /// </value>
        public bool CanResizeVertically
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can collapse.
        /// </summary>
        /// <value><c>true</c> if this instance can collapse; otherwise, <c>false</c>.</value>
        public bool CanCollapse
        {
            // Collapsing is disabled, so CollapsedHeight is not expected to be used for this
            // window.
            get { return false; }
        }

        /// <summary>
        /// Gets the name of the contract.
        /// </summary>
        /// <value>
        /// The name of the contract.
        /// </value>
        public string ContractName
        {
            // This name has to match the contract the balances view is exported under, or the view
            // cannot be resolved for this window.
            get { return "BalancesView"; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get { return "Balances"; }
        }

        /// <summary>
        /// Gets the header contract name.
        /// </summary>
        /// <value>
        /// The header contract name.
        /// </value>
        public string HeaderContractName
        {
            // An empty header contract means no custom header view is supplied for this window.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the initial size.
        /// </summary>
        /// <value>
        /// The initial size.
        /// </value>
        public Size InitialSize
        {
            // The width and height are in WPF device-independent units of 1/96 inch, so 540 by 516
            // is about 5.6 by 5.4 inches at 96 DPI.
            get { return new Size(540, 516); }
        }

        /// <summary>
        /// Gets the max instance count.
        /// </summary>
        /// <value>
        /// The max instance count.
        /// </value>
        public int MaxInstanceCount
        {
            // Setting int.MaxValue places no practical limit on how many balances windows can be
            // opened.
            get { return int.MaxValue; }
        }

        /// <summary>
        /// Gets the minimum size.
        /// </summary>
        /// <value>
        /// The minimum size.
        /// </value>
        public Size MinimumSize
        {
            // The minimum size is smaller than the initial size, so the window can shrink well
            // below its opening dimensions.
            get { return new Size(100, 100); }
        }

        /// <summary>
        /// Gets the collapsed height.
        /// </summary>
        /// <value>The collapsed height.</value>
        public double CollapsedHeight
        {
          // NaN stands for an unset height rather than a number; since collapsing is disabled, no
          // collapsed height is given.
          get { return double.NaN; }
        }
    }
}
