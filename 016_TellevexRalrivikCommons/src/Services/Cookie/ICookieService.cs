using System;
using System.Collections.Generic;
using System.Net;

namespace Tellevex.Ralrivik.Commons.Services.Cookie
{
    /// <summary>
    /// Describes a service that provides access to cookies, and the user's login status on the application.
    /// </summary>
    public interface ICookieService
    {
        /// <summary>
        /// Determines whether the current user is logged in.
        /// </summary>
        /// <returns>true if logged in, otherwise false.</returns>
        bool IsLoggedIn();

        /// <summary>
        /// Gets a cookie.
        /// </summary>
        /// <param name="cookie">cookie name to get</param>
        /// <returns>the cookie text</returns>
        string GetCookie(string cookie);

        /// <summary>
        /// Gets the available cookies the current user has.
        /// </summary>
        /// <returns>all cookies</returns>
        IDictionary<string, string> GetCookies();

        /// <summary>
        /// Gets the cookies applicable to the provided URI.
        /// </summary>
        /// <param name="uri">URI to get cookies for</param>
        /// <returns>cookie collection</returns>
        ICollection<System.Net.Cookie> GetCookies(Uri uri);
    }
}
