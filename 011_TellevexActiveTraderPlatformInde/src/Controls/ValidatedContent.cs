/*
 * Content control that switches its template between a ValidData and an InvalidData visual state,
 * driven by the IsValidData dependency property. Both the property-changed callback and
 * OnApplyTemplate call RefreshValidityState. That keeps the shown state in line with the property
 * whether the value is set before or after the template is applied. InvalidText is only stored: it
 * has no callback, so changing it never moves the visual state.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Declares the two states of the DataState group that a template for this control is expected
    /// to define; GoToState has nothing to switch to if the template lacks them.
    /// </summary>
    [TemplateVisualState(Name = VALID_DATA_NAME, GroupName = "DataState")]
    [TemplateVisualState(Name = INVALID_DATA_NAME, GroupName = "DataState")]
    public class ValidatedContent : ContentControl
    {
        #region Fields 
        private const string VALID_DATA_NAME = "ValidData";
        private const string INVALID_DATA_NAME = "InvalidData";
        /// <summary>
        /// Defaults to false, so a control whose property is never set shows InvalidData once its
        /// template is applied.
        /// </summary>
        [Description("Set the validity of the data.")]
        [Category("Common Properties")]
        public static readonly DependencyProperty IsValidDataProperty =
            DependencyProperty.Register("IsValidData", typeof(bool), typeof(ValidatedContent),
            new PropertyMetadata(false, new PropertyChangedCallback(OnIsValidDataChanged)));
        public static readonly DependencyProperty InvalidTextProperty =
            DependencyProperty.Register("InvalidText", typeof(string), typeof(ValidatedContent), new PropertyMetadata(null));
        #endregion 
        #region Dependency Properties
        public bool IsValidData
        {
            get { return (bool)GetValue(IsValidDataProperty); }
            set { SetValue(IsValidDataProperty, value); }
        }
        #endregion
        #region Static Methods  
        /// <summary>
        /// Points the default style key at this type, so the default style keyed by
        /// ValidatedContent is looked up instead of the one for ContentControl.
        /// </summary>
        static ValidatedContent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidatedContent),
                                                     new FrameworkPropertyMetadata(typeof(ValidatedContent)));
        }
        #endregion
        #region Constuctors
        public ValidatedContent()
        {
        }
        #endregion
        #region Methods 
        /// <summary>
        /// States named in the template can only be reached once the template is applied. A change
        /// made earlier had nothing to act on, so the current validity is pushed again here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RefreshValidityState();
        }
        protected static void OnIsValidDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValidatedContent)d).RefreshValidityState();
        }
        #endregion
        #region Properties
        [Description("Text shown when the control is in an invalid state.")]
        [Category("Common Properties")]
        public string InvalidText
        {
            get { return (string)GetValue(InvalidTextProperty); }
            set { SetValue(InvalidTextProperty, value); }
        }
        #endregion
        #region Private Methods 
        /// <summary>
        /// The true argument asks for animated transitions; the state chosen depends only on the
        /// current IsValidData value, so repeated calls are harmless.
        /// </summary>
        private void RefreshValidityState()
        {
            if (IsValidData)
            {
                VisualStateManager.GoToState(this, VALID_DATA_NAME, true);
            }
            else
            {
                VisualStateManager.GoToState(this, INVALID_DATA_NAME, true);
            }
        }
        #endregion
    }
}
