namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    /// Control properties 
    /// </summary>
    [Export(typeof(IControlProperties)), PartCreationPolicy(CreationPolicy.Shared)]
    public class TimeAndSalesControlProperties : IControlProperties
    {
        #region IControlProperties Members

        /// <summary>
        /// Gets a value indicating whether can close.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can close; otherwise, <c>false</c>.
        /// </value>
        public bool CanClose
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can dock.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can dock; otherwise, <c>false</c>.
        /// </value>
        public bool CanDock
        {
            get
            {
                // Docking is turned off while floating stays on, so this window can only float,
                // never dock.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can float.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can float; otherwise, <c>false</c>.
        /// </value>
        public bool CanFloat
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanLink
        /// </summary>
        /// <value>
        ///   If the control can link to another control, return value will be
        ///   true.
        /// </value>
        public bool CanLink
        {
            // Linking lets this window join a group with other linked controls.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can maximize.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can maximize; otherwise, <c>false</c>.
        /// </value>
        public bool CanMaximize
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can minimize.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can minimize; otherwise, <c>false</c>.
        /// </value>
        public bool CanMinimize
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can resize horizontally.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can resize horizontally; otherwise, <c>false</c>.
        /// </value>
        public bool CanResizeHorizontally
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can resize vertically.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can resize vertically; otherwise, <c>false</c>.
        /// </value>
        public bool CanResizeVertically
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can collapse.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can collapse; otherwise, <c>false</c>.
        /// </value>
        public bool CanCollapse
        {
            get
            {
                // Collapse is turned off, which is why CollapsedHeight returns NaN instead of a
                // height.
                return false;
            }
        }

        /// <summary>
        /// Gets the contract name
        /// </summary>
        /// <value>
        /// Control's contract name
        /// </value>
        public string ContractName
        {
            get
            {
                // These contract names are matched as exact strings against the export names of
                // the view and header, so a rename on either side must be made on both.
                return "TimeAndSalesView";
            }
        }

        /// <summary>
        /// Gets the display name
        /// </summary>
        /// <value>
        /// Control's display name
        /// </value>
        public string DisplayName
        {
            get
            {
                // Shown in the window title exactly as written, in upper case.
                return "TIME AND SALES";
            }
        }

        /// <summary>
        /// Gets the name of the header contract.
        /// </summary>
        /// <value>
        /// The name of the header contract.
        /// </value>
        public string HeaderContractName
        {
            get
            {
                return "TimeAndSalesHeader";
            }
        }

        /// <summary>
        /// Gets the size of the init
        /// </summary>
        /// <value>
        /// Control's initial size
        /// </value>
        public Size InitialSize
        {
            // Initial size is 711 x 636, which is at least the minimum of 550 x 225 in both
            // directions, so the first layout never starts below the floor the shell enforces on
            // resize.
            get { return new Size(711, 636); }
        }

        /// <summary>
        /// Gets the maximum instance count.
        /// </summary>
        /// <value>
        /// The maximum instance count.
        /// </value>
        public int MaxInstanceCount
        {
            get
            {
                // Only one copy of this control may be open at a time.
                return 1;
            }
        }

        /// <summary>
        /// Gets the minimum size
        /// </summary>
        /// <value>
        /// Control's minimum size
        /// </value>
        public Size MinimumSize
        {
            // The minimum width of 550 is kept below the initial width of 711 and the minimum
            // height of 225 below 636; raising either past the initial value would make the
            // starting size smaller than the allowed minimum.
            get { return new Size(550, 225); }
        }

        /// <summary>
        /// Gets the collapsed height.
        /// </summary>
        /// <value>
        /// The collapsed height.
        /// </value>
        public double CollapsedHeight
        {
            get
            {
                // NaN rather than a number, since CanCollapse is false and no collapsed height
                // applies; code reading this value must test with double.IsNaN, because NaN
                // compares unequal even to itself.
                return double.NaN;
            }
        }
        #endregion
    }
}
