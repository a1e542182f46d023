/*
 * Publishes, through the TrimmedText dependency property, the part of an attached TextBlock's text
 * that does not fit its width. On every LayoutUpdated the handler wraps each Run of the TextBlock
 * in a TextBlockRun, then FindTrimmedText adds up the runs' widths against the TextBlock's desired
 * width. Runs that reach or pass that width form the overflow text. TrimEntireSegment can prepend
 * fitting runs back to a delimiter run, and LineBreakSegments can turn triple spaces into line
 * breaks. Attached elements that are not TextBlocks are left alone.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using System.ComponentModel;
    public class GetTrimmedTextBehavior : Behavior<FrameworkElement>
    {
        #region TrimmedText

        /// <summary>
        /// Output of the behavior, rewritten on every layout pass of a TextBlock; it starts as an
        /// empty string and is also empty whenever every run fits.
        /// </summary>
        public static readonly DependencyProperty TrimmedTextDependencyProperty =
            DependencyProperty.Register("TrimmedText", typeof(string), typeof(GetTrimmedTextBehavior), new PropertyMetadata(string.Empty));

        [Description("Returns the trimmed text when a TextTrimming property is used on the TextBlock.")]
        [Category("string")]
        public string TrimmedText
        {
            get { return (string)this.GetValue(TrimmedTextDependencyProperty); }
            set { this.SetValue(TrimmedTextDependencyProperty, value); }
        }

        #endregion

        #region TrimEntireSegment

        /// <summary>
        /// Read by FindTrimmedText in step 2; when false, the default, the fitting runs never
        /// contribute to the result.
        /// </summary>
        public static readonly DependencyProperty TrimEntireSegmentDependencyProperty =
            DependencyProperty.Register("TrimEntireSegment", typeof(bool), typeof(GetTrimmedTextBehavior), new PropertyMetadata(false));

        [Category("Boolean")]
        [Description("Default is set to False. If set to True, it will trim the entire segment that the Run's that don't fit are part of.")]
        public bool TrimEntireSegment
        {
            get { return (bool)this.GetValue(TrimEntireSegmentDependencyProperty); }
            set { this.SetValue(TrimEntireSegmentDependencyProperty, value); }
        }

        #endregion

        #region SegmentFirstRunDelimiter

        /// <summary>
        /// Matched with string.Contains against each run's text, so a multi-character value must
        /// appear whole inside a single run.
        /// </summary>
        public static readonly DependencyProperty SegmentFirstRunDelimiterDependencyProperty =
            DependencyProperty.Register("SegmentFirstRunDelimiter", typeof(string), typeof(GetTrimmedTextBehavior), new PropertyMetadata(null));

        [Category("string")]
        [Description("The beginning of the segment will be defined by the run that contains this character")]
        public string SegmentFirstRunDelimiter
        {
            get { return (string)this.GetValue(SegmentFirstRunDelimiterDependencyProperty); }
            set { this.SetValue(SegmentFirstRunDelimiterDependencyProperty, value); }
        }

        #endregion

        #region LineBreakSegments

        /// <summary>
        /// In the code this flag only chooses whether FindTrimmedText passes its result through
        /// InserLineBreaks; false, the default, returns the text as assembled.
        /// </summary>
        public static readonly DependencyProperty LineBreakSegmentsDependencyProperty =
            DependencyProperty.Register("LineBreakSegments", typeof(bool), typeof(GetTrimmedTextBehavior), new PropertyMetadata(false));

        [Description("Default is set to False. If set to True, it will trim the entire segment that the Run's that don't fit are part of.")]
        [Category("Boolean")]
        public bool LineBreakSegments
        {
            get { return (bool)this.GetValue(LineBreakSegmentsDependencyProperty); }
            set { this.SetValue(LineBreakSegmentsDependencyProperty, value); }
        }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler runs after every layout pass of the element, so the trimmed text follows
            // resizes and any other change that causes layout, with no other trigger needed.
            this.AssociatedObject.LayoutUpdated += new EventHandler(this.AssociatedObject_LayoutUpdated);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in OnAttached.
            this.AssociatedObject.LayoutUpdated -= new EventHandler(this.AssociatedObject_LayoutUpdated);
        }
        private void AssociatedObject_LayoutUpdated(object sender, EventArgs e)
        {
            List<TextBlockRun> listOfRuns = new List<TextBlockRun>();

            if (this.AssociatedObject is TextBlock)
            {
                TextBlock tb = this.AssociatedObject as TextBlock;

                // DesiredSize is the width the TextBlock asked for during measure, and it is the
                // limit the run widths are compared against.
                double fullWidth = tb.DesiredSize.Width;
                // The foreach casts each inline to Run, so every inline must be a Run; a LineBreak
                // or other inline type throws InvalidCastException.
                foreach (Run run in tb.Inlines)
                {
                    TextBlockRun newRun = new TextBlockRun(run.Text, tb);
                    listOfRuns.Add(newRun);
                }

                this.TrimmedText = FindTrimmedText(listOfRuns, fullWidth);
            }
        }
        
        /// <summary>
        /// Returns the overflow text, optionally preceded by the fitting segment. Example: run
        /// widths 30, 40 and 50 with a limit of 100 give running totals 30, 70 and 120; the first
        /// two stay under 100 and are counted, so trimmedRunCount becomes 2, while the third
        /// reaches the limit and its text becomes trimmedTextString.
        /// </summary>
        private string FindTrimmedText(List<TextBlockRun> listOfRuns, double textBlockActualWidth)
        {
            string trimmedTextString = string.Empty;
            // Despite its name this counts the runs that fit, and step 2 uses it as the index just
            // past the last fitting run.
            int trimmedRunCount = 0;
            double totalWidth = 0;

            //Step 1: get the runs that are fully and partially trimmed
            foreach (TextBlockRun run in listOfRuns)
            {
                // The comparison is inclusive, so a run ending exactly at the limit counts as not
                // fitting.
                if ((totalWidth + run.RunSize.Width) >= textBlockActualWidth)
                {
                    trimmedTextString = trimmedTextString + run.RunText;
                }
                else
                {
                    trimmedRunCount++;
                }
                totalWidth = totalWidth + run.RunSize.Width;
            }

            string firstSegment = string.Empty;
            //Step 2: If TrimEntireSegment is true, go to the last run that contains the delimeter and work backwards in the run array to create the trimmed entire segment string
            if (this.TrimEntireSegment)
            {
                // Skipped when every run fits, so a TextBlock with no overflow yields an empty
                // result even with TrimEntireSegment set.
                if (trimmedRunCount < listOfRuns.Count)
                {
                    // Walks backwards from the last fitting run, prepending each text so the
                    // segment keeps its original order. Example: fitting runs "Bid " and "| 1.25 "
                    // with delimiter "|" and overflow "x 100" stop at the second run and yield "|
                    // 1.25 x 100".
                    for (int i = trimmedRunCount - 1; i >= 0; i--)
                    {
                        firstSegment = listOfRuns[i].RunText + firstSegment;
                        // The walk includes the delimiter run and stops there; if no run holds the
                        // delimiter, the whole fitting prefix is taken. A null delimiter (the
                        // default) matches no run.
                        if (this.SegmentFirstRunDelimiter != null && listOfRuns[i].RunText.Contains(this.SegmentFirstRunDelimiter))
                        {
                            break;
                        }
                    }
                }
            }

            if (!this.LineBreakSegments)
            {
                firstSegment = firstSegment + trimmedTextString;
            }
            else
            {
                firstSegment = this.InserLineBreaks(firstSegment + trimmedTextString);
            }
            return firstSegment;
        }

        /// <summary>
        /// Splits the text into lines at each group of three spaces. Example: "AB   CD    EF"
        /// becomes "AB|CD| EF" after the replacement, splits into AB, CD and " EF", loses the
        /// leading space on the last piece and returns "AB\nCD\nEF".
        /// </summary>
        private string InserLineBreaks(string trimmedText)
        {
            // Any "|" already in the text also acts as a split point, because the triple spaces
            // are turned into that same character before splitting.
            string[] split = trimmedText.Replace("   ","|").Split('|');
            string returnValue = string.Empty;
            int splitCount = 0;
            foreach (string splitText in split)
            {
                // Empty pieces from leading, trailing or back-to-back separators are dropped, so
                // no blank lines appear and an empty input returns an empty string.
                if (splitText != string.Empty)
                {
                    string formattedText = splitText;
                    // Only one leading space is removed, which covers a fourth space after a
                    // triple-space separator; any further spaces stay.
                    if (formattedText[0] == ' ')
                    {
                        formattedText = formattedText.Remove(0, 1);
                    }
                    if (splitCount > 0)
                    {
                        returnValue = returnValue +"\n"+ formattedText;
                    }
                    else
                    {
                        returnValue = formattedText;
                    }
                    splitCount++;
                }
            }
            return returnValue;
        }
    }
}
