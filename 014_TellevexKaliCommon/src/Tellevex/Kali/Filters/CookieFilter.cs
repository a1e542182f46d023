using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Filters
{
    // Picks cookies out of response and must be bound as ResponsePostHandleFilter in the Request Binding for the service
    // C01 and C02 cookies need to be transferred from one service to another. 
    // It is only used on the windows client.
    [Export("Tellevex.Kali.Filters.CookieFilter", typeof(IFilter<RequestResponseContext>))]
    public class CookieFilter : IFilter<RequestResponseContext>, IInitialize
    {

        /// <summary>
        /// The container is static, so cookies collected from one service's response are offered to
        /// every later request made through any CookieFilter instance. That is why every access
        /// takes the lock.
        /// </summary>
        private static CookieContainer _cookieCache = new CookieContainer();
        private List<string> _interestList;
        private string _domain;
        private bool _copyAll = false;

        #region IInitialize Members

        // Expects properties dct to have a value for "interestList"
        // The cookies whose name appears in the interestList will be extracted from service response
        // Currently, the request cookies are always preserved
        public bool Initialize(ConfigurationDictionary properties)
        {
            string[] interestListArray;
            // "interestList" is comma separated. An entry of "*" copies every cookie name, but the
            // domain check still applies.
            properties.TryGetArray("interestList", out interestListArray, ',');
            
            _interestList = new List<string>(interestListArray);
            if(_interestList.Contains("*"))
            {
                _copyAll = true;
            }

            // "domain" must be set. Cookies are kept only when their Domain matches it exactly,
            // compared case-sensitively.
            _domain = properties.Index<String>("domain");
            return true;
        }

        #endregion

        #region IFilter<RequestResponseContext> Members

        // Intercept and extract request cookies and response cookies,
        // Cookies are pressed as long as they belong to the interest list and domain is the same as the one from config 
        // More than one header could exist, but .net 4.0 HttpWebRequest does not support adding the 
        // same header more than once. When cookies are told in the configuration section, they will not appear in the headers;
        // If processing is not from .config, performance better to convert to a collection.
        public bool Process(ref RequestResponseContext context)
        {
            HttpWebRequest webRequest = context.WebRequest as HttpWebRequest;

            if (webRequest != null)
            {
                //request pass the cookies to the service
                if (context.WebResponse == null)
                {
                    webRequest.CookieContainer = new CookieContainer();
                    lock (_cookieCache)
                    {
                        foreach (var cookie in _cookieCache.GetCookies(webRequest.RequestUri))
                        {
                            webRequest.CookieContainer.Add(cookie as Cookie);
                        }
                    }
                }
                else
                {
                    HttpWebResponse response = context.WebResponse as HttpWebResponse;
                    // The response's cookie list is replaced by what the request container now
                    // holds for this URI. These are the cookies that get filtered into the cache.
                    response.Cookies = webRequest.CookieContainer.GetCookies(webRequest.RequestUri);

                    lock (_cookieCache)
                    {
                        //extract to our interest cookies into the cookie cache.
                        foreach (Cookie cookie in response.Cookies)
                        {
                            if ((_copyAll || _interestList.Contains(cookie.Name)) && _domain.CompareTo(cookie.Domain) == 0)
                            {
                                _cookieCache.Add(cookie);
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
