#region

using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;

#endregion

namespace Tellevex.Ralrivik.Commons.Interactivity.Behaviors
{
	/// <summary>
	///   Action that can be fired using the <see cref="InteractionRequestTrigger" />,
	///   showing the provided popup with the current <see cref="InteractionBehavior.Interaction"/>
	///   data context.
	/// </summary>
	public class PopupAction : TriggerAction<FrameworkElement>
	{
		#region Dependency properties

		/// <summary>
		/// The <see cref="Popup"/> that displays the Popup when the InteractionRequest is raised.
		/// </summary>
		/// <seealso cref="PopupAction.Popup"/>
		public static readonly DependencyProperty PopupProperty = System.Windows.DependencyProperty.Register("Popup", typeof(Popup), typeof(PopupAction), null);

		/// <summary>
		/// An optional <see cref="DataTemplate"/> for the popup content.
		/// </summary>
		/// <seealso cref="PopupAction.ContentTemplate"/>
		public static readonly DependencyProperty ContentTemplateProperty = System.Windows.DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(PopupAction), null);

		#endregion

		/// <summary>
		/// Gets or sets the popup that displays the Notification.
		/// </summary>
		/// <value>The Popup.</value>
		public Popup Popup
		{
			get { return (Popup) GetValue(PopupProperty); }
			set { SetValue(PopupProperty, value); }
		}

		/// <summary>
		/// Gets or sets the content template.
		/// </summary>
		/// <value>The content template.</value>
		public DataTemplate ContentTemplate
		{
			get { return (DataTemplate) GetValue(ContentTemplateProperty); }
			set { SetValue(ContentTemplateProperty, value); }
		}

		/// <summary>
		/// Executes the action.
		/// </summary>
		/// <param name="parameter">The <see cref="InteractionRequestedEventArgs"/> object that 
		/// will be used to obtain the notification and callback.</param>
		protected override void Invoke(object parameter)
		{
			var args = parameter as InteractionRequestedEventArgs;
			if (args == null)
			{
				return;
			}
			// Popup must be set, or GetPopup throws NullReferenceException.
			var popup = GetPopup(args.Context);
			Action callback = args.Callback;
			// Declared before it is assigned so the anonymous method can refer to itself and
			// unsubscribe.
			EventHandler closedHandler = null;
			// registers for event to trigger the callback.
			closedHandler = delegate
			           {
			           	// The handler removes itself before the callback runs. The same Popup is
			           	// reused across requests, so a later close must not run earlier callbacks
			           	// again.
			           	popup.Closed -= closedHandler;
			           	callback();
			           };
			popup.Closed += closedHandler;
			// Subscribed before opening, so even an immediate close runs the callback. Callback is
			// invoked without a null check.
			popup.IsOpen = true;
		}

		/// <summary>
		/// Gets the configured popup with the notification as its data context.
		/// </summary>
		/// <param name="notification">The notification being passed by the action.</param>
		/// <returns></returns>
		protected Popup GetPopup(IInteraction notification)
		{
			 // The same Popup instance serves every request, and each request replaces its
			 // DataContext.
			 Popup.DataContext = notification;
			return Popup;
		}
	}
}
