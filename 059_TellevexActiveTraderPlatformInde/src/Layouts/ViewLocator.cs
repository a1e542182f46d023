/*
 * Tracks the tool views open in the layout, creating, reusing, activating and removing them by
 * composition name. AddView first runs IsMaxToolInstanceExceeded, which checks a global limit and
 * per-kind limits and shows a dialog when one is hit. It then asks PreCreateNewControl for a
 * tracked or cached control, and builds a new one through ClassFactory only when none comes back;
 * PostCreateNewControl records the result. The shared _controlList backs the enumerator,
 * ViewModelList and ToolsInUse, and RemoveView moves reusable controls into _cachedTools. Changes
 * are announced through CollectionChanged and a PropertyChanged naming ViewModelList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    /// <summary>
    /// Exported as a shared part, so every importer of IViewLocator in one container gets this same
    /// instance and sees the same tracked and cached controls.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof (IViewLocator))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ViewLocator : IViewLocator
    {
        /// <summary>
        /// Limit on open tools, checked against ViewModelList, which leaves out child tools.
        /// </summary>
        private const int MaxToolCount = 20;

        /// <summary>
        /// One tuple per tracked control: composition name, the control, and whether it was opened
        /// as a child tool. New entries are inserted at index 0, so the list runs newest first.
        /// </summary>
        private readonly List<Tuple<string, UserControl, bool>> _controlList = new List<Tuple<string, UserControl, bool>>();

        /// <summary>
        /// Controls removed from the layout whose view model is reusable, keyed by composition
        /// name; PreCreateNewControl takes them from the front of each collection.
        /// </summary>
        private Dictionary<string, ObservableCollection<UserControl>> _cachedTools =
            new Dictionary<string, ObservableCollection<UserControl>>();

        #region Interface Implementation

        /// <summary>
        /// Lazy, so the logger is only resolved when the first message is written.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        public System.Lazy<ILog> Logger { get; set; }

        #region IControlLayout Members

        /// <summary>
        /// This is a collection of properties that will be used to determine behavior of tools
        /// </summary>
        [System.ComponentModel.Composition.ImportMany(typeof(IControlProperties), RequiredCreationPolicy = System.ComponentModel.Composition.CreationPolicy.Shared, AllowRecomposition = true)]
        public System.Collections.Generic.IEnumerable<System.Lazy<IControlProperties>> ControlProperties { get; set; }

        /// <summary>
        /// Builds a new collection on every get, so changing the returned collection does not
        /// change what is tracked.
        /// </summary>
        public ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel> ViewModelList
        {
            get
            {
                // Child tools are left out, and each remaining control's DataContext is read as
                // the view model, sorted by its ToolsInUseName.
                var viewModels = _controlList.Where(i => !i.Item3).Select(x => x.Item2.DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel).OrderBy(vm => vm.ToolsInUseName);

                return new ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel>(viewModels);
            }
        }

        /// <summary>
        /// Snapshot grouping tracked controls by composition name. Child tools are included here,
        /// unlike ViewModelList, so per-kind counts include them.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, ReadOnlyObservableCollection<UserControl>> ToolsInUse
        {
            get
            {
                return
                    _controlList.GroupBy(a => a.Item1)
                                .ToDictionary(b => b.Key,
                                              b =>
                                              new ReadOnlyObservableCollection<UserControl>(
                                                  new ObservableCollection<UserControl>(b.Select(x => x.Item2))));
            }
        }

        #endregion

        /// <summary>
        /// Returns null, after logging, for an empty name, when a limit is hit or when creation
        /// throws; the exception is logged rather than passed to the caller.
        /// </summary>
        public UserControl AddView(string compositionName, List<Context> context = null, bool newWindow = true)
        {
            if (string.IsNullOrEmpty(compositionName))
            {
                Logger.Value.Error("Empty composition name requested");
                return null;
            }

            UserControl control = null;

            try
            {
                // newWindow is passed by reference so CreateNewControl can set it to true when a
                // control is freshly built.
                control = CreateNewControl(compositionName, context, ref newWindow);
            }
            catch (Exception ex)
            {
                Logger.Value.Error("Error adding view", ex);
            }

            if (control == null)
            {
                Logger.Value.Error("Tool could not be created for " + compositionName);
            }

            return control;
        }

        public UserControl TryAddView(string compositionName, UserControl reusedControl = null, List<Context> context = null,
                                      bool newWindow = true)
        {
            // Forwards the name, context and newWindow to AddView.
            return AddView(compositionName, context, newWindow);
        }

        /// <summary>
        /// Gives the control's IActivate a private copy of the supplied context and stamps the
        /// composition name into its first entry.
        /// </summary>
        public void SeedView(string compositionName, UserControl control, List<Context> context)
        {
            if (control == null)
            { return; }

            // When an empty list is passed, the default Context below is added to the caller's own
            // list, not to a copy.
            context = (context == null) ? new List<Context>() : context;

            if (context.Count == 0)
            {
                context.Add(new Context());
            }

            IActivate underlyingWindow = GetUnderlyingWindow(control);

            if (underlyingWindow == null)
            {
                return;
            }

            // The window's previous LocalContext is replaced, not merged, and each entry is cloned
            // so later changes to the caller's contexts do not reach the window.
            underlyingWindow.LocalContext = new List<Context>();

            foreach (var ctx in context)
            {
                if (ctx != null)
                    underlyingWindow.LocalContext.Add(ctx.Clone());
            }

            // Only the first context carries ContractName. If every supplied entry was null,
            // LocalContext stays empty and nothing is stamped.
            if (underlyingWindow.LocalContext.Count > 0 && !string.IsNullOrWhiteSpace(compositionName))
            {
                underlyingWindow.LocalContext[0]["ContractName"] = compositionName;
            }
        }

        /// <summary>
        /// A control that is not loaded yet is only hooked to its Loaded event; activation runs
        /// again from control_Loaded once it loads.
        /// </summary>
        public void ActivateView(UserControl control)
        {
            if (control == null) { return; }

            if (!control.IsLoaded)
            {
                // Removing before adding keeps a single subscription when ActivateView is called
                // more than once before the control loads.
                control.Loaded -= control_Loaded;
                control.Loaded += control_Loaded;

                // Listeners hear of an untracked control before it loads.
                if (!_controlList.Any(x => x.Item2 == control))
                {
                    // Uses the same index 0 that PostCreateNewControl inserts at.
                    OnCollectionChanged(NotifyCollectionChangedAction.Add, control, 0);
                    RaisePropertyChanged(ViewModelListChangedEventArgs);
                }
                return;
            }

            IActivate underlyingWindow = GetUnderlyingWindow(control);

            if (underlyingWindow == null)
            {
                return;
            }

            bool isChildTool = false;

            // A missing or null IsChildTool entry counts as false; a non-null value is unboxed as
            // bool.
            if (underlyingWindow.LocalContext != null && underlyingWindow.LocalContext.Count > 0)
            {
                isChildTool = underlyingWindow.LocalContext[0]["IsChildTool"] != null && (bool)underlyingWindow.LocalContext[0]["IsChildTool"];
            }

            // Child tools are not brought forward as panes; only top-level tools are activated,
            // and a failure there is logged instead of thrown.
            if (isChildTool == false)
            {
                try
                { underlyingWindow.ActivatePane(); }
                catch (System.Exception exp) { Logger.Value.Error("Failed to activate pane", exp); }
            }
        }

        /// <summary>
        /// A null control, or one with no IActivate on itself or its DataContext, is ignored.
        /// </summary>
        public void DeactivateView(UserControl control)
        {
            IActivate underlyingWindow = GetUnderlyingWindow(control);

            if (underlyingWindow != null)
            {
                underlyingWindow.Deactivate();
            }
        }

        /// <summary>
        /// Returns true when the control was removed or was not tracked at all; false only if the
        /// list removal itself fails.
        /// </summary>
        public bool RemoveView(UserControl control)
        {
            bool success = true;

            // A null control acts as a request to empty the reuse cache and leaves tracked
            // controls alone.
            if (control == null)
            {
                _cachedTools.Clear();

                return success;
            }

            var controlToRemove = _controlList.FirstOrDefault(x => x.Item2 == control);

            if (controlToRemove != null)
            {
                // Deactivation runs before the entry leaves the list.
                DeactivateView(control);

                // The index is read before Remove so the Remove notification below can report
                // where the item was.
                var index = _controlList.IndexOf(controlToRemove);

                success = _controlList.Remove(controlToRemove);

                if (success)
                {
                    ObservableCollection<UserControl> controls;

                    // A cache bucket is created for the composition name even when the control
                    // turns out not to be reusable.
                    if (!_cachedTools.TryGetValue(controlToRemove.Item1, out controls))
                    {
                        controls = new ObservableCollection<UserControl>();
                        _cachedTools.Add(controlToRemove.Item1, controls);
                    }

                    // A control is cached only once, and only when its IActivate is also a view
                    // model flagged IsReuseable.
                    if (!controls.Contains(controlToRemove.Item2))
                    {
                        var vm =
                            GetUnderlyingWindow(controlToRemove.Item2) as
                            Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IViewModel;

                        if (vm != null && vm.IsReuseable)
                        {
                            controls.Add(controlToRemove.Item2);
                        }
                    }

                    OnCollectionChanged(NotifyCollectionChangedAction.Remove, control, index);
                    RaisePropertyChanged(ViewModelListChangedEventArgs);
                }
            }
            else
            {
                Logger.Value.Info(string.Format("View Locator:RemoveView(): control not found."));
            }

            return success;
        }

        /// <summary>
        /// Marked obsolete as an error, so any code calling it fails to compile.
        /// </summary>
        [Obsolete("Interface method marked obsolete. Do not use", true)]
        public IBrowser getBrowserWindow()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<UserControl> Implementation

        /// <summary>
        /// Enumerates controls in list order, newest first.
        /// </summary>
        public IEnumerator<UserControl> GetEnumerator()
        {
            return _controlList.Select(x => x.Item2).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This method tries to get an IActivate implementation from the control given. it first tries to cast
        /// the control--usually a window or an usercontrol--and then if that fails, tries to get the datacontext. 
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        private IActivate GetUnderlyingWindow(UserControl control)
        {
            if (control == null)
            { return null; }

            // The control itself is tried first; its DataContext is used only when the control
            // does not implement IActivate.
            var browseControl = control as IActivate;
            browseControl = browseControl ?? control.DataContext as IActivate;

            return browseControl;
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Unsubscribes before re-entering ActivateView; the control is now loaded, so that call
        /// goes on to activate the pane.
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            var control = sender as UserControl;

            if (control != null)
            {
                control.Loaded -= control_Loaded;
                ActivateView(control);
            }
        }

        /// <summary>
        /// maxInstanceCount starts at 1 and is overwritten by IsMaxToolInstanceExceeded when
        /// properties exist for the name.
        /// </summary>
        private UserControl CreateNewControl(string compositionName, List<Context> context, ref bool newWindow)
        {
            UserControl newControl = null;

            var maxInstanceCount = 1;

            if (IsMaxToolInstanceExceeded(compositionName, context, ref maxInstanceCount))
            {
                Logger.Value.Error("Tool max instance reached for " + compositionName);
                return null;
            }

            // A non-null result is an already tracked or cached control, not a new one.
            newControl = PreCreateNewControl(compositionName, context, maxInstanceCount);

            if (newControl == null)
            {
                newWindow = true;
                // Only a freshly built control marks newWindow as true.
                newControl = ClassFactory.CreateInstance<UserControl>(compositionName);
            }
            else
            {
                Logger.Value.Info(string.Format("View Locator: ReusingControl {0}", compositionName));
            }

            // Runs for reused controls too; PostCreateNewControl skips any that are already
            // tracked.
            PostCreateNewControl(newControl, compositionName, context, maxInstanceCount);

            return newControl;
        }


        /// <summary>
        /// This method returns a usercontrol that will be added to layout
        /// </summary>
        /// <param name="compositionName"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private UserControl PreCreateNewControl(string compositionName, List<Context> context, int maxInstanceCount)
        {
            UserControl control = null;
            string browserTargetName;

            if (maxInstanceCount == 1)
            {
                // Single-instance tools are never duplicated; asking again returns the open one,
                // which is why IsMaxToolInstanceExceeded skips the per-kind check when the limit
                // is 1.
                var existingControl = _controlList.Where(x => x.Item1 == compositionName).FirstOrDefault();

                if (existingControl != null)
                {
                    return existingControl.Item2;
                }
            }
            else
            {
                // Targeted reuse only applies when the first context names a non-blank
                // BrowserTargetName.
                if (context != null && context.Count > 0 && !string.IsNullOrWhiteSpace((string)context[0]["BrowserTargetName"]))
                {
                    browserTargetName = (string)context[0]["BrowserTargetName"];

                    foreach (var item in
                        _controlList.Where(x => x.Item1 == compositionName))
                    {
                        var window = GetUnderlyingWindow(item.Item2);

                        if (window != null && window.LocalContext != null &&
                            string.Equals((string)window.LocalContext[0]["BrowserTargetName"], browserTargetName))
                        {
                            return item.Item2;
                        }
                    }
                }
            }

            // Reached when no tracked control matched; the cached control is taken out of the
            // cache so it cannot be handed out twice.
            if (_cachedTools.Keys.Contains(compositionName) && _cachedTools[compositionName].Count > 0)
            {
                var controls = _cachedTools[compositionName];

                control = controls[0];
                controls.RemoveAt(0);
            }

            return control;
        }

        /// <summary>
        /// Right after a control is created or taken for reuse, this method gets called. Controls already tracked are skipped.
        /// </summary>
        /// <param name="newControl"></param>
        /// <param name="compositionName"></param>
        /// <param name="context"></param>
        /// <param name="maxInstanceCount"></param>
        private void PostCreateNewControl(UserControl newControl, string compositionName, List<Context> context,
                                          int maxInstanceCount)
        {
            // Records the control as newest and announces it.
            if (newControl == null)
            { return; }

            bool isChildTool = false;

            if (context != null && context.Count > 0)
            {
                // Uses the same IsChildTool rule as ActivateView; the flag is stored in the tuple
                // and decides whether ViewModelList includes the control.
                isChildTool = (context[0]["IsChildTool"] != null && (bool)context[0]["IsChildTool"]);
            }

            bool alreadyTracked = _controlList.Any(x => x.Item2 == newControl);

            if (!alreadyTracked)
            {
                // Inserting at 0 matches the index reported in the Add notification.
                _controlList.Insert(0, Tuple.Create(compositionName, newControl, isChildTool));

                // Notifications are posted to the UI context and delivered later, after the caller
                // has received the control.
                UISync.Post(() =>
                    {
                        OnCollectionChanged(NotifyCollectionChangedAction.Add, newControl, 0);
                        RaisePropertyChanged(ViewModelListChangedEventArgs);
                });
            }
        }

        /// <summary>
        /// Returns true, after showing a dialog, when the request must be refused; as a side effect
        /// it sets maxInstanceCount from the first ControlProperties entry whose ContractName
        /// matches.
        /// </summary>
        private bool IsMaxToolInstanceExceeded(string compositionName, List<Context> context, ref int maxInstanceCount)
        {
            var propValue = ControlProperties.Where(a => a.Value.ContractName == compositionName).FirstOrDefault();

            var prop = propValue == null ? null : propValue.Value;

            if (prop != null)
            {
                maxInstanceCount = prop.MaxInstanceCount;
            }

            // Example: with 20 non-child tools open, a child tool request is still allowed, while
            // a non-child request shows the limit dialog and is refused.
            if (ViewModelList.Count >= MaxToolCount)
            {
                bool isChildTool = false;

                if (context != null && context.Count > 0)
                {
                    isChildTool = (context[0]["IsChildTool"] != null && (bool)context[0]["IsChildTool"]);
                    if (isChildTool && ViewModelList.Count == MaxToolCount)
                    {
                        return false;
                    }
                }

                Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ATMessageWindow atMessageWindow = new
                Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ATMessageWindow("", "You can only open " + MaxToolCount + " tools at a time.\r\nPlease close one to continue.", Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.Ok, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.None);
                atMessageWindow.ShowDialog();
                return true;
            }

            // An AccountBrowserView request is checked against the limits of the contract named in
            // its first context, so properties are looked up again under that name.
            // maxInstanceCount keeps the value found for the original name.
            if (!string.IsNullOrEmpty(compositionName) && "AccountBrowserView".Equals(compositionName))
            {
                if (context != null && context.Count > 0)
                {
                    var contractName = context[0]["ContractName"] as string;

                    if (contractName != null)
                    {
                        compositionName = contractName;
                        propValue =
                           ControlProperties.Where(a => a.Value.ContractName == compositionName).FirstOrDefault();

                        prop = propValue == null ? null : propValue.Value;
                    }
                }
            }

            if (prop != null)
            {
                // Counts tracked controls, child tools included, under the possibly redirected
                // composition name.
                var numberOfToolsOpened = ToolsInUse.ContainsKey(compositionName) ? ToolsInUse[compositionName].Count() : 0;

                // A limit of 1 is skipped here because PreCreateNewControl reuses the open
                // control. Example: limit 4 with 4 ChartView controls tracked gives the message
                // You can only open 4 Charts at a time.
                if (prop.MaxInstanceCount != 1 && numberOfToolsOpened >= prop.MaxInstanceCount)
                {
                    var toolsInUseName = this.GetToolsInUseName(prop);

                    // These names replace the generated name with fixed plural wording for the
                    // dialog.
                    if ("WatchListView".Equals(compositionName))
                    {
                        toolsInUseName = "Position Lists or Watch Lists";
                    }
                    else if ("ChartView".Equals(compositionName))
                    {
                        toolsInUseName = "Charts";
                    }

                    else if ("MLOTradeManagerView".Equals(compositionName))
                    {
                        toolsInUseName = "Multi-Leg Option Tickets";
                    }

                    else if ("OptionAnalyticsView".Equals(compositionName))
                    {
                        toolsInUseName = "Option Analytics windows";
                    }

                    else if ("TradeArmorView".Equals(compositionName))
                    {
                        toolsInUseName = "Trade Armor windows";
                    }
                    else if ("AccountSnapshotView".Equals(compositionName))
                    {
                        toolsInUseName = "Account Summary tools";
                    }


                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ATMessageWindow atMessageWindow = new
                      Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ATMessageWindow("", "You can only open " + prop.MaxInstanceCount + " " + toolsInUseName + " at a time.\r\nPlease close one to continue.", Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.Ok, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.None);
                    atMessageWindow.ShowDialog();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method returns the name used for the given kind of tool in user messages.
        /// </summary>
        /// <param name="propValue"></param>
        /// <returns></returns>
        private string GetToolsInUseName(IControlProperties propValue)
        {
            string toolsInUseName = string.Empty;

            if (propValue == null)
            {
                return toolsInUseName;
            }

            var vm = ViewModelList.FirstOrDefault(x => x.ToolLayoutProperties.ContractName == propValue.ContractName);

            if (vm != null)
            {
                toolsInUseName = GetTitleCase(vm.ToolsInUseName);
            }
            else
            {
                toolsInUseName = propValue.DisplayName;
            }

            return toolsInUseName;
        }

        /// <summary>
        /// this method receives a text and convert it to title case.
        /// example: hello world -> Hello World
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string GetTitleCase(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            return Regex.Replace(
                text,
                @"\w+",
                str => string.Concat(str.Value[0].ToString().ToUpper(), str.Value.Substring(1, str.Value.Length - 1).ToLower()));
        }
        #endregion

        #region Events

        private event NotifyCollectionChangedEventHandler _collectionChanged;
        /// <summary>
        /// Explicit accessors forward to the private backing event, which the raise methods below
        /// invoke directly.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { _collectionChanged += value; }
            remove { _collectionChanged -= value; }
        }

        /// <summary>
        /// The single-argument event-args constructor accepts only the Reset action.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (_collectionChanged != null)
            {
                _collectionChanged(this, new NotifyCollectionChangedEventArgs(action));
            }
        }

        /// <summary>
        /// Used for single-item Add and Remove notifications with the item's position in
        /// _controlList.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedAction action, UserControl item, int index)
        {
            if (_collectionChanged != null)
            {
                _collectionChanged(this, new NotifyCollectionChangedEventArgs(action, item, index));
            }
        }

        private event PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        private void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            // Copying the handler first keeps an unsubscribe that happens between the null check
            // and the call from leaving a null delegate.
            var handler = _propertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// One shared instance naming ViewModelList; listeners re-read that property, which
        /// rebuilds its collection on every get.
        /// </summary>
        private static PropertyChangedEventArgs ViewModelListChangedEventArgs = new PropertyChangedEventArgs("ViewModelList");

        #endregion

    }
}
