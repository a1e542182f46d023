/*
 * Lets the user pick a file in a save dialog and writes the target element to it as PNG, BMP or
 * JPEG. The target is rendered at its actual size into a 96-DPI bitmap. When Template is set, a
 * fresh copy of its content gets that rendering in its "ChartImage" image, the request's timestamp
 * in its "Timestamp" text block and a "DisclosureBorder" matched to the target's tab-control
 * border. That copy is then laid out at the rendering's width and rendered itself. The timestamp
 * comes from a SaveAsImageActionParameter carried in the InteractionRequestedEventArgs context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tellevex.AdvancedChart;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Microsoft.Win32;
using Telerik.Windows.Controls;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class SaveAsImageAction : TargetedTriggerAction<FrameworkElement>
    {
        public SaveAsImageAction()
        {
        }

        /// <summary>
        /// The template content wraps the chart image for saving; when it is null, the bare
        /// rendering of the target is saved.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(DataTemplate), typeof(SaveAsImageAction), new PropertyMetadata(null));

        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public static readonly DependencyProperty TimeStampProperty = DependencyProperty.Register("TimeStamp", typeof(string), typeof(SaveAsImageAction), new PropertyMetadata(""));

        protected override void Invoke(object parameter)
        {
            var element = TargetObject as FrameworkElement;
            var template = Template;
            var interactionRequestedEventArgs = parameter as InteractionRequestedEventArgs;
            // SaveAsImage reads TimeStamp from this object, so the request's context is expected
            // to be a SaveAsImageActionParameter.
            var saveAsImageActionParameter = interactionRequestedEventArgs.Context as SaveAsImageActionParameter;
            if (element == null)
            {
                return;
            }

            var dlg = new SaveFileDialog
            {
                Filter = "PNG (*.png)|*.png|24-bit Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg",
                DefaultExt = ".png",
                FilterIndex = 1
            };

            // ShowDialog returns a nullable bool; only true saves, and cancelling writes nothing.
            bool? dialogResult = dlg.ShowDialog();

            if (dialogResult != null && dialogResult.Value)
            {
                SaveAsImage(element, template, saveAsImageActionParameter, dlg);
            }
        }

        private void SaveAsImage(FrameworkElement rootElement, DataTemplate dataTemplate, SaveAsImageActionParameter parameter, SaveFileDialog dlg)
        {
            BitmapEncoder encoder = null;
            // FilterIndex is one-based and follows the order of the Filter string: 1 is PNG, 2 is
            // BMP and 3 is JPEG, with any other value falling back to PNG. The encoder follows the
            // chosen filter, not the typed extension.
            switch (dlg.FilterIndex)
            {
                case 1:
                    encoder = new PngBitmapEncoder();
                    break;
                case 2:
                    encoder = new BmpBitmapEncoder();
                    break;
                case 3:
                    encoder = new JpegBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }

            using (var fs = dlg.OpenFile())
            {
                // LoadContent builds a new instance of the template content on each save, so
                // changes made to its named parts do not carry over between saves. Content that is
                // not a FrameworkElement is treated as if there were no template.
                encoder.Frames.Add(BitmapFrame.Create(GenerateImage(rootElement, dataTemplate != null ? dataTemplate.LoadContent() as FrameworkElement : null, parameter.TimeStamp)));
                encoder.Save(fs);
            }
        }


        private BitmapSource GenerateImage(FrameworkElement rootElement, FrameworkElement template, string timeStamp)
        {
            // At 96 DPI one device-independent unit is one pixel, so an 800 by 400 element gives
            // an 800 by 400 pixel bitmap.
            var renderedSource = CreateImageSource(rootElement, new Size(rootElement.ActualWidth, rootElement.ActualHeight));
            if (template == null)
            {
                return renderedSource;
            }

            UpdateImage(template, renderedSource, timeStamp);
            UpdateDisclosureBorder(rootElement, template);
            // Width is fixed to the rendering's pixel width and height is left unbounded, so the
            // template grows as tall as its content needs. It is then arranged at that desired
            // size so it can be rendered without being placed in a window.
            template.Measure(new Size(renderedSource.PixelWidth, Double.PositiveInfinity));
            template.Arrange(new Rect(0, 0, template.DesiredSize.Width, template.DesiredSize.Height));

            return CreateImageSource(template, template.DesiredSize);
        }

        private static void UpdateDisclosureBorder(FrameworkElement rootElement, FrameworkElement template)
        {
            // Only a template that contains a "DisclosureBorder" Border, saved from a
            // RadTabControl, is changed; otherwise the border stays as the template defines it.
            var disclosureBorder = template.FindName("DisclosureBorder") as Border;
            if (disclosureBorder != null)
            {
                var radTabControl = rootElement as RadTabControl;
                if (radTabControl != null)
                {
                    if (radTabControl.BorderThickness.Left > 0 || radTabControl.BorderThickness.Right > 0 ||
                        radTabControl.BorderThickness.Top > 0 || radTabControl.BorderThickness.Bottom > 0)
                    {
                        // If any side of the tab control has a border, the disclosure gets left,
                        // right and bottom lines but no top line.
                        disclosureBorder.BorderThickness = new Thickness(1, 0, 1, 1);
                    }
                    else
                    {
                        disclosureBorder.BorderThickness = new Thickness(0);
                    }
                }
            }
        }

        private BitmapSource CreateImageSource(FrameworkElement element, Size size)
        {
            // Convert.ToInt32 rounds half values to the nearest even number, so a width of 640.5
            // becomes 640 pixels and 641.5 becomes 642.
            var renderBitmap =
                new RenderTargetBitmap(
                    Convert.ToInt32(size.Width),
                    Convert.ToInt32(size.Height),
                    96d,
                    96d,
                    System.Windows.Media.PixelFormats.Default);

            renderBitmap.Render(element);
            return renderBitmap;
        }

        private void UpdateImage(FrameworkElement template, ImageSource image, string timeStamp)
        {
            // A missing "ChartImage", or one that is not an Image, is skipped silently.
            var chartImage = template.FindName("ChartImage") as Image;
            if (chartImage != null)
            {
                chartImage.Source = image;
            }

            UpdateTextBlockText(template, "Timestamp", timeStamp);
        }

        /// <summary>
        /// Sets the text of the named TextBlock if the template has one; otherwise it does nothing.
        /// </summary>
        void UpdateTextBlockText(FrameworkElement template, string elementName, string text)
        {
            var textBlock = template.FindName(elementName) as TextBlock;
            if (textBlock != null)
            {
                textBlock.Text = text;
            }
        }
    }
}
