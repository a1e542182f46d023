namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities
{
    /// <summary>
    /// Which side of the item under the pointer a dragged item is dropped on.
    /// </summary>
    public enum DropPosition
    {
        Before,
        After
    }

    /// <summary>
    /// The payload of a list-box reorder drag (ATDragDropListBox): the dragged item, the index it
    /// was removed from (-1 while still in place) and where it is to be dropped.
    /// </summary>
    public class DragDropOperation
    {
        public DragDropOperation()
        {
            RemoveIndex = -1;
        }

        public object Payload { get; set; }

        public int RemoveIndex { get; set; }

        public DropPosition DropPosition { get; set; }
    }
}
