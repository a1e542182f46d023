using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.AdvancedChart.ViewModels;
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
    /// The icon inside a <see cref="RecogniaEventElement"/>: hovering it opens the event tooltip and
    /// a click opens the event's details, through the <see cref="RecogniaEventViewModel"/> that the
    /// glyph sets as its data context.
    /// </summary>
    public class RecogniaEventIcon : Control
    {
        static RecogniaEventIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventIcon), new FrameworkPropertyMetadata(typeof(RecogniaEventIcon)));
        }

        private RecogniaEventViewModel ViewModel
        {
            get { return DataContext as RecogniaEventViewModel; }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (ViewModel != null)
            {
                ViewModel.OnMouseEnterIcon();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (ViewModel != null)
            {
                ViewModel.OnMouseLeaveIcon();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ViewModel != null)
            {
                ViewModel.OnMouseMoveOnIcon();
            }
        }

        /// <summary>
        /// The click is kept from the chart beneath, so it does not also start a chart action.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (ViewModel != null)
            {
                ViewModel.OnClickOnEventIcon();
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// The list of events shown in the Recognia tooltip popup; while the pointer is on it, the
    /// tooltip stays open, so that its Details buttons can be reached from the icon.
    /// </summary>
    public class RecogniaEventPopup : ItemsControl
    {
        static RecogniaEventPopup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RecogniaEventPopup), new FrameworkPropertyMetadata(typeof(RecogniaEventPopup)));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            var viewModel = DataContext as RecogniaEventViewModel;
            if (viewModel != null)
            {
                viewModel.OnMouseEnterToolTip();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            var viewModel = DataContext as RecogniaEventViewModel;
            if (viewModel != null)
            {
                viewModel.OnMouseLeaveToolTip();
            }
        }
    }
}
