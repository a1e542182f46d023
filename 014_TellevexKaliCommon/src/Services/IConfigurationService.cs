using System.Collections.Generic;

using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Services
{
    /// <summary>
    /// Service that will return the configuration Dictionaries that were setup for the current environment. 
    /// this includes setting up the web service connection and parsers as well as the logger.
    /// </summary>
    public interface IConfigurationService : IService<object, Dictionary<string,ConfigurationDictionary>>
    {
       /// <summary>
       /// The HTTP endpoint that the configuration applies to.
       /// </summary>
       HttpEndpoint Endpoint { get; }                       
    }
}
