// Stand-in for the outside library Telerik RadControls for WPF: the sort descriptors a grid sorts its
// items by, and the group an item of a grouped grid stands for.
namespace Telerik.Windows.Data
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>One level of a grid's sort. A grid re-sorts when a descriptor's direction changes.</summary>
    public interface ISortDescriptor : INotifyPropertyChanged
    {
        ListSortDirection SortDirection { get; set; }
    }

    /// <summary>Sorts by a property path of the items.</summary>
    public class SortDescriptor : ISortDescriptor
    {
        private string _member;
        private ListSortDirection _sortDirection;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Member
        {
            get { return _member; }
            set
            {
                _member = value;
                OnPropertyChanged("Member");
            }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                _sortDirection = value;
                OnPropertyChanged("SortDirection");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>The sort levels of a grid, first level first.</summary>
    public class SortDescriptorCollection : ObservableCollection<ISortDescriptor>
    {
        public void AddRange(IEnumerable<ISortDescriptor> descriptors)
        {
            // Copied first, so that adding a collection's own items (or a live view of them) works.
            foreach (var descriptor in new List<ISortDescriptor>(descriptors))
            {
                Add(descriptor);
            }
        }
    }

    /// <summary>A group of items of a grouped grid, with the value the items share.</summary>
    public interface IGroup
    {
        object Key { get; }
    }
}

namespace Telerik.Windows.Controls
{
    using System.ComponentModel;
    using Telerik.Windows.Data;

    /// <summary>Sorts by a column, through the column's sort member (its bound property path).</summary>
    public class ColumnSortDescriptor : ISortDescriptor
    {
        private GridViewColumn _column;
        private ListSortDirection _sortDirection;

        public event PropertyChangedEventHandler PropertyChanged;

        public GridViewColumn Column
        {
            get { return _column; }
            set
            {
                _column = value;
                OnPropertyChanged("Column");
            }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                _sortDirection = value;
                OnPropertyChanged("SortDirection");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
