/*
 * A bold 11-point text block whose shown Text follows the Title dependency property:
 * OnTitleChanged copies each new Title into Text, so binding Title is enough to update it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// The pane name shown first in a pane's menu strip; Title is bound to ChartPane.PaneName.
    /// </summary>
    public class ChartPaneTitle : TextBlock
    {
        /// <summary>
        /// The callback runs only on a change, so Text stays empty until Title is first set to
        /// something other than the empty default; a null Title becomes a null Text.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(ChartPaneTitle), new PropertyMetadata(string.Empty, OnTitleChanged));

        public ChartPaneTitle()
        {
            FontSize = 11;
            FontWeight = FontWeights.Bold;
            Margin = new Thickness(3, 5, 3, 0);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartPaneTitle)d).Text = e.NewValue as string;
        }
    }
}
