/*
 * Implements IPreferenceService on top of an EDB web service reached over HTTP. Each public method
 * checks the PreferenceRequest, builds a URL from its EndPoint, Version and ApplicationName,
 * attaches cookies through the imported CookieService and starts an asynchronous WebClient call.
 * Results arrive only through the onCompleted and onError callbacks, and a null callback is simply
 * skipped. Read replies are turned into a name-to-PreferenceValue dictionary by
 * ParseXmlToDictionary, and modify or delete replies on the GET path are checked with
 * ValidateReponse. Every call creates its own WebClient, and its completion handler unsubscribes
 * itself after running once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Xml.Linq;

using Tellevex.Ralrivik.Commons.Services.Cookie;
using Tellevex.Ralrivik.Commons.Composition.Attributes;

namespace Tellevex.Ralrivik.Commons.Services.Preferences
{
    [ExportService(typeof(IPreferenceService), Name = "Default")]
    public class EdbPreferenceService : IPreferenceService
    {
        /// <summary>
        /// AllowDefault lets composition leave this null when no ICookieService is exported, and
        /// AllowRecomposition lets it be swapped later. Every request method calls SetCookies on it
        /// without a null check, so a cookie service must be present before any call.
        /// </summary>
        [Import(typeof(ICookieService), AllowRecomposition = true, AllowDefault = true)]
        public ICookieService CookieService { get; set; }

        /// <summary>
        /// Validates the PreferenceRequest object's properties.
        /// </summary>
        /// <param name="request"></param>
        private static void ValidateData(PreferenceRequest request)
        {
            // The checks run in the order EndPoint, ApplicationName, Version, so only the first
            // blank property is reported. A null request is not checked and fails on the first
            // property access.
            if (String.IsNullOrWhiteSpace(request.EndPoint))
            {
                throw new ArgumentException("Invalid EndPoint. You must pass a value for the EndPoint!");
            }

            if (String.IsNullOrWhiteSpace(request.ApplicationName))
            {
                throw new ArgumentException("Invalid ApplicationName. You must pass a value for the ApplicationName!");
            }

            if (String.IsNullOrWhiteSpace(request.Version))
            {
                throw new ArgumentException("Invalid Version. You must pass a value for the Version!");
            }
        }

        /// <summary>
        /// Walks Envelope, Body, GET_PERSON_PREFERENCESResponse and ROWS in turn. Blank content or
        /// any missing step returns an empty dictionary with no GET_PREF_HAD_ERROR entry at all.
        /// </summary>
        private static IDictionary<string, PreferenceValue> ParseXmlToDictionary(string content)
        {
            // Preferences are set to default if API returns 500 error but page can continue
            // to function in Unknown Status. Want to return a GET_PREF_HAD_ERROR as true so callers can safely
            // ignore updating the preferences store.
            var itHadError = false;
            var preferences = new Dictionary<string, PreferenceValue>();
            if (String.IsNullOrWhiteSpace(content))
            {
                return preferences;
            }

            try
            {
                // Malformed XML throws here before the flag is set, so the catch block stores
                // GET_PREF_HAD_ERROR with the value true and the result holds only that entry.
                var xDoc = XDocument.Parse(content);
                var soapenv = (XNamespace) "http://schemas.xmlsoap.org/soap/envelope/";
                var envelope = xDoc.Element(soapenv + "Envelope");

                if (envelope == null)
                {
                    return preferences;
                }

                var body = envelope.Element(soapenv + "Body");
                // Every element below Body, each ROW and its children included, must carry this
                // namespace or it is treated as missing.
                var ofx = (XNamespace) "http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08";
                if (body == null) return preferences;
                var preferencesResponse = body.Element(ofx + "GET_PERSON_PREFERENCESResponse");

                if (preferencesResponse == null) return preferences;
                var rows = preferencesResponse.Element(ofx + "ROWS");
                if (rows == null)
                {
                    return preferences;
                }

                // From this point the finally block writes GET_PREF_HAD_ERROR with the value
                // false, replacing any row that used that name. For example, a reply with two
                // distinct named ROW elements yields three entries.
                itHadError = true;

                foreach (var row in rows.Elements(ofx + "ROW"))
                {
                    var nameElement = row.Element(ofx + "PREFERENCE_NM_CD");
                    var versionElement = row.Element(ofx + "PREFERENCE_VERSION_NO");
                    var valueElement = row.Element(ofx + "PREFERENCE_VAL_TXT");
                    var preferenceName = nameElement == null ? null : nameElement.Value;
                    var preferenceVersion = versionElement == null ? null : versionElement.Value;
                    var preferenceValue = valueElement == null ? null : valueElement.Value;
                    // Rows without PREFERENCE_NM_CD are skipped, and for a repeated name the first
                    // row wins while later ones are ignored. A missing version or value element
                    // becomes a null in the PreferenceValue.
                    if (preferenceName != null && !preferences.ContainsKey(preferenceName))
                    {
                        // Add the preference detail information.
                        preferences.Add(preferenceName, new PreferenceValue(preferenceVersion, preferenceValue));
                    }
                }
            }
            catch(Exception)
            {
                // Only failures before ROWS was found get here, in practice a parse error. An
                // exception after that point is swallowed and leaves the false entry written by
                // the finally block.
                if (!itHadError)
                {
                    // Remove the key so we can add as default of TRUE - overriding if key exists
                    preferences.Remove("GET_PREF_HAD_ERROR");
                    preferences.Add("GET_PREF_HAD_ERROR", new PreferenceValue(null, "true"));
                }
            }
            finally
            {
                if (itHadError)
                {
                    // Remove the key so we can add as default of FALSE - overriding if key exists
                    preferences.Remove("GET_PREF_HAD_ERROR");
                    preferences.Add("GET_PREF_HAD_ERROR", new PreferenceValue(null, "false"));
                }
            }

            return preferences;
        }

        /// <summary>
        /// Returns false for blank content or content that fails to parse, and true for any
        /// well-formed XML. The Envelope and Body lookups do not change the result.
        /// </summary>
        private static bool ValidateReponse(String content)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(content))
                {
                    return false;
                }

                var xDoc = XDocument.Parse(content);
                var soapenv = (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/";
                var envelope = xDoc.Element(soapenv + "Envelope");

                if (envelope != null)
                {
                    var body = envelope.Element(soapenv + "Body");
                    var ofx = (XNamespace)"http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08";
                    if (body != null) body.Element(ofx + "MODIFY_PERSON_PREFERENCESResponse");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GetPreferences(PreferenceRequest request, Action<PreferencesResponse> onCompleted, Action<PreferenceError> onError)
        {
            ValidateData(request);
            // Sends the literal ALL as t1 where GetPreference sends the upper-cased name. Values
            // are escaped with Uri.EscapeDataString, so a Version of "1.0 beta" goes out as
            // 1.0%20beta.
            var url = String.Format("{0}/ftgw/fbc/ofoltx/pt/tradeEDB/EDB-GET_PERSON_PREFERENCES?t1={1}&v1={2}&PRODUCT={3}",
                                    request.EndPoint, Uri.EscapeDataString("ALL"), Uri.EscapeDataString(request.Version), Uri.EscapeDataString(request.ApplicationName));
            var wc = new WebClient();
            CookieService.SetCookies(wc, new Uri(url));

            // Invoke the EDB service to get the user preferences.
            DownloadStringCompletedEventHandler handler = null;
            // The handler variable is declared null first so the lambda can refer to itself and
            // unsubscribe after its single run.
            handler = ((s, e) =>
            {
                if (e.Error == null && !e.Cancelled)
                {
                    // When onCompleted is null the reply is never parsed. A parse failure does not
                    // reach onError; it comes back as the GET_PREF_HAD_ERROR entry instead.
                    if (onCompleted != null)
                    {
                        // Trim matters because whitespace before an XML declaration makes
                        // XDocument.Parse throw.
                        var preferences = ParseXmlToDictionary(e.Result.Trim());
                        onCompleted(new PreferencesResponse(preferences));
                    }
                }
                else if (e.Error != null || e.Cancelled)
                {
                    if (onError != null)
                    {
                        onError(new PreferenceError("Get preferences failed."));
                    }
                }
                wc.DownloadStringCompleted -= handler;
            });
            wc.DownloadStringCompleted += handler;
            // Returns at once and the callbacks run later. An invalid request has already thrown
            // synchronously from ValidateData before any request starts.
            wc.DownloadStringAsync(new Uri(url));
        }

        public void GetPreference(PreferenceRequest request, string name, Action<PreferenceValue> onCompleted, Action<PreferenceError> onError)
        { 
            ValidateData(request);
            // The name is upper-cased for the query, so a null name throws NullReferenceException
            // here before anything is sent.
            var url = String.Format("{0}/ftgw/fbc/ofoltx/pt/tradeEDB/EDB-GET_PERSON_PREFERENCES?t1={1}&v1={2}&PRODUCT={3}",
                                    request.EndPoint, Uri.EscapeDataString(name.ToUpper()), Uri.EscapeDataString(request.Version), Uri.EscapeDataString(request.ApplicationName));
            var wc = new WebClient();
            CookieService.SetCookies(wc, new Uri(url));

            // Invoke the EDB service to get the user preferences.
            DownloadStringCompletedEventHandler handler = null;
            handler = ((s, e) =>
            {
                if (e.Error == null && !e.Cancelled)
                {
                    if (onCompleted != null)
                    {
                        var preferences = ParseXmlToDictionary(e.Result.Trim());
                        PreferenceValue pref;
                        // The lookup tries the name as given, then upper-cased, because the
                        // dictionary compares case-sensitively.
                        onCompleted(preferences.TryGetValue(name, out pref) || preferences.TryGetValue(name.ToUpper(), out pref) ? pref : null);
                    }
                }
                else if (e.Error != null || e.Cancelled)
                {
                    if (onError != null)
                    {
                        onError(new PreferenceError(String.Format("Get preference name='{0}' failed.", name)));
                    }
                }
                wc.DownloadStringCompleted -= handler;
            });
            wc.DownloadStringCompleted += handler;
            wc.DownloadStringAsync(new Uri(url));
        }

        public void SetPreference(PreferenceRequest request, string name, string value, Action onCompleted, Action<PreferenceError> onError)
        {
            // Forwards to the full overload, using request.Version as the preference version.
            SetPreference(request, name, value, request.Version, onCompleted, onError);
        }

        public void SetPreference(PreferenceRequest request, string name, string value, string version, Action onCompleted, Action<PreferenceError> onError)
        {
            ValidateData(request);

            // The parameters are encoded with WebUtility.UrlEncode, which turns a space into +,
            // unlike the Uri.EscapeDataString used by the get methods.
            var urlWithoutParameters = String.Format("{0}/ftgw/fbc/ofoltx/pt/tradeEDB/EDB-MODIFY_PERSON_PREFERENCES",
                                                     request.EndPoint);
            // The version sent here is the version argument passed to this overload.
            var paramsList = String.Format("ACTION=MODIFY&t1={0}&d1={1}&v1={2}&PRODUCT={3}",
                                    WebUtility.UrlEncode(name), WebUtility.UrlEncode(value), WebUtility.UrlEncode(version), WebUtility.UrlEncode(request.ApplicationName));
            var wc = new WebClient();
            CookieService.SetCookies(wc, new Uri(urlWithoutParameters));

            // If the string payload (params) are more than 1000 chars,
            // we need to issue a POST to the Service.
            // Unknown validation reports still receiving increadibly long set preference values. Putting
            // value into payload.
            if (paramsList.Length > 1000)
            {
                // The fixed text ACTION=MODIFY&t1=, &d1=, &v1= and &PRODUCT= takes 34 characters.
                // The encoded name, value, version and application name therefore must together
                // exceed 966 characters to reach this POST branch, and each & inside a value
                // counts as three characters once encoded to %26.
                UploadStringCompletedEventHandler handler = null;
                handler = ((s, e) =>
                    {
                        // Unlike the GET branch, the POST reply is not passed to ValidateReponse,
                        // so any upload that completes without error or cancellation counts as
                        // success.
                        if (e.Error == null && !e.Cancelled)
                        {
                            if (onCompleted != null)
                            {
                                onCompleted();
                            }
                        }
                        else if (e.Error != null || e.Cancelled)
                        {
                            if (onError != null)
                            {
                                onError(new PreferenceError(String.Format("Set preference name = '{0}', value='{1}' failed.", name, value)));
                            }
                        }

                        wc.UploadStringCompleted -= handler;
                    });
                wc.UploadStringCompleted += handler;
                // The Content-Type marks the body as form data, matching the URL-encoded
                // paramsList sent as the payload.
                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                wc.UploadStringAsync(new Uri(urlWithoutParameters), "POST", paramsList);
                // Returning here keeps the GET at the end of the method from also being started on
                // the same WebClient.
                return;
            }
            else
            {
                // Invoke the EDB service to save the user preferences.
                DownloadStringCompletedEventHandler handler = null;
                handler = ((s, e) =>
                    {
                        if (e.Error == null && !e.Cancelled)
                        {
                            // A GET that completes can still report failure when the reply is
                            // blank or not well-formed XML.
                            if (ValidateReponse(e.Result.Trim()))
                            {
                                if (onCompleted != null)
                                {
                                    onCompleted();
                                }
                            }
                            else
                            {
                                if (onError != null)
                                {
                                    onError(new PreferenceError(String.Format("Set preference name = '{0}', value='{1}' failed.", name, value)));
                                }
                            }
                        }
                        else if (e.Error != null || e.Cancelled)
                        {
                            if (onError != null)
                            {
                                onError(new PreferenceError(String.Format("Set preference name = '{0}', value='{1}' failed.", name, value)));
                            }
                        }
                        wc.DownloadStringCompleted -= handler;
                    });
                wc.DownloadStringCompleted += handler;
            }

            // Reached only on the short branch, where the same encoded parameters are appended as
            // the query string after a question mark.
            var urlWithParameters = String.Format("{0}?{1}", urlWithoutParameters, paramsList);
            wc.DownloadStringAsync(new Uri(urlWithParameters));
        }

        public void DeletePreference(PreferenceRequest request, string name, Action onCompleted, Action<PreferenceError> onError)
        {
            ValidateData(request);
            // Deletes by name for request.Version only; unlike SetPreference, there is no overload
            // taking another version.
            var url = String.Format("{0}/ftgw/fbc/ofoltx/pt/tradeEDB/EDB-MODIFY_PERSON_PREFERENCES?ACTION=DELETE&t1={1}&v1={2}&PRODUCT={3}",
                                    request.EndPoint, WebUtility.UrlEncode(name), WebUtility.UrlEncode(request.Version), WebUtility.UrlEncode(request.ApplicationName));
            var wc = new WebClient();
            CookieService.SetCookies(wc, new Uri(url));

            // Invoke the EDB service to delete the user preferences.
            DownloadStringCompletedEventHandler handler = null;
            handler = ((s, e) =>
                {
                    if (e.Error == null && !e.Cancelled)
                    {
                        // The same reply check as the short SetPreference path applies, so a blank
                        // or malformed reply calls onError even though the HTTP call succeeded.
                        if (ValidateReponse(e.Result.Trim()))
                        {
                            if (onCompleted != null)
                            {
                                onCompleted();
                            }
                        }
                        else
                        {
                            if (onError != null)
                            {
                                onError(new PreferenceError(String.Format("Delete preference name = '{0}' failed.", name)));
                            }
                        }
                    }
                    else if (e.Error != null || e.Cancelled)
                    {
                        if (onError != null)
                        {
                            onError(new PreferenceError(String.Format("Delete preference name = '{0}' Failed.", name)));
                        }
                    }
                    wc.DownloadStringCompleted -= handler;
                });
            wc.DownloadStringCompleted += handler;
            wc.DownloadStringAsync(new Uri(url));
        }
    }
}
