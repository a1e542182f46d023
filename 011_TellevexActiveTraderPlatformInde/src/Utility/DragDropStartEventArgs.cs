using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Defines arguments of drag-drop start event.
    /// </summary>
    public class DragDropStartEventArgs : DragDropEventArgs
    {
        /// <summary>
        /// Copies the shared drag state from the base arguments so start handlers see the same
        /// data, template and sources; DragSnapshotElement starts unset.
        /// </summary>
        internal DragDropStartEventArgs(DragDropEventArgs baseArgs)
        {
            this.Data = (baseArgs.Data);
            this.DragTemplate = (baseArgs.DragTemplate);
            this.DragSource = (baseArgs.DragSource);
            this.OriginalDragSource = baseArgs.OriginalDragSource;
            this.OriginalDragSource = (baseArgs.OriginalDragSource);
        }

        /// <summary>
        /// Get/Set the drag visual element.
        /// </summary>
        public UIElement DragSnapshotElement { get; set; }
    }

    /// <summary>
    /// Defines the wrap drag data of drag-drop.
    /// </summary>
    public class DragObject
    {
        /// <summary>
        /// Get the drag data.
        /// </summary>
        public object Data
        {
            // The setter is internal, so only this assembly fills in the wrapped data.
            get;
            internal set;
        }

        /// <summary>
        /// Get the drag image snapshot.
        /// </summary>
        public System.Windows.Controls.Image DragImage
        {
            get;
            internal set;
        }
    }

}
