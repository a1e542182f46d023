/*
 * Declares two templated chart controls for a Recognia event, whose look comes from their default
 * styles: a glyph that carries three geometries to draw, and a menu that carries modify and delete
 * commands plus an abbreviation flag. Every value is a dependency property, so a template or
 * binding can read and set it, and neither type sets any value itself. The static constructors
 * point each type at its own default style, so each gets a template of its own rather than its
 * base class's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.Components;

namespace Tellevex.AdvancedChart.UserControls
{
    /// <summary>
    /// Draws the markup of a Recognia event: the support and resistance lines, the trend lines
    /// and the shaded regions, as geometries in pane coordinates.
    /// </summary>
    public class RecogniaEventMarkupElement : GlyphElement
    {
        /// <summary>
        /// Geometry of the support and resistance lines; null by default, so nothing is drawn until
        /// it is set.
        /// </summary>
        public static readonly DependencyProperty PathDataProperty =
            DependencyProperty.Register("PathData", typeof(Geometry), typeof(RecogniaEventMarkupElement), new PropertyMetadata(null));

        /// <summary>
        /// Trend-line geometry, held apart from PathData so a template can draw the two separately;
        /// also null until set.
        /// </summary>
        public static readonly DependencyProperty TrendPathDataProperty =
            DependencyProperty.Register("TrendPathData", typeof(Geometry), typeof(RecogniaEventMarkupElement), new PropertyMetadata(null));

        /// <summary>
        /// Geometry of the shaded regions; null until set, like the other two.
        /// </summary>
        public static readonly DependencyProperty RegionDataProperty =
            DependencyProperty.Register("RegionData", typeof(Geometry), typeof(RecogniaEventMarkupElement), new PropertyMetadata(null));

        /// <summary>
        /// Overriding the default style key makes WPF look for a style keyed by this type, in the
        /// theme dictionary of this assembly, instead of using GlyphElement's.
        /// </summary>
        static RecogniaEventMarkupElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventMarkupElement), new FrameworkPropertyMetadata(typeof(RecogniaEventMarkupElement)));
        }

        public Geometry PathData
        {
            get { return (Geometry)GetValue(PathDataProperty); }
            set { SetValue(PathDataProperty, value); }
        }

        public Geometry TrendPathData
        {
            get { return (Geometry)GetValue(TrendPathDataProperty); }
            set { SetValue(TrendPathDataProperty, value); }
        }

        public Geometry RegionData
        {
            get { return (Geometry)GetValue(RegionDataProperty); }
            set { SetValue(RegionDataProperty, value); }
        }
    }

    /// <summary>
    /// Menu beside an event's markup, to modify or delete the event.
    /// </summary>
    public class RecogniaEventMarkupMenu : Control
    {
        /// <summary>
        /// Null by default; the menu only holds the command, and whatever the template binds to it
        /// runs it.
        /// </summary>
        public static readonly DependencyProperty ModifyCommandProperty =
            DependencyProperty.Register("ModifyCommand", typeof(ICommand), typeof(RecogniaEventMarkupMenu), new PropertyMetadata(null));

        /// <summary>
        /// Null by default, like ModifyCommand.
        /// </summary>
        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register("DeleteCommand", typeof(ICommand), typeof(RecogniaEventMarkupMenu), new PropertyMetadata(null));

        /// <summary>
        /// False by default, so the abbreviation is off until the owner sets it.
        /// </summary>
        public static readonly DependencyProperty HasAbbreviationProperty =
            DependencyProperty.Register("HasAbbreviation", typeof(bool), typeof(RecogniaEventMarkupMenu), new PropertyMetadata(false));

        static RecogniaEventMarkupMenu()
        {
            // Same override as the markup glyph, so the menu gets its own template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventMarkupMenu), new FrameworkPropertyMetadata(typeof(RecogniaEventMarkupMenu)));
        }

        public ICommand ModifyCommand
        {
            get { return (ICommand)GetValue(ModifyCommandProperty); }
            set { SetValue(ModifyCommandProperty, value); }
        }

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        /// <summary>
        /// Whether the event type has an abbreviation to show in the menu.
        /// </summary>
        public bool HasAbbreviation
        {
            // The stored value is boxed; the cast can't fail, as the property is registered as
            // bool with a bool default.
            get { return (bool)GetValue(HasAbbreviationProperty); }
            set { SetValue(HasAbbreviationProperty, value); }
        }
    }
}
