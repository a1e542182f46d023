namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Composition;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using Abstractions;
	using BusinessObjects;
	using Tellevex.Kali.Common.PAL;
	using Extensions;
	using Tellevex.Kali.Common.Abstractions;
	using Tellevex.Kali.Common.Util;
	using Tellevex.Kali.CommonUI.Services;
	using Screen = System.Windows.Forms.Screen;

	/// <summary>
	/// ATWindow Class.
	/// </summary>
	[TemplatePart(Name = ElementSelectedMinButton, Type = typeof(Button))]
	[TemplateVisualState(Name = VisualStateDisabled, GroupName = VisualStateGroupSelectionStates)]
	[TemplateVisualState(Name = VisualStateSelectedUnfocused, GroupName = VisualStateGroupSelectionStates)]
	[TemplatePart(Name = ElementWindowRoot, Type = typeof(Grid))]
	[TemplatePart(Name = ElementMinButton, Type = typeof(Button))]
	[TemplatePart(Name = ElementMaxButton, Type = typeof(Control))]
	[TemplatePart(Name = ElementCloseButton, Type = typeof(Button))]
	[TemplatePart(Name = ElementHeaderContent, Type = typeof(ContentControl))]
	[TemplatePart(Name = ElementSelectedMaxButton, Type = typeof(Control))]
	[TemplatePart(Name = ElementSelectedCloseButton, Type = typeof(Button))]
	[TemplatePart(Name = ElementExpander, Type = typeof(ToggleButton))]
	[TemplatePart(Name = ElementTitleBar, Type = typeof(Grid))]
	[TemplateVisualState(Name = VisualStateOpen, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateClose, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateMinimize, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateRestoreMinimize, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateMaximize, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateRestoreMaximize, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateReactivate, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateExpanded, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateCollapsed, GroupName = VisualStateGroupAnimationStates)]
	[TemplateVisualState(Name = VisualStateSelected, GroupName = VisualStateGroupSelectionStates)]
	[TemplateVisualState(Name = VisualStateMouseOver, GroupName = VisualStateGroupCommonStates)]
	[TemplateVisualState(Name = VisualStateNormal, GroupName = VisualStateGroupCommonStates)]
	[TemplateVisualState(Name = VisualStateUnselected, GroupName = VisualStateGroupSelectionStates)]
	public class ATWindow : ListBoxItem, INotifyPropertyChanged
	{
		#region Constants
		// These durations are in seconds.
		private const double CollapseTime = 0.3;
		private const double ExpandTime = 0.3;
		private const double MaximizeTime = 0.1;

		// Drag ZIndex is set to a very high z-index so it's sure to be on top of everything else
		// but not above any possible elements that may want to be on top in the future (popup, loading, etc...)
		private const int DragZIndex = 65525;

		#region Element Strings
		private const string ElementWindowRoot = "PART_WindowRoot";
		private const string ElementMinButton = "PART_MinButton";
		private const string ElementMaxButton = "PART_MaxButton";
		private const string ElementCloseButton = "PART_CloseButton";
		private const string ElementHeaderContent = "PART_HeaderContent";
		private const string ElementSelectedMinButton = "PART_SelectedMinButton";
		private const string ElementSelectedMaxButton = "PART_SelectedMaxButton";
		private const string ElementSelectedCloseButton = "PART_SelectedCloseButton";
		private const string ElementExpander = "PART_Expander";
		private const string ElementTitleBar = "PART_TitleBar";
		#endregion

		#region Visual States
		private const string VisualStateGroupAnimationStates = "AnimationStates";

		private const string VisualStateOpen = "Open";
		private const string VisualStateClose = "Close";
		private const string VisualStateMinimize = "Minimize";
		private const string VisualStateRestoreMinimize = "RestoreMinimize";
		private const string VisualStateMaximize = "Maximize";
		private const string VisualStateRestoreMaximize = "RestoreMaximize";
		private const string VisualStateReactivate = "Reactivate";
		private const string VisualStateExpanded = "Expanded";
		private const string VisualStateCollapsed = "Collapsed";
		private const string VisualStateNone = "None";

		private const string VisualStateGroupCommonStates = "CommonStates";
		private const string VisualStateNormal = "Normal";
		private const string VisualStateMouseOver = "MouseOver";
		private const string VisualStateDisabled = "Disabled";

		private const string VisualStateGroupSelectionStates = "SelectionStates";
		private const string VisualStateUnselected = "Unselected";
		private const string VisualStateSelected = "Selected";
		private const string VisualStateSelectedUnfocused = "SelectedUnfocused";
		#endregion
		#endregion

		#region Dependency Properties

		public static readonly DependencyProperty HeaderContentProperty =
			 DependencyProperty.Register("HeaderContent", typeof(object), typeof(ATWindow), new PropertyMetadata(null));

		public static readonly DependencyProperty ATWindowDataContextProperty =
			 DependencyProperty.Register("ATWindowDataContext", typeof(object), typeof(ATWindow), new PropertyMetadata(OnDataContextChanged));

		[Description("Additional header content.")]
		[Category("Miscellaneous")]
		public FrameworkElement HeaderContent
		{
			get
			{
				return (FrameworkElement)GetValue(HeaderContentProperty);
			}

			set
			{
				SetValue(HeaderContentProperty, value);
			}
		}

		#endregion Dependency Properties

		#region Public Properties

		public bool CanClose { get; set; }

		public bool CanDock { get; set; }

		public bool CanFloat { get; set; }
		
		public bool CanLink { get; set; }

		public bool CanMaximize
		{
			get
			{
				// This is false unless the window is on the main canvas or floating, whatever the
				// stored flag says.
				return _canMaximize && (Location == ToolPlacement.Main || Location == ToolPlacement.Float);
			}

			set
			{
				_canMaximize = value;
			}
		}

		public bool CanMinimize
		{
			get
			{
				return _canMinimize && (Location == ToolPlacement.Main || Location == ToolPlacement.Float);
			}

			set
			{
				_canMinimize = value;
			}
		}

		// resizing or moving a maximized ATWindow is easier to implement in terms of
		// logic in the ToolManager (we don't need to do additional temporary switches,
		// to calculate resize values, etc...).  That would greatly complicate the manager
		// code from ATWindow code so it's just the easier to not allow maximized ATWindows
		// to be resized or moved.
		public bool CanResizeHorizontally
		{
			get
			{
				// A maximized window cannot be resized. The IsMaximized setter raises change
				// notifications for all the resize and drag flags.
				return _canResizeHorizontally && !_isMaximized;
			}

			set
			{
				_canResizeHorizontally = value;
			}
		}

		public bool CanResizeVertically
		{
			get
			{
				return _canResizeVertically && !_isMaximized;
			}

			set
			{
				_canResizeVertically = value;
			}
		}

		public bool CanResize
		{
			get
			{
				return CanResizeHorizontally || CanResizeVertically;
			}
		}

		public bool CanBeDragged
		{
			get
			{
				return !IsMaximized;
			}
		}

		public bool HeaderContentAvailable { get; set; }

		public bool HasDynamicHeight { get; set; }

		public string Title { get; set; }

		public Point Position
		{
			get
			{
				return (_position);
			}
			set
			{
				bool added;

				added = false;

				// The position is applied through Margin. It is compared with Margin as well as
				// _position, so a Margin changed elsewhere is reset even when _position already
				// matches.
				if (_position.X != value.X || Margin.Left != value.X)
				{
					added = true;
					_position.X = value.X;
				}

				if (_position.Y != value.Y || Margin.Top != value.Y)
				{
					added = true;
					_position.Y = value.Y;
				}

				if (added)
				{
					Margin = new Thickness(_position.X, _position.Y, Margin.Right, Margin.Bottom);
				}

				//Set ToolProperties off of the ATWindow if the position is changed.  The ToolProperties are transferred to the ATWindow on creation, if the tool has been opened previously in this session.
				if (added && !IsMaximized && (null != ToolLayoutProperties))
				{
					if (!ToolLayoutProperties.ToolPosition.Equals(_position))
					{
						ToolLayoutProperties.ToolPosition = _position;
						ToolLayoutProperties.DirtyFlag = true;
					}
				}
			}
		}

		public Point RestorePosition
		{
			get
			{
				return (_restorePosition);
			}

			set
			{
				if (!_restorePosition.Equals(value))
				{
					_restorePosition = value;
					if (null != ToolLayoutProperties)
					{
						if (!ToolLayoutProperties.ToolPosition.Equals(_restorePosition))
						{
							ToolLayoutProperties.ToolPosition = _restorePosition;
							ToolLayoutProperties.DirtyFlag = true;
						}
					}
				}
			}
		}

		public Size ToolSize
		{
			get
			{
				return (_toolSize);
			}

			set
			{
				bool added;

				added = false;
				
				if (_toolSize.Width != value.Width)
				{
					added = true;

					Width = value.Width;
					_toolSize.Width = value.Width;

                    // A floating, loaded window requires FloatingPanel and FloatingWindow to be
                    // set, because both are resized along with this control.
                    if (Location == ToolPlacement.Float && IsLoaded)
                    {
                        FloatingPanel.Width = value.Width;
                        FloatingWindow.Width = value.Width;
                    }
				}
				
				if (_toolSize.Height != value.Height)
				{
					added = true;

					Height = value.Height;
					_toolSize.Height = value.Height;
                    if (Location == ToolPlacement.Float && IsLoaded)
                    {
                        FloatingPanel.Height = value.Height;
                        FloatingWindow.Height = value.Height;
                    }
				}

				//Set ToolProperties off of the ATWindow if the Size is changed.  The ToolProperties are transferred to the ATWindow on creation, if the tool has been opened previously in this session.
				if (added && !IsMaximized && !IsCollapsed && (null != ToolLayoutProperties))
				{
					if (!ToolLayoutProperties.ToolSize.Equals(_toolSize))
					{
						ToolLayoutProperties.ToolSize = _toolSize;
						ToolLayoutProperties.DirtyFlag = true;
						RaisePropertyChanged(ToolSizeChangedEventArgs);
					}
				}
			}
		}

		public Size RestoreSize
		{
			get
			{
				return (_restoreSize);
			}
			set
			{
				if (!_restoreSize.Equals(value))
				{
					_restoreSize = value;
					if (null != ToolLayoutProperties)
					{
						if (!ToolLayoutProperties.ToolSize.Equals(_restoreSize))
						{
							ToolLayoutProperties.ToolSize = _restoreSize;
							ToolLayoutProperties.DirtyFlag = true;
						}
					}
				}
			}
		}


		public Size MinimumSize
		{
			get
			{
				return (_minimumSize);
			}
			set
			{
				if (_minimumSize != value)
				{
					_minimumSize = value;
					RaisePropertyChanged(MinimumSizeChangedEventArgs);
				}
			}
		}

		public int MaxInstanceCount { get; set; }

		public bool IsMaximized
		{
			get
			{
				return (_isMaximized);
			}

			set
			{
				if (_isMaximized != value)
				{
					_isMaximized = value;
					if (null != ToolLayoutProperties)
					{
						ToolLayoutProperties.IsMaximized = _isMaximized;
						ToolLayoutProperties.DirtyFlag = true;
					}

					RaisePropertyChanged(IsMaximizedChangedEventArgs);
					RaisePropertyChanged(CanBeDraggedChangedEventArgs);
					RaisePropertyChanged(CanResizeHorizontallyChangedEventArgs);
					RaisePropertyChanged(CanResizeVerticallyChangedEventArgs);
					RaisePropertyChanged(CanResizeChangedEventArgs);
				}
			}
		}

		public bool IsMinimized
		{
			get
			{
				return (_isMinimized);
			}

			set
			{
				if (_isMinimized != value)
				{
					_isMinimized = value;
					if (null != ToolLayoutProperties)
					{
						// The notification is raised only when ToolLayoutProperties exists and
						// holds a different value. Without a view model, a change is stored
						// silently.
						if (value != ToolLayoutProperties.IsMinimized)
						{
							RaisePropertyChanged(IsMinimizedChangedEventArgs);
						}

						ToolLayoutProperties.IsMinimized = value;
						ToolLayoutProperties.DirtyFlag = true;
					}
				}
			}
		}

		public bool RemoveTransparency { get; set; }

		public Visibility ExpanderVisibility
		{
			get
			{
				return (_expanderVisibility);
			}
			set
			{
				if (_expanderVisibility != value)
				{
					_expanderVisibility = value;
					if (null != ToolLayoutProperties)
					{
						ToolLayoutProperties.CanCollapse = (_expanderVisibility == Visibility.Visible);
						ToolLayoutProperties.DirtyFlag = true;
					}

					RaisePropertyChanged(ExpanderVisibilityChangedEventArgs);
				}
			}
		}

		public bool IsCollapsed
		{
			get
			{
				return (_isCollapsed);
			}
			set
			{
				if (_isCollapsed != value)
				{
					_isCollapsed = value;

					if (null != ToolLayoutProperties)
					{
						ToolLayoutProperties.IsCollapsed = _isCollapsed;
						ToolLayoutProperties.DirtyFlag = true;
					}

					// RestoreSize is captured before the Collapsed state runs, because that
					// state's completion handler overwrites ToolSize with CollapsedHeight.
					if (_isCollapsed)
					{
						// If the Current ToolSize was set using NaN, then we cannot set the
						// Restore Size's Height value to a double
						if (double.IsNaN(ToolSize.Height))
						{
							RestoreSize = new Size(ToolSize.Width, ActualHeight);
						}
						else
						{
							RestoreSize = ToolSize;
						}

						GoToVisualState(AnimationStates.Collapsed);
					}
					else
					{
						// When an ATWindow, which has a Height of NaN (e.g. when the Height is set using Star),
						// is collapsed, we cannot set the Height of the FloatingPanel to "NaN". This causes the 
						// PinnedTool appear improperly when its expanded, so we must ensure that its height is 
						// set properly
						if (Location == ToolPlacement.Float && IsLoaded)
						{
							FloatingPanel.Height = RestoreSize.Height;
							FloatingWindow.Height = RestoreSize.Height;
						}

						GoToVisualState(AnimationStates.Expanded);
					}

					RaisePropertyChanged(IsCollapsedChangedEventArgs);
				}
			}
		}

		public double CollapsedHeight
		{
			get
			{
				return (_collapsedHeight);
			}
			set
			{
				if (_collapsedHeight != value)
				{
					// NaN never equals NaN, so the inequality above is true when both values are
					// NaN. This guard stops NaN over NaN from replaying the Collapsed state and
					// dirtying the layout.
					if (!double.IsNaN(_collapsedHeight) || !double.IsNaN(value))
					{
						_collapsedHeight = value;

						if (IsCollapsed)
						{
							GoToVisualState(AnimationStates.Collapsed);
						}

						if (null != ToolLayoutProperties)
						{
							ToolLayoutProperties.CollapsedHeight = _collapsedHeight;
							ToolLayoutProperties.DirtyFlag = true;
						}

						RaisePropertyChanged(CollapsedHeightChangedEventArgs);
					}
				}
			}
		}

		public bool IsLinked
		{
			get
			{
				return (_isLinked);
			}
			set
			{
				if (_isLinked != value)
				{
					_isLinked = value;
					if ((null != ToolLayoutProperties) && (ToolLayoutProperties.IsLinked != _isLinked))
					{
						ToolLayoutProperties.IsLinked = _isLinked;
						ToolLayoutProperties.DirtyFlag = true;
					}
					RaisePropertyChanged(IsLinkedChangedEventArgs);
				}
			}
		}

		public ToolProperties ToolLayoutProperties
		{
			//We assume that the ATWindow will always have a valid ViewModel for its DataContext
			get 
			{ 
				// Everything that persists layout goes through this. When DataContext is not an
				// IViewModel, this is null and every setter skips saving.
				if (!(this.DataContext is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel))
				{
					return null;
				}

				return (this.DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel).ToolLayoutProperties;
			}
		}

		public Size ParentSize
		{
			get
			{
				return (_parentSize);
			}
			set
			{
				if (_parentSize != value)
				{
					_parentSize = value;
					RaisePropertyChanged(ParentSizeChangedEventArgs);
				}
			}
		}

		public Point MinimizePoint { get; set; }

		public AnimationStates LastAnimatedState
		{
			get
			{
				return (_lastAnimatedState);
			}
		}

		private List<VisualState> _animationVisualStates = new List<VisualState>();
		private AnimationStates _startupAnimationState = AnimationStates.None;

		public ToolFocusState FocusState
		{
			get
			{
				return (_focusState);
			}
			set
			{
				if (_focusState != value)
				{
					_focusState = value;
					if (null != ToolLayoutProperties)
					{
						// The focus state is copied but DirtyFlag is not set, so a focus change
						// alone does not mark the layout for saving.
						ToolLayoutProperties.FocusState = value;
					}
				}
			}
		}

		// Holds a reference to the floating window, if this ATWindow is floating
		public ATFloatingWindow FloatingWindow { get; set; }

		public void Float(Point position)
		{
			FloatingWindow = new ATFloatingWindow();
			FloatingWindow.FloatWindow(this, position);

			// if we are maximized, workaround the Win32 issue where maximizing a window that
			// is primary causes the window to move to the primary display - ensure that 
			// a window that was on a second monitor accross the virtual boundary remains on
			// the second monitor.  Only matters when the floating window is maximizing on 
			// a secondary display.  Always matters because a maximized window will 
			// always go to the primary display
			if (IsMaximized)
			{
				// A maximized floating window is sized to the working area of the screen under its
				// centre. If the centre is on no screen, it is left at its normal size.
				Screen screen = ScreenFromPoint(new Point(FloatingWindow.Left + FloatingWindow.Width / 2, FloatingWindow.Top + FloatingWindow.Height / 2));
				if (null != screen)
				{
					FloatingWindow.WindowState = WindowState.Maximized;
					ToolSize = new Size(screen.WorkingArea.Width, screen.WorkingArea.Height);
					FloatingPanel.Width = screen.WorkingArea.Width;
					FloatingWindow.Width = screen.WorkingArea.Width;
					FloatingPanel.Height = screen.WorkingArea.Height;
					FloatingWindow.Height = screen.WorkingArea.Height;
				}
			}

			// A minimized window stays hidden inside a minimized floating window. Restoring it
			// goes through RestoreMinimize.
			if (IsMinimized)
			{
				Visibility = Visibility.Hidden;
				FloatingWindow.WindowState = WindowState.Minimized;
			}
		}

		public void Dock()
		{
			FloatingWindow.Dock();
			FloatingWindow = null;

			// handle minimized windows when adding them back to the MainCanvas
			if (IsMaximized)
			{
				ToolSize = RestoreSize;

				ExecuteMaximize();
			}
		}

		public Panel FloatingPanel { get; set; }

		[Import]
		public Lazy<SessionModel> SessionModelData { get; set; }

		[Import]
		public ILog Logger { get; set; }

		public bool IsShowOverlay
		{
			get
			{
				return _isShowOverlay;
			}

			set
			{
				if (_isShowOverlay != value)
				{
					_isShowOverlay = value;
					RaisePropertyChanged(IsShowOverlayChangedEventArgs);
				}
			}
		}

		// From WPF:
		// ZIndex is used to determine the sibling order of a WPF element within a given z - layer.
		// UIElement order is primarily controlled by the relative positions of siblings under the parent
		// element. ZIndex can be used to override this ordering.Higher values for ZIndex are placed
		// closer to the front of the Z - order.
		public int ZIndex
		{
			get
			{
				return _zIndex;
			}

			set
			{
				if (_zIndex != value)
				{
					_zIndex = value;
					Panel.SetZIndex(this, _zIndex);

					// Only update our property, which will trickle down to the Tool, if our window is
					// not on the main canvas (a floated window) or if we are not within a drag
					//
					// Otherwise, if the window is on the main canvas and in a drag, the dragging
					// z-index will end up persisted into the layouts.xml whenever we update the
					// tool layout - which is something we do not want
					if (null != ToolLayoutProperties)
					{
						// Values at or above DragZIndex mark a drag in progress. They are kept out
						// of the saved layout for windows on the main canvas but saved for
						// floating ones.
						if (IsFloating || !IsDragging(_zIndex))
						{
							ToolLayoutProperties.ZIndex = _zIndex;
							ToolLayoutProperties.DirtyFlag = true;
						}
					}
				}
			}
		}

		public bool IsInMainCanvas
		{
			get
			{
				return !IsMinimized && (Location == ToolPlacement.Main);
			}
		}

		public bool IsFloating
		{
			get
			{
				return (Location == ToolPlacement.Float);
			}
		}

		public ToolPlacement PreviousLocation { get; set; }
		public ToolPlacement Location
		{
			get
			{
				return (_location);
			}
			set
			{
				if (_location != value)
				{
					// PreviousLocation is captured before the new value, so the check below can
					// tell a return from floating apart from other moves.
					PreviousLocation = _location;
					_location = value;

					// ToggleFloating is raised only after load, and only when entering Float or
					// moving from Float back to Main. Other transitions raise property
					// notifications only.
					if (IsLoaded)
					{
						if (value == ToolPlacement.Float)
						{
							var args = new EventArgs();
							if (null != ToggleFloating)
							{
								ToggleFloating(this, args);
							}
							RaisePropertyChanged(IsFloatingChangedEventArgs);
						}
						else if ((value == ToolPlacement.Main) && (PreviousLocation == ToolPlacement.Float))
						{
							var args = new EventArgs();
							if (null != ToggleFloating)
							{
								ToggleFloating(this, args);
							}
							RaisePropertyChanged(IsFloatingChangedEventArgs);
						}
					}

					if (null != ToolLayoutProperties)
					{
						ToolLayoutProperties.Location = value;
						ToolLayoutProperties.DirtyFlag = true;
					}
					RaisePropertyChanged(LocationChangedEventArgs);
					// These getters depend on Location, so bindings must be told whenever it
					// changes.
					RaisePropertyChanged(CanMinimizeChangedEventArgs);
					RaisePropertyChanged(CanMaximizeChangedEventArgs);
				}
			}
		}

		public int DockingIndex
		{
			get
			{
				return _dockedIndex;
			}
			set
			{
				if (_dockedIndex != value)
				{
					_dockedIndex = value;

					if (null != ToolLayoutProperties)
					{
						ToolLayoutProperties.DockingIndex = value;
						ToolLayoutProperties.DirtyFlag = true;
					}
				}
			}
		}

		#endregion Public Properties

		#region Private Properties

		#region Data Values
		private Button _minButton;
		private ToggleButton _maxButton;
		private Button _closeButton;
		private Button _selectedMinButton;
		private ToggleButton _selectedMaxButton;
		private Button _selectedCloseButton;
		private ToggleButton _expanderToggleButton;
		private Grid _titleBar;
		private Grid _windowRoot;
		private bool _mouseOver = false;
		private Point _position;
		private Point _restorePosition;
		private Size _toolSize;
		private Size _restoreSize;
		private Size _minimumSize;
		private bool _isLinked;
		private bool _isCollapsed = false;
		private bool _isMaximized = false;
		private bool _isMinimized = false;
		private bool _canResizeHorizontally;
		private bool _canResizeVertically;
		private bool _canMaximize;
		private bool _canMinimize;
		private bool _isShowOverlay = false;
		private double _collapsedHeight;
		private Visibility _expanderVisibility = Visibility.Visible;
		private Size _parentSize;
		private AnimationStates _lastAnimatedState;
		private ToolFocusState _focusState;
		private int _zIndex;
		private ToolPlacement _location;
		private int _dockedIndex;

		//The context of the current tool, stored here so we can unsubscribe from the PropertyChanged event if this ATWindow is reused
		private Context _currentToolContext;
		#endregion Data Values

		#endregion Private Properties

		#region Events

		#region AT Window Events

		public event EventHandler<CancelEventArgs> Closing;
		public event EventHandler<EventArgs> Closed;
		public event EventHandler<EventArgs> Maximizing;
		public event EventHandler<EventArgs> SizeOrPositionChanged;
		public event EventHandler<EventArgs> ToggleFloating;
		public event EventHandler<MouseButtonEventArgs> ATMouseLeftButtonDown;
		public event PropertyChangedEventHandler PropertyChanged;

		public void RaiseSizeOrPositionChangedEvent()
		{
			if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, new EventArgs());
			}
		}

		#endregion AT Window Events

		#region ContentLoader Events

		public event EventHandler<EventArgs> Initialize;

		#endregion ContentLoader Events

		#endregion Events

		#region Initialization

		public ATWindow()
			: base()
		{
			DefaultStyleKey = typeof(ATWindow);

			IsTabStop = false;
			// A Binding with no path binds to DataContext itself. OnDataContextChanged therefore
			// runs every time DataContext changes, including when the window is reused.
			SetBinding(ATWindowDataContextProperty, new Binding());

			_lastAnimatedState = AnimationStates.None;
			// There is no DataContext yet at this point, so this initial state is not copied into
			// ToolLayoutProperties.
			FocusState = ToolFocusState.Unselected;

		    Loaded += OnATWindowLoaded;

			// This fills SessionModelData and Logger from ClassFactory.Container. OnApplyTemplate
			// reads SessionModelData, so it must be populated before the template is applied.
			AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
		}

        private void OnATWindowLoaded(object sender, RoutedEventArgs e)
        {
            // This runs once. When the template is applied before load, this is where the focus
            // handler is attached. The remove-then-add pair keeps it from being attached twice
            // when OnApplyTemplate already did so.
            Loaded -= OnATWindowLoaded;

            if (null != _windowRoot)
            {
                _windowRoot.GotFocus -= OnWindowGotFocus;
                _windowRoot.GotFocus += OnWindowGotFocus;
            }
        }

        #region Template Methods

        public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_windowRoot = GetTemplateChild(ElementWindowRoot) as Grid;

            if (null != _windowRoot)
			{
                if (IsLoaded)
                {
                    _windowRoot.GotFocus -= OnWindowGotFocus;
                    _windowRoot.GotFocus += OnWindowGotFocus;
                }
				
                #region Register the VisualStates for Animations
				// _animationVisualStates is indexed by the AnimationStates value, so this loop
				// adds one entry per member from Open up to, but not including, None. A state
				// missing from the template is stored as null, which keeps later indexes aligned.
				// The list is only filled when the window root exists, so any state that passes
				// the count check in GoToVisualState also implies _windowRoot is non-null.
				for (int animationState = (int)AnimationStates.Open; animationState < (int)AnimationStates.None; animationState++)
				{
					var visualState = GetTemplateChild(((AnimationStates)animationState).ToString()) as VisualState;
					_animationVisualStates.Add(visualState);
				}

				// If the animations are finished initializing and our startup animation state is something other
				// than no animation, go to that state
				if (AnimationStates.None != _startupAnimationState)
				{
					GoToVisualState(_startupAnimationState);
				}
				#endregion Register the VisualStates for Animations
				
                // This goes with the NULLED FOCUS VISUALS in the template.
				SetFocusVisualState();
			}

			_minButton = GetTemplateChild(ElementMinButton) as Button;
			_selectedMinButton = GetTemplateChild(ElementSelectedMinButton) as Button;

			if (null != _minButton)
			{
				_minButton.Click += new RoutedEventHandler(OnMinButtonClick);
			}

			if (null != _selectedMinButton)
			{
				_selectedMinButton.Click += new RoutedEventHandler(OnMinButtonClick);
			}

			_maxButton = GetTemplateChild(ElementMaxButton) as ToggleButton;
			_selectedMaxButton = GetTemplateChild(ElementSelectedMaxButton) as ToggleButton;

			if (null != _maxButton)
			{
				_maxButton.Click += new RoutedEventHandler(OnMaxButtonClick);
			}

			if (null != _selectedMaxButton)
			{
				_selectedMaxButton.Click += new RoutedEventHandler(OnMaxButtonClick);
			}

			_closeButton = GetTemplateChild(ElementCloseButton) as Button;
			_selectedCloseButton = GetTemplateChild(ElementSelectedCloseButton) as Button;

			if (null != _closeButton)
			{
				_closeButton.Click += new RoutedEventHandler(OnCloseButtonClick);
			}

			if (null != _selectedCloseButton)
			{
				_selectedCloseButton.Click += new RoutedEventHandler(OnCloseButtonClick);
			}

			_expanderToggleButton = GetTemplateChild(ElementExpander) as ToggleButton;
			_titleBar = GetTemplateChild(ElementTitleBar) as Grid;
			if (null != _titleBar)
			{
				_titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(OnTitleBarMouseLeftButtonDown);
			}

			if ((null != SessionModelData) && (null != SessionModelData.Value))
			{
				SessionModelData.Value.PropertyChanged += OnSessionModelPropertyChanged;
			}

			if (IsMinimized)
			{
				// Hide the window here since we do not support animations when a tool is loading
				// from saved layouts.  IsMinimized can only be true when loading from saved layouts.
				Visibility = Visibility.Hidden;
			}
			else if (IsMaximized && (Location == ToolPlacement.Float))
			{
				ExecuteMaximize();
			}

			if (IsCollapsed)
			{
				// If the new Height is not the CollapedHeight, save the new Height to the RestoreSize
				if (_toolSize.Height != _collapsedHeight)
				{
					RestoreSize = ToolSize;
				}

				// fix up height if it is collapsed
				ToolSize = new Size(ToolSize.Width, CollapsedHeight);
			}

			Context toolContext;
			
			if (null != ToolLayoutProperties && null != ToolLayoutProperties.ToolContext)
			{
				toolContext = null;
				if (Content is IActivate)
				{
					// This requires LocalContext to have at least one element; only the first
					// context is merged.
					toolContext = ((IActivate)Content).LocalContext[0];
				}
				else if (DataContext is IActivate)
				{
					toolContext = ((IActivate)DataContext).LocalContext[0];
				}

				// In  the case of a window that has been closed and then reopened,
				// this is where the property changed event for the tool context is firing
				// for a WindowArrangement - we get the save tool context location off of
				// the tool itself when the arrangement is loaded, but we also load the 
				// window arrangement with a login, which resets the location for the tool
				// context to NuLL again - though we never reactivate the tool.
				if (null != toolContext)
				{
					ToolLayoutProperties.ToolContext.Merge(toolContext);
				}

				// This subscription is removed in UnsubscribeAllEvents or replaced when
				// ToolContext changes.
				_currentToolContext = ToolLayoutProperties.ToolContext;
				_currentToolContext.PropertyChanged += OnToolContextPropertyChanged;
			}

			SetNullFocusVisualStyles();

			if (null != Initialize)
			{
				Initialize(this, new EventArgs());
			}
		}

		// This goes with the NULLED FOCUS VISUALS in the template.
		// We null out the Focus visual for all controls and add it back in
		// code so that we check it against the State of the window (e.g. if
		// the window is selected + key focus, we show it as a selected state
		// but if it's just selected, we also ensure we show the key focus,
		// and so on).
		private void SetFocusVisualState()
		{
			// This maps FocusState onto one state in each of SelectionStates and CommonStates.
			// MouseOver is used for both pointer-over focus states.
			switch (_focusState)
			{
				case ToolFocusState.FocusedAndSelected:
					VisualStateManager.GoToState(this, VisualStateSelected, true);
					VisualStateManager.GoToState(this, VisualStateMouseOver, true);
					break;

				case ToolFocusState.FocusedAndUnselected:
					VisualStateManager.GoToState(this, VisualStateSelectedUnfocused, true);
					VisualStateManager.GoToState(this, VisualStateNormal, true);
					break;

				case ToolFocusState.SelectedAndUnfocused:
					VisualStateManager.GoToState(this, VisualStateUnselected, true);
					VisualStateManager.GoToState(this, VisualStateMouseOver, true);
					break;

				case ToolFocusState.Unselected:
					VisualStateManager.GoToState(this, VisualStateUnselected, true);
					VisualStateManager.GoToState(this, VisualStateNormal, true);
					break;
			}
		}

		// This goes with the NULLED FOCUS VISUALS in the template.
		// We null out the Focus visual for all controls and add it back in
		// code so that we check it against the State of the window (e.g. if
		// the window is selected + key focus, we show it as a selected state
		// but if it's just selected, we also ensure we show the key focus,
		// and so on).
		private void SetNullFocusVisualStyles()
		{
			if (null != _windowRoot)
			{
				_windowRoot.FocusVisualStyle = null;
			}

			if (null != _minButton)
			{
				_minButton.FocusVisualStyle = null;
			}

			if (null != _selectedMinButton)
			{
				_selectedMinButton.FocusVisualStyle = null;
			}

			if (null != _maxButton)
			{
				_maxButton.FocusVisualStyle = null;
			}

			if (null != _selectedMaxButton)
			{
				_selectedMaxButton.FocusVisualStyle = null;
			}

			if (null != _closeButton)
			{
				_closeButton.FocusVisualStyle = null;
			}

			if (null != _selectedCloseButton)
			{
				_selectedCloseButton.FocusVisualStyle = null;
			}

			if (null != _expanderToggleButton)
			{
				_expanderToggleButton.FocusVisualStyle = null;
			}

			if (null != _titleBar)
			{
				_titleBar.FocusVisualStyle = null;
			}
		}

		#endregion Template Methods

		#endregion Initialization

		#region Event Handlers

		#region Event Bidning Methods

		// When the DataContext is changed (e.g. the ATWindow Reused), then set
		// the ATWindow's properties based off of the ToolLayoutProperties that came
		// with the new ViewModel
		private static void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((sender is ATWindow) && (null != e.NewValue) && (e.NewValue is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel))
			{
				ATWindow atWindow = sender as ATWindow;
				Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel viewModel = e.NewValue as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel;
				// When this runs, DataContext is already the new view model, so the setters below
				// write back into the same properties. The setters compare before writing, so
				// matching values cause no extra DirtyFlag.
				viewModel.ToolLayoutProperties.PropertyChanged += atWindow.OnToolPropertiesPropertyChanged;
				// ToolSize must be applied before IsCollapsed, because collapsing copies the
				// current ToolSize into RestoreSize.
				atWindow.ToolSize = viewModel.ToolLayoutProperties.ToolSize;
				atWindow.ExpanderVisibility = viewModel.ToolLayoutProperties.CanCollapse ? Visibility.Visible : Visibility.Collapsed;
				atWindow.IsCollapsed = viewModel.ToolLayoutProperties.IsCollapsed;

				// A saved CollapsedHeight of 0 or NaN is ignored, and the current value is kept.
				if ((0 != viewModel.ToolLayoutProperties.CollapsedHeight) && !double.IsNaN(viewModel.ToolLayoutProperties.CollapsedHeight))
				{
					atWindow.CollapsedHeight = viewModel.ToolLayoutProperties.CollapsedHeight;
				}
			}
		}

		private void OnMinButtonClick(object sender, RoutedEventArgs e)
		{
			if (Location == ToolPlacement.Float)
			{
				// A floating window minimizes through the OS window with no animation. On the main
				// canvas, the animation's completion handler sets IsMinimized instead.
				FloatingWindow.WindowState = WindowState.Minimized;
				IsMinimized = true;
			}
			else if (Location == ToolPlacement.Main)
			{
				GoToVisualState(AnimationStates.Minimize);
			}
		}

		private void OnMaxButtonClick(object sender, RoutedEventArgs e)
		{
			ExecuteMaximize();
		}

		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			CloseWindow();
		}

		public void OnMinimizeAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.Minimize].Storyboard.Completed -= OnMinimizeAnimationCompleted;

			// The window is hidden before IsMinimized is set, so listeners that react to
			// IsMinimized already see it hidden.
			Visibility = Visibility.Hidden;
			IsMinimized = true;

			// Because we do not actually ever change the X/Y position of the tool,
			// we need to fire an event if the minimized window was the topmost window (higher 
			// than the other windows on the canvas).  If another had been on top of it and then
			// we minimize the topmost window, we need to provide notification that we 
			// minimized the topmost window here.
	        if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, e);
			}
		}

		private void OnRestoreMinimizeAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.RestoreMinimize].Storyboard.Completed -= OnRestoreMinimizeAnimationCompleted;

			IsMinimized = false;

			// Because we do not actually ever change the X/Y position of the tool,
			// we need to fire an event if the minimized window was the topmost window (higher 
			// than the other windows on the canvas).  If another had been on top of it and then
			// we minimize the topmost window, we need to provide notification that we 
			// minimized the topmost window here.
			if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, e);
			}
		}

		private void OnMaximizeAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.Maximize].Storyboard.Completed -= OnMaximizeAnimationCompleted;

			// Some very strange results with Storyboard if we do not do this...
			// apparently when transitioning from one Storyboard to the 'none' state,
			// Storyboard will revert back to its last property values before the
			// transition which results in the animations popping throughout the tool.
			//
			// By going to the none state, we actually stop the Storyboard with SkipToFill
			// which ensures it does not revert back to those property values
			VisualStateManager.GoToState(this, AnimationStates.None.ToString(), true);

			if (null != ToolLayoutProperties)
			{
				ToolLayoutProperties.IsMaximized = true;
				ToolLayoutProperties.DirtyFlag = true;
			}

			// IsMaximized is already true here, so these two setters update the window but skip
			// ToolLayoutProperties. The saved layout keeps the restore geometry recorded in
			// MaximizeWindow, not the parent size.
			Position = new Point(0, 0);
			ToolSize = ParentSize;

			if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, e);
			}
		}

		private void OnRestoreMaximizeAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.RestoreMaximize].Storyboard.Completed -= OnRestoreMaximizeAnimationCompleted;
			VisualStateManager.GoToState(this, AnimationStates.None.ToString(), true);

			if (null != ToolLayoutProperties)
			{
				ToolLayoutProperties.IsMaximized = false;
				ToolLayoutProperties.DirtyFlag = true;
			}

			VisualStateManager.GoToState(this, AnimationStates.None.ToString(), true);

			Position = RestorePosition;
			ToolSize = RestoreSize;
			if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, e);
			}
		}

		private void OnReactivateAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.Reactivate].Storyboard.Completed -= OnReactivateAnimationCompleted;
			VisualStateManager.GoToState(this, AnimationStates.None.ToString(), true);
		}

		private void OnCloseAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.Close].Storyboard.Completed -= OnCloseAnimationCompleted;

			UnsubscribeAllEvents();

			// Perform close after animation completes
			if (null != Closed)
			{
				Closed(this, new EventArgs());
			}
		}

		private void OnExpandedAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.Expanded].Storyboard.Completed -= OnExpandedAnimationCompleted;
			VisualStateManager.GoToState(this, AnimationStates.None.ToString(), true);

			// The expanded size is restored and, since the window is no longer collapsed, saved
			// again through the ToolSize setter.
			ToolSize = RestoreSize;

			if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, e);
			}
		}

		private void OnCollapsedAnimationCompleted(object sender, EventArgs e)
		{
			_animationVisualStates[(int)AnimationStates.Collapsed].Storyboard.Completed -= OnCollapsedAnimationCompleted;
			VisualStateManager.GoToState(this, AnimationStates.None.ToString(), true);

			// IsCollapsed is true here, so the collapsed height is applied to the window but not
			// saved as ToolSize.
			ToolSize = new Size(ToolSize.Width, CollapsedHeight);

			if (null != SizeOrPositionChanged)
			{
				SizeOrPositionChanged(this, e);
			}
		}

		/// <summary>
		/// The ATWindow needs to respond to all changed properties where the ATWindow or other objects
		/// manipulate the backing object - the ToolLayoutProperties on the ViewModel.
		/// </summary>
		/// <param name="sender">The ToolLayoutProperties for the ATWindow.</param>
		/// <param name="e">Event args containing the name of the property that was changed.</param>
		private void OnToolPropertiesPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is ToolProperties)
			{
				ToolProperties toolProperties = sender as ToolProperties;

				switch (e.PropertyName)
				{
					case "CanCollapse":
						ExpanderVisibility = toolProperties.CanCollapse ? Visibility.Visible : Visibility.Collapsed;
						break;

					case "CollapsedHeight":
						CollapsedHeight = toolProperties.CollapsedHeight;
						break;

					case "IsLinked":
						IsLinked = toolProperties.IsLinked;
						break;

					case "ToolPosition":
						// A position from the saved properties is applied only on the main canvas,
						// and only from the properties the current DataContext owns.
						if (ToolLayoutProperties == toolProperties && Location == ToolPlacement.Main)
						{
							Position = toolProperties.ToolPosition;
						}
						break;

					case "ToolSize":
						{
							if (IsCollapsed)
							{
								// If the ToolProperties ToolSize has changed while the ATWindow is collapsed,
								// set the new ToolSize to the RestoreSize ToolSize
								RestoreSize = toolProperties.ToolSize;
							}
							else
							{
								// If the ToolProperties ToolSize has changed while the ATWindow is expanded,
								// set the new ToolSize
								ToolSize = toolProperties.ToolSize;
							}
						}
						break;

					case "Location":
						Location = toolProperties.Location;
						break;

					case "ToolContext":
						{
							if (_currentToolContext != null)
							{
								_currentToolContext.PropertyChanged -= OnToolContextPropertyChanged;
							}

							_currentToolContext = ToolLayoutProperties.ToolContext;
							if (null != _currentToolContext)
							{
								_currentToolContext.PropertyChanged += OnToolContextPropertyChanged;
							}
						}
						break;

					case "MinimumSize":
						MinimumSize = toolProperties.MinimumSize;
						break;

					case "IsFloating":
						Location = toolProperties.IsFloating ? ToolPlacement.Float : ToolPlacement.Main;
						break;
				}
			}
		}

		private void OnToolContextPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (null != ToolLayoutProperties)
			{
				ToolLayoutProperties.DirtyFlag = true;
			}
		}

		// A double click on the title bar toggles the maximized state
		private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount >= 2 && CanMaximize)
			{
				// The flag is toggled first because ExecuteMaximize acts on the new value. Every
				// click, including a double click, is still forwarded below.
				IsMaximized = !IsMaximized;
				ExecuteMaximize();
			}

			if (null != ATMouseLeftButtonDown)
			{
				ATMouseLeftButtonDown(this, e);
			}
		}

		#endregion Event Bindings Methods

		private void OnWindowGotFocus(object sender, RoutedEventArgs e)
		{
			Select();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Select();
			Focus();
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			// The names follow this mapping: pointer over and selected gives FocusedAndSelected,
			// while pointer over and not selected gives SelectedAndUnfocused.
			FocusState = (IsSelected ? ToolFocusState.FocusedAndSelected : ToolFocusState.SelectedAndUnfocused);
			_mouseOver = true;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			FocusState = (IsSelected ? ToolFocusState.FocusedAndUnselected : ToolFocusState.Unselected);
			_mouseOver = false;
		}

		public void Select()
		{
			if (!IsSelected)
			{
				IsSelected = true;
				FocusState = (_mouseOver ? ToolFocusState.FocusedAndSelected : ToolFocusState.FocusedAndUnselected);
			}
		}

		public void Unselect()
		{
			if (IsSelected)
			{
				IsSelected = false;
				FocusState = (_mouseOver ? ToolFocusState.SelectedAndUnfocused : ToolFocusState.Unselected);
			}
		}

		// This will attempt to set focus to the "startup" focusable content of the window.
		// If the HeaderContent is a view, focus goes to its declared StartupFocusElement or,
		// when it declares none, to the HeaderContent itself if it is a control.
		// Otherwise, if the Content is a view, the same is done for the Content.
		public void FocusContent()
		{
			Select();

			// HeaderContent takes priority. Content is tried only when HeaderContent is not an
			// IView.
			if ((null != HeaderContent) && (HeaderContent is IView))
			{
				var loader = HeaderContent as IView;

				if (null != loader && null != loader.StartupFocusElement)
				{
					loader.StartupFocusElement.SetFocus();
				}
				else if (HeaderContent is Control)
				{
					(HeaderContent as Control).SetFocus();
				}
			}
			else if ((null != Content) && (Content is IView))
			{
				var loader = Content as IView;

				if (null != loader && null != loader.StartupFocusElement)
				{
					loader.StartupFocusElement.SetFocus();
				}
				else if (Content is Control)
				{
                    (Content as Control).SetFocus();
				}
			}
		}
		#endregion Event Handlers

		#region Public Methods
		public bool GoToVisualState(AnimationStates animationState)
		{
			// If the animation states are not complete, set a startup animation (if any)
			// for when they are complete
			if (_animationVisualStates.Count <= (int)animationState)
			{
				_startupAnimationState = animationState;
				return false;
			}

			var visualState = _animationVisualStates[(int)animationState];

			if (visualState == null)
			{
				return false;
			}

			// Only states that pass both guards above are recorded here, so this always names a
			// template state that exists.
			_lastAnimatedState = animationState;

			switch (animationState)
			{
				case AnimationStates.Close:
					InitializeTransforms();
					// Close has no animation. The completion handler runs synchronously, so Closed
					// is raised and every subscription is removed before this returns false.
					OnCloseAnimationCompleted(this, EventArgs.Empty);
					return false;

				case AnimationStates.Minimize:
					{
						InitializeTransforms();

						// This requires the template's Minimize storyboard to have at least four
						// children, and children 2 and 3 to have at least two key frames. Frame 1
						// is the end point, so the window shrinks toward MinimizePoint. A shorter
						// collection throws rather than being skipped.
						var animation = visualState.Storyboard.Children[2] as DoubleAnimationUsingKeyFrames;
						if (animation != null)
						{
							var frame = animation.KeyFrames[1] as EasingDoubleKeyFrame;
							if (frame != null)
							{
								frame.Value = MinimizePoint.X;
							}
						}

						animation = visualState.Storyboard.Children[3] as DoubleAnimationUsingKeyFrames;
						if (animation != null)
						{
							var frame = animation.KeyFrames[1] as EasingDoubleKeyFrame;
							if (frame != null)
							{
								frame.Value = MinimizePoint.Y;
							}
						}

						// Every completion handler removes itself first thing. Without that, each
						// visit to a state would add another subscription, and the handler would
						// run once per earlier visit.
						visualState.Storyboard.Completed += new EventHandler(OnMinimizeAnimationCompleted);

						// If the tool is floating, we complete the minimize operation immediately without a
						// animation - we do not support animations on a floating Tool
						if (Location == ToolPlacement.Float)
						{
							// The handler is subscribed just above and then called directly. Its
							// first line unsubscribes it, which keeps the add and remove balanced
							// even though the storyboard never runs.
							OnMinimizeAnimationCompleted(this, EventArgs.Empty);
							return false;
						}
					}
					break;

				case AnimationStates.RestoreMinimize:
					{
						// This is cleared before any animation starts. When floating, the method
						// returns below with only the window state restored.
						IsMinimized = false;

						if (Location == ToolPlacement.Float)
						{
							Visibility = Visibility.Visible;
							FloatingWindow.WindowState = (IsMaximized ? WindowState.Maximized : WindowState.Normal);
							FloatingWindow.Focus();

							// If the tool is floating, we complete the minimize operation immediately without a
							// animation - we do not support animations on a floating Tool.
							return true;
						}
						
						InitializeTransforms();

						Visibility = Visibility.Visible;

						var animation = visualState.Storyboard.Children[2] as DoubleAnimationUsingKeyFrames;
						if (animation != null)
						{
							// Frame 0 is the start point here, the reverse of Minimize, so the
							// window grows back out of MinimizePoint.
							var frame = animation.KeyFrames[0] as EasingDoubleKeyFrame;
							if (frame != null)
							{
								frame.Value = MinimizePoint.X;
							}
						}

						animation = visualState.Storyboard.Children[3] as DoubleAnimationUsingKeyFrames;
						if (animation != null)
						{
							var frame = animation.KeyFrames[0] as EasingDoubleKeyFrame;
							if (frame != null)
							{
								frame.Value = MinimizePoint.Y;
							}
						}

						visualState.Storyboard.Completed += new EventHandler(OnRestoreMinimizeAnimationCompleted);

						// If the tool is floating, we complete the minimize operation immediately without a
						// animation - we do not support animations on a floating Tool
						if (Location == ToolPlacement.Float)
						{
							OnRestoreMinimizeAnimationCompleted(this, EventArgs.Empty);
							return false;
						}
					}
					break;

				case AnimationStates.Maximize:
					// This replaces the template's storyboard children with animations sized from
					// the current layout. It also moves the window to (0,0) before the animation
					// runs.
					InitializeMaximizeVisualState();
					visualState.Storyboard.Completed += new EventHandler(OnMaximizeAnimationCompleted);

					if (Location == ToolPlacement.Float)
					{
						OnMaximizeAnimationCompleted(this, EventArgs.Empty);
						return false;
					}
					break;

				case AnimationStates.RestoreMaximize:

					// This is cleared before the animation, so the Position and ToolSize setters
					// in the completion handler see a non-maximized window and save the restored
					// geometry.
					IsMaximized = false;
					InitializeRestoreMaximizeVisualState();
					visualState.Storyboard.Completed += new EventHandler(OnRestoreMaximizeAnimationCompleted);

					if (Location == ToolPlacement.Float)
					{
						OnRestoreMaximizeAnimationCompleted(this, EventArgs.Empty);
						return false;
					}
					break;

				case AnimationStates.Reactivate:

					if (Location == ToolPlacement.Float)
					{
						FloatingWindow.Focus();
					}

					InitializeTransforms();
					visualState.Storyboard.Completed += new EventHandler(OnReactivateAnimationCompleted);
					break;

				case AnimationStates.Expanded:
					InitializeExpandedVisualState();
					visualState.Storyboard.Completed += new EventHandler(OnExpandedAnimationCompleted);

					if (Location == ToolPlacement.Float)
					{	
						OnExpandedAnimationCompleted(this, EventArgs.Empty);
						return false;
					}
					
					break;

				case AnimationStates.Collapsed:
					InitializeCollapsedVisualState();
					visualState.Storyboard.Completed += new EventHandler(OnCollapsedAnimationCompleted);

					if (Location == ToolPlacement.Float)
					{
						OnCollapsedAnimationCompleted(this, EventArgs.Empty);
						return false;
					}
					
					break;

				default:
					return false;
			}

			return VisualStateManager.GoToState(this, animationState.ToString(), true);
		}

		private bool InitializeTransforms()
		{
			// This requires the template's window root to use a TransformGroup holding a
			// ScaleTransform at index 0 and a RotateTransform at index 1. If it does not, the
			// method returns false and leaves the centres unchanged.
			var transformGroup = _windowRoot.RenderTransform as TransformGroup;

			if (null == transformGroup)
			{
				return false;
			}

			var scaleTransform = transformGroup.Children[0] as ScaleTransform;
			if (null == scaleTransform)
			{
				return false;
			}

			var rotateTransform = transformGroup.Children[1] as RotateTransform;
			if (null == rotateTransform)
			{
				return false;
			}

			// Before the first layout ActualWidth is 0, so an explicit Width is used instead. For
			// example, ActualWidth 0 and Width 400 give CenterX 200. If Width is NaN (auto),
			// ActualWidth is used even when it is 0.
			if ((0 != ActualWidth) || double.IsNaN(Width) )
			{
				scaleTransform.CenterX = ActualWidth / 2;
				rotateTransform.CenterX = ActualWidth / 2;
			}
			else
			{
				scaleTransform.CenterX = Width / 2;
				rotateTransform.CenterX = Width / 2;
			}

			if ((0 != ActualHeight) || double.IsNaN(Height) )
			{
				scaleTransform.CenterY = ActualHeight / 2;
				rotateTransform.CenterY = ActualHeight / 2;
			}
			else
			{
				scaleTransform.CenterY = Height / 2;
				rotateTransform.CenterY = Height / 2;
			}

			return true;
		}

		private void InitializeMaximizeVisualState()
		{
			var visualState = _animationVisualStates[(int)AnimationStates.Maximize];
			var easingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
			Position = new Point(0, 0);

			var heightAnimation = new DoubleAnimation
							 {
								 From = ActualHeight,
								 To = ParentSize.Height,
								 Duration = TimeSpan.FromSeconds(MaximizeTime),
								 EasingFunction = easingFunction,
							 };

			Storyboard.SetTarget(heightAnimation, this);
			Storyboard.SetTargetProperty(heightAnimation, new PropertyPath("Height"));

			var widthAnimation = new DoubleAnimation
								 {
									 From = ActualWidth,
									 To = ParentSize.Width,
									 Duration = TimeSpan.FromSeconds(MaximizeTime),
									 EasingFunction = easingFunction
								 };

			Storyboard.SetTarget(widthAnimation, this);
			Storyboard.SetTargetProperty(widthAnimation, new PropertyPath("Width"));

			if ((null != visualState.Storyboard.Children) && (0 < visualState.Storyboard.Children.Count))
			{
				// The template-authored children are discarded each time, so the From and To
				// values always match the current size. The same applies to the other three
				// Initialize methods.
				visualState.Storyboard.Children.Clear();
			}

			visualState.Storyboard.Children.Add(heightAnimation);
			visualState.Storyboard.Children.Add(widthAnimation);
		}

		private void InitializeRestoreMaximizeVisualState()
		{
			var visualState = _animationVisualStates[(int)AnimationStates.RestoreMaximize];
			var easingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };

			var heightAnimation = new DoubleAnimation
									{
										From = ActualHeight,
										To = RestoreSize.Height,
										Duration = TimeSpan.FromSeconds(MaximizeTime),
										EasingFunction = easingFunction
									};

			Storyboard.SetTarget(heightAnimation, this);
			Storyboard.SetTargetProperty(heightAnimation, new PropertyPath("Height"));

			var widthAnimation = new DoubleAnimation
									{
										From = ActualWidth,
										To = RestoreSize.Width,
										Duration = TimeSpan.FromSeconds(MaximizeTime),
										EasingFunction = easingFunction
									};

			Storyboard.SetTarget(widthAnimation, this);
			Storyboard.SetTargetProperty(widthAnimation, new PropertyPath("Width"));

			if ((null != visualState.Storyboard.Children) && (0 < visualState.Storyboard.Children.Count))
			{
				visualState.Storyboard.Children.Clear();
			}

			visualState.Storyboard.Children.Add(heightAnimation);
			visualState.Storyboard.Children.Add(widthAnimation);
		}

		private void InitializeCollapsedVisualState()
		{
			var visualState = _animationVisualStates[(int)AnimationStates.Collapsed];

			var heightAnimation = new DoubleAnimation
									{
										From = ActualHeight,
										To = CollapsedHeight,
										Duration = TimeSpan.FromSeconds(CollapseTime),
										EasingFunction = new SineEase { EasingMode = EasingMode.EaseOut }
									};

			Storyboard.SetTarget(heightAnimation, this);
			Storyboard.SetTargetProperty(heightAnimation, new PropertyPath("Height"));

			if ((null != visualState.Storyboard.Children) && (0 < visualState.Storyboard.Children.Count))
			{
				visualState.Storyboard.Children.Clear();
			}

			visualState.Storyboard.Children.Add(heightAnimation);
		}

		private void InitializeExpandedVisualState()
		{
			var visualState = _animationVisualStates[(int)AnimationStates.Expanded];

			var heightAnimation = new DoubleAnimation
									{
										From = ActualHeight,
										To = RestoreSize.Height,
										Duration = TimeSpan.FromSeconds(ExpandTime),
										EasingFunction = new SineEase { EasingMode = EasingMode.EaseOut }
									};

			Storyboard.SetTarget(heightAnimation, this);
			Storyboard.SetTargetProperty(heightAnimation, new PropertyPath("Height"));

			if ((null != visualState.Storyboard.Children) && (0 < visualState.Storyboard.Children.Count))
			{
				visualState.Storyboard.Children.Clear();
			}

			visualState.Storyboard.Children.Add(heightAnimation);
		}

		public void MaximizeWindow()
		{
			// This does nothing unless IsMaximized was set before the call.
			if (IsMaximized)
			{
				// The snapshot must be taken before GoToVisualState, because
				// InitializeMaximizeVisualState sets Position to (0,0). The RestorePosition and
				// RestoreSize setters write these values into ToolLayoutProperties even though the
				// window is maximized.
				RestorePosition = Position;
				RestoreSize = ToolSize;

				GoToVisualState(AnimationStates.Maximize);
			}
		}

		public bool CloseWindow()
		{
			bool closed = false;

			var args = new CancelEventArgs();

			if (null != Closing)
			{
				Closing(this, args);
			}

			if (!args.Cancel)
			{
				closed = true;
				GoToVisualState(AnimationStates.Close);
			}

			return (closed);
		}

		private void UnsubscribeAllEvents()
		{
			if (null != _windowRoot)
			{
				_windowRoot.GotFocus -= OnWindowGotFocus;
			}

			if (null != _minButton)
			{
				_minButton.Click -= new RoutedEventHandler(OnMinButtonClick);
			}

			if (null != _selectedMinButton)
			{
				_selectedMinButton.Click -= new RoutedEventHandler(OnMinButtonClick);
			}

			if (null != _maxButton)
			{
				_maxButton.Click -= new RoutedEventHandler(OnMaxButtonClick);
			}

			if (null != _selectedMaxButton)
			{
				_selectedMaxButton.Click -= new RoutedEventHandler(OnMaxButtonClick);
			}

			if (null != _closeButton)
			{
				_closeButton.Click -= new RoutedEventHandler(OnCloseButtonClick);
			}

			if (null != _selectedCloseButton)
			{
				_selectedCloseButton.Click -= new RoutedEventHandler(OnCloseButtonClick);
			}

			if (null != _titleBar)
			{
				_titleBar.MouseLeftButtonDown -= new MouseButtonEventHandler(OnTitleBarMouseLeftButtonDown);
			}

			// When the ATWindow is cleared and about to be reused, clear any property changed bindings
			if (DataContext is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel)
			{
				var viewModel = DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel;
				// The handler is removed before IsFloating is cleared, so this window does not
				// react by changing its own Location.
				viewModel.ToolLayoutProperties.PropertyChanged -= OnToolPropertiesPropertyChanged;
				// The saved properties are reset to not floating before this window is detached.
				viewModel.ToolLayoutProperties.IsFloating = false;
			}

			if (_currentToolContext != null)
			{
				_currentToolContext.PropertyChanged -= OnToolContextPropertyChanged;
			}

			if ((null != SessionModelData) && (null != SessionModelData.Value))
			{
				SessionModelData.Value.PropertyChanged -= OnSessionModelPropertyChanged;
			}

			// Clearing the bindings first means setting DataContext to null below does not drive
			// the ATWindowDataContext callback through a stale binding.
			BindingOperations.ClearAllBindings(this);
			if (HeaderContentAvailable)
			{
				HeaderContent = null;
				HeaderContentAvailable = false;
			}

			if (null != Content)
			{
				Content = null;
			}

			ClearValue(ATWindowDataContextProperty);
			DataContext = null; // IviewModel (the ATWindowDataContext) is only set as a copy to our DataContext value
		}

		// This reads IsMaximized as the target state; it does not toggle it. Callers set
		// IsMaximized first, as the title bar double click does. On the main canvas, maximizing
		// only raises Maximizing, so nothing happens without a subscriber. A window that is
		// neither floating nor on the main canvas is forced back to not maximized.
		public void ExecuteMaximize()
		{
			if (Location == ToolPlacement.Float)
			{
				if (IsMaximized)
				{
					// The window centre picks the screen. For example, Left 1920 and Width 800
					// give X = 2320. If no screen contains the centre, the window is left
					// unchanged.
					Screen screen = ScreenFromPoint(new Point(FloatingWindow.Left + FloatingWindow.Width / 2, FloatingWindow.Top + FloatingWindow.Height / 2));
					if (null != screen)
					{
						RestoreSize = ToolSize;
						ToolSize = new Size(screen.WorkingArea.Width, screen.WorkingArea.Height);
						FloatingWindow.WindowState = WindowState.Maximized;
					}
				}
				else
				{
					FloatingWindow.WindowState = WindowState.Normal;
					ToolSize = RestoreSize;
				}
			}
			else if (Location == ToolPlacement.Main)
			{
				if (IsMaximized && (null != Maximizing))
				{
					Maximizing(this, new EventArgs());
				}
				else if (!IsMaximized)
				{
					GoToVisualState(AnimationStates.RestoreMaximize);
				}
			}
			else
			{
				IsMaximized = false;
			}
		}

		/// <summary>
		/// point should be in screen space 
		/// </summary>
		/// <param name="pointInScreen"></param>
		/// <returns>
		/// The screen that pointInScreen is on, NULL if there's no screen containing
		/// the pointInScreen
		/// </returns>
		private static Screen ScreenFromPoint(Point pointInScreen)
		{
			System.Drawing.Point screenPointClipped = new System.Drawing.Point((int)pointInScreen.X, (int)pointInScreen.Y);
			// Screen.FromPoint returns the nearest screen even when none contains the point, so
			// the bounds check below is what makes null possible. The cast above truncates toward
			// zero: 1919.7 becomes 1919.
			Screen screen = Screen.FromPoint(screenPointClipped);

			// if we didn't intersect a screen then return null
			if (!screen.Bounds.Contains(screenPointClipped))
			{
				return null;
			}

			return screen;
		}

		// For example, 65525 or higher counts as dragging, and 65524 does not.
		private bool IsDragging(int zIndex)
		{
			return zIndex >= DragZIndex;
		}

		private static PropertyChangedEventArgs CanBeDraggedChangedEventArgs = new PropertyChangedEventArgs("CanBeDragged");
		private static PropertyChangedEventArgs CanResizeHorizontallyChangedEventArgs = new PropertyChangedEventArgs("CanResizeHorizontally");
		private static PropertyChangedEventArgs CanResizeVerticallyChangedEventArgs = new PropertyChangedEventArgs("CanResizeVertically");
		private static PropertyChangedEventArgs CanResizeChangedEventArgs = new PropertyChangedEventArgs("CanResize");
		private static PropertyChangedEventArgs IsLinkedChangedEventArgs = new PropertyChangedEventArgs("IsLinked");
		private static PropertyChangedEventArgs CollapsedHeightChangedEventArgs = new PropertyChangedEventArgs("CollapsedHeight");
		private static PropertyChangedEventArgs ExpanderVisibilityChangedEventArgs = new PropertyChangedEventArgs("ExpanderVisibility");
		private static PropertyChangedEventArgs IsCollapsedChangedEventArgs = new PropertyChangedEventArgs("IsCollapsed");
		private static PropertyChangedEventArgs IsMaximizedChangedEventArgs = new PropertyChangedEventArgs("IsMaximized");
		private static PropertyChangedEventArgs ParentSizeChangedEventArgs = new PropertyChangedEventArgs("ParentSize");
		private static PropertyChangedEventArgs MinimumSizeChangedEventArgs = new PropertyChangedEventArgs("MinimumSize");
		private static PropertyChangedEventArgs IsShowOverlayChangedEventArgs = new PropertyChangedEventArgs("IsShowOverlay");
		private static PropertyChangedEventArgs IsFloatingChangedEventArgs = new PropertyChangedEventArgs("IsFloating");
		private static PropertyChangedEventArgs LocationChangedEventArgs = new PropertyChangedEventArgs("Location");
		private static PropertyChangedEventArgs CanMaximizeChangedEventArgs = new PropertyChangedEventArgs("CanMaximize");
		private static PropertyChangedEventArgs CanMinimizeChangedEventArgs = new PropertyChangedEventArgs("CanMinimize");
		private static PropertyChangedEventArgs IsMinimizedChangedEventArgs = new PropertyChangedEventArgs("IsMinimized");
		private static PropertyChangedEventArgs ToolSizeChangedEventArgs = new PropertyChangedEventArgs("ToolSize");

		void OnSessionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is SessionModel)
			{
				var sessionModel = sender as SessionModel;

				switch (e.PropertyName)
				{
					case "IsDialogOpened":
						// The overlay follows the session's dialog state, which dims this window
						// while a dialog is open.
						IsShowOverlay = sessionModel.IsDialogOpened;
						break;
				}
			}
		}

		private void RaisePropertyChanged(PropertyChangedEventArgs args)
		{
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot leave a null delegate.
			var handler = this.PropertyChanged;
			if (null != handler)
			{
				handler(this, args);
			}
		}

		#region Enumerations

		/// <summary>
		/// Enumerates the different animation states that ATWindow supports.
		/// </summary>
		public enum AnimationStates
		{
			/// <summary>
			/// Each member's position is its index into _animationVisualStates, and its name is the
			/// template child looked up for it. Reordering members or adding one after None shifts
			/// or drops entries in that list.
			/// </summary>
			Open,
			Close,
			Minimize,
			RestoreMinimize,
			Maximize,
			RestoreMaximize,
			Reactivate,
			Expanded,
			Collapsed,
			None // none must be the farthest right in the enum
		}

		#endregion Enumerations

		#endregion Public Methods
	}
}
