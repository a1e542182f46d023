/*
 * Describes the news view's window for the hosting shell and is exported as one shared
 * IControlProperties instance. Every capability is allowed except collapsing, and only one news
 * view instance is permitted.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NewsViewControlProperties : IControlProperties
    {
        public bool CanClose
        {
            get { return true; }
        }

        public bool CanDock
        {
            get { return true; }
        }

        public bool CanFloat
        {
            get { return true; }
        }

        public bool CanLink
        {
            get { return true; }
        }

        public bool CanMaximize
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

        /// <summary>
        /// Collapsing is the only capability turned off, and CollapsedHeight returns NaN to go with
        /// it.
        /// </summary>
        public bool CanCollapse
        {
            get { return false; }
        }

        public string ContractName
        {
            get { return "NewsView"; }
        }

        public string DisplayName
        {
            get { return "NEWS"; }
        }

        public string HeaderContractName
        {
            get { return "NewsHeader"; }
        }

        /// <summary>
        /// Width 477 by height 385 in WPF device-independent units. This initial size is larger
        /// than the 264 by 225 minimum in both directions.
        /// </summary>
        public Size InitialSize
        {
            get { return new Size(477, 385); }
        }

        public int MaxInstanceCount
        {
            // A count of 1 limits the news view to a single open instance.
            get { return 1; }
        }

        public Size MinimumSize
        {
            get { return new Size(264, 225); }
        }

        public double CollapsedHeight
        {
            get { return double.NaN; }
        }
    }
}
