/*
 * Fills in for the cancel-order preview dialog: showing does nothing, DataContext ignores writes
 * and reads null, and Close only raises Closed to any subscribers.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Views
{
    [Export(typeof(IDisplayCancelOrderPreview))]
    public class MockCancelOrderPreviewWindow : IDisplayCancelOrderPreview
    {

        #region IDisplayCancelOrderPreview Members

        public void ShowDialog()
        {
        }

        public object DataContext
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public event EventHandler Closed;

        public void Close()
        {
            // With no subscribers, Close does nothing.
            if(Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        #endregion
    }
}
