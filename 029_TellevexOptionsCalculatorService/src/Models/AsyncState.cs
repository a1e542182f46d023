using System;
using System.Net;

namespace Tellevex.OptionsCalculator.Services.Models
{
    /// <summary>
    /// Implementation of AsyncState that internally maintains state of subsequent call.
    /// </summary>
    public class AsyncState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncState"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="request">The request.</param>
        public AsyncState(Action<string> action, HttpWebRequest request)
        {
            // Action and WebRequest are set only here. ServiceParameters is set afterwards, before
            // the request stream is asked for, because the write stage reads it.
            this.Action = action;
            this.WebRequest = request;
        }

        /// <summary>
        /// Gets or sets the service parameters.
        /// </summary>
        /// <value>
        /// The service parameters.
        /// </value>
        public string ServiceParameters { get; set; }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public Action<string> Action { get; private set; }

        /// <summary>
        /// Gets the web request.
        /// </summary>
        /// <value>
        /// The web request.
        /// </value>
        public HttpWebRequest WebRequest { get; private set; }
    }
}
