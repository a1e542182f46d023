/*
 * Fills a template string from named arguments and returns the resulting string.
 */
using System.Collections.Generic;

namespace Tellevex.Kali.Common.Abstractions
{
    public interface ITemplateEngine
    {
        string ProcessTemplate(string template, Dictionary<string, object> arguments);
    }
}
