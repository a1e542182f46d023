// Stand-in for an outside library: Infragistics Windows Forms (namespace Infragistics.Win), the
// appearance settings and enums that the desktop alert (UltraDesktopAlert.cs) is styled with.
using System.Drawing;

namespace Infragistics.Win
{
    /// <summary>
    /// Colours, transparency, text alignment and font of one part of an alert window.
    /// </summary>
    public class Appearance
    {
        private readonly FontData _fontData = new FontData();

        public Appearance()
        {
            AlphaLevel = 255;
            BackColor = Color.Empty;
            ForeColor = Color.Empty;
        }

        /// <summary>
        /// Opacity from 0 (transparent) to 255 (opaque).
        /// </summary>
        public short AlphaLevel { get; set; }

        public Alpha ImageBackgroundAlpha { get; set; }

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        public HAlign TextHAlign { get; set; }

        public VAlign TextVAlign { get; set; }

        public FontData FontData
        {
            get { return _fontData; }
        }
    }

    /// <summary>
    /// Font name and size; an empty name or a size of 0 keeps the window's own font.
    /// </summary>
    public class FontData
    {
        public string Name { get; set; }

        public float SizeInPoints { get; set; }

        internal Font CreateFont(Font baseFont)
        {
            var name = string.IsNullOrEmpty(Name) ? baseFont.FontFamily.Name : Name;
            var size = SizeInPoints > 0 ? SizeInPoints : baseFont.SizeInPoints;
            return new Font(name, size, baseFont.Style, GraphicsUnit.Point);
        }
    }

    public enum Alpha
    {
        Opaque
    }

    public enum HAlign
    {
        Left
    }

    public enum VAlign
    {
        Bottom
    }

    /// <summary>
    /// A boolean setting that may be left at its default.
    /// </summary>
    public enum DefaultableBoolean
    {
        Default,
        True
    }
}
