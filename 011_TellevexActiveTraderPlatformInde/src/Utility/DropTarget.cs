using System;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Defines drop target of DragDropHelper.
    /// </summary>
    public class DropTarget : DependencyObject
    {
        /// <summary>
        /// Identifies the IsDropTarget dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.Register("IsDropTarget", typeof(bool), typeof(DropTarget), new PropertyMetadata(new PropertyChangedCallback(OnDropTargetChanged)));

        /// <summary>
        /// Get the associated UI element of which the drag-drop event is registered to DragDropHelper.
        /// </summary>
        private WeakReference _associatedObjectWeakRef;

        /// <summary>
        /// Identifies whether the associated UI is registered as drop target to DragDropHelper.
        /// </summary>
        public bool IsDropTarget { get { return (bool)GetValue(IsDropTargetProperty); } set { SetValue(IsDropTargetProperty, value); } }

        /// <summary>
        /// Get UI element of DropTarget.
        /// </summary>
        public UIElement AssociatedObject
        {
            // Held weakly so a drop target does not keep its element alive; once the element is
            // collected this returns null.
            get { return _associatedObjectWeakRef == null ? null : _associatedObjectWeakRef.Target as UIElement; }
            internal set { _associatedObjectWeakRef = new WeakReference(value); }
        }

        /// <summary>
        /// Handle drop target changed event.
        /// </summary>
        private static void OnDropTargetChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Registration only happens when an element is already associated, so setting
            // IsDropTarget before AssociatedObject registers nothing.
            var element = dependencyObject as DropTarget;
            if (element != null && element.AssociatedObject != null)
            {
                // True registers the element with DragDropHelper and false unregisters it; the
                // callback runs only when the value actually changes.
                if ((bool)e.NewValue)
                {
                    DragDropHelper.RegisterDropTarget(element.AssociatedObject);
                }
                else
                {
                    DragDropHelper.UnregisterDropTarget(element.AssociatedObject);
                }
            }
        }
    }
}
