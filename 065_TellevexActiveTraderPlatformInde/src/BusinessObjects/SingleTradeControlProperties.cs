/*
 * Supplies fixed hosting settings for the trade view. The class is exported to MEF as
 * IControlProperties with a shared creation policy, so one instance serves every import from the
 * same container. Every member returns a constant, so the object holds no state and the order of
 * calls does not matter.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [ Export( typeof( IControlProperties ) ) ]
    [PartCreationPolicy( CreationPolicy.Shared )]
    public class SingleTradeControlProperties : IControlProperties
    {
        #region Public Properties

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
            get { return false; }
        }
        public bool CanMinimize
        {
            get { return true; }
        }
        public bool CanResizeHorizontally
        {
            get { return false; }
        }
        public bool CanResizeVertically
        {
            get { return false; }
        }
        public bool CanCollapse
        {
            get { return true; }
        }
        public String ContractName
        {
            get { return "TradeView"; }
        }
        public String DisplayName
        {
            get { return "TRADE"; }
        }
        public String HeaderContractName
        {
            get { return "TradeHeader"; }
        }
        /// <summary>
        /// The starting height is 408, while MinimumSize and CollapsedHeight are both 339, so the
        /// initial size is 69 units taller than the collapsed height. The width is 264 in both
        /// sizes, which fits with horizontal resizing being off.
        /// </summary>
        public Size InitialSize
        {
            get
            {
                return new Size(264, 408);
            }
        }
        public Int32 MaxInstanceCount
        {
            // Int32.MaxValue sets no practical cap on how many instances may be open.
            get { return Int32.MaxValue; }
        }
        public Size MinimumSize
        {
            get { return new Size(264, 339); }
        }
        public double CollapsedHeight
        {
            get { return 339; }
        }

        #endregion
    }
}
