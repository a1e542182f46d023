/*
 * Manages the shell's layouts and the views inside them, delegating storage and the current-layout
 * state to a LayoutManager built in the constructor. AddLayout resets GlobalContext, merges in the
 * layout's context, and then rebuilds its tools as deferred view-creation steps. Those steps are
 * bracketed by LayoutSwitchSubject.In and Out broadcasts. Other methods add, delete or activate
 * single views on CurrentLayout. DeleteLayout keeps at least one layout and switches away from the
 * current layout before deleting it. Most public methods log exceptions and swallow them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    /// <summary>
    /// Provides the ability to add and remove user interface components to the shell at runtime while honoring compositional layout rules.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILayoutService))]
    public class LayoutService : ObservableObject, ILayoutService, IShutdownSequenceItem
    {
        private const string LayoutName = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout";
        private const string ATPBlankLayoutName = "Active Trader Pro - Layout";

        private readonly IViewLocator _viewLocator;
        /// <summary>
        /// Holds the layout list and current layout; CurrentLayout and LayoutProperties simply read
        /// through to it, so they change whenever the manager switches layouts.
        /// </summary>
        private readonly LayoutManager _layoutManager;

        [Import]
        public ILog Logger { get; set; }

        [Import]
        public Context GlobalContext { get; set; }

        /// <summary>
        /// Gets the current layout.
        /// </summary>
        /// <value>The current layout.</value>
        public ILayout CurrentLayout
        {
            get
            {
                return _layoutManager.CurrentLayout;
            }
        }

        /// <summary>
        /// Gets the layouts.
        /// </summary>
        /// <value>The layouts.</value>
        public ObservableCollection<LayoutProperties> LayoutProperties
        {
            get { return _layoutManager.Layouts; }
        }
        
        /// <summary>
        /// Recomposable set of control descriptions, passed unchanged to CreateAddViewSteps when a
        /// layout's tools are rebuilt.
        /// </summary>
        [ImportMany(typeof(IControlProperties), RequiredCreationPolicy = CreationPolicy.Shared, AllowRecomposition = true)]
        public IEnumerable<Lazy<IControlProperties>> ControlProperties { get; set; }

        [Import]
        public IGlobalPreferences GlobalPreferences { get; set; }
        /// <summary>
        /// Lower values sort earlier among top and bottom tools in AddUIComponentsToLayout, and
        /// unlisted contract names get 500. So NewsView (100) comes before an unlisted tool, which
        /// comes before ChartView (700) and OptionChainView (1000).
        /// </summary>
        private readonly Dictionary<string, int> _toolPriorities = new Dictionary<string, int>
        {
            // here we can hard code priority of tools which should be shown first. rest of them will be prioritized by default (500)
            {"QuoteView", 10},
            {"TradeView", 30},
            {"AccountBrowserView", 70},
            {"FiltersView", 80},
            {"AlertsCenterView", 90},
            {"NewsView", 100},
            {"ChartView", 700},            
            {"OptionChainView", 1000},
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutService"/> class.
        /// </summary>
        /// <param name="viewLocator">The view locator.</param>
        [ImportingConstructor]
        public LayoutService(IViewLocator viewLocator, ILayoutStorageService layoutStorageService, ILayoutPreferences layoutPreference)
        {
            _viewLocator = viewLocator;
            _layoutManager = new LayoutManager(layoutStorageService, layoutPreference);
        }

        /// <summary>
        /// Adds the UI component.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="controlProperties">The control properties.</param>
        /// <param name="toolLayoutProperties">The tool layout properties.</param>
        public void AddUIComponent(UserControl view, IControlProperties controlProperties, ToolProperties toolLayoutProperties = null)
        {
            try
            {
                // With no current layout the view is not added and no error is logged.
                if (CurrentLayout != null)
                {
                    CurrentLayout.AddUIControl(view, controlProperties, toolLayoutProperties);

                    // Only calls without tool properties mark the layout dirty and activate the
                    // view. A call that supplies placement properties does neither.
                    if (toolLayoutProperties == null)
                    {
                        // The dirty flag is raised only when auto-save is off, so an unsaved
                        // change is recorded.
                        if (!GlobalPreferences.AutoSaveLayout)
                        {
                            CurrentLayout.Properties.DirtyFlag = true;
                        }

                        CurrentLayout.ActivateUIComponent(view);
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error("Error adding UIComponent", e);
            }
        }
        public void DeleteUIComponent(UserControl View)
        {
            try
            {
                // Deleting with no current layout does nothing.
                if (CurrentLayout != null)
                {
                    CurrentLayout.DeleteUIComponent(View);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error deleting UIComponent", e);
            }

        }
        /// <summary>
        /// Load Layouts.
        /// </summary>
        public void LoadLayouts()
        {
            try
            {
                _layoutManager.LoadLayouts();
            }
            catch (Exception e)
            {
                Logger.Error("Error loading layouts", e);
            }
        }

        /// <summary>
        /// Save Layouts.
        /// </summary>
        public void SaveLayouts()
        {
            try
            {
                _layoutManager.SaveLayout();
            }
            catch (Exception e)
            {
                Logger.Error("Error saving layouts", e);
            }
        }

        /// <summary>
        /// Delete Layout.
        /// </summary>
        public void DeleteLayout(string name)
        {
			// Disable deleting last layout
			if (LayoutProperties.Count > 1)
			{
				// Names are matched with case-sensitive Equals. Deleting is skipped when only one
				// layout exists or no name matches.
				var props = LayoutProperties.FirstOrDefault(layout => layout.Name.Equals(name));
				if (props != null)
				{
					// Deleting the current layout requires switching to another layout first; each
					// branch below deletes and then calls AddLayout.
					if (CurrentLayout.Properties.Equals(props))
					{
						var defaultProps = LayoutProperties.FirstOrDefault(layout => layout.IsDefault);
						// The flag is cleared before switching, so the layout being removed is not
						// left marked as changed.
						CurrentLayout.Properties.DirtyFlag = false;

						if (defaultProps.Equals(props))
						{
							// Custom layouts are sorted by name, followed by non-custom ones in
							// collection order, and the deleted default's index is taken before
							// removal. With custom [A, B, C] and non-custom [D], deleting B (index
							// 1) leaves [A, C, D], so C becomes default. Deleting D (index 3)
							// leaves three items, so First() picks A.
							var orderedLayouts = new List<LayoutProperties>();
							orderedLayouts.AddRange(LayoutProperties.Where(layout => layout.IsCustom).OrderBy(layout => layout.Name));
							orderedLayouts.AddRange(LayoutProperties.Where(layout => !layout.IsCustom));
							int index = orderedLayouts.IndexOf(props);

							_layoutManager.DeleteLayout(name);
							orderedLayouts.Remove(props);
							LayoutProperties newDefaultLayout = orderedLayouts.Count > index
								? orderedLayouts[index]
								: orderedLayouts.First();
							_layoutManager.MakeLayoutDefault(newDefaultLayout);
							AddLayout(newDefaultLayout);
							return;
						}

						// The current layout was not the default, so the existing default is
						// loaded in its place.
						_layoutManager.DeleteLayout(name);
						AddLayout(defaultProps);
						return;
					}

					// A non-current layout is removed without any layout switch.
					_layoutManager.DeleteLayout(name);
				}
			}
        }

        /// <summary>
        /// Add a new Layout.
        /// </summary>
        /// <param name="layout">The layout name/type.</param>
        public void AddLayout(LayoutProperties layout)
        {
            try
            {
                _layoutManager.GetLayout(layout);

                // Notifications are raised after the manager call, so bound UI rereads the current
                // layout and the layout list.
                RaisePropertyChanged("CurrentLayout");
                RaisePropertyChanged("LayoutProperties");

                //When a new layout is added/loaded, we should reset to our default global context and merge in the context of the layout
                GlobalContext.Clear();
                GlobalContext.Merge(layout.Context);

                // Views are created only after the layout's context has been merged into
                // GlobalContext.
                AddUIComponentsToLayout(layout);
            }
            catch (Exception e)
            {
                Logger.Error("Error adding layout", e);
            }
        }

        /// <summary>
        /// The browser call-back is retired here as it is in ViewLocator.getBrowserWindow.
        /// </summary>
        [Obsolete("Interface method marked obsolete. Do not use", true)]
        public void AddBrowserWindow(IBrowser w, string url)
        {
            // The Obsolete error flag makes direct calls fail to compile; a call through the
            // interface throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Activates the UI component.
        /// </summary>
        /// <param name="uc">The UC.</param>
        public void ActivateUIComponent(UserControl uc)
        {
            try
            {
                // When CurrentLayout is null, the resulting NullReferenceException is caught and
                // logged here.
                CurrentLayout.ActivateUIComponent(uc);
            }
            catch (Exception e)
            {
                Logger.Error("Error activating UIComponent", e);
            }
        }

        /// <summary>
        /// Broadcasts a value to MessagingService&lt;T&gt; observers. It returns false only when
        /// notification threw, after logging the error.
        /// </summary>
        private bool SetState<T>(T state)
        {
            var msgSent = false;

            try
            {
                MessagingService<T>.Instance.NotifyObservers(state);
                msgSent = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error setting application state", ex);
            }

            return msgSent;
        }

        private void AddUIComponentsToLayout(LayoutProperties layoutProperty)
        {
            // Observers get In before any view step is queued and Out only after the scheduler
            // completes.
            SetState(LayoutSwitchSubject.In);

            Logger.Debug(string.Format("Layout Service AddUIComponentsToLayout: Begin"));
            // Side-bar tools are ordered by DockingIndex and top/bottom tools by _toolPriorities.
            // Concat queues top and bottom tools first, and tools with any other placement are
            // left out.
            var sideBarContents = layoutProperty.Contents.Where(toolProp => toolProp.Location == ToolPlacement.Left || toolProp.Location == ToolPlacement.Right).OrderBy(w => w.DockingIndex);
            var otherContents = layoutProperty.Contents.Where(toolProp => toolProp.Location == ToolPlacement.Top || toolProp.Location == ToolPlacement.Bottom).OrderBy(toolProp =>
            {
                int priority;
                if (!_toolPriorities.TryGetValue(toolProp.ContractName, out priority))
                {
                    priority = 500;
                }
                return priority;
            });

            var tools = otherContents.Concat(sideBarContents);

            var executeStateMachine = new DefrActionScheduler();

            foreach (var toolProp in tools)
            {
                var prop = toolProp;
                // Top and bottom tools are always queued; left and right tools are queued only
                // when the side-bar preference enables that side.
                if ((prop.Location != ToolPlacement.Left && prop.Location != ToolPlacement.Right) || CheckSideBarPreference(prop.Location))
                {
                    var setViewSteps = new List<DefrAction>();
                    // Each tool gets its own step list, wrapped in a state machine and queued at
                    // Normal dispatcher priority.
                    setViewSteps.CreateAddViewSteps(prop.ContractName, prop.ToolContext, ControlProperties, this, _viewLocator, DefrDispatcherPriority.Normal, prop);
                    executeStateMachine.Add(DefrActionStateMachine.Create(setViewSteps));
                }
            }

            // Completed is assigned before Execute so the Out broadcast is attached before any
            // step runs; it is posted through UISync.
            executeStateMachine.Completed = args => UISync.Post(() => SetState(LayoutSwitchSubject.Out));

            executeStateMachine.Execute();
        }

        /// <summary>
        /// Returns true for Left when the preference is "Both" or "Left", and for Right when it is
        /// "Both" or "Right", ignoring case. For example, "left" with Left gives true and "Left"
        /// with Right gives false. Top, Bottom or null GlobalPreferences give false.
        /// </summary>
        public bool CheckSideBarPreference(ToolPlacement toolPlacement)
        {
            return
            (
                GlobalPreferences == null ? false :
                        (("Both".Equals(GlobalPreferences.SideBarPreference, StringComparison.CurrentCultureIgnoreCase)
                            || "Left".Equals(GlobalPreferences.SideBarPreference, StringComparison.CurrentCultureIgnoreCase))
                        && toolPlacement == ToolPlacement.Left)
                        ||
                        (("Both".Equals(GlobalPreferences.SideBarPreference, StringComparison.CurrentCultureIgnoreCase)
                            || "Right".Equals(GlobalPreferences.SideBarPreference, StringComparison.CurrentCultureIgnoreCase))
                         && toolPlacement == ToolPlacement.Right)
            );
        }

        /// <summary>
        /// Confirm current layout is closed
        /// </summary>
        /// <returns></returns>
        public bool Confirm()
        {
            // Returns true when there is no layout; otherwise it returns whatever DeactivateLayout
            // reports, which can hold back closing.
            bool isClosed = true;
            Logger.Debug("Closing current layout");
            if (CurrentLayout != null)
            {
                isClosed = CurrentLayout.DeactivateLayout();
            }

            return isClosed;
        }

        public void Invoke()
        {
        }
    }
}
