namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Windows;

    /// <summary>
    /// Shows a window modally and hands its answer to a callback: for a bool result, whether the
    /// window closed with DialogResult true (the user agreed).
    /// </summary>
    public class ModalDialogHelper<TContext, TResult>
    {
        private readonly Window _window;

        public ModalDialogHelper(Window window)
        {
            _window = window;
        }

        public void ShowDialog(Action<TResult> callback)
        {
            bool accepted = _window.ShowDialog() == true;
            if (callback != null)
            {
                callback((TResult)Convert.ChangeType(accepted, typeof(TResult)));
            }
        }
    }
}
