using System.ComponentModel;
using System.Linq;
using System.Windows;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell
{
    /// <summary>
    /// The main window. It shows the current layout of the layout service (its tool window host)
    /// and follows it when another layout is made current. Once loaded, and so the application's
    /// main window, it loads the layouts and makes the default one current. Closing it asks the
    /// runner, which may decline.
    /// </summary>
    public partial class ShellView : Window
    {
        private readonly SequenceRunner _runner;
        private readonly ILayoutService _layoutService;

        public ShellView(SequenceRunner runner)
        {
            InitializeComponent();
            _runner = runner;
            _layoutService = ClassFactory.CreateInstance<ILayoutService>();
            DataContext = _layoutService;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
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
    }
}
