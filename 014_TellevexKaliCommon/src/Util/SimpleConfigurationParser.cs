/*
 * Turns an appSettings-style XML response into named configuration sections, the shape that
 * ConfigurationService merges into IConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tellevex.Kali.Common.Abstractions;
using System.ComponentModel.Composition;

namespace Tellevex.Kali.Common.Util
{
    [Export("Tellevex.Kali.Common.Util.SimpleConfigurationParser", typeof(IResponseParser<XDocument, Dictionary<string, ConfigurationDictionary>>))]
    public class SimpleConfigurationParser : IResponseParser<XDocument, Dictionary<string, ConfigurationDictionary>>
    {

        #region IResponseParser<XDocument,Dictionary<string,ConfigurationDictionary>> Members

        public Dictionary<string, ConfigurationDictionary> ParseResponse(XDocument xmlData)
        {
            Dictionary<string, ConfigurationDictionary> sections = new Dictionary<string, ConfigurationDictionary>();
            // Descendants finds appSettings elements at any depth. Each add element must carry key
            // and value attributes, or .Value throws on the missing attribute.
            var addQuery = from add in xmlData.Descendants("appSettings").Elements("add") select add;

            foreach (var add in addQuery)
            {
                string key = add.Attribute("key").Value;
                string sectionName = "";
                string value = add.Attribute("value").Value;
                // Splits at the last period. For example, key Cache.Service.url goes to section
                // Cache.Service as url, while a key with no period stays unchanged in section "".
                int period = key.LastIndexOf('.');
                if (period != -1)
                {
                    sectionName = key.Substring(0, period);
                    key = key.Substring(period + 1);
                }
                
                ConfigurationDictionary section;
                // Keys belonging to one section collect in the same dictionary, however they are
                // spread through the document.
                if (!sections.TryGetValue(sectionName, out section))
                {
                    section = new ConfigurationDictionary();
                    sections.Add(sectionName, section);
                }

                section.Add(key, value);
            }
            return sections;
        }

        #endregion
    }
}
