namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Windows;
    using Tellevex.Kali.CommonUI.Util;

    /// <summary>
    /// Shows a window modally and hands its answer to a callback: the Result its view model holds
    /// where the view leaves the choice there, else for a bool result whether the window closed
    /// with DialogResult true (the user agreed).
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
            var resultAccessor = _window.DataContext as IResultAccessor<TResult>;
            if (callback != null)
            {
                callback(resultAccessor != null ? resultAccessor.Result : (TResult)Convert.ChangeType(accepted, typeof(TResult)));
            }
        }
    }
}
