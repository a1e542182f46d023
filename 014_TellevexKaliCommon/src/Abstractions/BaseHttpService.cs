using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Tellevex.Kali.Common.Util;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// The HTTP pipeline every data service derives from. The service's endpoints are named in the
    /// "endpoints" setting of the configuration section that carries the service's class name
    /// ("LoginService.endpoints" = "LoginEndpoint"); each endpoint reads its own section (see
    /// HttpEndpoint). Update renders the endpoint's url and template from the call's values, runs
    /// the request filters, sends the call off the caller's thread, runs the response filters and
    /// then hands the response to the process callback, or to the error callback when the call or
    /// a filter fails.
    /// </summary>
    public abstract class BaseHttpService
    {
        /// <summary>
        /// Receives the request and what the filters made of the response.
        /// </summary>
        public delegate void AsyncResponseCallback<P, R>(HttpServiceContext<P, R> context);

        /// <summary>
        /// The request being answered and the HTTP context of its call.
        /// </summary>
        public class HttpServiceContext<P, R>
        {
            public HttpServiceContext(Request<P, R> request, RequestResponseContext context)
            {
                Request = request;
                Context = context;
            }

            public Request<P, R> Request { get; private set; }

            public RequestResponseContext Context { get; private set; }
        }

        private const string EndpointsKey = "endpoints";

        protected IConfiguration _configuration;

        protected ILog _logger;

        /// <summary>
        /// The endpoints named for this service, by name. Asking for an endpoint that was not
        /// named throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, HttpEndpoint> _endpoints;

        protected BaseHttpService(IConfiguration configuration, ILog logger)
        {
            _configuration = configuration;
            _logger = logger;
            _endpoints = new Dictionary<string, HttpEndpoint>();

            string[] names;
            configuration.GetDictionary(GetType().Name).TryGetArray(EndpointsKey, out names, ',');
            foreach (string entry in names)
            {
                string name = entry.Trim();
                if (name.Length > 0)
                {
                    _endpoints[name] = new HttpEndpoint(name, configuration.GetDictionary(name));
                }
            }
        }

        protected ILog Logger
        {
            get { return _logger; }
        }

        /// <summary>
        /// Wraps a callback so that it runs under the lock on this service, one callback at a
        /// time, whatever request it answers.
        /// </summary>
        protected virtual AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            return context =>
            {
                lock (this)
                {
                    action(context);
                }
            };
        }

        /// <summary>
        /// Sends one call to the endpoint for the request and returns at once; one of the two
        /// callbacks runs later on a pool thread (a null callback is skipped). The values fill the
        /// @KEY@ markers of the endpoint's url and template (null means none). urlSuffix is
        /// appended to the rendered url. When a chain filter answers the request before the call
        /// (a cache hit), the request is completed with its data and nothing is sent.
        /// </summary>
        protected void Update<P, R>(HttpEndpoint endpoint, Request<P, R> request, Dictionary<string, object> templateValues,
            AsyncResponseCallback<P, R> processCallback, AsyncResponseCallback<P, R> errorCallback, string urlSuffix = "")
        {
            List<IFilter<RequestFilterChainContext>> chainFilters =
                ClassFactory.CreateCollection<IFilter<RequestFilterChainContext>>(_configuration, endpoint.ChainFilters);
            if (chainFilters.Count > 0)
            {
                RequestFilterChainContext before = new RequestFilterChainContext { Params = request.RequestParams, BeforeService = true };
                foreach (IFilter<RequestFilterChainContext> filter in chainFilters)
                {
                    if (!filter.Process(ref before))
                    {
                        request.InvokeComplete((R)before.Data);
                        return;
                    }
                }

                // The callbacks complete a stand-in for the request, so the result passes through
                // the chain filters (a cache stores it) before it is handed on to the caller.
                Request<P, R> original = request;
                request = new Request<P, R>(original.RequestParams, response =>
                {
                    RequestFilterChainContext after = new RequestFilterChainContext { Params = original.RequestParams, Data = response.Result };
                    foreach (IFilter<RequestFilterChainContext> filter in chainFilters)
                    {
                        if (!filter.Process(ref after))
                        {
                            break;
                        }
                    }
                    original.InvokeComplete(response.Result);
                });
            }

            Dictionary<string, object> values = templateValues ?? new Dictionary<string, object>();
            Request<P, R> call = request;
            ThreadPool.QueueUserWorkItem(state => Send(endpoint, call, values, processCallback, errorCallback, urlSuffix ?? string.Empty));
        }

        private void Send<P, R>(HttpEndpoint endpoint, Request<P, R> request, Dictionary<string, object> values,
            AsyncResponseCallback<P, R> processCallback, AsyncResponseCallback<P, R> errorCallback, string urlSuffix)
        {
            RequestResponseContext context = new RequestResponseContext { Endpoint = endpoint };
            HttpServiceContext<P, R> serviceContext = new HttpServiceContext<P, R>(request, context);
            AsyncResponseCallback<P, R> callback = errorCallback;
            try
            {
                ITemplateEngine engine = ClassFactory.CreateInstance<ITemplateEngine>(endpoint.TemplateEngine);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(engine.ProcessTemplate(endpoint.Url ?? string.Empty, values) + urlSuffix);
                webRequest.Method = endpoint.Method.ToString();
                context.WebRequest = webRequest;

                if (RunFilters(endpoint.RequestFilters, ref context))
                {
                    if (endpoint.Method == HttpMethod.POST)
                    {
                        byte[] body = Encoding.UTF8.GetBytes(engine.ProcessTemplate(endpoint.Template ?? string.Empty, values));
                        webRequest.ContentType = endpoint.ContentType;
                        webRequest.ContentLength = body.Length;
                        using (Stream stream = webRequest.GetRequestStream())
                        {
                            stream.Write(body, 0, body.Length);
                        }
                    }

                    context.WebResponse = webRequest.GetResponse();
                    if (RunFilters(endpoint.ResponseFilters, ref context))
                    {
                        callback = processCallback;
                    }
                    else
                    {
                        Logger.Error(endpoint.Name + ": the response was refused by a response filter");
                    }
                }
                else
                {
                    Logger.Error(endpoint.Name + ": the request was stopped by a request filter");
                }
            }
            catch (Exception e)
            {
                // A server error still has a response, which the error callback may read.
                WebException webException = e as WebException;
                if (webException != null && webException.Response != null)
                {
                    context.WebResponse = webException.Response;
                }
                Logger.Error(endpoint.Name + ": call failed", e);
            }

            try
            {
                if (callback != null)
                {
                    callback(serviceContext);
                }
            }
            catch (Exception e)
            {
                Logger.Error(endpoint.Name + ": response callback failed", e);
            }
            finally
            {
                if (context.WebResponse != null)
                {
                    context.WebResponse.Close();
                }
            }
        }

        /// <summary>
        /// Runs the named filters in order; the first one that returns false stops the rest.
        /// </summary>
        private bool RunFilters(string[] filterNames, ref RequestResponseContext context)
        {
            foreach (IFilter<RequestResponseContext> filter in ClassFactory.CreateCollection<IFilter<RequestResponseContext>>(_configuration, filterNames))
            {
                if (!filter.Process(ref context))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
