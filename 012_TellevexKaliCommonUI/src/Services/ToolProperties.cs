/*
 * Describes one tool's placement and window state within a layout as an observable object. It
 * covers sizes, position, stacking and docking order, the floating, minimized, maximized and
 * collapsed flags, a Context and a ToolPlacement location. Properties marked DataMember take part
 * in data-contract serialization, while FocusState and the computed IsDocked do not. Every setter
 * notifies on each assignment, even when the value is unchanged. Clone builds an independent copy,
 * which LayoutProperties.CopyTo uses for each tool.
 */
using System.Runtime.Serialization;
using System.Windows;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.Kali.CommonUI.Services
{
    [DataContract]
    public class ToolProperties : ObservableObject
    {
        public ToolProperties Clone()
        {
            // Each value is copied through its public setter. Size and Point are structs, so the
            // clone gets its own copies of them. Strings are shared, but strings are immutable.
            var clone = new ToolProperties();
            clone.CanCollapse = CanCollapse;
            clone.CollapsedHeight = CollapsedHeight;
            clone.ContractName = ContractName;
            clone.ToolSize = ToolSize;
            clone.DockedSize = DockedSize;
            clone.MinimumSize = MinimumSize;
            clone.ToolPosition = ToolPosition;
            clone.ZIndex = ZIndex;
            clone.DockingIndex = DockingIndex;
            clone.IsFloating = IsFloating;
            clone.IsMinimized = IsMinimized;
            clone.IsMaximized = IsMaximized;
            clone.IsCollapsed = IsCollapsed;
            clone.IsLinked = IsLinked;
            // ToolContext is first cleared through the setter. The backing field is then given a
            // clone of this tool's context, so the clone never shares a Context with the original.
            // With no context, the clone's stays null.
            clone.ToolContext = null;
            clone.DirtyFlag = DirtyFlag;
            clone.FocusState = FocusState;
            clone.Location = Location;

            if (_toolContext != null)
            {
                // Writing the field directly skips a second ToolContext notification; nothing
                // subscribes to the freshly built object yet.
                clone._toolContext = _toolContext.Clone();
            }

            return clone;
        }

        private bool _canCollapse;
        [DataMember]
        public bool CanCollapse
        {
            get { return _canCollapse; }
            set
            {
                _canCollapse = value;
                RaisePropertyChanged("CanCollapse");
            }
        }

        private double _collapsedHeight;
        [DataMember]
        public double CollapsedHeight
        {
            get { return _collapsedHeight; }
            set
            {
                _collapsedHeight = value;
                RaisePropertyChanged("CollapsedHeight");
            }
        }


        private string _contractName;
        [DataMember]
        public string ContractName
        {
            get { return _contractName; }
            set
            {
                _contractName = value;
                RaisePropertyChanged("ContractName");
            }
        }

        private Size _toolSize;
        [DataMember]
        public Size ToolSize
        {
            get { return _toolSize; }
            set
            {
                _toolSize = value;
                RaisePropertyChanged("ToolSize");
            }
        }

        private Size _dockedSize;
        [DataMember]
        public Size DockedSize
        {
            get { return _dockedSize; }
            set
            {
                _dockedSize = value;
                RaisePropertyChanged("DockedSize");
            }
        }

        private Size _minimumSize;
        [DataMember]
        public Size MinimumSize
        {
            get { return _minimumSize; }
            set
            {
                _minimumSize = value;
                RaisePropertyChanged("MinimumSize");
            }
        }

        private Point _toolPosition;
        [DataMember]
        public Point ToolPosition
        {
            get { return _toolPosition; }
            set
            {
                _toolPosition = value;
                RaisePropertyChanged("ToolPosition");
            }
        }

        private int _zIndex;
        [DataMember]
        public int ZIndex
        {
            get { return _zIndex; }
            set
            {
                _zIndex = value;
                RaisePropertyChanged("ZIndex");
            }
        }

        private int _dockingIndex;
        [DataMember]
        public int DockingIndex
        {
            get { return _dockingIndex; }
            set
            {
                _dockingIndex = value;
                RaisePropertyChanged("DockingIndex");
            }
        }

        /// <summary>
        /// Derived from Location: true only for LeftDock or RightDock, and false for any other
        /// placement. It has no backing field and no DataMember, so it is recomputed on each read
        /// and is not serialized.
        /// </summary>
        public bool IsDocked
        {
            get { return Location == ToolPlacement.LeftDock || Location == ToolPlacement.RightDock; }
        }


        private bool _isFloating;
        [DataMember]
        public bool IsFloating
        {
            get { return _isFloating; }
            set
            {
                _isFloating = value;
                RaisePropertyChanged("IsFloating");
            }
        }

        private bool _isMinimized;
        [DataMember]
        public bool IsMinimized
        {
            get { return _isMinimized; }
            set
            {
                _isMinimized = value;
                RaisePropertyChanged("IsMinimized");
            }
        }

        private bool _isMaximized;
        [DataMember]
        public bool IsMaximized
        {
            get { return _isMaximized; }
            set
            {
                _isMaximized = value;
                RaisePropertyChanged("IsMaximized");
            }
        }

        private bool _isCollapsed;
        [DataMember]
        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                _isCollapsed = value;
                RaisePropertyChanged("IsCollapsed");
            }
        }

        private bool _isLinked;
        [DataMember]
        public bool IsLinked
        {
            get { return _isLinked; }
            set
            {
                _isLinked = value;
                RaisePropertyChanged("IsLinked");
            }
        }

        private Context _toolContext;
        [DataMember]
        public Context ToolContext
        {
            get { return _toolContext; }
            set
            {
                _toolContext = value;
                RaisePropertyChanged("ToolContext");
            }
        }

        private bool _dirtyFlag;
        [DataMember]
        public bool DirtyFlag
        {
            get { return _dirtyFlag; }
            set
            {
                _dirtyFlag = value;
                RaisePropertyChanged("DirtyFlag");
            }
        }

        /// <summary>
        /// FocusState has no DataMember attribute. It is left out of data-contract serialization
        /// but is still copied by Clone.
        /// </summary>
        private ToolFocusState _toolFocusState;
        public ToolFocusState FocusState
        {
            get { return _toolFocusState; }
            set
            {
                _toolFocusState = value;
                RaisePropertyChanged("FocusState");
            }
        }

        private ToolPlacement _location;
        [DataMember]
        public ToolPlacement Location
        {
            get { return _location; }
            set
            {
                _location = value;
                // IsDocked is computed from Location, so this setter raises IsDocked too.
                // Otherwise bindings on IsDocked would keep showing the old docked state.
                RaisePropertyChanged("Location");
                RaisePropertyChanged("IsDocked");
            }
        }
    }
}
