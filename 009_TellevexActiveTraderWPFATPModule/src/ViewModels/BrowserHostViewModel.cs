using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ViewModels
{
    /// <summary>
    /// View model of BrowserHostView / SimpleBrowserHostView. The view locator hands it the context
    /// OpenBrowserCommand built (LocalContext, then ActivatePane); the page address is that
    /// context's Url and the tool's title its "BrowserTitle".
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BrowserHostViewModel : ObservableObject, IViewModel, IActivate
    {
        private const string DefaultTitle = "Active Trader Pro®";
        private string _url;
        private string _toolsInUseName = DefaultTitle;

        public BrowserHostViewModel()
        {
            ToolLayoutProperties = new ToolProperties();
            LocalContext = new List<Context>();
        }

        /// <summary>
        /// The address the browser control shows.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    RaisePropertyChanged("Url");
                }
            }
        }

        public ToolProperties ToolLayoutProperties { get; set; }

        public ViewAction NeedViewAction { get; private set; }

        public List<Context> LocalContext { get; set; }

        /// <summary>
        /// The page title once loaded (set by the view), before that the configured title.
        /// </summary>
        public string ToolsInUseName
        {
            get { return _toolsInUseName; }
            set
            {
                if (_toolsInUseName != value)
                {
                    _toolsInUseName = value;
                    RaisePropertyChanged("ToolsInUseName");
                }
            }
        }

        public bool IsReuseable { get; set; }

        public void ActivatePane()
        {
            if (LocalContext != null && LocalContext.Count > 0 && LocalContext[0] != null)
            {
                var context = LocalContext[0];
                var title = context["BrowserTitle"] as string;
                if (!string.IsNullOrWhiteSpace(title))
                {
                    ToolsInUseName = title;
                }
                Url = context.Url;
            }
        }

        public void Deactivate()
        {
        }

        public bool CanDeactivate()
        {
            return true;
        }

        public void SavingToolInLayout()
        {
        }
    }
}
