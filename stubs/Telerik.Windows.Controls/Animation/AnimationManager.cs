// Stand-in for the outside library Telerik RadControls for WPF: the animation manager, through which the
// project turns off the open and close animation of a menu.
namespace Telerik.Windows.Controls.Animation
{
    using System.Windows;

    /// <summary>
    /// Holds the animation selector of an element. The menus of this stand-in add no animation of
    /// their own to the WPF popup, so a null selector (the only one the project sets) leaves them as
    /// they are.
    /// </summary>
    public static class AnimationManager
    {
        public static readonly DependencyProperty AnimationSelectorProperty =
            DependencyProperty.RegisterAttached("AnimationSelector", typeof(object), typeof(AnimationManager),
                new PropertyMetadata(null));

        public static void SetAnimationSelector(DependencyObject element, object value)
        {
            element.SetValue(AnimationSelectorProperty, value);
        }
    }
}
