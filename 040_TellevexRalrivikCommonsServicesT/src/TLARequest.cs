using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Services.TLA {

    public class TLARequest {

        /// <summary>
        /// Defaults apply only when the caller leaves these unset: 250 lots at most, keyed by
        /// CUSIP.
        /// </summary>
        public TLARequest() {
            MaxCount = 250;
            SecurityType = TLASecurityType.CUSIP;
        }

        /// <summary>
        /// Full url to the TLA endpoint to call.
        /// </summary>
        public string EndPoint { get; set; }

        /// <summary>
        /// Product Id of the TLA enndpoint.  This is only to be used if there is not
        /// a specific implementation of a TLA Service that is able to handle the
        /// given product Id.
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Type of the security Id that is being provided.  In most cases this can be left alone
        /// as the endpoints use a default value.
        /// </summary>
        public TLASecurityType SecurityType { get; set; }

        /// <summary>
        /// Can be one of: Cusip, FTS, SASFN, FISFN
        /// </summary>
        public string SecurityId { get; set; }

        /// <summary>
        /// The date range and account list carry no defaults; Accounts stays null unless the caller
        /// assigns it.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public IList<string> Accounts { get; set; }

        /// <summary>
        /// Upper bound on lots returned; the default of 250 is set in the constructor.
        /// </summary>
        public int MaxCount { get; set; }

    }
}
