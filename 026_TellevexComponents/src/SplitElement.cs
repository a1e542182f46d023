/*
 * Derives from GlyphElement and only overrides its default style key, so that WPF applies the
 * theme style keyed by SplitElement.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.Components
{
    public class SplitElement : GlyphElement
    {
        #region Construction

        static SplitElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitElement), new FrameworkPropertyMetadata(typeof(SplitElement)));
        }

        #endregion
    }
}
