using System;
using System.Net;

namespace Tellevex.Ralrivik.Commons.Services.Cookie
{
    /// <summary>
    /// Extensions for cookie services.
    /// </summary>
    public static class CookieServiceExtensions
    {
        /// <summary>
        /// Gets a cookie container for the provided URI.
        /// </summary>
        /// <param name="cookieService">cookie service</param>
        /// <param name="uri">URI</param>
        /// <returns>populated cookie container</returns>
        public static CookieContainer GetCookieContainer(this ICookieService cookieService, Uri uri)
        {
            // A null service yields a null container, not an empty one, so callers must check for
            // null.
            if (cookieService == null)
            {
                return null;
            }

            var container = new CookieContainer();
            foreach (var cookie in cookieService.GetCookies(uri))
            {
                // Each cookie is added against the request URI, so its domain must match that URI
                // or the container throws.
                container.Add(uri, cookie);
            }

            return container;
        }

        /// <summary>
        /// Populates a web client with cookie headers for a specified uri.
        /// </summary>
        /// <param name="cookieService">cookie service</param>
        /// <param name="webClient">web client to populate</param>
        /// <param name="uri">URI to populate</param>
        public static void SetCookies(this ICookieService cookieService, WebClient webClient, Uri uri)
        {
            if (cookieService == null || webClient == null)
            {
                return;
            }

            var container = cookieService.GetCookieContainer(uri);
            if (container != null)
            {
                // The header is set only for this URI and replaces any Cookie header already on
                // the client.
                webClient.Headers[HttpRequestHeader.Cookie] = container.GetCookieHeader(uri);
            }
        }
    }
}
