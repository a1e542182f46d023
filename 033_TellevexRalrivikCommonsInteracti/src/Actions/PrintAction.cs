#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tellevex.Ralrivik.Commons.Interactivity.UserControls;

#endregion

namespace Tellevex.Ralrivik.Commons.Interactivity.Actions
{
	/// <summary>
	/// Prints the element the action is attached to as a picture: the user picks the printer,
	/// then margins, orientation and stretching in the <see cref="PrintSettingsDialog"/>, and one
	/// page is printed. Subclasses change how the picture and the page are made.
	/// </summary>
	public class PrintAction : TriggerAction<FrameworkElement>
	{
		protected override void Invoke(object parameter)
		{
			FrameworkElement rootElement = AssociatedObject;
			if (rootElement == null)
			{
				return;
			}

			var printDialog = new PrintDialog();
			if (printDialog.ShowDialog() != true)
			{
				return;
			}

			var settingsDialog = new PrintSettingsDialog(rootElement)
			                     	{
			                     		Owner = Window.GetWindow(rootElement),
			                     		PaperSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight)
			                     	};
			if (settingsDialog.ShowDialog() != true)
			{
				return;
			}

			// The printer takes the orientation chosen in the settings dialog.
			printDialog.PrintTicket.PageOrientation = settingsDialog.IsPortrait
			                                          	? System.Printing.PageOrientation.Portrait
			                                          	: System.Printing.PageOrientation.Landscape;
			Size paper = settingsDialog.PaperSize;
			Thickness margin = settingsDialog.PrintMargin;
			var printArea = new Size(Math.Max(0, paper.Width - margin.Left - margin.Right),
			                         Math.Max(0, paper.Height - margin.Top - margin.Bottom));

			UIElement content = GeneratePrintPage(rootElement, settingsDialog.StretchToFit, printArea);
			if (content == null)
			{
				return;
			}

			var page = new Border {Padding = margin, Width = paper.Width, Height = paper.Height, Child = content};
			page.Measure(paper);
			page.Arrange(new Rect(paper));
			printDialog.PrintVisual(page, Window.GetWindow(rootElement) == null ? "Print" : Window.GetWindow(rootElement).Title);
		}

		/// <summary>
		/// Makes the content of the page: the element's picture in the print area, filling it when
		/// stretchToFit is set and keeping its proportions otherwise. Returns null for an empty area.
		/// </summary>
		protected virtual UIElement GeneratePrintPage(FrameworkElement rootElement, bool stretchToFit, Size printArea)
		{
			if (printArea.IsEmpty)
			{
				return null;
			}

			return new Image
			       	{
			       		Source = GenerateBitmapSource(rootElement),
			       		Width = printArea.Width,
			       		Height = printArea.Height,
			       		Stretch = stretchToFit ? Stretch.Fill : Stretch.Uniform,
			       		VerticalAlignment = VerticalAlignment.Top,
			       		HorizontalAlignment = HorizontalAlignment.Center
			       	};
		}

		/// <summary>
		/// Takes a 96 DPI picture of the element as it is laid out now.
		/// </summary>
		protected virtual BitmapSource GenerateBitmapSource(FrameworkElement rootElement)
		{
			var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(rootElement.ActualWidth)),
			                                    Math.Max(1, (int)Math.Ceiling(rootElement.ActualHeight)), 96, 96, PixelFormats.Pbgra32);
			var visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen())
			{
				// Drawn through a brush so the element lands at the bitmap's origin wherever it
				// sits in its parent.
				context.DrawRectangle(new VisualBrush(rootElement), null,
				                      new Rect(new Size(rootElement.ActualWidth, rootElement.ActualHeight)));
			}

			bitmap.Render(visual);
			return bitmap;
		}
	}
}
