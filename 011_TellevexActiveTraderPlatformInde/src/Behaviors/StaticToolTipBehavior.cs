/*
 * Shows a given ToolTip while the mouse is over the attached element and hides it when the mouse
 * leaves or the element loses focus. Each time the tooltip opens, its content is scaled by the
 * application's current zoom level. The constructor fills GlobalPreferences through MEF imports
 * from a shared container, because a behavior cannot reach such services through the visual tree.
 * Setting ToolTip binds the tooltip's DataContext to this behavior's ToolTipDataContext, so the
 * content can show data from outside the tooltip's own tree. Handlers are wired only when the
 * associated object is a FrameworkElement; otherwise the behavior does nothing.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;
using Binding = System.Windows.Data.Binding;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class StaticToolTipBehavior : Behavior<DependencyObject>
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register("ToolTip", typeof(ToolTip), typeof(StaticToolTipBehavior), new PropertyMetadata(null, OnToolTipPropertyChanged));
        public static readonly DependencyProperty ToolTipDataContextProperty = DependencyProperty.Register("ToolTipDataContext", typeof(object), typeof(StaticToolTipBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Set once in the constructor and used both to subscribe in OnAttached and to unsubscribe
        /// in OnDetaching.
        /// </summary>
        private MouseEventHandler MouseEnterHandler;
        private MouseEventHandler MouseLeaveHandler;
        /// <summary>
        /// Binding from the tooltip's DataContext to ToolTipDataContext on this behavior. It is
        /// replaced each time ToolTip changes.
        /// </summary>
        private Binding dataContextBinding;

        public StaticToolTipBehavior()
        {
            // Fills the [Import] property GlobalPreferences from ClassFactory.Container. This must
            // happen before OpenToolTip reads the zoom level.
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);

            MouseEnterHandler = OnTargetMouseEnter;
            MouseLeaveHandler = OnTargetMouseLeave;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            var element = AssociatedObject as FrameworkElement;
            if (element == null)
            {
                return;
            }

            element.MouseEnter -= MouseEnterHandler;
            element.MouseLeave -= MouseLeaveHandler;
            element.LostFocus -= OnTargetLostFocus;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            var element = AssociatedObject as FrameworkElement;
            if (element == null)
            {
                return;
            }

            element.MouseEnter += MouseEnterHandler;
            element.MouseLeave += MouseLeaveHandler;
            element.LostFocus += OnTargetLostFocus;
        }

        private void OnTargetLostFocus(object sender, RoutedEventArgs e)
        {
            CloseToolTip();
        }

        private void OnTargetMouseLeave(object sender, MouseEventArgs e)
        {
            CloseToolTip();
        }

        private void OnTargetMouseEnter(object sender, MouseEventArgs e)
        {
            OpenToolTip();
        }

        private void CloseToolTip()
        {
            if (ToolTip == null)
            {
                return;
            }
            
            ToolTip.IsOpen = false;
        }

        private void OpenToolTip()
        {
            if (ToolTip == null)
            {
                return;
            }

            // The tooltip is opened before its size is read. Content that has not been laid out
            // reports zero ActualWidth and ActualHeight, which the size check below guards
            // against.
            ToolTip.IsOpen = true;
            var content = ToolTip.Content as FrameworkElement;

            if (content != null)
            {
                // Rounded to two decimals. For example, 1.254 becomes 1.25, so a 200x100 child
                // yields a 250x125 Viewbox.
                var currentZoomLevel = Math.Round(GlobalPreferences.ZoomLevel, 2);

                if (content is Viewbox)
                {
                    // If scaled content has already been scaled based on current zoom level
                    // then recalculate the Viewbox based on the current zoom level
                    // Calculate scaled size with a new zoom level.
                    var viewCheck = content as Viewbox;
                    // After the first open, the content is the Viewbox and its child is the
                    // unscaled element. Sizing from the child's actual size therefore keeps the
                    // scaling from compounding across repeated opens or zoom changes.
                    content = viewCheck.Child as FrameworkElement;
                    viewCheck.Width = content.ActualWidth * currentZoomLevel;
                    viewCheck.Height = content.ActualHeight * currentZoomLevel;
                }
                else if (content.ActualWidth > 0 && content.ActualHeight > 0)
                {
                    // Otherwise create a new viewbox to scale the tool tip, calculate the 
                    // new scaled size and update the content
                    var view = new Viewbox()
                    {
                        Width = content.ActualWidth * currentZoomLevel,
                        Height = content.ActualHeight * currentZoomLevel
                    };

                    // The tooltip is closed and its content cleared so the element is detached
                    // before it becomes the Viewbox's child, since a WPF element can have only one
                    // logical parent. It is then reopened to show the scaled version.
                    ToolTip.IsOpen = false;
                    ToolTip.Content = null;
                    view.Child = content;
                    ToolTip.Content = view;
                    ToolTip.IsOpen = true;
                }
            }
        }

        private void AttachDataContext()
        {
            dataContextBinding = new Binding();
            dataContextBinding.Path = new PropertyPath("ToolTipDataContext");
            dataContextBinding.Source = this;
            // Each call replaces the DataContext binding on the current tooltip.
            ToolTip.SetBinding(FrameworkElement.DataContextProperty, dataContextBinding);
        }

        [Description("The ToolTip used by the behavior.")]
        [Category("Common Properties")]
        public ToolTip ToolTip
        {
            get { return (ToolTip)GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        protected static void OnToolTipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (StaticToolTipBehavior)d;
            // Runs for each new ToolTip value, so every assigned tooltip gets its DataContext
            // bound to this behavior.
            behavior.AttachDataContext();
        }

        [Category("Common Properties")]
        [Description("Override the ToolTip DataContext with the Data Context from the control which the behavior is applied to.")]
        public object ToolTipDataContext
        {
            get { return GetValue(ToolTipDataContextProperty); }
            set { SetValue(ToolTipDataContextProperty, value); }
        }
        
        // those are needed because behaviors do not have an ancestor source to look up the VisualTree
        [Import]
        public IGlobalPreferences GlobalPreferences { get; set; }
    }
}
