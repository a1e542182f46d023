/*
 * Lets a separate horizontal ScrollBar in the control template scroll the items. When the template
 * is applied, the two named parts are fetched and the scroll bar's Scroll event is wired to set
 * the ScrollViewer's horizontal offset. SmallChange is a notifying property that raises
 * PropertyChanged on every set, even when the value is unchanged.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	// ------------------------------------------------------------
	// Imports
	// ------------------------------------------------------------
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Threading;

	// ------------------------------------------------------------
	[TemplatePart(Name = PART_ItemsScrollViewer_NAME, Type = typeof(ScrollViewer))]
	[TemplatePart(Name = PART_HorizontalScrollBar_NAME, Type = typeof(ScrollBar))]
	public class HorizontalHeaderedItemsControl : HeaderedItemsControl, INotifyPropertyChanged
	{
		private const string PART_ItemsScrollViewer_NAME = "PART_ItemsScrollViewer";
		private const string PART_HorizontalScrollBar_NAME = "PART_HorizontalScrollBar";

		/// <summary>
		/// Both parts are null until OnApplyTemplate runs, and they are fetched again each time a
		/// template is applied.
		/// </summary>
		protected ScrollBar PART_HorizontalScrollBar;
		protected ScrollViewer PART_ItemsScrollViewer;

		private double _smallChange;
		public double SmallChange
		{
			get
			{
				return _smallChange;
			}
			set
			{
				_smallChange = value;
				RaisePropertyChanged("SmallChange");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		static HorizontalHeaderedItemsControl()
		{
			// Overriding the default style key makes the control take its template from the theme
			// style keyed by this type rather than HeaderedItemsControl's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalHeaderedItemsControl), new FrameworkPropertyMetadata(typeof(HorizontalHeaderedItemsControl)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			PART_ItemsScrollViewer = GetTemplateChild(PART_ItemsScrollViewer_NAME) as ScrollViewer;
			PART_HorizontalScrollBar = GetTemplateChild(PART_HorizontalScrollBar_NAME) as ScrollBar;

			Initialize();
		}

		private void Initialize()
		{
			PART_HorizontalScrollBar.Scroll += OnHorizontalScrollBarScroll;
		}

		private void OnHorizontalScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
		{
			// The scroll bar's new value is used directly as the offset, so its range must be in
			// the same units as the viewer's horizontal offset.
			PART_ItemsScrollViewer.ScrollToHorizontalOffset(e.NewValue);
		}

		public void RaisePropertyChanged(string propertyName)
		{
			var propertyChanged = PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
