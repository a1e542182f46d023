namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;

    /// <summary>
    /// Closes the dialog window it is attached to, when its view model raises CloseWindow.
    /// </summary>
    public class CloseWindowAction : TriggerAction<Window>
    {
        protected override void Invoke(object parameter)
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.Close();
            }
        }
    }
}
