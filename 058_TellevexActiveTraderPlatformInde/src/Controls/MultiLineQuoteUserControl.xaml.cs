/*
 * Turns two ChangeState values into things bindings can use. LastChangeStatus picks one of three
 * brushes (GainColor, LossColor, NoChangeColor) and copies it into LastChangeColor. LastTickState
 * is exposed as three boolean properties announced through INotifyPropertyChanged. RefreshState
 * runs whenever either state changes, whenever any of the three source brushes changes, and when
 * the template is applied, so LastChangeColor stays in step with the current status and brushes.
 * NumberOfColumns, ResizeBasedOnColumnChange and ItemsSourceInitialized only store values and have
 * no callbacks here.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Telerik.Windows.Controls;
using ChangeState = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.ChangeState;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    public partial class MultiLineQuoteUserControl : UserControl, INotifyPropertyChanged {



        #region DependencyProperties

        /// <summary>
        /// No change callback is registered, so setting this stores the value and triggers nothing
        /// in this class. The default is 0.
        /// </summary>
        public static DependencyProperty NumberOfColumnsProperty =
                                     DependencyProperty.Register("NumberOfColumns",
                                                                  typeof(int),
                                                                  typeof(MultiLineQuoteUserControl),
                                                                  new PropertyMetadata(0));

        public static DependencyProperty ResizeBasedOnColumnChangeProperty =
                                     DependencyProperty.Register("ResizeBasedOnColumnChange",
                                                                  typeof(bool),
                                                                  typeof(MultiLineQuoteUserControl),
                                                                  new PropertyMetadata(false));


        public static DependencyProperty ItemsSourceInitializedProperty =
                                     DependencyProperty.Register("ItemsSourceInitialized",
                                                                  typeof(bool),
                                                                  typeof(MultiLineQuoteUserControl),
                                                                  new PropertyMetadata(false));


        #region LastChangeStatusProperty
        /// <summary>
        /// The default is NoChange. The callback does not fire for a default value, so the brush
        /// for the initial status is copied when the template is applied.
        /// </summary>
        public static readonly DependencyProperty LastChangeStatusProperty =
                                        DependencyProperty.Register("LastChangeStatus",
                                        typeof(ChangeState),
                                        typeof(MultiLineQuoteUserControl),
                                        new PropertyMetadata(ChangeState.NoChange, OnLastChangeStatusChanged));

        /// <summary>
        /// Indicate if the last price value indicates a loss, gain, or a neutral change.
        /// </summary>
        [Category("MultiLine Quote Control Properties")]
        [Description("Indicate if the last price value indicates a loss, gain, or a neutral change.")]
        public ChangeState LastChangeStatus {
            get { return (ChangeState)GetValue(LastChangeStatusProperty); }
            set { SetValue(LastChangeStatusProperty, value); }
        }
        #endregion

        #region LastTickStateProperty
        /// <summary>
        /// A change here also runs RefreshState. That raises the three tick booleans and also
        /// recomputes LastChangeColor from LastChangeStatus, which this property does not affect.
        /// </summary>
        public static readonly DependencyProperty LastTickStateProperty =
                                        DependencyProperty.Register("LastTickState",
                                        typeof(ChangeState),
                                        typeof(MultiLineQuoteUserControl),
                                        new PropertyMetadata(ChangeState.NoChange, OnLastTickChanged));

        /// <summary>
        /// Indicate if the last price value indicates a loss, gain, or a neutral change.
        /// </summary>
        [Category("MultiLine Quote Control Properties")]
        [Description("Indicate if the last price value indicates a loss, gain, or a neutral change.")]
        public ChangeState LastTickState {
            get { return (ChangeState)GetValue(LastTickStateProperty); }
            set { SetValue(LastTickStateProperty, value); }
        }
        #endregion

        #region ChangeProperties
        protected static void OnLastChangeStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MultiLineQuoteUserControl)d).RefreshState();
        }
        protected static void OnLastTickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MultiLineQuoteUserControl)d).RefreshState();
        }
        #endregion


        #region Brushes
        [Category("Brushes")]
        public Brush GainColor {
            get { return (Brush)GetValue(GainColorProperty); }
            set { SetValue(GainColorProperty, value); }
        }

        /// <summary>
        /// The default is null. If the status is Gain before GainColor is set, LastChangeColor
        /// becomes null. Once GainColor is set, its callback reruns RefreshState and copies the new
        /// brush across.
        /// </summary>
        public static readonly DependencyProperty GainColorProperty =
        DependencyProperty.Register("GainColor", typeof(Brush), typeof(MultiLineQuoteUserControl), new PropertyMetadata(null, OnGainColorChanged));

        protected static void OnGainColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MultiLineQuoteUserControl)d).RefreshState();
        }




        [Category("Brushes")]
        public Brush LossColor {
            get { return (Brush)GetValue(LossColorProperty); }
            set { SetValue(LossColorProperty, value); }
        }

        public static readonly DependencyProperty LossColorProperty =
        DependencyProperty.Register("LossColor", typeof(Brush), typeof(MultiLineQuoteUserControl), new PropertyMetadata(null, OnLossColorChanged));

        protected static void OnLossColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MultiLineQuoteUserControl)d).RefreshState();
        }

        [Category("Brushes")]
        public Brush NoChangeColor {
            get { return (Brush)GetValue(NoChangeColorProperty); }
            set { SetValue(NoChangeColorProperty, value); }
        }

        public static readonly DependencyProperty NoChangeColorProperty =
        DependencyProperty.Register("NoChangeColor", typeof(Brush), typeof(MultiLineQuoteUserControl), new PropertyMetadata(null, OnNoChangeColorChanged));

        protected static void OnNoChangeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MultiLineQuoteUserControl)d).RefreshState();
        }

        [Category("Brushes")]
        public Brush LastChangeColor {
            get { return (Brush)GetValue(LastChangeColorProperty); }
            set { SetValue(LastChangeColorProperty, value); }
        }


        /// <summary>
        /// RefreshState writes this output brush. It has no default and no callback. A value set
        /// directly lasts only until the next state or brush change recomputes it.
        /// </summary>
        public static readonly DependencyProperty LastChangeColorProperty =
        DependencyProperty.Register("LastChangeColor", typeof(Brush), typeof(MultiLineQuoteUserControl));




        #endregion Brushes


        #endregion


        public int NumberOfColumns {
            get { return (int)GetValue(NumberOfColumnsProperty); }
            set {
                SetValue(NumberOfColumnsProperty, value);
            }
        }


        public bool ItemsSourceInitialized {
            get { return (bool)GetValue(ItemsSourceInitializedProperty); }
            set { SetValue(ItemsSourceInitializedProperty, value); }
        }

        public bool ResizeBasedOnColumnChange {
            get { return (bool)GetValue(ResizeBasedOnColumnChangeProperty); }
            set { SetValue(ResizeBasedOnColumnChangeProperty, value); }
        }

        /// <summary>
        /// These three properties are computed from LastTickState rather than stored. Bindings
        /// learn that they changed only through the PropertyChanged events raised in RefreshState.
        /// </summary>
        public bool IsTickGain {
            get { return LastTickState == ChangeState.Gain; }
        }

        public bool IsTickLoss {
            get { return LastTickState == ChangeState.Loss; }
        }

        public bool IsTickUnchanged {
            get { return LastTickState == ChangeState.NoChange; }
        }

        /// <summary>
        /// This event is raised only for IsTickGain, IsTickLoss and IsTickUnchanged. The other
        /// properties notify through the dependency property system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public MultiLineQuoteUserControl() {

            // InitializeComponent loads the control's XAML content. The generated partial class
            // supplies it.
            InitializeComponent();
        }

        #region Event Handlers

        #region OnApplyTemplate
        /// <summary>
        /// Runs RefreshState once the template is applied, which covers the default status and
        /// brushes that never fired a callback.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            Initialize();
        }

        private void Initialize() {
            RefreshState();
        }
        #endregion

        #region RefreshLookFromState
        protected void RefreshState() {
            // Without subscribers the notifications are skipped. With subscribers, all three
            // booleans are announced on every refresh, including refreshes caused only by a brush
            // change, because one value can become true while another becomes false.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs("IsTickGain"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsTickLoss"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsTickUnchanged"));
            }
            // The brush is chosen by LastChangeStatus, not by LastTickState. For example,
            // LastChangeStatus = Loss with LossColor set to a red brush gives LastChangeColor =
            // that red brush. A value outside the three cases leaves LastChangeColor unchanged.
            switch (LastChangeStatus) {
                case ChangeState.NoChange:

                    LastChangeColor = NoChangeColor;
                    break;
                case ChangeState.Gain:

                    LastChangeColor = GainColor;
                    break;
                case ChangeState.Loss:

                    LastChangeColor = LossColor;
                    break;
            }

        }
        #endregion


        #endregion
    }
}
