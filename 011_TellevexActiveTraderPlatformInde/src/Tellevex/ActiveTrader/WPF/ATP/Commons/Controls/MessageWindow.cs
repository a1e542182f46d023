/*
 * Window whose template supplies its own title bar and minimize, maximize and close buttons.
 * OnApplyTemplate looks up whichever parts exist and wires them to minimize, toggle maximize and
 * close. It also enables title-bar dragging, but only when IsDraggable is true at that moment.
 * Closing the window unhooks these handlers again, and ApplicationCommands.Close is bound here as
 * well, so a command source routed to this window also closes it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Controls
{
    [TemplatePart(Name = "PART_Close", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Minimize", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Maximize", Type = typeof(Button))]
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(DockPanel))]
    public class MessageWindow : System.Windows.Window
    {
        #region --Constructors--
        static MessageWindow()
        {
            // IsDraggable defaults to true and is read only in AttachToVisualTree, so changing it
            // after the template is applied neither adds nor removes dragging.
            IsDraggableProperty = DependencyProperty.Register("IsDraggable", typeof(bool), typeof(MessageWindow), new FrameworkPropertyMetadata(true));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageWindow), new FrameworkPropertyMetadata(typeof(MessageWindow)));
        }

        public MessageWindow()
        {
            // Lets any control or gesture using ApplicationCommands.Close close this window;
            // CloseCommandCanExecute sets CanExecute to true on every query.
            CommandBinding cmdBinding = new CommandBinding(ApplicationCommands.Close, CloseCommandHandler, CloseCommandCanExecute);
            this.CommandBindings.Add(cmdBinding);
        }

        /// <summary>
        /// Bindable Property for MessageWindow
        /// Dragging can be enabled or disabled by passing truw or false through the Binding
        //  <commonUI:MessageWindow x:Name="toolWindow" IsDraggable="{Binding}">
        /// default is set to true; 
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty;
        public bool IsDraggable
        {
            get { return (Boolean)GetValue(IsDraggableProperty); }
            set { SetValue(IsDraggableProperty, value); }
        }
        #endregion

        #region --Public Functions--

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AttachToVisualTree();

            // The Closed handler unsubscribes itself and then detaches the part handlers.
            this.Closed += new EventHandler(OnMessageWindowClosed);
        }
        #endregion

        #region --Private Functions--
        private void AttachToVisualTree()
        {
            Button MinimizeButton = this.GetTemplateChild("PART_Minimize") as Button;
            Button MaximizeButton = this.GetTemplateChild("PART_Maximize") as Button;
            Button CloseButton = this.GetTemplateChild("PART_Close") as Button;
            DockPanel titleBar = this.GetTemplateChild("PART_TitleBar") as DockPanel;

			if (MinimizeButton != null)
            {
				MinimizeButton.Click += new RoutedEventHandler(onMinimizeButtonClick);
			}

			if (MaximizeButton != null)
			{
                MaximizeButton.Click += new RoutedEventHandler(onMaximizeButtonClick);
			}

			if (CloseButton != null)
			{
				CloseButton.Click += new RoutedEventHandler(onCloseButtonClick);
            }
           
            // Dragging is wired only if IsDraggable is true now; DetachFromVisualTree removes the
            // handler anyway, and removing a handler that was never added does nothing.
            if (titleBar != null && this.IsDraggable == true)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(onTitleBarMouseLeftDown);
            }
        }

        private void OnMessageWindowClosed(object sender, EventArgs e)
        {
            this.Closed -= new EventHandler(OnMessageWindowClosed);
            this.DetachFromVisualTree();
        }

        /// <summary>
        /// Looks the parts up again from the template rather than caching them, then removes each
        /// handler with an equal new delegate.
        /// </summary>
        private void DetachFromVisualTree()
        {
            Button MinimizeButton = this.GetTemplateChild("PART_Minimize") as Button;
            Button MaximizeButton = this.GetTemplateChild("PART_Maximize") as Button;
            Button CloseButton = this.GetTemplateChild("PART_Close") as Button;
            DockPanel titleBar = this.GetTemplateChild("PART_TitleBar") as DockPanel;

            if (MinimizeButton != null)
            {
                MinimizeButton.Click -= new RoutedEventHandler(onMinimizeButtonClick);
            }

            if (MaximizeButton != null)
            {
                MaximizeButton.Click -= new RoutedEventHandler(onMaximizeButtonClick);
            }

            if (CloseButton != null)
            {
                CloseButton.Click -= new RoutedEventHandler(onCloseButtonClick);
            }
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown -= new MouseButtonEventHandler(onTitleBarMouseLeftDown);
            }
        }

        private void onTitleBarMouseLeftDown(Object Sender, RoutedEventArgs e)
        {
            // DragMove moves the window while the left button stays down; it is reached only from
            // a left-button press on the title bar.
            this.DragMove();
        }

        private void onMinimizeButtonClick(Object Sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void onMaximizeButtonClick(Object Sender, RoutedEventArgs e)
        {
            this.ToggleMaximize();
        }

		private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		private void CloseCommandCanExecute(Object Sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

        private void onCloseButtonClick(Object Sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ToggleMaximize()
        {
            // Maximized returns to Normal; any other state, Minimized included, goes to Maximized.
            this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }
        #endregion
    }
}
