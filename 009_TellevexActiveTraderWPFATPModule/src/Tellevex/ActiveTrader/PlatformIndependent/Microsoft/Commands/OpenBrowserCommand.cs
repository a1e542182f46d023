/*
 * Turns a command parameter into a URL and opens it. The parameter can be a configuration key
 * string, a Uri, or a Context that carries its key under "endpoint". Execute builds or reuses a
 * Context and reads the key's "url" and "title" entries from the product configuration. It then
 * rewrites the ATP help path and fills any "@" template from the context's values. Launch either
 * starts iexplore.exe for keys in a fixed list, or builds add-view steps for a browser tool and
 * runs them through a state machine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Tellevex.ActiveTrader.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    [Export(typeof(IOpenBrowserCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OpenBrowserCommand : BaseCommand, IOpenBrowserCommand
    {
        private const string BrowserTool = "BrowserHost";
        private const string SimpleBrowserTool = "SimpleBrowserHost";

        private const string ATPHelpURL = "/products/atp/help";
        private const string ATPReplaceHelpURL = "/products/atp/help_10.0";

        /// <summary>
        /// Endpoint keys listed here skip the hosted browser view and open in a separate external
        /// browser process instead.
        /// </summary>
        private List<string> OutofBrowser = new List<string>() { "HelpVideoGettingStarted", "HelpTrading", "HelpTradingOptions", "HelpCharting", "HelpAdvancedCharting", "HelpManagingAccounts", "HelpViewAll" };

        [ImportingConstructor]
        public OpenBrowserCommand()
        {
        }

        [Import(AllowRecomposition = true)]
        public IConfiguration ProductConfig { get; set; }

        [Import]
        public Lazy<IViewLocator> ViewLocator { get; set; }

        [Import]
        public Lazy<ILayoutService> LayoutService { get; set; }

        [Import("Tellevex.Kali.Common.Util.SimpleTemplateEngine", typeof(ITemplateEngine))]
        public Lazy<ITemplateEngine> SimpleTemplateEngine { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        [ImportMany(typeof(IControlProperties), RequiredCreationPolicy = CreationPolicy.Shared, AllowRecomposition = true)]
        public System.Collections.Generic.IEnumerable<Lazy<IControlProperties>> ControlProperties { get; set; }

        public override bool CanExecute(object parameter)
        {
            // Execute needs the configuration to resolve keys, so a null parameter or unset
            // configuration disables the command.
            return (parameter != null && ProductConfig != null);
        }

        #region Public Methods
        public override void Execute(object parameter)
        {
            Context context = null;
            var dictionaryKey = string.Empty;
            string url = string.Empty;

            // Only one branch runs: a string is a configuration dictionary key, a Uri is a ready
            // URL with no key, and a Context supplies its key under "endpoint".
            if (parameter is string)
            {
                context = new Context();
                dictionaryKey = parameter as string;
            }
            else if (parameter is Uri)
            {
                context = new Context();
                url = (parameter as Uri).ToString();
            }
            else if (parameter is Context)
            {
                context = parameter as Context;
                dictionaryKey = (string)context["endpoint"];
            }

            // A Uri parameter skips the lookup; otherwise the key's "url" entry is read, which
            // comes back empty when the key is blank or its dictionary is missing.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = GetDictionaryValue(dictionaryKey, "url");
            }

            if (!string.IsNullOrWhiteSpace(url))
            {
                if (url.Contains(ATPHelpURL))
                {
                    url = url.Replace(ATPHelpURL, ATPReplaceHelpURL);
                }
                // A URL containing "@" goes through the template engine with the context's values
                // as input; any other URL is stored unchanged.
                if (!url.Contains("@"))
                {
                    context.Url = @url;
                }
                else
                {
                    context.Url = SimpleTemplateEngine.Value.ProcessTemplate(url, context.GetAsDictionary());
                }

                // The title is looked up under the same key and stored only when non-blank, so the
                // browser view otherwise keeps its own title.
                string title = GetDictionaryValue(dictionaryKey, "title");
                if (!string.IsNullOrWhiteSpace(title))
                {
                    context["BrowserTitle"] = title;
                }
            }
            else
            {
                // When no URL was found, the key itself becomes the URL, which leaves it empty
                // when the key was blank as well.
                context.Url = dictionaryKey;
            }
            Logger.Value.Debug(string.Format("OpenBrowser - URL: {0}", context.Url));

            Launch(context);
        }

        /// <summary>
        /// Returns an empty string when either key is blank or the configuration has no dictionary
        /// by that name.
        /// </summary>
        private string GetDictionaryValue(string dictionaryKey, string valuekey)
        {
            var url = string.Empty;
            if (!string.IsNullOrWhiteSpace(dictionaryKey) && !string.IsNullOrWhiteSpace(valuekey))
            {
                var dictionary = ProductConfig.GetDictionary(dictionaryKey);
                if (dictionary != null)
                {
                    dictionary.TryGetValue(valuekey, out url);
                }
            }
            return url;
        }
        #endregion

        private bool Launch(Context context)
        {
            try
            {
                var tool = BrowserTool;

                // An empty URL switches the target from the full browser tool to the simple
                // browser tool.
                if (string.IsNullOrWhiteSpace(context.Url))
                {
                    tool = SimpleBrowserTool;
                }

                var key = (string)context["endpoint"];

                // The decision uses the context's "endpoint" value, not the URL; a match starts
                // iexplore.exe with the URL as its command-line argument.
                if (OutofBrowser.Contains(key))
                {
                    Process.Start("iexplore.exe", context.Url);
                }
                else
                {
                    // The add-view steps for the chosen tool are queued at low dispatcher priority
                    // and executed by a state machine built from them.
                    var actions = new List<DefrAction>();
                    actions.CreateAddViewSteps(tool, context, ControlProperties,
                            LayoutService.Value, ViewLocator.Value, DefrDispatcherPriority.Low, null, null);

                    DefrActionStateMachine stateMachine = DefrActionStateMachine.Create(actions);

                    DefrActionStateMachineUtils.Execute(stateMachine);
                }
            }
            catch (Exception e)
            {
                // Any exception is only logged at debug level, and the method returns true in
                // every case.
                Logger.Value.Debug("OpenBrowser", e);
            }

            return true;
        }
    }
}
