/*
 * Displays a FAR or NEAR label and keeps the drag state for code that moves the control around. A
 * TranslateTransform is installed as the control's RenderTransform, and the control is positioned
 * through it. Setting ControlState stores the state and rewrites the label text. A left-button
 * release ends an active drag by clearing IsDragging and releasing mouse capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{

    public partial class FarNearUserControl : UserControl
    {
        
        public enum FarNearState
        {
            Far, 
            Near
        }
        
        bool isDragging = false;
        Point elementOffset;
        TranslateTransform farNearTranslate;
        private FarNearState controlState;
        CheckBox checkBoxCovered;

        public bool IsDragging
        {
            get { return isDragging; }
            set { isDragging = value; }
        }

        public Point ElementOffset
        {
            get { return elementOffset; }
            set { elementOffset = value; }
        }

        public TranslateTransform FarNearTranslate
        {
            get { return farNearTranslate; }
            set { farNearTranslate = value; }
        }

        public CheckBox CheckBoxCovered
        {
            get { return checkBoxCovered; }
            set { checkBoxCovered = value; }
        }

        public FarNearState ControlState
        {
            set
            {
                // The field is stored before the text changes, so the getter and the label agree
                // once the setter returns.
                this.controlState = value;

                // Any value other than Far, Near included, shows NEAR.
                if (value == FarNearState.Far)
                    this.FarNearTextBlock.Text = "FAR";
                else
                    this.FarNearTextBlock.Text = "NEAR";
            }

            get { return this.controlState; }
        }

        public FarNearUserControl()
        {
            InitializeComponent();

            // Callers move the control by changing X and Y on this instance, which
            // FarNearTranslate returns. A render transform shifts only the drawing, not the
            // control's layout slot.
            farNearTranslate = new TranslateTransform();
            this.RenderTransform = farNearTranslate;
        }

        #region events
        private void userControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released only while a drag is active, so a button release with no drag
            // leaves mouse capture alone.
            if (isDragging)
            {
                isDragging = false;
                this.ReleaseMouseCapture();
            }
        }

        #endregion //events
    }
}
