/*
 * Tells the docking host how the price-alert panel may be shown, using fixed window capabilities,
 * contract names and sizes that are all returned as constants. MEF exports it as one shared
 * IControlProperties instance, so every consumer reads the same object.
 */
using Tellevex.Kali.CommonUI.Services;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class SetAlertControlProperties : IControlProperties
    {
        public bool CanClose
        {
            get
            {
                return true;
            }
        }

        public bool CanDock
        {
            get
            {
                return true;
            }
        }

        public bool CanFloat
        {
            get
            {
                return true;
            }
        }

        public bool CanLink
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Maximizing is off, and so is resizing in both directions below, so the panel keeps its
        /// 264 width once shown.
        /// </summary>
        public bool CanMaximize
        {
            get
            {
                return false;
            }
        }

        public bool CanMinimize
        {
            get
            {
                return true;
            }
        }

        public bool CanResizeHorizontally
        {
            get
            {
                return false;
            }
        }

        public bool CanResizeVertically
        {
            get
            {
                return false;
            }
        }

        public bool CanTearOff
        {
            get
            {
                return false;
            }
        }

        public bool CanCollapse
        {
            get
            {
                return true;
            }
        }

        public string ContractName
        {
            get
            {
                return "SetAlertView";
            }
        }

        public string DisplayName
        {
            get
            {
                return "SET PRICE ALERT";
            }
        }

        public string HeaderContractName
        {
            get
            {
                return "SetAlertHeader";
            }
        }

        /// <summary>
        /// Both sizes share the 264 width. The initial height of 272 is 70 more than the minimum
        /// height of 202, which is also CollapsedHeight.
        /// </summary>
        public Size InitialSize
        {
            get
            {
                return new Size(264, 272);
            }
        }

        /// <summary>
        /// Int32.MaxValue puts no practical cap on how many of these panels can be open at once.
        /// </summary>
        public int MaxInstanceCount
        {
            get
            {
                return Int32.MaxValue;
            }
        }

        public Size MinimumSize
        {
            get
            {
                return new Size(264, 202);
            }
        }

        /// <summary>
        /// This matches MinimumSize's height, so a collapsed panel is as short as the panel can be
        /// made.
        /// </summary>
        public double CollapsedHeight
        {
            get
            {
                return 202;
            }
        }
    }
}
