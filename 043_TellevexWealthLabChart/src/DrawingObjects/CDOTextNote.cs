/*
 * Shows a text note: a bordered, wrapping TextBlock placed on the canvas at the base handle's bar
 * and price. RenderDrawingObject builds it only when that bar is in the rendered range, and Update
 * repositions it. IsMouseOver tests the border's box and shows or removes a half-transparent hover
 * rectangle around it. SaveParameters and RestoreParameters snapshot the five text settings, and
 * Persist writes them along with the base point.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class CDOTextNote : ChartDrawingObject
    {
        /// <summary>
        /// Null until the note has been rendered; IsMouseOver returns false while it is null.
        /// </summary>
        private Border _border;
        private TextNoteFontStyle _fontStyle;
        /// <summary>
        /// Defaults to 8 and is passed straight to TextBlock.FontSize.
        /// </summary>
        private int _fontSize = 8;
        private Rectangle _hoverRect;
        private Color _savedBackgroundColor;
        private Color _savedFontColor;
        private int _savedFontSize;
        private TextNoteFontStyle _savedFontStyle;
        private string _savedText;
        private TextBlock _textBlock;
        /// <summary>
        /// Cached on the first read once the border exists; zero means the size has not been
        /// measured yet.
        /// </summary>
        private double _textNoteHeight;
        private double _textNoteWidth;

        public CDOTextNote(ChartPane pane, DateTime currentPointTime, double value) : base(pane, currentPointTime, value)
        {
            this.BaseHandle.HandleType = Tellevex.WealthLab.Chart.Enums.HandleType.Mover;
        }

        public Color BackgroundColor { get; set; }

        public Color FontColor { get; set; }

        public int FontSize
        {
            get => 
                this._fontSize;
            set => 
                this._fontSize = value;
        }

        public TextNoteFontStyle FontStyle
        {
            get => 
                this._fontStyle;
            set => 
                this._fontStyle = value;
        }

        public double TextNoteHeight
        {
            get
            {
                // After the first measured read, returns the cached size plus 6. Because the hover
                // rectangle is placed 3 px up and left, it then overlaps the border by 3 px on
                // each side. The first read returns the raw size. Example: an ActualHeight of 40
                // gives 40 once, then 46 on later reads.
                if (this._textNoteHeight > 0.0)
                {
                    return (this._textNoteHeight + 6.0);
                }
                if (this._border != null)
                {
                    this._textNoteHeight = this._border.ActualHeight;
                    return this._textNoteHeight;
                }
                return 0.0;
            }
        }

        public double TextNoteWidth
        {
            get
            {
                // Caches the same way as TextNoteHeight: an ActualWidth of 80 gives 80 on the
                // first read and 86 after that.
                if (this._textNoteWidth > 0.0)
                {
                    return (this._textNoteWidth + 6.0);
                }
                if (this._border != null)
                {
                    this._textNoteWidth = this._border.ActualWidth;
                    return this._textNoteWidth;
                }
                return 0.0;
            }
        }

        public string Text { get; set; }

        /// <summary>
        /// Creates the hover rectangle once, with a 6 px half-transparent stroke in the border's
        /// colour at Z index 1001, just above the note's 1000. Later calls only re-add it if it is
        /// missing from the canvas. _border must be set before this is called.
        /// </summary>
        protected void CreateHoverLine()
        {
            if (this._hoverRect == null)
            {
                base.HoverEffectVisible = true;
                this._hoverRect = new Rectangle {
                    Opacity = 0.5,
                    Stroke = this._border.BorderBrush,
                    StrokeThickness = 6.0
                };
                Panel.SetZIndex(this._hoverRect, 0x3e9);
                this.UpdateHoverLine();
                base.Pane.AddElement(this._hoverRect);
            }
            if (!base.Pane.mainCanvas.Children.Contains(this._hoverRect))
            {
                base.Pane.AddElement(this._hoverRect);
            }
        }

        /// <summary>
        /// Clears the hover flag so Update stops recreating the rectangle.
        /// </summary>
        protected void DestroyHoverLine()
        {
            if (this._hoverRect != null)
            {
                base.HoverEffectVisible = false;
                base.Pane.mainCanvas.Children.Remove(this._hoverRect);
                this._hoverRect = null;
            }
        }

        /// <summary>
        /// A point counts as over when it lies within the border's left and top and its actual
        /// width and height, edges included.
        /// </summary>
        public override bool IsMouseOver(double x, double y, int bar)
        {
            bool isOver = true;
            if (this._border == null)
            {
                return false;
            }
            if (x < Canvas.GetLeft(this._border))
            {
                isOver = false;
            }
            if (y < Canvas.GetTop(this._border))
            {
                isOver = false;
            }
            if (x > (Canvas.GetLeft(this._border) + this._border.ActualWidth))
            {
                isOver = false;
            }
            if (y > (Canvas.GetTop(this._border) + this._border.ActualHeight))
            {
                isOver = false;
            }
            if (isOver)
            {
                this.CreateHoverLine();
                return isOver;
            }
            this.DestroyHoverLine();
            return isOver;
        }

        public override string Persist() => 
            HelperBase.Tokenize(new object[] { this.BaseHandle.Date, this.BaseHandle.BaseValue, this.Text, this.FontColor, this.BackgroundColor, this.FontSize, this.FontStyle });

        /// <summary>
        /// Restores only the five text settings; no base method is called.
        /// </summary>
        protected internal override void RestoreParameters()
        {
            this.Text = this._savedText;
            this.FontColor = this._savedFontColor;
            this.BackgroundColor = this._savedBackgroundColor;
            this.FontSize = this._savedFontSize;
            this.FontStyle = this._savedFontStyle;
        }

        protected internal override void SaveParameters()
        {
            this._savedText = this.Text;
            this._savedFontColor = this.FontColor;
            this._savedBackgroundColor = this.BackgroundColor;
            this._savedFontSize = this.FontSize;
            this._savedFontStyle = this.FontStyle;
        }

        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // Outside startBar..endBar nothing is created, so _border stays null and hit tests
            // return false.
            if ((this.BaseHandle.Bar >= startBar) && (this.BaseHandle.Bar <= endBar))
            {
                // Text wraps at 100 px wide with a 4 px margin, inside a 1 px black border.
                this._textBlock = new TextBlock {
                    Text = this.Text,
                    MaxWidth = 100.0,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(this.FontColor),
                    Margin = new System.Windows.Thickness(4.0),
                    FontSize = (double) this.FontSize
                };
                // Italic and Bold are applied separately; any other style keeps the default font.
                if (this.FontStyle == TextNoteFontStyle.Italic)
                {
                    this._textBlock.FontStyle = System.Windows.FontStyles.Italic;
                }
                if (this.FontStyle == TextNoteFontStyle.Bold)
                {
                    this._textBlock.FontWeight = System.Windows.FontWeights.Bold;
                }
                this._border = new Border {
                    Background = new SolidColorBrush(this.BackgroundColor),
                    BorderBrush = new SolidColorBrush(Colors.Black),
                    BorderThickness = new System.Windows.Thickness(1.0),
                    Child = this._textBlock
                };
                Panel.SetZIndex(this._border, 0x3e8);
                // Update positions the border before it is added to the pane.
                this.Update();
                pane.AddElement(this._border);
            }
        }

        protected void UpdateHoverLine()
        {
            if ((this._border != null) && (this._hoverRect != null))
            {
                Canvas.SetLeft(this._hoverRect, Canvas.GetLeft(this._border) - 3.0);
                Canvas.SetTop(this._hoverRect, Canvas.GetTop(this._border) - 3.0);
                // Forces a layout pass so ActualWidth and ActualHeight reflect the current text
                // before they are read.
                this._border.UpdateLayout();
                this._hoverRect.Width = this.TextNoteWidth;
                this._hoverRect.Height = this.TextNoteHeight;
            }
        }

        public override void Update()
        {
            double x = this.BaseHandle.X;
            // A negative handle X leaves the note where it was.
            if (x >= 0.0)
            {
                double d = base.Pane.ConvertValueToY(this.BaseHandle.Value);
                Canvas.SetLeft(this._border, x);
                Canvas.SetTop(this._border, d);
                if (base.HoverEffectVisible)
                {
                    this.CreateHoverLine();
                }
                this.UpdateHoverLine();
            }
        }
    }
}
