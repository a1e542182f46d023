/*
 * Downloads a list of securities as XML from a base address, deserializes each Security element
 * into SecurityInfo, and keeps the results in memory for symbol-to-classification lookups.
 * LoadSecurityTypes only starts the download; when it finishes, the list is replaced,
 * IsSecurityTypeReady becomes true and LoadSecurityTypeCompleted fires. Callers should query
 * GetSecurityType only after that event or flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Ralrivik.Commons.Composition.Attributes;

namespace Tellevex.AdvancedChart.Services
{
    /// <summary>
    /// Export 'ISecurityTypeService' implementation through name 'Default'.
    /// </summary>
    [ExportService(typeof(ISecurityTypeService), Name = "Default")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SecurityTypeService : ISecurityTypeService
    {
        private readonly List<SecurityInfo> _securityTypes = new List<SecurityInfo>();
        /// <summary>
        /// The caller's base address replaces {0}, so a base of X yields X/quotes/api/universe.asp.
        /// </summary>
        private const string UrlTemplate = @"{0}/quotes/api/universe.asp";
        
        public event EventHandler<EventArgs> LoadSecurityTypeCompleted;
        public bool LoadSecurityTypesIsCalled { get; set; }
        public bool IsSecurityTypeReady { get; private set; }

        public void LoadSecurityTypes(string url)
        {
            if (IsInvalidUrl(url))
            {
                return;
            }

            // Set before the request is made, so it stays true even if the URI is malformed or the
            // download fails.
            LoadSecurityTypesIsCalled = true;

            try
            {
                var downloadUri = new Uri(string.Format(UrlTemplate, url));
                var webClient = new WebClient();
                webClient.DownloadStringCompleted += (sender, e) =>
                {
                    try
                    {
                        // Reading e.Result throws when the download failed or was cancelled. That
                        // lands in the catch below, which skips the ready flag and the event.
                        var stringReader = new StringReader(e.Result.Trim());
                        var xmlReader = XmlReader.Create(stringReader);
                        XDocument doc = XDocument.Load(xmlReader);
                        var securities = doc.Root.Descendants("Security");
                        var serializer = new XmlSerializer(typeof(SecurityInfo));

                        // The list is cleared before deserializing. If an exception occurs partway
                        // through, only the entries read so far remain and IsSecurityTypeReady is
                        // unchanged.
                        _securityTypes.Clear();

                        foreach (var x in securities)
                        {
                            var securityInfo = (SecurityInfo)serializer.Deserialize(x.CreateReader());
                            _securityTypes.Add(securityInfo);
                        }

                        IsSecurityTypeReady = true;
                        RaiseCompleted();
                    }
                    catch (Exception)
                    {

                    }
                };

                webClient.DownloadStringAsync(downloadUri);
            }
            catch (Exception)
            {
            }
        }

        private bool IsInvalidUrl(string url)
        {
            return false;
        }

        /// <summary>
        /// Does a linear scan with case-sensitive string equality. Returns the first match's
        /// Classification, or null when the symbol is absent or nothing has loaded yet.
        /// </summary>
        public string GetSecurityType(string symbol)
        {
            foreach (SecurityInfo securityinfo in _securityTypes)
            {
                if (securityinfo.Symbol == symbol)
                {
                    return securityinfo.Classification;
                }
            }

            return null;
        }

        private void RaiseCompleted()
        {
            if (LoadSecurityTypeCompleted != null)
            {
                LoadSecurityTypeCompleted(this, new EventArgs());
            }
        }
    }
}
