using System;
using System.IO;
using System.Net;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Sends one request body by HTTP POST and hands the answer back through
    /// <see cref="PostCompleted"/>. The caller says how the request is written
    /// (<see cref="Serialize"/>) and how the answer is read (<see cref="Deserialize"/>).
    /// </summary>
    /// <typeparam name="TRequest">type of the request body</typeparam>
    /// <typeparam name="TResponse">type of the answer</typeparam>
    public class HttpPostClient<TRequest, TResponse>
    {
        public HttpPostClient()
        {
            ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Raised once per <see cref="Post"/>, on a background thread. A request that failed
        /// (no answer, an HTTP error status, or an answer that could not be read) is completed
        /// with the default value (null for reference types).
        /// </summary>
        public event EventHandler<EventArgs<TResponse>> PostCompleted;

        /// <summary>
        /// Gets or sets how the request is written to the request stream.
        /// </summary>
        public Action<TRequest, Stream> Serialize { get; set; }

        /// <summary>
        /// Gets or sets how the answer is read from the response stream.
        /// </summary>
        public Func<Stream, TResponse> Deserialize { get; set; }

        /// <summary>
        /// Gets or sets the content type of the request body.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Starts posting the request to the address and returns at once.
        /// </summary>
        /// <param name="uri">address to post to</param>
        /// <param name="request">request body</param>
        public void Post(Uri uri, TRequest request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Method = "POST";
            webRequest.ContentType = ContentType;
            webRequest.BeginGetRequestStream(requestResult =>
            {
                try
                {
                    using (Stream requestStream = webRequest.EndGetRequestStream(requestResult))
                    {
                        if (Serialize != null)
                        {
                            Serialize(request, requestStream);
                        }
                    }

                    webRequest.BeginGetResponse(OnResponse, webRequest);
                }
                catch (Exception)
                {
                    OnPostCompleted(default(TResponse));
                }
            }, null);
        }

        private void OnResponse(IAsyncResult responseResult)
        {
            TResponse response = default(TResponse);
            try
            {
                var webRequest = (HttpWebRequest)responseResult.AsyncState;
                using (WebResponse webResponse = webRequest.EndGetResponse(responseResult))
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    if (Deserialize != null)
                    {
                        response = Deserialize(responseStream);
                    }
                }
            }
            catch (Exception)
            {
                response = default(TResponse);
            }

            OnPostCompleted(response);
        }

        private void OnPostCompleted(TResponse response)
        {
            var handler = PostCompleted;
            if (handler != null)
            {
                handler(this, new EventArgs<TResponse>(response));
            }
        }
    }
}
