/*
 * Trigger action that calls InvalidateScrollInfo on the ScrollViewer it is attached to, so the
 * viewer refreshes its scrolling values; with nothing attached it does nothing.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    /// <summary>
    /// ScrollViewerAction
    /// </summary>
    public class ScrollViewerAction : TriggerAction<ScrollViewer>
    {
        /// <summary>
        /// Invokes ScrollViewerAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisScrollViewer = this.AssociatedObject;
            if (thisScrollViewer != null)
            {
                thisScrollViewer.InvalidateScrollInfo();
            }
        }
    }
}
