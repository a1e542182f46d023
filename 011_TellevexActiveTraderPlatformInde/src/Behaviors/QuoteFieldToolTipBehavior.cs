/*
 * Shows a ToolTip held by the behavior while the mouse is over the attached element, scaled by the
 * zoom level from imported global preferences. The constructor fills the MEF import and creates
 * the mouse handlers. OnAttached wires mouse enter, mouse leave and lost focus, but only on a
 * FrameworkElement target. Entering opens the tooltip only when the element has a DataContext;
 * leaving or losing focus closes it. Each assignment of ToolTip binds its DataContext to this
 * behavior's ToolTipDataContext.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	/// <summary>
	/// Attached Behavior for providing a tooltip. This behavior will trigger on mouse enter, and close on leave and lost focus.
	/// </summary>
	public class QuoteFieldToolTipBehavior : Behavior<DependencyObject>
	{
		#region Private fields
		MouseEventHandler MouseEnterHandler;
		MouseEventHandler MouseLeaveHandler;
		/// <summary>
		/// Rebuilt on every ToolTip assignment; AttachDataContext is the only code that writes it.
		/// </summary>
		Binding dataContextBinding;
		#endregion

		#region Constructors
		public QuoteFieldToolTipBehavior()
		{
			// Fills GlobalPreferences, which OpenToolTip reads, so the container must export an
			// IGlobalPreferences.
			ClassFactory.Container.SatisfyImportsOnce(this);
			// The handlers are kept in fields so OnDetaching removes the same instances it added.
			MouseEnterHandler = new MouseEventHandler(OnTargetMouseEnter);
			MouseLeaveHandler = new MouseEventHandler(OnTargetMouseLeave);
		}
		#endregion

		#region Public Dependency properties

		/// <summary>ToolTip DependencyProperty</summary>
		public static readonly DependencyProperty ToolTipProperty =
			 DependencyProperty.Register("ToolTip",
												  typeof(ToolTip),
												  typeof(QuoteFieldToolTipBehavior),
												  new PropertyMetadata(
														null, new PropertyChangedCallback(OnToolTipPropertyChanged)));
		/// <summary>
		///  ToolTip property for the tooltip shown over the associated element.
		/// </summary>
		[Description("The ToolTip used by the behavior.")]
		[Category("Common Properties")]
		public ToolTip ToolTip
		{
			get { return (ToolTip)GetValue(ToolTipProperty); }
			set { SetValue(ToolTipProperty, value); }
		}

		/// <summary>
		/// ToolTipDataContext DependencyProperty
		/// </summary>
		public static readonly DependencyProperty ToolTipDataContextProperty =
				 DependencyProperty.Register("ToolTipDataContext",
													  typeof(object),
													  typeof(QuoteFieldToolTipBehavior),
													  new PropertyMetadata(null));
		/// <summary>
		/// Override the ToolTip DataContext with the Data Context from the control which
		/// the behavior is applied to.
		/// </summary>
		[Description("Override the ToolTip DataContext with the Data Context from the control which the behavior is applied to.")]
		[Category("Common Properties")]
		public object ToolTipDataContext
		{
			get { return GetValue(ToolTipDataContextProperty); }
			set { SetValue(ToolTipDataContextProperty, value); }
		}
		#endregion

		#region Public MEF properties
		/// <summary>
		/// Gets or sets the global preferences that supply the zoom level.
		/// </summary>
		[Import]
		public IGlobalPreferences GlobalPreferences { get; set; }

		#endregion

		#region Protected methods
		protected override void OnAttached()
		{
			base.OnAttached();
			// A target that is not a FrameworkElement gets no handlers, so the behavior does
			// nothing for it.
			var targetControl = this.AssociatedObject as FrameworkElement;

			if (targetControl == null)
			{
				return;
			}

			targetControl.MouseEnter += MouseEnterHandler;
			targetControl.MouseLeave += MouseLeaveHandler;
			targetControl.LostFocus += new RoutedEventHandler(OnTargetLostFocus);
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			var targetControl = this.AssociatedObject as FrameworkElement;

			if (targetControl == null)
			{
				return;
			}

			targetControl.MouseEnter -= MouseEnterHandler;
			targetControl.MouseLeave -= MouseLeaveHandler;
			targetControl.LostFocus -= OnTargetLostFocus;
		}
		#endregion

		#region Actions
		void OnTargetLostFocus(object sender, RoutedEventArgs e)
		{
			this.CloseToolTip();
		}

		void OnTargetMouseLeave(object sender, MouseEventArgs e)
		{
			this.CloseToolTip();
		}

		void OnTargetMouseEnter(object sender, MouseEventArgs e)
		{
			// An element with no DataContext shows no tooltip.
			if (this.AssociatedObject != null && this.AssociatedObject is FrameworkElement && (this.AssociatedObject as FrameworkElement).DataContext != null)
			{
				this.OpenToolTip();
			}
		}
		#endregion

		#region Private methods
		private void CloseToolTip()
		{
			if (this.ToolTip == null)
			{
				return;
			}

			this.ToolTip.IsOpen = false;
		}

		private void OpenToolTip()
		{
			if (this.ToolTip == null)
			{
				return;
			}

			// The tooltip opens first so its content is laid out and has real ActualWidth and
			// ActualHeight values to scale.
			this.ToolTip.IsOpen = true;
			var toolTipContentPresenter = this.ToolTip.Content as FrameworkElement;

			if (toolTipContentPresenter != null)
			{
				// Zoom is rounded to 2 decimals. With 1.25, content 200x40 gets a 250x50 Viewbox.
				var zoomScale = Math.Round(this.GlobalPreferences.ZoomLevel,2);
				var viewbox = toolTipContentPresenter as Viewbox;

				// On later opens the content is already wrapped, so only the Viewbox is resized.
				// The child's own size stays unscaled, letting a new zoom level apply each time.
				if (viewbox != null)
				{
					toolTipContentPresenter = viewbox.Child as FrameworkElement;
					viewbox.Width = toolTipContentPresenter.ActualWidth * zoomScale;
					viewbox.Height = toolTipContentPresenter.ActualHeight * zoomScale;
				}
				else if (toolTipContentPresenter.ActualWidth > 0 && toolTipContentPresenter.ActualHeight > 0)
				{
					viewbox = new Viewbox();
					viewbox.Width = toolTipContentPresenter.ActualWidth * zoomScale;
					viewbox.Height = toolTipContentPresenter.ActualHeight * zoomScale;
					// The content is detached from the tooltip before it becomes the Viewbox
					// child, since a WPF element can have only one logical parent.
					this.ToolTip.IsOpen = false;
					this.ToolTip.Content = null;
					viewbox.Child = toolTipContentPresenter;
					this.ToolTip.Content = viewbox;
					this.ToolTip.IsOpen = true;
				}
			}
		}

		private void AttachDataContext()
		{
			if (this.ToolTip == null)
			{
				return;
			}

			dataContextBinding = new System.Windows.Data.Binding();
			dataContextBinding.Path = new System.Windows.PropertyPath("ToolTipDataContext");
			dataContextBinding.Source = this;
			// With this behavior as Source, the tooltip's DataContext follows ToolTipDataContext.
			this.ToolTip.SetBinding(FrameworkElement.DataContextProperty, dataContextBinding);
		}

		/// <summary>
		/// Runs on every ToolTip assignment; a null tooltip leaves nothing bound.
		/// </summary>
		private static void OnToolTipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((QuoteFieldToolTipBehavior)d).AttachDataContext();
		}
		#endregion
	}
}
