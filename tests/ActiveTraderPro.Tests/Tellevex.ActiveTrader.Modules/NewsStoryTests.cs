using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.News
{
    public class NewsStoryTests
    {
        private const string Story =
            "<document xmlns:meta='http://www.xmlnews.org/namespaces/meta#'>" +
            "<meta:Resource><meta:providerName>Dow Jones</meta:providerName>" +
            "<meta:publicationTime>2026-12-14T09:30:00</meta:publicationTime>" +
            "<meta:copyright>(c) 2026 Dow Jones</meta:copyright></meta:Resource>" +
            "<nitf><head><title>IBM beats estimates</title></head>" +
            "<body><body.head><hedline>IBM results top forecasts</hedline></body.head>" +
            "<body.content><p>Shares of <org value='N:IBM.N'>IBM</org> rose.</p></body.content></body></nitf>" +
            "</document>";

        /// <summary>
        /// The parser reads its paths from the NewsStory section and its template from the
        /// module's embedded NewsParser.html.
        /// </summary>
        private static NewsStoryParser Parser()
        {
            var setup = new CoreServiceSetup();
            setup.Set("NewsStory", "csspath", "http://127.0.0.1/css", "imagepath", "http://127.0.0.1/img",
                "thirdpartylegal", "http://127.0.0.1/legal");
            return new NewsStoryParser();
        }

        [Fact]
        public void StoryIsFilledIntoTheModulesTemplate()
        {
            var parser = Parser();

            XDocument doc = parser.ParseXML(Story);
            string html = parser.CreateHtml(doc, null, "bright");

            Assert.Equal(new[] { "IBM" }, parser.Symbols);
            Assert.Equal("IBM beats estimates", parser.StoryTitle);
            Assert.Contains("<title>IBM beats estimates</title>", html);
            Assert.Contains("IBM results top forecasts", html);
            Assert.Contains("Shares of", html);
            Assert.Contains("http://127.0.0.1/css/brightStyle.css", html);
            Assert.Contains("http://127.0.0.1/legal", html);
            Assert.Contains("(c) 2026 Dow Jones", html);
            Assert.DoesNotContain("($", html);
        }

        [Fact]
        public void AStoryWithoutAHeadlineKeepsItsBodyAndItsNestedAmountsAreColoured()
        {
            var parser = Parser();
            string story = Story.Replace("<body.head><hedline>IBM results top forecasts</hedline></body.head>", "")
                .Replace("rose.", "rose <money>$5</money>.");

            string html = parser.CreateHtml(parser.ParseXML(story), null, "bright");

            Assert.Contains("Shares of", html);
            Assert.Contains("color:black'>$5", html.Replace("&gt;", ">"));
        }
    }

    /// <summary>
    /// The news pane over the preferences the login stored; its services answer nothing. The pane
    /// and its bands keep WPF windows in fields, which Mono cannot load.
    /// </summary>
    [Collection("Kali class factory")]
    public class NewsPaneTests
    {
        [PresentationCoreFact]
        public void TheStoredSavedSearchesAreInTheMenuAfterTheFirstActivation()
        {
            using (new ImmediateUIThread())
            {
                var setup = new CoreServiceSetup(typeof(NewsViewModel), typeof(NewsPreferences), typeof(PreferenceDataStore), typeof(Context), typeof(SessionModel));
                setup.Container.ComposeExportedValue(InertProxy<IGlobalPreferences>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IPreferenceService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IAccountService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IWatchListService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IOrderService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<INewsService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IContextViewModel>.Create(call => call.MethodName == "get_BaseContext" ? new Context() : null));
                setup.Container.ComposeExportedValue(InertProxy<IQuotePreference>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IQuoteService>.Create());
                setup.Container.ComposeExportedValue(InertProxy<IOpenNewsStoryCommand>.Create());
                setup.Container.GetExportedValue<IPreferenceDataStore>()[PreferenceType.UserGeneratedData]["SavedSearches"] =
                    new ObservableCollection<NewsPreferenceData>
                    {
                        new NewsPreferenceData { DisplayName = "Chips", DisplaySearchText = "semiconductors", Type = "Search" }
                    };
                var news = (NewsViewModel)setup.Container.GetExportedValue<INewsViewModel>();

                news.ActivatePane();

                Assert.Equal(new[] { "semiconductors", "", "" }, news.SavedSearches.Select(item => item.SearchText).ToArray());
                Assert.True(news.IsSavedSearchAvailable);
            }
        }
    }
}
