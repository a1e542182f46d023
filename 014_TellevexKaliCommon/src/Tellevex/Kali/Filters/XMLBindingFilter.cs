using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.Kali.Filters
{
    //Must be bound as a Response handler for the request.  
    // Old code checked for interruption too, but new code has a more centralized handler
    [Export("Tellevex.Kali.Filters.XMLBindingFilter", typeof(IFilter<RequestResponseContext>))]
    public class XMLBindingFilter : IFilter<RequestResponseContext>, IInitialize
    {
        #region IInitialize Members

        public bool Initialize(ConfigurationDictionary properties)
        {
            return true;
        }

        #endregion

        #region IFilter<RequestResponseContext> Members

        public bool Process(ref RequestResponseContext context) 
        {
            return GetXml(context);
        }

        #endregion

        /// <summary>
        /// Returns false for a non-OK HTTP status, an empty body or a body that is only whitespace.
        /// Otherwise XmlData is set, and malformed XML throws from XDocument.Load.
        /// </summary>
        protected bool GetXml(RequestResponseContext context)
        {
            //check http results.
            if (context.WebResponse is HttpWebResponse)
            {
                HttpWebResponse httpResponse = context.WebResponse as HttpWebResponse;
                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
            }
            
            using (StreamReader streamReader = new StreamReader(context.WebResponse.GetResponseStream()))
            {
                string xml = streamReader.ReadToEnd();
                if (String.IsNullOrEmpty(xml))
                {
                    return false;
                }

                // '<' is not whitespace, so if this doesn't start with a '<'
                // it has leading whitespace and we can trim it, otherwise, do not.
                // (We were adding to whitespace leading to '<<')
                if (xml[0] != '<')
                {
                    xml = xml.Trim();
                    if (String.IsNullOrEmpty(xml))
                    {
                        return false;
                    }
                }
                // Lets make sure that xml is XML?
                using (var stringReader = new StringReader(xml))
                {
                    context.XmlData = XDocument.Load(XmlReader.Create(stringReader));
                }
                return true;
            }
        }
    }
}
