using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// should wrap the necessary properties from the xaml side to be processed in c# code.
    /// size should be processed in c# and provide the same angle and run height for each run in a textblock
    /// </summary>
    public class TextBlockRun
    {
        /// <summary>
        /// Gets or sets the size of the run.
        /// </summary>
        /// <value>
        /// The size of the run.
        /// </value>
        public Size RunSize { get; set; }

        /// <summary>
        /// Gets or sets the run text.
        /// </summary>
        /// <value>
        /// The run text.
        /// </value>
        public string RunText { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBlockRun"/> class.
        /// </summary>
        public TextBlockRun()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBlockRun"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="parentTextBlock">The parent text block.</param>
        public TextBlockRun(String text, TextBlock parentTextBlock)
        {
            RunText = text;
            // The size is measured once, at construction. Later font changes on the text block do
            // not update it.
            RunSize = GetRunDesiredSize(text, parentTextBlock);
        }

        /// <summary>
        /// Gets the size of the run desired.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="textBlock">The text block.</param>
        /// <returns></returns>
        private Size GetRunDesiredSize(String text, TextBlock textBlock)
        {
            // Measurement always uses left-to-right flow and the current culture, so it can differ
            // from how the text block actually lays out. A null textBlock throws here.
            var ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                       new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                                       textBlock.FontSize, textBlock.Foreground
                                       );
            // Width excludes trailing whitespace, following FormattedText's measuring rules.
            return new Size(ft.Width, ft.Height);
        }
    }
}
