/*
 * A templated WPF control that shows text along with a tooltip whose template, content and
 * visibility are dependency properties. It moves between the "Normal" and "MouseOver" visual
 * states as the mouse enters and leaves the template's root element. OnApplyTemplate finds that
 * root and hooks its mouse and Unloaded events. On unload those handlers come off and a one-shot
 * Loaded handler goes on, which hooks them again if the root is loaded back into the tree. The
 * part and state names must match the template in the style keyed by this type for any state
 * change to show.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [TemplatePart(Name = PART_ROOT_NAME, Type = typeof(FrameworkElement))]
    [TemplateVisualState(Name = STATE_NAME_NORMAL, GroupName = GROUP_NAME_COMMONSTATES)]
    [TemplateVisualState(Name = MOUSEOVER_STATE_NAME, GroupName = GROUP_NAME_COMMONSTATES)]
    public class ATValidationTextBlock : Control
    {
        private const string GROUP_NAME_COMMONSTATES                = "CommonStates";
        private const string STATE_NAME_NORMAL                      = "Normal";
        private const string MOUSEOVER_STATE_NAME                   = "MouseOver";
        private const string PART_ROOT_NAME                         = "PART_Root";


        /// <summary>
        /// Root part of the most recently applied template. It is null when the template has no
        /// element named PART_Root or that element is not a FrameworkElement, and then no visual
        /// state changes happen.
        /// </summary>
        private FrameworkElement PART_Root;

        public static readonly DependencyProperty ToolTipTemplateProperty =
            DependencyProperty.Register("ToolTipTemplate", typeof(ControlTemplate), typeof(ATValidationTextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty ToolTipContentProperty =
            DependencyProperty.Register("ToolTipContent", typeof(object), typeof(ATValidationTextBlock), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to Visible, so the tooltip shows unless a binding or setter hides it.
        /// </summary>
        public static readonly DependencyProperty ToolTipVisibilityProperty =
            DependencyProperty.Register("ToolTipVisibility", typeof(Visibility), typeof(ATValidationTextBlock), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ATValidationTextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(ATValidationTextBlock), new PropertyMetadata(TextAlignment.Left));

        static ATValidationTextBlock()
        {
            // Points the default style lookup at this type. Without it the control would look for
            // Control's style, get no template, and never find PART_Root.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ATValidationTextBlock), new FrameworkPropertyMetadata(typeof(ATValidationTextBlock)));
        }

        public ATValidationTextBlock()
        {
        }

        [Category("TextBlock Properties"), Description("The error tooltip template.")]
        public ControlTemplate ToolTipTemplate
        {
            get { return (ControlTemplate)GetValue(ToolTipTemplateProperty); }
            set { SetValue(ToolTipTemplateProperty, value); }
        }

        [Category("TextBlock Properties"), Description("The error tooltip content.")]
        public object ToolTipContent
        {
            get { return GetValue(ToolTipContentProperty); }
            set { SetValue(ToolTipContentProperty, value); }
        }

        [Category("TextBlock Properties"), Description("Visibility of the tooltip.")]
        public Visibility ToolTipVisibility
        {
            get { return (Visibility)GetValue(ToolTipVisibilityProperty); }
            set { SetValue(ToolTipVisibilityProperty, value); }
        }      

        [Category("TextBlock Properties"), Description("TextBlock Text.")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        [Category("TextBlock Properties"), Description("TextBlock Text Alignment.")]
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The "as" cast gives null both when the part is missing and when it has the wrong
            // type, so the null check below covers both cases.
            PART_Root = GetTemplateChild(PART_ROOT_NAME) as FrameworkElement;

            if (PART_Root != null)
            {
                PART_Root.MouseEnter += new MouseEventHandler(OnRootMouseEnter);
                PART_Root.MouseLeave += new MouseEventHandler(OnRootMouseLeave);
                PART_Root.Unloaded += new RoutedEventHandler(OnRootUnloaded);
            }
        }

        private void OnRootMouseEnter(object sender, MouseEventArgs e)
        {
            // Passing true lets any VisualTransitions defined in the template animate the change.
            VisualStateManager.GoToState(this, MOUSEOVER_STATE_NAME, true);
        }

        private void OnRootMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, STATE_NAME_NORMAL, true);
        }

        /// <summary>
        /// Removing the handlers with fresh delegates works because delegate equality compares
        /// target and method, not instance.
        /// </summary>
        private void OnRootUnloaded(object sender, RoutedEventArgs e)
        {
            if (PART_Root != null)
            {
                PART_Root.MouseEnter -= new MouseEventHandler(OnRootMouseEnter);
                PART_Root.MouseLeave -= new MouseEventHandler(OnRootMouseLeave);
                PART_Root.Unloaded -= new RoutedEventHandler(OnRootUnloaded);
                // Loaded is hooked so that if the root comes back into the tree, mouse tracking
                // starts again. Without it the control would stay stuck in one state after an
                // unload and reload.
                PART_Root.Loaded += new RoutedEventHandler(OnRootLoaded);
            }
        }

        private void OnRootLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the sender rather than PART_Root, so handlers are put back on the element that
            // actually raised Loaded.
            FrameworkElement root = sender as FrameworkElement;
            if (root != null)
            {
                // Unhooking Loaded makes it one-shot, so each unload and load cycle leaves one set
                // of mouse and Unloaded handlers instead of piling up duplicates.
                root.Loaded -= new RoutedEventHandler(OnRootLoaded);
                root.MouseEnter += new MouseEventHandler(OnRootMouseEnter);
                root.MouseLeave += new MouseEventHandler(OnRootMouseLeave);
                root.Unloaded += new RoutedEventHandler(OnRootUnloaded);
            }
        }       
    }
}
