namespace Tellevex.AdvancedChart.Behaviors
{
    using System;
    using System.Windows;
    using Tellevex.Ralrivik.Commons.Interactivity.Actions;
    using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;

    /// <summary>
    /// Shows a chart dialog for an interaction request: each request gets a new window of
    /// WindowType, as a window that has been closed can't be shown again, with the request's
    /// context as its data context; the request is called back when the window closes.
    /// </summary>
    public class ShowWindowAction : PopupWindowAction
    {
        public Type WindowType { get; set; }

        protected override void Invoke(object parameter)
        {
            if (WindowType != null && parameter is InteractionRequestedEventArgs)
            {
                var window = (Window)Activator.CreateInstance(WindowType);
                window.Owner = Window.GetWindow(AssociatedObject);
                Window = window;
            }

            base.Invoke(parameter);
        }
    }
}
