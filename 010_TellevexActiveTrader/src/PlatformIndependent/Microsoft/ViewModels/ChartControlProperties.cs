using System;
using System.Windows;

using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.Common.Util;

using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// One shared instance describes every chart panel; all values are constant.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class ChartControlProperties : IControlProperties
    {
        #region IControlProperties Members

        /// <summary>
        /// Gets whether this instance can be closed
        /// </summary>
        /// <value><c>true</c> if this instance can be closed; otherwise, <c>false</c>.</value>
        public bool CanClose
        {
            get
            {
                // The panel can be closed, docked, floated, linked, maximized, minimized and
                // resized in either direction, but never collapsed.
                return true;
            }
        }

        /// <summary>
        /// Gets whether this instance can be collapsed
        /// </summary>
        /// <value><c>true</c> if this instance can collapse; otherwise, <c>false</c>.</value>
        public bool CanCollapse
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance can dock.
        /// </summary>
        /// <value><c>true</c> if this instance can dock; otherwise, <c>false</c>.</value>
        public bool CanDock
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can float.
        /// </summary>
        /// <value><c>true</c> if this instance can float; otherwise, <c>false</c>.</value>
        public bool CanFloat
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can link.
        /// </summary>
        /// <value><c>true</c> if this instance can link; otherwise, <c>false</c>.</value>
        public bool CanLink
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Gets whether this instance can maximize.
        /// </summary>
        /// <value><c>true</c> if this instance can maximize; otherwise, <c>false</c>.</value>
        public bool CanMaximize
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can minimize.
        /// </summary>
        /// <value><c>true</c> if this instance can minimize; otherwise, <c>false</c>.</value>
        public bool CanMinimize
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can resize horizontally.
        /// </summary>
        /// <value><c>true</c> if this instance can resize horizontally; otherwise, <c>false</c>.</value>
        public bool CanResizeHorizontally
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can resize vertically.
        /// </summary>
        /// <value><c>true</c> if this instance can resize vertically; otherwise, <c>false</c>.</value>
        public bool CanResizeVertically
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the collapsed height.
        /// </summary>
        /// <value>The collapsed height.</value>
        public double CollapsedHeight
        {
            get 
            {
                // NaN because the panel cannot collapse, so no collapsed height applies.
                return double.NaN;
            }
        }

        

        /// <summary>
        /// Gets the contract name registered by this control.
        /// </summary>
        /// <value>The name of the registered control.</value>
        public string ContractName
        {
            get 
            {
                // Must match the name the view is exported under, "ChartView", so the layout can
                // create the control.
                return "ChartView";
            }
        }

        /// <summary>
        /// Gets the display name for this control.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get 
            {
                return "Chart";
            }
        }

        /// <summary>
        /// Gets the contractname of the header template registered for this control.
        /// </summary>
        /// <value>The name of the header contract.</value>
        public string HeaderContractName
        {
            get 
            {
                // Names the header template registered for this panel.
                return "ChartHeader";
            }
        }

        /// <summary>
        /// Gets the initial size of this control.
        /// </summary>
        /// <value>The size of the initial.</value>
        public Size InitialSize
        {
            get 
            {
                // A new panel opens at 600 by 450, above the 264 by 225 minimum.
                return new Size(600, 450);
            }
        }

        /// <summary>
        /// Gets the maximum number of times a control can be 
        /// instantiated in a single layout.
        /// </summary>
        /// <value>The max instance count.</value>
        public int MaxInstanceCount
        {
            get 
            {
                // Int32.MaxValue leaves the number of charts per layout effectively unbounded.
                return Int32.MaxValue;
            }         
        }

        /// <summary>
        /// Gets the minimum size that a tool will be allowed
        /// to appear when added to the workspace.
        /// </summary>
        /// <value>The size of the minimum.</value>
        public Size MinimumSize
        {
            get
            {
                // The workspace will not shrink the panel below 264 wide by 225 high.
                return new Size(264, 225);
            }
        }

        #endregion
    }
}
