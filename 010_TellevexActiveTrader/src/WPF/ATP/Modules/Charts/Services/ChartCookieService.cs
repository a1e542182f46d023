/*
 * Serves cookies from the session model under the "Authentication" cookie-service contract. Only
 * the URI lookup returns real cookies; login state comes from session validity, and name or
 * dictionary lookups return empty results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Services.Cookie;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Charts.Services
{
    [ExportService(typeof(ICookieService), Name = "Authentication")]
    public class ChartCookieService : ICookieService
    {
        private SessionModel _sessionModel;

        [ImportingConstructor]
        public ChartCookieService(SessionModel model)
        {
            _sessionModel = model;
        }

        public string GetCookie(string cookie)
        {
            return String.Empty;
        }

        public ICollection<Cookie> GetCookies(Uri uri)
        {
            // OfType keeps only Cookie items, copied into a new list.
            return new List<Cookie>(_sessionModel.CookieCache.GetCookies(uri).OfType<Cookie>());
        }

        public IDictionary<string, string> GetCookies()
        {
            return new Dictionary<string, string>();
        }

        public bool IsLoggedIn()
        {
            return _sessionModel.IsCurrentSessionValid;
        }
    }
}
