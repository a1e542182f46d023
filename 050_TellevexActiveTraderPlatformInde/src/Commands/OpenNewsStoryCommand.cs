/*
 * Opens a news story in a browser window. The story id is fetched from the news service, the story
 * XML is parsed, and the symbols it mentions are checked through a streaming quote subscription.
 * Once every quote has arrived, the HTML keeps only the valid symbols and is sent to the browser
 * command, and the story is then marked read. Each step runs in the previous step's callback,
 * sharing _story, _storyParser, _quoteItems and _isSymbolValidated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    [Export(typeof(IOpenNewsStoryCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OpenNewsStoryCommand : BaseCommand, IOpenNewsStoryCommand
    {
        private NewsStory _story;
        private NewsStoryParser _storyParser;
        private List<QuoteItem> _quoteItems;

        [Import]
        public Lazy<INewsService> NewsService { get; set; }
        [Import]
        public Lazy<IQuoteService> QuoteService { get; set; }
        [Import]
        public Lazy<IThemeManager> Theme { get; set; }
        [Import]
        public Lazy<ILog> Logger { get; set; }
        [Import(typeof(IOpenBrowserCommand))]
        public ICommand LaunchBrowser { get; set; }
       
        /// <summary>
        /// Stops the browser from launching more than once per story. It is reset when a story
        /// response arrives and set on the first validation pass that succeeds.
        /// </summary>
        private bool _isSymbolValidated = false;

        #region ICommand members

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A Button supplies the id through its NewsHeadLine DataContext, and a Tag of NewsView
        /// also publishes a View Story click to observers. A string is used as the id directly. Any
        /// other parameter leaves the id empty, so no request is sent.
        /// </summary>
        public override void Execute(object parameter)
        {
            Button button = null;
            string storyId = string.Empty;
            if (parameter is Button)
            {
                button = parameter as Button;
                storyId = (button.DataContext as NewsHeadLine).StoryId;
                if (button.Tag.ToString() == "NewsView")
                {
                    OmnitureSubject viewStoryOmnitureSubject = new OmnitureSubject()
                    {
                        SourceViewname = button.Tag.ToString(),
                        Event = OmnitureEvent.Click,
                        Source = OmnitureSource.Text,
                        TargetAction = "View Story"
                    };
                    MessagingService<OmnitureSubject>.Instance.NotifyObservers(viewStoryOmnitureSubject);
                }
            }
            else if (parameter is string)
            {
                storyId = parameter as string;
            }

            if (!string.IsNullOrEmpty(storyId))
                NewsStoryRequest(storyId);
        }

        #endregion

        /// <summary>
        /// The request is flagged IsForceUpdate, and its result arrives in
        /// OnNewsStoryRequestComplete.
        /// </summary>
        private void NewsStoryRequest(string storyID)
        {
            var request = new NewsStoryRequest() { StoryID = storyID, IsForceUpdate = true };
            var newsRequest = new Request<NewsStoryRequest, ResponseWrapper<NewsStory>>(request, OnNewsStoryRequestComplete);
            newsRequest.Invoke(NewsService.Value);
        }

        /// <summary>
        /// Only changes to the Quote property re-run validation, so the launch happens as soon as
        /// the last pending quote fills in.
        /// </summary>
        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (null != _quoteItems)
            {
                if (e.PropertyName == "Quote")
                {
                    ProcessSymbolValidation();
                }
            }
        }

        /// <summary>
        /// Unless the status is Failure, this resets the validation flag, strips the .NaE text
        /// before parsing and passes the parser's symbols to GetValidQuotes. Any exception,
        /// including one from the quote subscription call, is logged and swallowed, so no browser
        /// opens.
        /// </summary>
        private void OnNewsStoryRequestComplete(Response<NewsStoryRequest, ResponseWrapper<NewsStory>> response)
        {
            try
            {
                if (response.Result.Status != ResponseStatusCode.Failure)
                {
                    _isSymbolValidated = false;
                    _story = response.Result.Response;
                    _storyParser = new NewsStoryParser();
                    string storyContext = _story.StoryContext.Replace(".NaE", string.Empty);
                    _story.StoryDocument = _storyParser.ParseXML(storyContext);
                    GetValidQuotes(_storyParser.Symbols);
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// The callback detaches the handler from any earlier quote list so that old items stop
        /// driving validation. It then attaches the handler to the new list and checks once at
        /// once, in case every quote is already present.
        /// </summary>
        private void GetValidQuotes(List<string> quotes)
        {
            QuoteRequest quoteRequest = new QuoteRequest();
            quoteRequest.SymbolList = quotes;
            quoteRequest.Conflation = ConflationLevel.Level1;
            quoteRequest.IsStreaming = true;
            var symbolValidationRequest = new Request<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.QuoteRequest, List<QuoteItem>>(quoteRequest, result =>
            {
                if (null != _quoteItems)
                {
                    _quoteItems.ForEach(quoteitem => quoteitem.PropertyChanged -= OnQuoteItemPropertyChanged);
                }
                _quoteItems = result.Result;
                _quoteItems.ForEach(quoteitem => quoteitem.PropertyChanged += OnQuoteItemPropertyChanged);
                ProcessSymbolValidation();
            });
            QuoteService.Value.Subscribe(symbolValidationRequest);
        }

        /// <summary>
        /// For example, with three items where one Quote is still null, nothing happens. When that
        /// item's Quote changes, the check passes and the flag is set so that later ticks can't
        /// relaunch. An empty list also passes and launches with no valid symbols.
        /// </summary>
        private void ProcessSymbolValidation()
        {
            if (null == _quoteItems.FirstOrDefault(m => m.Quote == null)
                && !_isSymbolValidated)
            {
                List<Quote> validQuoteSymbols = new List<Quote>();
                _isSymbolValidated = true;
                validQuoteSymbols.Clear();
                if (_quoteItems.Count > 0)
                {
                    _quoteItems.ForEach(quoteItem =>
                    {
                        if (quoteItem.Quote.IsValidQuote)
                        {
                            validQuoteSymbols.Add(quoteItem.Quote);
                        }
                    });
                }
                // The handlers are removed once validation succeeds, so later quote ticks no
                // longer reach this command.
                _quoteItems.ForEach(quoteitem => quoteitem.PropertyChanged -= OnQuoteItemPropertyChanged);
                Launch(_storyParser.CreateHtml(_story.StoryDocument, validQuoteSymbols, "light"));
            }
        }

        /// <summary>
        /// Passes the HTML to the browser command through a Context holding the target name, title
        /// and content. It then asks for the story to be marked read with an empty search key, and
        /// the completion handler ignores the result.
        /// </summary>
        private void Launch(string htmlString)
        {
            Context context = new Context();
            context["BrowserTargetName"] = "NewsWindow";
            context["BrowserTitle"] = "News Story";
            context["WebContent"] = htmlString;
            LaunchBrowser.Execute(context);
            MarkStoryRequest request = new MarkStoryRequest() { StoryID = _story.StoryID, SearchKey = string.Empty };
            var newsMarkAsReadRequest = new Request<MarkStoryRequest, ResponseWrapper<bool>>(request, OnNewsMarkAsReadRequestComplete);
            newsMarkAsReadRequest.Invoke(NewsService.Value);
        }

        private void OnNewsMarkAsReadRequestComplete(Response<MarkStoryRequest, ResponseWrapper<bool>> response)
        {
        }

        /// <summary>
        /// Detaches the handlers from the quote list it holds, so streaming updates stop calling
        /// back into this instance.
        /// </summary>
        public void Dispose()
        {
            if (_quoteItems != null)
            {
                _quoteItems.ForEach(quoteitem => quoteitem.PropertyChanged -= OnQuoteItemPropertyChanged);
            }
        }
    }
}
