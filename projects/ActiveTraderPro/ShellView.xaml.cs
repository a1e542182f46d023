using System;
using System.ComponentModel;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.Kali.Common.Abstractions;
using System.Linq;
using System.Windows;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell
{
    /// <summary>
    /// The main window. It shows the market bar when the preferences ask for it, and the current
    /// layout of the layout service (its tool window host), following it when another layout is
    /// made current. Once loaded, and so the application's
    /// main window, it loads the layouts and makes the default one current. Closing it asks the
    /// runner, which may decline.
    /// </summary>
    public partial class ShellView : Window
    {
        private readonly SequenceRunner _runner;
        private readonly ILayoutService _layoutService;
        private readonly LayoutMenuItems _layoutMenuItems;

        public ShellView(SequenceRunner runner)
        {
            InitializeComponent();
            _runner = runner;
            _layoutService = ClassFactory.CreateInstance<ILayoutService>();
            DataContext = _layoutService;
            _layoutMenuItems = new LayoutMenuItems();
            _layoutMenuItems.SelectLayout += (s, e) => _layoutService.AddLayout(e.Layout);
            _layoutMenuItems.SaveLayout += (s, e) => _layoutService.SaveLayouts();
            _layoutMenuItems.SaveLayoutAs += (s, e) => SaveLayoutAs(e.Layout, false);
            _layoutMenuItems.RenameLayout += (s, e) => SaveLayoutAs(e.Layout, true);
            _layoutMenuItems.DeleteLayout += (s, e) => _layoutService.DeleteLayout(e.Layout.Name);
            _layoutMenuItems.MakeLayoutDefault += (s, e) => MakeLayoutDefault(e.Layout);
            _layoutMenuItems.RestoreLastSession += (s, e) => RestoreLastSaved(e.Layout);
            _layoutMenuItems.CreateNewLayout += (s, e) => NewLayout();
            RadMenuItemData.SetMenuItemData(LayoutMenu, _layoutMenuItems);
            RadMenuItemData.SetMenuItemData(ToolsMenu, new ToolsMenuItems());
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The market bar shows above the layout while the user's preferences ask for it.
            if (ClassFactory.CreateInstance<IGlobalPreferences>().ShowMarketTicker)
            {
                MarketBar.Content = ClassFactory.Container.GetExportedValue<UserControl>("MarketBarView");
            }
            _layoutService.LoadLayouts();
            LayoutProperties defaultLayout = _layoutService.LayoutProperties.FirstOrDefault(layout => layout.IsDefault);
            if (defaultLayout != null)
            {
                _layoutService.AddLayout(defaultLayout);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !_runner.Close(_layoutService as IShutdownSequenceItem);
            base.OnClosing(e);
        }

        /// <summary>
        /// Save As keeps the layout and adds the current one under a new name (ILayout.SaveLayoutAs,
        /// then AddLayout, which stores a layout it does not know); Rename does the same and then
        /// deletes the layout under its old name.
        /// </summary>
        private void SaveLayoutAs(LayoutProperties layout, bool rename)
        {
            string name = AskLayoutName(rename ? "Rename Layout" : "Save Layout As", layout.Name);
            if (string.IsNullOrWhiteSpace(name) || name == layout.Name)
            {
                return;
            }
            LayoutProperties copy = _layoutService.CurrentLayout.SaveLayoutAs(name);
            copy.IsDefault = rename && layout.IsDefault;
            _layoutService.AddLayout(copy);
            if (rename)
            {
                _layoutService.DeleteLayout(layout.Name);
            }
        }

        /// <summary>
        /// A new layout is an empty one under the name given, of the type the built-in layouts
        /// carry; AddLayout stores it and shows it.
        /// </summary>
        private void NewLayout()
        {
            string name = AskLayoutName("New Layout", string.Empty);
            if (!string.IsNullOrWhiteSpace(name))
            {
                _layoutService.AddLayout(new LayoutProperties { Name = name, IsCustom = true, Type = typeof(ToolWindowLayout).FullName });
            }
        }

        /// <summary>
        /// As LayoutManager.MakeLayoutDefault (which the layout service keeps private): the old
        /// default loses its flag, the new one gets it, each saved through the layout storage.
        /// </summary>
        private void MakeLayoutDefault(LayoutProperties layout)
        {
            var storage = ClassFactory.CreateInstance<ILayoutStorageService>();
            foreach (LayoutProperties other in _layoutService.LayoutProperties)
            {
                if (other.IsDefault && other != layout)
                {
                    other.IsDefault = false;
                    new Request<LayoutProperties, bool>(other).Invoke(storage);
                }
            }
            layout.IsDefault = true;
            new Request<LayoutProperties, bool>(layout).Invoke(storage);
        }

        /// <summary>
        /// Puts the layout back as it was last saved and shows it again.
        /// </summary>
        private void RestoreLastSaved(LayoutProperties layout)
        {
            var storage = ClassFactory.CreateInstance<ILayoutStorageService>();
            new Request<string, LayoutProperties>(layout.Name, response =>
            {
                if (response.Result != null)
                {
                    response.Result.CopyTo(layout);
                    layout.DirtyFlag = false;
                    _layoutService.AddLayout(layout);
                }
            }).Invoke(storage);
        }

        private string AskLayoutName(string title, string current)
        {
            var box = new TextBox { Text = current, Margin = new Thickness(8), MinWidth = 240 };
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75 };
            var panel = new StackPanel();
            panel.Children.Add(box);
            panel.Children.Add(ok);
            var prompt = new Window { Title = title, Owner = this, Content = panel, SizeToContent = SizeToContent.WidthAndHeight,
                                      ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            ok.Click += (s, e) => prompt.DialogResult = true;
            return prompt.ShowDialog() == true ? box.Text.Trim() : null;
        }

    }
}
