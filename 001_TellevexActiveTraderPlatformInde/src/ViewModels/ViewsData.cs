namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System.Windows.Controls;

    /// <summary>
    /// The model to store the contract name of and the content of UserControl of the view.
    /// </summary>
    public class ViewsData
    {
        /// <summary>
        /// Gets or sets the view name.
        /// </summary>
        /// <value>The name of the view.</value>
        public string ViewName
        {
            // Holds the contract name next to Content; nothing in this type ties the two together
            // or checks that Content belongs to that contract.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the contract.
        /// </summary>
        /// <value>The contract.</value>
        public string Contract
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The user control of the view.</value>
        public UserControl Content
        {
            get;
            set;
        }
    }
}
