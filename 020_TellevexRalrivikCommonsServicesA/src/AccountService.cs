using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Cookie;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    /// <summary>
    /// This class provide services for accounts data
    /// </summary>
    [ExportModel(typeof(IAccountService), Name = "Default")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Gets or sets the component to manipulate cookies within application context
        /// </summary>
        [Import(typeof(ICookieService), AllowRecomposition = true, AllowDefault = true)]
        public ICookieService CookieService { get; set; }

        /// <summary>
        /// The endpoint is inserted as given, so it should not end with a slash or the path will
        /// contain a double slash.
        /// </summary>
        private const string RequestUrlFormat = "{0}/ftgw/fbc/ofsummary/rest/summary?PRODUCT={1}";

        /// <summary>
        /// Get list of accounts from the server.
        /// </summary>
        /// <param name="request">Request object which contains information about the endpoint and product id.</param>
        /// <param name="onCompleted">Callback method which returns information if the operation is successful.</param>
        /// <param name="onError">Callback method to return error information when error occurs.</param>
        public void GetAccountList(AccountRequest request, Action<IList<IAccount>> onCompleted, Action<AccountError> onError)
        {
            RequestData(request
                , xDoc =>
                {
                    try
                    {
                        var accounts = Deserialize<Accounts>(xDoc);
                        if (accounts != null)
                        {
                            if (onCompleted != null) onCompleted(accounts.OfType<IAccount>().ToList());
                        }
                        else
                        {
                            if (onError != null) onError(new AccountError("Invalid xml format, account information is not included."));
                        }
                    }
                    catch
                    {

                        if (onError != null) onError(new AccountError("Failed to get data from server."));
                    }
                }, onError);
        }
        
        /// <summary>
        /// Get entitlement information from server.
        /// </summary>
        /// <param name="request">Request object which contains information about the endpoint and product id.</param>
        /// <param name="onCompleted">Callback method which returns information if the operation is successful.</param>
        /// <param name="onError">Callback method to return error information when error occurs.</param>
        public void GetEntitlementInfo(AccountRequest request, Action<IEntitlementInfo> onCompleted, Action<AccountError> onError)
        {
            RequestData(request
                , xDoc =>
                {
                    try
                    {
                        var entitlementInfo = Deserialize<EntitlementInfo>(xDoc);

                        if (entitlementInfo != null)
                        {
                            if (onCompleted != null) onCompleted(entitlementInfo);
                        }
                        else
                        {
                            if (onError != null) onError(new AccountError("Invalid xml format, entitlement information is not included."));
                        }
                    }
                    catch
                    {
                        if (onError != null) onError(new AccountError("Failed to get data from server."));
                    }
                }, onError);
        }

        /// <summary>
        /// Get list of user infomation from the server.
        /// </summary>
        /// <param name="request">Request object which contains information about the endpoint and product id.</param>
        /// <param name="onCompleted">Callback method which returns information if the operation is successful.</param>
        /// <param name="onError">Callback method to return error information when error occurs.</param>
        public void GetUserInfo(AccountRequest request, Action<IUserInfo> onCompleted, Action<AccountError> onError)
        {
            RequestData(request
                , xDoc =>
                {
                    try
                    {
                        // Both sections come from the same reply; if either is missing the whole
                        // call reports one generic error rather than a partial result.
                        var entitlementInfo = Deserialize<EntitlementInfo>(xDoc);
                        var accounts = Deserialize<Accounts>(xDoc);

                        if(entitlementInfo == null || accounts == null)
                        {
                            if (onError != null) onError(new AccountError("Failed to get data from server."));
                            return;
                        }

                        IUserInfo userInfo = new UserInfo();
                        foreach(var account in accounts)
                        {
                            userInfo.Accounts.Add(account);
                        }

                        // The values are copied field by field into the UserInfo's own instance
                        // because its EntitlementInfo property has no setter.
                        userInfo.EntitlementInfo.SOLVENOR = entitlementInfo.SOLVENOR;
                        userInfo.EntitlementInfo.ATP = entitlementInfo.ATP;
                        userInfo.EntitlementInfo.ATPTier = entitlementInfo.ATPTier;
                        userInfo.EntitlementInfo.CESG = entitlementInfo.CESG;
                        userInfo.EntitlementInfo.CharitableGiftFund = entitlementInfo.CharitableGiftFund;
                        userInfo.EntitlementInfo.DefinedBenefit = entitlementInfo.DefinedBenefit;
                        userInfo.EntitlementInfo.DefinedContribution = entitlementInfo.DefinedContribution;
                        userInfo.EntitlementInfo.DirectedTrading = entitlementInfo.DirectedTrading;
                        userInfo.EntitlementInfo.FILI = entitlementInfo.FILI;
                        userInfo.EntitlementInfo.FullView = entitlementInfo.FullView;
                        userInfo.EntitlementInfo.NBMigrationStatus = entitlementInfo.NBMigrationStatus;
                        userInfo.EntitlementInfo.Retail = entitlementInfo.Retail;
                        userInfo.EntitlementInfo.RTQ = entitlementInfo.RTQ;

                        if(onCompleted != null) onCompleted(userInfo);
                    }
                    catch
                    {

                        if (onError != null) onError(new AccountError("Failed to get data from server."));
                    }
                }, onError);
        }

        /// <summary>
        /// The callbacks run later on the WebClient completion thread, but validation errors are
        /// thrown synchronously to the caller before any request is made.
        /// </summary>
        private void RequestData(AccountRequest request, Action<XDocument> onCompleted, Action<AccountError> onError)
        {
            //Throw an exception if the endpoint or product id is null or empty
            Validate(request);

            //Check if the cookie service exists and if the user is currently logged in or not
            //If the service is not null and the user is not logged in, cancel the request
            if (CookieService != null && !CookieService.IsLoggedIn())
            {
                if (onError != null) onError(new AccountError("User not logged in."));
                return;
            }

            string resource = string.Format(RequestUrlFormat, request.EndPoint, request.ProductId);

            var webClient = new WebClient();
            // This runs even when CookieService is null, because the login check above is skipped
            // in that case, so a missing cookie service throws here.
            CookieService.SetCookies(webClient, new Uri(resource));

            // The handler is declared first and assigned afterwards so the lambda can refer to
            // itself and unsubscribe in the finally block.
            DownloadStringCompletedEventHandler handler = null;
            handler = (sender, downloadEvent) =>
            {
                try
                {
                    XDocument xDoc;
                    // Result throws when the download failed or was cancelled; Trim removes
                    // leading whitespace that would otherwise make the XML declaration invalid.
                    using (XmlReader reader = XmlReader.Create(new StringReader(downloadEvent.Result.Trim())))
                    {
                        xDoc = XDocument.Load(reader);
                        // Namespaces are stripped so the plain element names in the XmlType and
                        // XmlElement attributes match whatever namespace the service uses.
                        xDoc.Root.RemoveNamespaces();

                        if (onCompleted != null) onCompleted(xDoc);
                    }
                }
                catch
                {
                    if (onError != null) onError(new AccountError("Failed to get data from server."));
                }
                finally
                {
                    // Unsubscribing in finally runs on success and on failure alike, so the
                    // handler never stays attached to the WebClient.
                    webClient.DownloadStringCompleted -= handler;
                }
            };
            webClient.DownloadStringCompleted += handler;
            webClient.DownloadStringAsync(new Uri(resource));
        }

        /// <summary>
        /// Finds the first element named after T's XmlType, whether it is the root or nested
        /// anywhere below it, and returns default(T), null for these classes, when no such element
        /// exists.
        /// </summary>
        private T Deserialize<T>(XDocument xDoc)
        {
            var elementName = GetElementName(typeof(T));

            var element = xDoc.Root.DescendantsAndSelf(elementName).FirstOrDefault();
            if(element != null)
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(element.CreateReader());
            }

            return default(T);
        }

        private static void Validate(AccountRequest request)
        {
            if (String.IsNullOrWhiteSpace(request.EndPoint))
                throw new ArgumentException("Invalid EndPoint. You must pass a value for the endpoint");
            if (String.IsNullOrWhiteSpace(request.ProductId))
                throw new ArgumentException("Invalid ProductId. You must pass a value for the productid");
        }

        private static string GetElementName(Type type)
        {
            //if type has attribute specified, return that string as element name
            var attributes = type.GetCustomAttributes(typeof(XmlTypeAttribute), false);
            // A type with exactly one XmlType attribute uses its TypeName, for example "assets"
            // for Accounts and "entitlementInfo" for EntitlementInfo.
            if(attributes.Length == 1)
            {
                var attribute = attributes[0] as XmlTypeAttribute;
                if(attribute != null)
                {
                    return attribute.TypeName;
                }
            }

            //without custom attribute set on the class, infer the element name from serializer
            var stringBuilder = new StringWriter();
            var serializer = new XmlSerializer(type);
            try
            {
                // Serializing a default instance reveals the root element name the serializer
                // would write; if that fails, the Accounts class name is used instead.
                serializer.Serialize(stringBuilder, Activator.CreateInstance(type));
            }
            catch(Exception)
            {
                //return root element name as Accounts
                return typeof(Accounts).Name;
            }
            finally
            {
                stringBuilder.Close();
            }

            var xDoc = XDocument.Parse(stringBuilder.ToString());
            return xDoc.Root.Name.ToString();
        }
    }
}
