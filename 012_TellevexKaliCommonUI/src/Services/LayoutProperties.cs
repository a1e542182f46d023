/*
 * Holds the observable state of one layout: several flags, a name, a type, an extended-properties
 * string, a Context, and the ToolProperties of the tools it contains. Setters raise change
 * notifications through ObservableObject so bound UI updates. CopyTo writes an independent copy
 * into an existing instance, cloning the Context and each tool rather than sharing them.
 */
using System.Collections.ObjectModel;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.Kali.CommonUI.Services
{
    public class LayoutProperties : ObservableObject
    {
        /// <summary>
        /// Contents and Context both start non-null. CopyTo relies on this when it clones Context
        /// and clears the destination's Contents.
        /// </summary>
        public LayoutProperties()
        {
            Contents = new ObservableCollection<ToolProperties>();
            Context = new Context();
        }

        private bool _isCustom;
        public bool IsCustom
        {
            get { return _isCustom; }
            set
            {
                // Notifies only on an actual change, so setting the same value again raises
                // nothing.
                if (_isCustom != value)
                {
                    _isCustom = value;
                    RaisePropertyChanged("IsCustom");
                }
            }
        }

        private bool _isDeleteable;
        public bool IsDeletable
        {
            get { return _isDeleteable; }
            set
            {
                if (_isDeleteable != value)
                {
                    _isDeleteable = value;
                    RaisePropertyChanged("IsDeletable");
                }
            }
        }


        private bool _isDefault;
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                if (_isDefault != value)
                {
                    _isDefault = value;
                    RaisePropertyChanged("IsDefault");
                }
            }
        }

        private bool _isLeftSideBarCollapsed;
        public bool IsLeftSideBarCollapsed
        {
            get { return _isLeftSideBarCollapsed; }
            set
            {
                if (_isLeftSideBarCollapsed != value)
                {
                    _isLeftSideBarCollapsed = value;
                    RaisePropertyChanged("IsLeftSideBarCollapsed");
                }
            }
        }

        private bool _isRightSideBarCollapsed;
        public bool IsRightSideBarCollapsed
        {
            get { return _isRightSideBarCollapsed; }
            set
            {
                if (_isRightSideBarCollapsed != value)
                {
                    _isRightSideBarCollapsed = value;
                    RaisePropertyChanged("IsRightSideBarCollapsed");
                }
            }
        }

        private bool _dirtyFlag;
        public bool DirtyFlag
        {
            get { return _dirtyFlag; }
            // Unlike the other setters here, this one notifies on every assignment, even when the
            // value is unchanged.
            set
            {
                _dirtyFlag = value;
                RaisePropertyChanged("DirtyFlag");
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // Strings compare by content, so assigning an equal string raises no notification.
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged("Type");
                }
            }
        }

        private string _extendedProperties;
        public string ExtendedProperties
        {
            get { return _extendedProperties; }
            set
            {
                if (_extendedProperties != value)
                {
                    _extendedProperties = value;
                    RaisePropertyChanged("ExtendedProperties");
                }
            }
        }

        private Context _context;
        public Context Context
        {
            get { return _context; }
            set
            {
                if (_context != value)
                {
                    _context = value;
                    RaisePropertyChanged("Context");
                }
            }
        }

        /// <summary>
        /// The setter is public, but CopyTo never replaces this collection. It edits the
        /// destination's existing instance, so anything bound to it sees the Clear and Add changes.
        /// </summary>
        public ObservableCollection<ToolProperties> Contents { get; set; }

        public void CopyTo(LayoutProperties dest)
        {
            // Cloning Context lets the copy be changed without touching this layout. Each
            // assignment on dest goes through its setter, so dest raises its usual change
            // notifications.
            dest.Context = Context.Clone();
            dest.DirtyFlag = DirtyFlag;
            dest.IsCustom = IsCustom;
            dest.IsDeletable = IsDeletable;
            dest.IsLeftSideBarCollapsed = IsLeftSideBarCollapsed;
            dest.IsRightSideBarCollapsed = IsRightSideBarCollapsed;
            dest.IsDefault = IsDefault;
            dest.Name = Name;
            dest.Type = Type;
            dest.ExtendedProperties = ExtendedProperties;

            // Tools already in dest are discarded and replaced by clones of this layout's tools,
            // in the same order. If Contents is empty, dest ends up empty.
            dest.Contents.Clear();
            foreach (var toolProperties in Contents)
            {
                dest.Contents.Add(toolProperties.Clone());    
            }
        }
    }
}
