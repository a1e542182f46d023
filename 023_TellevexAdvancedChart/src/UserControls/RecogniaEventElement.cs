using System.Windows;
using System.Windows.Controls;
using Tellevex.Components;

namespace Tellevex.AdvancedChart.UserControls
{
    /// <summary>
    /// Chart marker of a group of Recognia events; its template holds a <see cref="RecogniaEventIcon"/>
    /// named PART_Icon, on which the event tooltip is placed.
    /// </summary>
    [TemplatePart(Name = "PART_Icon", Type = typeof(RecogniaEventIcon))]
    public class RecogniaEventElement : GlyphElement
    {
        static RecogniaEventElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventElement), new FrameworkPropertyMetadata(typeof(RecogniaEventElement)));
        }
    }

    /// <summary>
    /// The icon inside a <see cref="RecogniaEventElement"/>.
    /// </summary>
    public class RecogniaEventIcon : Control
    {
        static RecogniaEventIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventIcon), new FrameworkPropertyMetadata(typeof(RecogniaEventIcon)));
        }
    }

    /// <summary>
    /// The list of events shown in the Recognia tooltip popup.
    /// </summary>
    public class RecogniaEventPopup : ItemsControl
    {
        static RecogniaEventPopup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventPopup), new FrameworkPropertyMetadata(typeof(RecogniaEventPopup)));
        }
    }
}
