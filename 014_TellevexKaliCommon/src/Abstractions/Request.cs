using System;
using Tellevex.Kali.Common.Util;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// One call to a service: the parameters going in and the callback the service completes.
    /// Invoke hands the request to a service; the service answers, now or later and on any thread,
    /// through InvokeComplete, and the callback runs on the UI thread (see InvokeComplete). A
    /// streaming service may complete the same request many times.
    /// </summary>
    public class Request<Params, Result>
    {
        private readonly Action<Response<Params, Result>> _callback;

        public Request()
        {
        }

        public Request(Params requestParams)
            : this(requestParams, null)
        {
        }

        public Request(Params requestParams, Action<Response<Params, Result>> callback)
        {
            RequestParams = requestParams;
            _callback = callback;
        }

        public Params RequestParams { get; set; }

        public void Invoke(IService<Params, Result> service)
        {
            service.Execute(this);
        }

        /// <summary>
        /// A request made without a callback is completed without anyone being told. The callback
        /// runs at once on the UI thread (or where no WPF application runs); from any other
        /// thread it is posted to the UI thread, behind what the service posted before.
        /// </summary>
        public void InvokeComplete(Result result)
        {
            if (_callback != null)
            {
                Response<Params, Result> response = new Response<Params, Result>(RequestParams, result);
                if (UISync.IsUIThread)
                {
                    _callback(response);
                }
                else
                {
                    UISync.Post(() => _callback(response));
                }
            }
        }
    }
}
