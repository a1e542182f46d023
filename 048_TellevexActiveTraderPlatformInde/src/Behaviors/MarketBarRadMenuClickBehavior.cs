/*
 * Turns a left mouse button release inside a RadMenuItem into a command call. The command runs
 * only when the element under the pointer has a data context whose runtime type name matches
 * CommandParamTypeName, ignoring case. That data context is passed to both CanExecute and Execute,
 * so one menu can hold entries backed by several data types and only the named type fires the
 * command. The handler is hooked in OnAttached and removed in OnDetaching.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Telerik.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class MarketBarRadMenuClickBehavior : Behavior<RadMenuItem>
    {
        public static readonly DependencyProperty CommandProperty
          = DependencyProperty.Register("Command", typeof(ICommand), typeof(MarketBarRadMenuClickBehavior), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Defaults to an empty string. No runtime type name is empty, so until this is set no
        /// click executes the command.
        /// </summary>
        public static readonly DependencyProperty CommandParamTypeNameProperty
            = DependencyProperty.Register("CommandParamTypeName", typeof(string), typeof(MarketBarRadMenuClickBehavior), new PropertyMetadata(string.Empty));

        [Description("My property description"), Category("My property category")]
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        [Description("My property description"), Category("My property category")]
        public string CommandParamTypeName
        {
            get { return (string)GetValue(CommandParamTypeNameProperty); }
            set { SetValue(CommandParamTypeNameProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Handles the tunnelling preview event on the menu item, so it runs before the bubbling
        /// MouseLeftButtonUp. The match uses Type.Name, which has no namespace: a context of type
        /// Some.Namespace.QuoteRow matches "QuoteRow" or "quoterow".
        /// </summary>
        protected void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement)
            {
                var dataContext = (e.OriginalSource as FrameworkElement).DataContext;
                // A release over an element with no data context, such as empty padding, is
                // ignored.
                if (dataContext == null) return;
                var dataContextTypeName = dataContext.GetType().Name;
                // The && short-circuits, so CanExecute is only asked for contexts whose type name
                // already matched.
                if (dataContextTypeName.ToUpper() == CommandParamTypeName.ToUpper() && Command.CanExecute(dataContext))
                {
                    Command.Execute(dataContext);
                }
            }
        }
        
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
        }

    }
}
