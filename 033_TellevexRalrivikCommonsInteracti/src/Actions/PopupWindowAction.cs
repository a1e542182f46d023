#region

using System;
using System.Windows;
using System.Windows.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;

#endregion

namespace Tellevex.Ralrivik.Commons.Interactivity.Actions
{
	/// <summary>
	///   Action that can be fired using the <see cref="InteractionRequestTrigger" />,
	///   showing the provided window with the current <see cref="InteractionBehavior.Interaction"/>
	///   data context.
	/// </summary>
	public class PopupWindowAction : TriggerAction<FrameworkElement>
	{
		#region Dependency properties

		/// <summary>
		///   Window that will be used for displaying the notification. If null, a default Window
		///   using the <see cref="ContentTemplate" /> is created.
		/// </summary>
		/// <seealso cref="PopupWindowAction.Window" />
		public static readonly DependencyProperty WindowProperty = DependencyProperty.Register("Window",
		                                                                                       typeof (Window), typeof(PopupWindowAction),
		                                                                                       null);

		/// <summary>
		///   An optional <see cref="DataTemplate" /> applied to the default window's content template.
		/// </summary>
		/// <seealso cref="PopupWindowAction.ContentTemplate" />
		public static readonly DependencyProperty ContentTemplateProperty =
			DependencyProperty.Register("ContentTemplate", typeof (DataTemplate), typeof(PopupWindowAction), null);

		#endregion

		/// <summary>
		///   Gets or sets the window that displays the Notification.
		/// </summary>
		/// <value>The Window.</value>
		public Window Window
		{
			get
			{
				return (Window) GetValue(WindowProperty);
			}
			set { SetValue(WindowProperty, value); }
		}

		/// <summary>
		///   Gets or sets the content template.
		/// </summary>
		/// <value>The content template.</value>
		public DataTemplate ContentTemplate
		{
			get { return (DataTemplate) GetValue(ContentTemplateProperty); }
			set { SetValue(ContentTemplateProperty, value); }
		}

		private Type Type { get; set; }

		/// <summary>
		///   Executes the action.
		/// </summary>
		/// <param name="parameter">The <see cref="InteractionRequestedEventArgs" /> object that 
		///   will be used to obtain the notification and callback.</param>
		protected override void Invoke(object parameter)
		{
			var args = parameter as InteractionRequestedEventArgs;
			if (args == null)
			{
				return;
			}
			var window = GetWindow(args.Context);
			Action callback = args.Callback;
			// Declared before it is assigned so the anonymous method can refer to itself and
			// unsubscribe.
			EventHandler closedHandler = null;
			// registers for event to trigger the callback.
			closedHandler = delegate
			           {
			           	// Removing the handler first means a reused window does not run earlier
			           	// callbacks again.
			           	window.Closed -= closedHandler;
			           	callback();
			           };
			window.Closed += closedHandler;
			// Show is non-modal, so Invoke returns at once and the callback runs only when the
			// window closes. A window set through the Window property is reused, and WPF refuses
			// Show on a window that has already closed.
			window.Show();
		}

		/// <summary>
		///   Gets the Window to show based on the current configuration (either Window or ContentTemplate).
		/// </summary>
		/// <param name="notification">The notification being passed by the action.</param>
		/// <returns></returns>
		protected Window GetWindow(IInteraction notification)
		{
			// When Window is null, a new window is created for each request, so each request gets
			// a window that has never been shown.
			Window window = Window ?? CreateDefaultWindow(notification);
			window.DataContext = notification;
			return window;
		}

		/// <summary>
		///   Creates the default window.
		/// </summary>
		/// <param name="notification">The notification being set to the action.</param>
		/// <returns></returns>
		private Window CreateDefaultWindow(IInteraction notification)
		{
			return new Window {ContentTemplate = ContentTemplate};
		}
	}
}
