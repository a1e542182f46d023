/*
 * Renders a description string into a TextBlock, splitting on '[' and ']' so bracketed segments
 * become their own runs with the brackets kept, coloured with the application's watermark brush
 * when that resource exists. Setting the property, by code or binding, fires the static change
 * callback, which writes the value back through the CLR setter, which rebuilds the runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	/// <summary>
	/// The purpose of this control is to take a description that contains text in brackets and
	/// change the text inside the brackets to a brush that looks very greyed out to the user
	/// </summary>
	public partial class ATBracketedDescriptionControl : UserControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty MyDescriptionProperty = DependencyProperty.Register("MyDescription",
				typeof(string), typeof(ATBracketedDescriptionControl),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnMyDescriptionPropertyChanged, null));

		#endregion

		#region Public properties

		public string MyDescription
		{
			get { return (string)GetValue(MyDescriptionProperty); }
			set
			{
				SetValue(MyDescriptionProperty, value);

				OnMyDescriptionChanged();
			}
		}

		#endregion
		#region Dependency Property Changed Trigger Methods

		private static void OnMyDescriptionPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{

			var descriptionControl = source as ATBracketedDescriptionControl;
			if (descriptionControl == null) return;
			{
				// Going through the CLR setter is what runs the rebuild after a binding update;
				// SetValue with an unchanged value raises no new callback, so this does not loop.
				descriptionControl.MyDescription = e.NewValue as string;
			}
		}

		#endregion


		public ATBracketedDescriptionControl()
		{
			InitializeComponent();
		}

		public void OnMyDescriptionChanged()
		{
			var description = MyDescription;
			// Empty or whitespace input returns early and leaves the previous runs showing.
			if (string.IsNullOrWhiteSpace(description))
				return;

			var split = description.Split('[');

			if (split == null)
				return;

			// Setting Text to empty also clears the old Inlines before the rebuild.
			BracketedDescriptionTextBlock.Text = string.Empty;
			System.Windows.Media.Brush watermarkBrush = null;

			if (Application.Current.Resources.Contains("ContainerWatermarkBrush_d"))
			{
				watermarkBrush = Application.Current.Resources["ContainerWatermarkBrush_d"] as System.Windows.Media.Brush;
			}


			foreach (var splitstring in split)
			{
				if (!splitstring.Contains("]"))
				{
					var run = new Run { Text = splitstring };
					BracketedDescriptionTextBlock.Inlines.Add(run);
				}
				else
				{
					var inner = splitstring.Split(']');

					if (inner != null)
					{
						for (var i = 0; i < inner.Length; i++)
						{
							// Example: "Buy [limit] now" splits into "Buy " and "limit] now"; the
							// second gives a greyed "[limit]" run and a plain " now" run.
							var run = new Run { Text = (i == 0) ? "[" + inner[i] + "]" : inner[i] };

							if (i == 0 && watermarkBrush != null)
							{
								run.Foreground = watermarkBrush;
							}

							BracketedDescriptionTextBlock.Inlines.Add(run);
						}
					}
				}
			}
		}
	}
}
