/*
 * A Telerik grid row that exposes IsMouseOverChild, a bindable flag that is true while the pointer
 * is over the row's data cells area. Templates can use it to react to hovering over the cells
 * rather than over the whole row.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class CustomGridRow : GridViewRow
    {
        #region Constructors

        #endregion

        #region Properties

        public bool IsMouseOverChild
        {
            get { return (bool)GetValue(IsMouseOverChildProperty); }
            set { SetValue(IsMouseOverChildProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Defaults to false, and the mouse enter and leave handlers below switch it.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverChildProperty =
             DependencyProperty.Register("IsMouseOverChild", typeof(bool), typeof(CustomGridRow), new PropertyMetadata(false));

        #endregion
        #region Overrides

        public override void OnApplyTemplate()
        {
            // The row template must contain a DataCellsPresenter named PART_DataCellsPresenter;
            // its mouse handlers are hooked up before the base template logic runs.
            DataCellsPresenter dataCellsPresenterTemplatePart = GetTemplateChild("PART_DataCellsPresenter") 
                as DataCellsPresenter;
            dataCellsPresenterTemplatePart.MouseEnter += DataCellsPresenterTemplatePart_MouseEnter;
            dataCellsPresenterTemplatePart.MouseLeave += DataCellsPresenterTemplatePart_MouseLeave;

            base.OnApplyTemplate();
        }
        #endregion
        #region Handlers

        private void DataCellsPresenterTemplatePart_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsMouseOverChild = false;
        }

        private void DataCellsPresenterTemplatePart_MouseEnter(object sender, MouseEventArgs e)
        {
            this.IsMouseOverChild = true;
        }

        #endregion
    }
}
