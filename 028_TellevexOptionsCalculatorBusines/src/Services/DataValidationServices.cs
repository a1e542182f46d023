/*
 * Inspects XML responses with XPath queries. IsErrorResponse reports whether an error node is
 * present and gathers the message text found at a second path. IsDataExist reports whether a data
 * path matches anything. Each method also has a variant that takes a namespace manager for
 * prefixed paths, and the class is exported through MEF under its interface.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using Tellevex.OptionsCalculator.Common.Services;

    [Export(typeof(IDataValidationServices))]
    public class DataValidationServices : IDataValidationServices
    {
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger
        {
            get; set;
        }

        /// <summary>
        /// Returns true as soon as errorNodePath matches any element, even when the message path
        /// matches nothing and errorMessage stays empty. Messages are joined with no separator, so
        /// elements reading "A" and "B" give "AB". When messageAttribute is set, every matched
        /// element must carry that attribute, or reading its Value throws.
        /// </summary>
        public bool IsErrorResponse(XDocument xmlDocument, string errorNodePath, string errorMessagePath, string messageAttribute, out string errorMessage)
        {
            errorMessage = string.Empty;
            var errorNodeCollection = xmlDocument.XPathSelectElements(errorNodePath);
            List<XElement> errorList = new List<XElement>(errorNodeCollection);

            if (errorList.Count > 0)
            {
                IEnumerable<XElement> errorMessageCollection = xmlDocument.XPathSelectElements(errorMessagePath);
                foreach (XElement errormsg in errorMessageCollection)
                {
                    if (!string.IsNullOrEmpty(messageAttribute))
                    {
                        errorMessage += errormsg.Attribute(messageAttribute).Value;
                    }
                    else
                    {
                        errorMessage += errormsg.Value;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the overload without a namespace manager, this one returns true only when the
        /// gathered message text is non-empty. An error node with no readable message therefore
        /// counts as no error.
        /// </summary>
        public bool IsErrorResponse(XDocument xmlDocument, string errorNodePath, string errorMessagePath, string messageAttribute, XmlNamespaceManager namespaceManager, out string errorMessage)
        {
            errorMessage = string.Empty;
            var errorNodeCollection = xmlDocument.XPathSelectElements(errorNodePath, namespaceManager);
            List<XElement> errorList = new List<XElement>(errorNodeCollection);

            if (errorList.Count > 0)
            {
                IEnumerable<XElement> errorMessageCollection = null;
                errorMessageCollection = xmlDocument.XPathSelectElements(errorMessagePath, namespaceManager);

                foreach (XElement errormsg in errorMessageCollection)
                {
                    if (!string.IsNullOrEmpty(messageAttribute))
                    {
                        errorMessage += errormsg.Attribute(messageAttribute).Value;
                    }
                    else
                    {
                        errorMessage += errormsg.Value;
                    }
                }

                if (errorMessage != string.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsDataExist(XDocument xmlDocument, string dataNodePath)
        {
            var matchingNodes = xmlDocument.XPathSelectElements(dataNodePath);
            return matchingNodes != null && matchingNodes.Any();
        }

        /// <summary>
        /// Evaluates the path from the root element rather than from the document node, so relative
        /// paths are resolved against the root.
        /// </summary>
        public bool IsDataExist(XDocument xmlDocument, XmlNamespaceManager namespaceManager, string dataNodePath)
        {
            var matchingNodes = xmlDocument.Root.XPathSelectElements(dataNodePath, namespaceManager);
            return matchingNodes != null && matchingNodes.Any();
        }
    }
}
