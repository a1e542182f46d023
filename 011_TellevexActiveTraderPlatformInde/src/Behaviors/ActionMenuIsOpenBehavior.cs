/*
 * Mirrors a RadContextMenu's open state into the bindable IsMenuOpen property: the Opened handler
 * sets it to true and the Closed handler sets it to false. Both handlers are added in OnAttached
 * and removed in OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ActionMenuIsOpenBehavior : Behavior<RadContextMenu>
    {
        #region Constructors

        public ActionMenuIsOpenBehavior()
        { }

        #endregion Constructors

        #region Methods
        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.Opened += MenuBase_Opened;
                AssociatedObject.Closed += MenuBase_Closed;
            }
        }

        /// <summary>
        /// Reads AssociatedObject after the base detach and unsubscribes only if it is still set.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            var menuBase = AssociatedObject;

            if (menuBase != null)
            {
                menuBase.Opened -= MenuBase_Opened;
                menuBase.Closed -= MenuBase_Closed;
            }
        }

        protected void Content_Resized(object sender, System.EventArgs e)
        {
            AssociatedObject.IsOpen = false;
        }

        protected void MenuBase_Opened(object sender, RoutedEventArgs e)
        {
            IsMenuOpen = true;
        }

        protected void MenuBase_Closed(object sender, RoutedEventArgs e)
        {
            IsMenuOpen = false;
        }

        #endregion Methods

        #region Dependecy Properties

        /// <summary>
        /// Defaults to false and is written only by the two handlers. Setting it from a binding
        /// does not open or close the menu, and it reads false until the first Opened event after
        /// attaching.
        /// </summary>
        public static readonly DependencyProperty IsMenuOpenProperty = DependencyProperty.Register("IsMenuOpen", typeof(bool), typeof(ActionMenuIsOpenBehavior), new PropertyMetadata(false));

        [System.ComponentModel.Category("ActionMenuIsOpenBehavior Properties"), System.ComponentModel.Description("IsMenuOpen Property")]
        public bool IsMenuOpen
        {
            get { return (bool)GetValue(IsMenuOpenProperty); }
            set { SetValue(IsMenuOpenProperty, value); }
        }

        #endregion Dependecy Properties
    }
}
