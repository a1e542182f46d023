using System;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// One HTTP endpoint of a service, read from the configuration section named after it. The
    /// section is kept, not copied, so settings merged into it later (the server's configuration,
    /// a domain override) are used by the next call.
    /// <list type="bullet">
    /// <item>url: the address; @KEY@ markers are filled from the call's values</item>
    /// <item>template: the body sent with the call, filled the same way</item>
    /// <item>method: GET or POST; POST when a template is given, GET otherwise</item>
    /// <item>contentType: the body's content type (form encoding by default)</item>
    /// <item>requestFilters, responseFilters: comma-separated names of the configuration sections of
    /// the IFilter&lt;RequestResponseContext&gt; run before the call is sent and after its response
    /// arrives</item>
    /// <item>chainFilters: the same for the IFilter&lt;RequestFilterChainContext&gt; run around the call</item>
    /// <item>ParserType: the contract name of the parser of the response</item>
    /// <item>templateEngine: the contract name of the ITemplateEngine used</item>
    /// </list>
    /// </summary>
    public class HttpEndpoint
    {
        public const string DefaultTemplateEngine = "Tellevex.Kali.Common.Util.SimpleTemplateEngine";

        public const string DefaultContentType = "application/x-www-form-urlencoded";

        public HttpEndpoint(string name, ConfigurationDictionary properties)
        {
            Name = name;
            Properties = properties ?? new ConfigurationDictionary();
        }

        public string Name { get; private set; }

        public ConfigurationDictionary Properties { get; private set; }

        public string Url
        {
            get { return GetSetting("url"); }
        }

        public string Template
        {
            get { return GetSetting("template"); }
        }

        public HttpMethod Method
        {
            get
            {
                HttpMethod method;
                string text = GetSetting("method");
                if (!String.IsNullOrWhiteSpace(text) && Enum.TryParse(text.Trim(), true, out method))
                {
                    return method;
                }
                return String.IsNullOrEmpty(Template) ? HttpMethod.GET : HttpMethod.POST;
            }
        }

        public string ContentType
        {
            get { return GetSetting("contentType") ?? DefaultContentType; }
        }

        public string ParserType
        {
            get { return GetSetting("ParserType"); }
        }

        public string TemplateEngine
        {
            get { return GetSetting("templateEngine") ?? DefaultTemplateEngine; }
        }

        public string[] RequestFilters
        {
            get { return GetNames("requestFilters"); }
        }

        public string[] ResponseFilters
        {
            get { return GetNames("responseFilters"); }
        }

        public string[] ChainFilters
        {
            get { return GetNames("chainFilters"); }
        }

        private string GetSetting(string key)
        {
            string value;
            return Properties.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Blank entries are dropped, so "A, ,B" names A and B.
        /// </summary>
        private string[] GetNames(string key)
        {
            string[] names;
            Properties.TryGetArray(key, out names, ',');
            return Array.FindAll(Array.ConvertAll(names, n => n.Trim()), n => n.Length > 0);
        }
    }
}
