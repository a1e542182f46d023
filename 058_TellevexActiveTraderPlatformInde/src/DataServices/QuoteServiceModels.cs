using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The base request class for quote requests. Provides common streaming properties.
    /// </summary>
    public class BaseQuoteRequest
    {
        /// <summary>
        /// New quote requests default to streaming at Normal conflation.
        /// </summary>
        public BaseQuoteRequest()
        {
            this.IsStreaming = true;
            this.Conflation = ConflationLevel.Normal;
        }
        
        /// <summary>
        /// Gets or sets the conflation level for the request.
        /// The default conflation level is normal.
        /// </summary>
        /// <value>
        /// The conflation level 
        /// </value>
        public ConflationLevel Conflation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this request struct is streaming.
        /// True for streaming type requests.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this request struct is streaming; otherwise, <c>false</c>.
        /// </value>
        public bool IsStreaming { get; set; }
    }

    /// <summary>
    /// Data structure for requesting quote data from the Quote Service.
    /// </summary>
    public class QuoteRequest : BaseQuoteRequest
    {
        public QuoteRequest()
        {
        }
        /// <summary>
        /// Gets or sets the symbol list.
        /// </summary>
        /// <value>
        /// The symbol list.
        /// </value>
        public List<string> SymbolList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an option chain request.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is option chain request; otherwise, <c>false</c>.
        /// </value>
        public bool IsOptionChainRequest { get; set; }
    }

    /// <summary>
    /// Response that will be passed to the callback for a quote request.
    /// </summary>
    public class QuoteResponse : ObservableObject
    {
        private bool _requestComplete;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuoteResponse"/> class.
        /// </summary>
        public QuoteResponse()
        {
            this.QuoteList = new List<QuoteItem>();
            this.RequestComplete = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [request complete].
        /// </summary>
        /// <value>
        /// <c>true</c> if [request complete]; otherwise, <c>false</c>.
        /// </value>
        public bool RequestComplete
        {
            get
            {
                return _requestComplete;
            }
            set
            {
                // The change event is raised only on an actual change, so setting the same value
                // again notifies nobody.
                if (_requestComplete != value)
                {
                    _requestComplete = value;
                    RaisePropertyChanged("RequestComplete");
                }
            }
        }

        /// <summary>
        /// Gets the quote list.
        /// </summary>
        /// <value>
        /// The quote list.
        /// </value>
        public List<QuoteItem> QuoteList { get; private set; }
    }

    /// <summary>
    /// The data structure for requesting an action. Allows to start, stop or renew streaming
    /// attributes for a quote request.
    /// </summary>
    public class ActionRequest : BaseQuoteRequest
    {
        public ActionRequest()
        {
        }

        /// <summary>
        /// Gets or sets the conflation interval.
        /// </summary>
        /// <value>
        /// The conflation interval.
        /// </value>
        public int ConflationInterval { get; set; }
        
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public StreamingActions Action { get; set; }
    }
}
