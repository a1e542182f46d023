/*
 * Shows a Text value and reflects a three-way ChangeState (gain, loss or no change) by moving its
 * template between three visual states in one state group. RefreshState pushes the state to the
 * VisualStateManager and is called from two places. One is after the template is applied, because
 * the template's named states exist only from then on. The other is whenever LastChangeStatus
 * changes, through its property-changed callback.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    [TemplateVisualState(Name="NoChange", GroupName="LastChangeStateGroup")]
    [TemplateVisualState(Name="Loss", GroupName="LastChangeStateGroup")]
    [TemplateVisualState(Name="Gain", GroupName="LastChangeStateGroup")]

    public class LastChangeControl : Control {
   
        #region Constants
        /// <summary>
        /// These strings must match the TemplateVisualState names declared on the class and the
        /// state names in the template, or GoToState finds no state to enter.
        /// </summary>
        const string _STATE_GAIN_NAME = "Gain";
        const string _STATE_LOSS_NAME = "Loss";
        const string _STATE_NOCHANGE_NAME = "NoChange";

        const string _LastChangeStateGroup_NAME = "LastChangeStateGroup";
        #endregion

        #region DependancyProperties

        public static readonly DependencyProperty TextProperty;
        #region LastChangeStatusProperty
        public static readonly DependencyProperty LastChangeStatusProperty;
	    #endregion
        #endregion

        #region constructor
        static LastChangeControl() {
            TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(LastChangeControl), new PropertyMetadata(String.Empty));
            #region LastChange
            // The default is NoChange. The callback fires only when the value actually changes, so
            // the initial NoChange state is applied from OnApplyTemplate, not from here.
            LastChangeStatusProperty = DependencyProperty.Register("LastChangeStatus", typeof(ChangeState), typeof(LastChangeControl), new PropertyMetadata(ChangeState.NoChange, OnLastChangeStatusChanged));
            #endregion

            // Pointing the default style key at this type makes WPF look up a theme style keyed by
            // LastChangeControl to supply the template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LastChangeControl), new FrameworkPropertyMetadata(typeof(LastChangeControl)));
        }
        #endregion

        #region Event Handlers

        #region OnApplyTemplate
        /// <summary>
        /// A state requested before the template exists has nowhere to go, so the current status is
        /// applied again once the template's parts are in place.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            Initialize();
        }
        
        private void Initialize() {
            RefreshState();      

        }
        #endregion

        #region RefreshVisualState
        protected void RefreshState() {

            // Each enum value maps to its state name with transitions on. A value outside the
            // three cases leaves the current visual state as it is.
            switch (LastChangeStatus) {
                case ChangeState.NoChange:
                    VisualStateManager.GoToState(this, _STATE_NOCHANGE_NAME, true);   
                    break;
                case ChangeState.Gain:
                    VisualStateManager.GoToState(this, _STATE_GAIN_NAME, true);
                    break;
                case ChangeState.Loss:
                    VisualStateManager.GoToState(this, _STATE_LOSS_NAME, true);          
                    break; 
            }
             
         }
        #endregion

       

        #endregion

        #region Properties
        
                [Category("LastChange Properties")]
                [Description("The text to display that reflects the last change .")]
                public String Text {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

                #region Last Change Status
                [Category("LastChange Properties")]
                [Description("Indicate if the value indicates the last price was a gain, loss, or no change.")]
                public ChangeState LastChangeStatus {
                    get { return (ChangeState)GetValue(LastChangeStatusProperty); }
                    set { SetValue(LastChangeStatusProperty, value); }
                }
                #endregion

        #region ChangeProperties
                /// <summary>
                /// The property is registered only on LastChangeControl, so d is always an instance
                /// of it and the cast holds.
                /// </summary>
                protected static void OnLastChangeStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                    ((LastChangeControl)d).RefreshState();
                }
                #endregion

       
        #endregion


    }
}
