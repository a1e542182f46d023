/*
 * Code-behind for a WPF user control whose layout is declared in its paired XAML; the class adds
 * no logic beyond loading that markup when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls.Primitives;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class QuoteAndPutCallRatioControl : UserControl
    {
        #region Constructors
        /// <summary>
        /// Constructor for the view class.
        /// </summary>
        public QuoteAndPutCallRatioControl()
        {
            // Named XAML elements stay null until this call loads the markup.
            this.InitializeComponent();
        }

        #endregion
    }
}
