/*
 * Declares checks on an XDocument: whether it holds an error response, with the message returned
 * through an out parameter, and whether data exists at a node path.
 */
using System.Xml;
using System.Xml.Linq;

namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    public interface IDataValidationServices
    {
        bool IsErrorResponse(XDocument xmlDocument, string errorNodePath, string errorMessagePath, string messageAttribute, out string errorMessage);
        /// <summary>
        /// This overload adds an XmlNamespaceManager so that prefixed path strings can be resolved.
        /// </summary>
        bool IsErrorResponse(XDocument xmlDocument, string errorNodePath, string errorMessagePath, string messageAttribute, XmlNamespaceManager namespaceManager, out string errorMessage);
        bool IsDataExist(XDocument xmlDocument, string dataNodePath);
        bool IsDataExist(XDocument xmlDocument, XmlNamespaceManager namespaceManager, string dataNodePath);

    }
}
