/*
 * Shows a print-setup window that previews a snapshot of a given element on a scaled sheet of
 * paper, and lets the user pick orientation, stretching and four margins. The constructor renders
 * the element to a bitmap once and records its width-to-height ratio. Size-change events then fit
 * the paper rectangle into the preview area, derive pixels-per-paper-unit scale factors, and work
 * out how much blank border the image already leaves when it keeps its aspect ratio. The margin
 * bands drawn in the preview are the requested margins in preview pixels minus that border. Only
 * OK copies the four margin values into PrintMargin and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace Tellevex.Ralrivik.Commons.Interactivity.UserControls
{
    public partial class PrintSettingsDialog : Window
    {
        private FrameworkElement _printTarget;
        /// <summary>
        /// Paper size in the same units as the margin spinners; its width and height order follows
        /// the chosen orientation.
        /// </summary>
        private Size _printSize;
        /// <summary>
        /// Preview pixels per paper unit, set by OnPaperSizeChanged; stays 1.0 until the paper
        /// element has a non-zero size.
        /// </summary>
        private double _marginScaleX;
        private double _marginScaleY;
        /// <summary>
        /// Blank gap in preview pixels on each side of the image shown with Uniform stretch, set by
        /// CaclulateMargins and zeroed when stretching to fit.
        /// </summary>
        private double _horizontalMargin;
        private double _verticalMargin;
        /// <summary>
        /// Width divided by height of the rendered snapshot, used to predict where the uniformly
        /// stretched image leaves gaps.
        /// </summary>
        private double _imageWidthHeightRatio;
        private bool _stretchToFit;

        public PrintSettingsDialog(FrameworkElement target)
        {
            _printTarget = target;
            // Starts wider than tall; OnOrientationChanged reorders the two values when an
            // orientation is chosen.
            _printSize = new Size(1122, 793);
            _marginScaleX = 1.0;
            _marginScaleY = 1.0;
            this.InitializeComponent();
            // The snapshot is taken once, at 96 dpi and at the element's current laid-out size, so
            // later changes to the element do not reach the preview.
            RenderTargetBitmap renderedContent = new RenderTargetBitmap(Convert.ToInt32(target.ActualWidth), Convert.ToInt32(target.ActualHeight), 96, 96, PixelFormats.Default);
            Rect rect = new Rect(new Size(renderedContent.PixelWidth, renderedContent.PixelHeight));
            DrawingVisual drawingvisual = new DrawingVisual();
            using (DrawingContext drawingcontext = drawingvisual.RenderOpen())
            {
                // Drawing through a VisualBrush fills the rectangle with the element's content
                // regardless of where the element sits in its parent.
                VisualBrush visualBrush = new VisualBrush(_printTarget);
                drawingcontext.DrawRectangle(visualBrush, null, new Rect(new Point(), rect.Size));
            }

            renderedContent.Render(drawingvisual);
            // Falls back to 1 when the height is zero to avoid dividing by zero; a 400x200
            // snapshot gives 2.
            _imageWidthHeightRatio = renderedContent.PixelHeight > 0 
                                        ? (double)renderedContent.PixelWidth / (double)renderedContent.PixelHeight
                                        : 1;
            targetImage.Source = renderedContent;
            leftMargin.Maximum = _printSize.Width / 3; // Limit margin by 1/3 of paper size
            rightMargin.Maximum = _printSize.Width / 3;
            topMargin.Maximum = _printSize.Height / 3;
            bottomMargin.Maximum = _printSize.Height / 3;
            // Every side starts at 5 paper units, while PrintMargin below stays zero until OnOK
            // runs.
            leftMargin.Value = 5;
            rightMargin.Value = 5;
            topMargin.Value = 5;
            bottomMargin.Value = 5;
            // Resizing the preview area refits the paper, and resizing the paper refreshes the
            // scale factors and the margin bands.
            this.PreviewArea.SizeChanged += new SizeChangedEventHandler(OnPreviewAreaSizeChanged);
            this.Paper.SizeChanged += new SizeChangedEventHandler(OnPaperSizeChanged);
            this.PrintMargin = new Thickness(0, 0, 0, 0);
        }
        public Size PaperSize
        {
            get { return _printSize; }
            set 
            { 
                // The orientation step may swap the given values; for example, 500x800 set while
                // Landscape is checked is stored as 800x500.
                _printSize = value;
                OnOrientationChanged();
            }
        }
        /// <summary>
        /// Margins in paper units, written only by OnOK.
        /// </summary>
        public Thickness PrintMargin
        {
            get; 
            private set;
        }

        private double LeftMargin
        {
            // A cleared spinner counts as a zero margin.
            get { return leftMargin.Value.HasValue ? leftMargin.Value.Value : 0; }
        }
        private double RightMargin
        {
            get { return rightMargin.Value.HasValue ? rightMargin.Value.Value : 0; }
        }
        private double TopMargin
        {
            get { return topMargin.Value.HasValue ? topMargin.Value.Value : 0; }
        }
        private double BottomMargin
        {
            get { return bottomMargin.Value.HasValue ? bottomMargin.Value.Value : 0; }
        }

        public bool StretchToFit
        {
            get { return _stretchToFit; }
            set
            {
                // Only an actual change does any work; Fill removes the gaps, while Uniform keeps
                // the aspect ratio and may leave them.
                if (_stretchToFit != value)
                {
                    _stretchToFit = value;
                    if (_stretchToFit)
                    {
                        targetImage.Stretch = Stretch.Fill;
                    }
                    else
                    {
                        targetImage.Stretch = Stretch.Uniform;
                    }
                    CaclulateMargins();
                }
            }
        }

        public bool IsPortrait
        {
            // An unset check state reads as false.
            get { return Portrait.IsChecked.GetValueOrDefault(); }
            set 
            {
                Portrait.IsChecked = value; 
                this.OnOrientationChanged(); 
            }
        }

        private void OnPaperSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skipping zero sizes keeps the scale factors from dropping to zero while the paper is
            // not laid out yet.
            if ((Paper.ActualHeight > 0) && (Paper.ActualWidth > 0))
            {
                // For example, a paper element 561 pixels wide for a print width of 1122 gives 0.5
                // pixels per unit.
                _marginScaleX = Paper.ActualWidth / _printSize.Width;
                _marginScaleY = Paper.ActualHeight / _printSize.Height;
                this.UpdatePreviewLeftMargin();
                this.UpdatePreviewRightMargin();
                this.UpdatePreviewTopMargin();
                this.UpdatePreviewBottomMargin();
            }
        }

        private void OnPreviewAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdatePaperSize();
        }

        /// <summary>
        /// Fits a rectangle with the paper's aspect ratio into the preview area and centres it by
        /// giving PaperArea equal margins on opposite sides.
        /// </summary>
        private void UpdatePaperSize()
        {
            Thickness thickness = new Thickness();
            double scaleRatio = _printSize.Width / _printSize.Height;
            double paperWidth = this.PreviewArea.ActualWidth;
            double paperHeight = this.PreviewArea.ActualHeight;
            // Portrait or square paper takes the full height and derives its width; wider paper
            // takes the full width. A 400x300 preview with 1122x793 paper (ratio about 1.415)
            // gives a height of about 282.7 and vertical margins of about 8.6.
            if (scaleRatio <= 1)
            {
                paperWidth = this.PreviewArea.ActualHeight * scaleRatio;
            }
            else
            {
                paperHeight   = this.PreviewArea.ActualWidth / scaleRatio;
            }
            double horizontalMargin = (this.PreviewArea.ActualWidth - paperWidth) / 2;
            thickness.Left = horizontalMargin;
            thickness.Right = horizontalMargin;
            double verticalMargin = (this.PreviewArea.ActualHeight - paperHeight) / 2;
            thickness.Top = verticalMargin;
            thickness.Bottom = verticalMargin;
            this.PaperArea.Margin = thickness;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Margins are returned in paper units, not preview pixels.
            this.PrintMargin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin);
            this.DialogResult = true;
            this.Close();
        }

        private void OnLeftMarginChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            this.UpdatePreviewLeftMargin();
        }

        private void OnTopMarginChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            this.UpdatePreviewTopMargin();
        }

        private void OnRightMarginChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            this.UpdatePreviewRightMargin();
        }

        private void OnBottomMarginChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            this.UpdatePreviewBottomMargin();
        }

        private void UpdatePreviewTopMargin()
        {
            // The gap the image already leaves is subtracted, because it shows as blank space
            // anyway. With TopMargin 5 and a scale of 0.5, a gap of 1 gives a band of 1.5, while a
            // gap of 10 gives 0.
            double scaled = TopMargin * _marginScaleY - _verticalMargin;
            if (_verticalMargin <= TopMargin * _marginScaleY)
            {
                topMarginPreview.Height = scaled;
            }
            else
            {
                topMarginPreview.Height = 0;
            }
        }

        private void UpdatePreviewBottomMargin()
        {
            double scaled = BottomMargin * _marginScaleY - _verticalMargin;
            if (_verticalMargin <= BottomMargin * _marginScaleY)
            {
                bottomMarginPreview.Height = scaled;
            }
            else
            {
                bottomMarginPreview.Height = 0;
            }
        }

        private void UpdatePreviewLeftMargin()
        {
            double scaled = LeftMargin * _marginScaleX - _horizontalMargin;
            // Same rule horizontally: the band is the scaled margin minus the horizontal gap, and
            // never goes below zero.
            if (_horizontalMargin <= LeftMargin * _marginScaleX)
            {
                leftMarginPreview.Width = scaled;
            }
            else
            {
                leftMarginPreview.Width = 0;
            }
        }

        private void UpdatePreviewRightMargin()
        {
            double scaled = RightMargin * _marginScaleX - _horizontalMargin;
            if (_horizontalMargin <= RightMargin * _marginScaleX)
            {
                rightMarginPreview.Width = scaled;
            }
            else
            {
                rightMarginPreview.Width = 0;
            }
        }

        private void OnTargetImageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CaclulateMargins();
        }

        private void CaclulateMargins()
        {
            // Skips the calculation until the image grid has been laid out, since the ratios below
            // need a real size.
            if ((targetGrid.ActualHeight > 0) && (targetGrid.ActualWidth > 0))
            {
                // If target image is stretched - no margins are needed
                if (this.StretchToFit)
                {
                    // Each pair of bands is refreshed only when its gap was non-zero, which avoids
                    // redundant updates.
                    if (_horizontalMargin != 0)
                    {
                        _horizontalMargin = 0.0;
                        this.UpdatePreviewLeftMargin();
                        this.UpdatePreviewRightMargin();
                    }
                    if (_verticalMargin != 0)
                    {
                        _verticalMargin = 0.0;
                        this.UpdatePreviewTopMargin();
                        this.UpdatePreviewBottomMargin();
                    }
                    return;
                }
                // Compare the two options - cliip by height or by width
                double widthClip = targetGrid.ActualWidth / _imageWidthHeightRatio;
                double heightClip = targetGrid.ActualHeight * _imageWidthHeightRatio;
                // If fitting by width leaves spare height, the gap is vertical; otherwise it is
                // horizontal. A 300x200 grid with ratio 2 gives widthClip 150, so the vertical gap
                // is 25.
                if (widthClip <= targetGrid.ActualHeight)
                {
                    _verticalMargin = (targetGrid.ActualHeight - widthClip) / 2;
                    this.UpdatePreviewTopMargin();
                    this.UpdatePreviewBottomMargin();
                }
                else
                {
                    _horizontalMargin = (targetGrid.ActualWidth - heightClip) / 2;
                    this.UpdatePreviewLeftMargin();
                    this.UpdatePreviewRightMargin();
                }
            }
        }

        private void OnOrientationChanged(object sender, RoutedEventArgs e)
        {
            OnOrientationChanged();
        }
        private void OnOrientationChanged()
        {
            // Guards against either radio button not being assigned yet.
            if ((Portrait != null) && (Landscape != null))
            {
                // Sorting the two sides lets portrait put the longer side in the height and
                // landscape put it in the width, whatever order they were stored in.
                double max = Math.Max(_printSize.Width, _printSize.Height);
                double min = Math.Min(_printSize.Width, _printSize.Height);
                if (Portrait.IsChecked.Value)
                {
                    _printSize = new Size(min, max);
                    this.UpdatePaperSize();
                }
                else if (Landscape.IsChecked.Value)
                {
                    _printSize = new Size(max, min);
                    this.UpdatePaperSize();
                }

                // The spinner limits are recomputed after any swap, so each margin stays within a
                // third of the side it lies along.
                this.leftMargin.Maximum = _printSize.Width / 3; // Limit margin by 1/3 of paper size
                this.rightMargin.Maximum = _printSize.Width / 3;
                this.topMargin.Maximum = _printSize.Height / 3;
                this.bottomMargin.Maximum = _printSize.Height / 3;
            }
        }

    }
}
