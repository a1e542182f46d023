/*
 * A button that shows one of three flag looks by moving between the visual states of the
 * FlagStates group, following its DisplayFlagIcon property. The state is applied both when the
 * property changes and when the template is applied, because the states come from the template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [TemplateVisualState(Name = FlagDefaultState, GroupName = VisualStateGroup)]
    [TemplateVisualState(Name = FlagHighlightedState, GroupName = VisualStateGroup)]
    [TemplateVisualState(Name = FlagCriticalState, GroupName = VisualStateGroup)]
    public class ATFlagIconButton : Button
    {
        private const string FlagDefaultState = "DefaultState";
        private const string FlagHighlightedState = "HighlightedState";
        private const string FlagCriticalState = "CriticalState";
        private const string VisualStateGroup = "FlagStates";

        #region Constructors

        public ATFlagIconButton()
        {
            // The default style is looked up by this type, so its template must define the three
            // states named above.
            DefaultStyleKey = typeof (ATFlagIconButton);
        }

        #endregion //Constructors

        #region Dependency Properties

        public static readonly DependencyProperty DisplayFlagIconProperty =
            DependencyProperty.Register("DisplayFlagIcon", typeof (FlagIconState),
                                        typeof (ATFlagIconButton), new PropertyMetadata(FlagIconState.Default, OnFlagIconStateChanged));

        #endregion //Dependency Properties

        #region Properties

        public FlagIconState DisplayFlagIcon
        {
            get { return (FlagIconState)GetValue(DisplayFlagIconProperty); }
            set { SetValue(DisplayFlagIconProperty, value); }
        }

        #endregion //Properties

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applies the current state to the new template, which covers property values that
            // were set before the template existed.
            SetState();
        }

        #region Dependency Property Callback

        private static void OnFlagIconStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var atFlagIconButton = (ATFlagIconButton) sender;
            atFlagIconButton.SetState();
        }

        #endregion //Dependency Property Callback

        #region Private Methods

        private void SetState()
        {
            // Each FlagIconState value maps to one state name and moves there with transitions;
            // any other value leaves the current visual state unchanged.
            switch (DisplayFlagIcon)
            {
                case FlagIconState.Default:
                    VisualStateManager.GoToState(this, FlagDefaultState, true);
                    break;
                case FlagIconState.Highlighted:
                    VisualStateManager.GoToState(this, FlagHighlightedState, true);
                    break;
                case FlagIconState.Critical:
                    VisualStateManager.GoToState(this, FlagCriticalState, true);
                    break;
                default:
                    break;
            }
        }

        #endregion //Private Methods
    }
}
