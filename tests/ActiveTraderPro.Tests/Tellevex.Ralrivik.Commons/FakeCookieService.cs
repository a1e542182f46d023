using System;
using System.Collections.Generic;
using System.Net;
using Tellevex.Ralrivik.Commons.Services.Cookie;

namespace ActiveTraderPro.Tests.Ralrivik
{
    /// <summary>
    /// A cookie service holding one session cookie, for the services that send the user's cookies.
    /// </summary>
    internal class FakeCookieService : ICookieService
    {
        public bool LoggedIn = true;

        public bool IsLoggedIn() { return LoggedIn; }

        public string GetCookie(string cookie) { return cookie == "SESSION" ? "abc123" : null; }

        public IDictionary<string, string> GetCookies() { return new Dictionary<string, string> { { "SESSION", "abc123" } }; }

        public ICollection<Cookie> GetCookies(Uri uri) { return new List<Cookie> { new Cookie("SESSION", "abc123") }; }
    }
}
