namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The base of the program's modal dialogs. Views export themselves under their name with this
    /// type ([Export("Name", typeof(ATModalWindow))]) and are opened by
    /// ClassFactory.CreateInstance&lt;ATModalWindow&gt;("Name"), DataContext and ShowDialog().
    /// The dialog centres on the main window, stays out of the task bar, sizes to its content,
    /// drags by its title bar (PART_TitleBar) and closes by PART_Close, Escape or
    /// ApplicationCommands.Close.
    /// </summary>
    [TemplatePart(Name = ElementTitleBar, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementClose, Type = typeof(Button))]
    public class ATModalWindow : Window
    {
        private const string ElementTitleBar = "PART_TitleBar";
        private const string ElementClose = "PART_Close";

        private FrameworkElement _titleBar;
        private Button _closeButton;

        static ATModalWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ATModalWindow), new FrameworkPropertyMetadata(typeof(ATModalWindow)));
        }

        public ATModalWindow()
        {
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The main window owns every dialog, unless a dialog is created before it exists or
            // is the main window itself.
            var application = Application.Current;
            if (application != null && application.MainWindow != null && application.MainWindow != this && application.MainWindow.IsLoaded)
            {
                Owner = application.MainWindow;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => Close()));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Close, Key.Escape, ModifierKeys.None));
        }

        public override void OnApplyTemplate()
        {
            if (_titleBar != null)
            {
                _titleBar.MouseLeftButtonDown -= OnTitleBarMouseLeftButtonDown;
            }
            if (_closeButton != null)
            {
                _closeButton.Click -= OnCloseButtonClick;
            }

            base.OnApplyTemplate();

            _titleBar = GetTemplateChild(ElementTitleBar) as FrameworkElement;
            _closeButton = GetTemplateChild(ElementClose) as Button;

            if (_titleBar != null)
            {
                _titleBar.MouseLeftButtonDown += OnTitleBarMouseLeftButtonDown;
            }
            if (_closeButton != null)
            {
                _closeButton.Click += OnCloseButtonClick;
            }
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
