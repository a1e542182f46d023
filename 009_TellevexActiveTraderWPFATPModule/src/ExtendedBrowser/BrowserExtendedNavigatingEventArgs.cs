using System.ComponentModel;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ExtendedBrowser
{
    /// <summary>
    /// Setting Cancel to true stops the navigation this event describes.
    /// </summary>
    public class BrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        #region Fields

        /// <summary>
        /// URL navigating to.
        /// </summary>
        private string _url;

        /// <summary>
        /// Target frame name.
        /// </summary>
        private string _frame;

        /// <summary>
        /// Kept as passed; may be null if the caller supplies none.
        /// </summary>
        private UrlContext _navigationContext;

        /// <summary>
        /// Holds the browser automation object as an untyped reference, so this type needs no
        /// reference to the browser's COM interfaces.
        /// </summary>
        private object _pDisp;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the BrowserExtendedNavigatingEventArgs class.
        /// </summary>
        public BrowserExtendedNavigatingEventArgs(object automation, string url, string frame, UrlContext navigationContext)
        {
            _url = url;
            _frame = frame;
            _navigationContext = navigationContext;
            _pDisp = automation;
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// URL navigating to.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// Target frame name.
        /// </summary>
        public string Frame
        {
            get
            {
                return _frame;
            }
        }

        /// <summary>
        /// URL context associated with the current navigation
        /// </summary>
        public UrlContext NavigationContext
        {
            get
            {
                return _navigationContext;
            }
        }

        /// <summary>
        /// The only settable property; url, frame and context are fixed at construction.
        /// </summary>
        public object AutomationObject
        {
            get
            {
                return _pDisp;
            }
            set
            {
                _pDisp = value;
            }
        }
        #endregion

    }
}
