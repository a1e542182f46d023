namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Util;
    using System.Reflection;
    using System.Text;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Xml;
    using System.Xml.Linq;


        public class NewsStoryParser
        {
            #region constants

            private const string OrgTag                                = "org";
            private const string ValueAttribute                        = "value";
            private const string Dot                                   = ".";
            private const string Colon                                 = ":";
            private const string Dash                                  = "-";
            private const string SymbolHtmlTemplate                    = " (<span ID='SYMB:{0}'><a style=\"text-decoration: none;\" href='NONLINK_QUOTE@{0}'>{1}</a>:</span><span ID='QT:{0}'>...</span>) ";
            private const string QuoteIdTemplate                       = "QT:{0}";

            private const string PrefCurrencyCheck                     = "";
            private const string PrefCurrencyColor                     = "";
            private const string On                                    = "1";
            private const string ColorTagBefore                        = "<span name='currency' style='color:{0}'>";
            private const string CurrencyTag = "money";
            private const string ColorTagAfter                         = "</span>";

            private const string XmlNameSpace                          = "http://www.xmlnews.org/namespaces/meta#";
            private const string CssPath                               = "csspath";
            private const string ImagePath                             = "imagepath";
            private const string ThirdPartyLegal                       = "thirdpartylegal";
            /// <summary>
            /// Name of the configuration dictionary that GetUrl searches for the csspath, imagepath
            /// and thirdpartylegal entries.
            /// </summary>
            private const string NewsStoryDictionary                   = "NewsStory";           
            private const string SymTag                                = "sym";
            private const string Document                              = "document";
            private const string Nitf                                  = "nitf";
            private const string Head                                  = "head";
            private const string Title                                 = "title";
            private const string Body                                  = "body";
            private const string BodyHead                              = "body.head";
            private const string BodyContent                           = "body.content";
            private const string HeadLine                              = "hedline";
            private const string Resource                              = "Resource";
            private const string ProviderName                          = "providerName";
            private const string PublicationTime                       = "publicationTime";
            private const string ET                                    = " ET ";
            private const string VendorData                            = "vendorData";
            /// <summary>
            /// Marker searched for, after upper-casing, in vendorData text to find a stylesheet
            /// embedded in the story.
            /// </summary>
            private const string BizWireCss                            = "BIZWIRE_:CSS";
            private const string StyleOpenTag                          = "<style type='text/css'>";
            private const string StyleCloseTag                         = "</style>";
            private const string CopyRight                             = "copyright";
            /// <summary>
            /// Manifest resource name of the HTML template that CreateHtml loads from this
            /// assembly.
            /// </summary>
            private const string NewsModulePathWPF                     = "Tellevex.ActiveTrader.WPF.ATP.Modules.News.Resources.NewsParser.html";
            private const string NewsModulePathSilverlight             = "Tellevex.ActiveTrader.Silverlight.ATP.Modules.News.Resources.NewsParser.html";

            #endregion

            #region private members

            /// <summary>
            /// Holds the last successfully parsed document between calls, so a failed
            /// XDocument.Parse makes ParseXML return the previous story, or the empty document
            /// created in the constructor.
            /// </summary>
            private XDocument                                          _xmldoc;

            /// <summary>
            /// Scratch sequence reused by both ParseXML and CreateHtml; it carries no meaning
            /// between calls.
            /// </summary>
            private IEnumerable<XElement>                              _xmlnodes;

            /// <summary>
            /// Backing list for Symbols; ParseXML only ever adds to it, so symbols from successive
            /// stories accumulate unless the caller replaces the list.
            /// </summary>
            private List<string>                                       _symbols;

            private string                                             _storyTitle;        

            #endregion

            /// <summary>
            /// Imports the Kali Logger
            /// </summary>
            ///
            [Import]
            public ILog Logger { get; set; }

            /// <summary>
            /// Imports the Kali Config
            /// </summary>
            [Import]
            public IConfiguration Config { get; set; }

            #region Constructor

            public NewsStoryParser()
            {
                // Fills the [Import] Logger and Config from ClassFactory.Container's exports
                // before any method can log or read configuration.
                AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
                _xmldoc = new XDocument();
                this.Symbols = new List<string>();
                this.StoryTitle = string.Empty;
            }

            #endregion

            #region public properties

            /// <summary>
            /// Gets/sets the list of symbols in the Story
            /// </summary>
            public List<string> Symbols
            {
                get
                {
                    return _symbols;
                }

                set
                {
                    // Stores the list only when it is a different reference; assigning the same
                    // list again does nothing.
                    if (value != _symbols)
                    {
                        _symbols = value;

                    }
                }
            }

            /// <summary>
            /// Gets/sets Title of the Story
            /// </summary>
            public string StoryTitle
            {
                get
                {
                    return _storyTitle;
                }

                set
                {
                    // Assigns only on a changed value; CreateHtml overwrites this with each
                    // story's title.
                    if (value != _storyTitle)
                    {
                        _storyTitle = value;

                    }
                }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Parses the News Story Xml
            /// </summary>
            /// <param name="strNewsStoryXml">The string being parsed</param>
            /// <returns>The Processed Xml Document</returns>
            public XDocument ParseXML(string strNewsStoryXml)
            {
                try
                {
                    // A malformed string throws XmlException here, before _xmldoc is replaced, so
                    // the earlier document is what gets returned.
                    _xmldoc = XDocument.Parse(strNewsStoryXml);
                    _xmlnodes = _xmldoc.Descendants(OrgTag);

                    // Setting Symbols to null turns off symbol collection but still lets the money
                    // and sym rewriting run.
                    if (this.Symbols != null)
                    {
                        foreach (XElement orgElement in _xmlnodes)
                        {
                            var value = string.Empty;
                            if (orgElement.HasAttributes)
                            {
                                // An org element with attributes but no value attribute yields a
                                // null attribute here; the NullReferenceException is caught below,
                                // so the remaining steps for this story are skipped.
                                value = orgElement.Attribute(ValueAttribute).Value;
                                if (!string.IsNullOrEmpty(value))
                                {
                                     string symbol = value;
                                     // The symbol is the text before the first dot, minus any
                                     // prefix up to a colon. For "ABC.N" it is "ABC". A value with
                                     // no dot is kept whole.
                                     int dotIndex  = value.IndexOf(Dot);
                                    if (dotIndex != -1)
                                    {
                                        int colonIndex = value.IndexOf(Colon);
                                        if (colonIndex != -1)
                                        {
                                            // Skips past the colon. For "X:ABC.N" the colon index
                                            // 1 becomes 2 and the dot is at 5, so Substring(2, 3)
                                            // gives "ABC". If the colon comes after the dot, the
                                            // length is negative and the
                                            // ArgumentOutOfRangeException is caught as an
                                            // ArgumentException below.
                                            colonIndex = colonIndex + 1;
                                            symbol = value.Substring(colonIndex, dotIndex - colonIndex);                                       
                                        }
                                        else
                                        {
                                            symbol = value.Substring(0, dotIndex);
                                        }
                                    }
                                    // Keeps Symbols free of duplicates, so a company tagged
                                    // several times in a story is listed once.
                                    if (!Symbols.Contains(symbol))
                                    {
                                        Symbols.Add(symbol);
                                    }
                                }
                            }
                        }
                    }

                    // Every money amount gets the same black colour span regardless of the theme.
                    var currencyColor = string.Format(ColorTagBefore, "black");
                        // ToList materialises the matches first, because ReplaceWith changes the
                        // tree and would disturb a live Descendants enumeration.
                        _xmlnodes     = _xmldoc.Descendants(CurrencyTag).ToList();
                        foreach (XElement moneyElement in _xmlnodes)
                        {
                            // Each money element is replaced by a single string node made of the
                            // opening span, the element's text and the closing span.
                            moneyElement.ReplaceWith(currencyColor + moneyElement.Value + ColorTagAfter);
                        }
                        _xmlnodes = _xmldoc.Descendants(SymTag).ToList();
                        foreach (XElement symElement in _xmlnodes)
                        {
                            // RemoveAll clears both the child nodes and the attributes, leaving
                            // each sym element empty but still in the document.
                            symElement.RemoveAll();
                        }
                    
                }
                catch (XmlException ex)
                {
                    // Errors are only logged, so callers always receive a document and must not
                    // rely on it being fully processed.
                    Logger.Error(string.Format("Error parsing the xml. Method: {0}", MethodBase.GetCurrentMethod()), ex);
                }
                catch (NullReferenceException ex)
                {
                    Logger.Error(string.Format("Error parsing the xml. Method: {0}", MethodBase.GetCurrentMethod()), ex);
                }
                catch (ArgumentException ex)
                {
                    Logger.Error(string.Format("Error parsing the xml. Method: {0}", MethodBase.GetCurrentMethod()), ex);
                }

                // On success this is the rewritten document that CreateHtml expects as its input.
                return _xmldoc;
            }

            /// <summary>
            /// Creates Complete Html from XDocument
            /// </summary>
            /// <param name="xmlDocNewsStoryXml">The XmlDocument for processing</param>
            /// <param name="quoteList">The List of Quotes from Quote Subscription for the NewsStory</param>
            /// <param name="theme">The Theme (Color Scheme) for the NewStories</param>
            /// <returns>The Complete Html String</returns>
            public string CreateHtml(XDocument xmlDocNewsStoryXml, List<Quote> quoteList, string theme)
            {
                XNamespace meta                   = XmlNameSpace;
                // Each lookup falls back to string.Empty, which leaves relative paths such as
                // "/darkStyle.css" in the page rather than failing.
                string strCssDir                  = GetUrl(CssPath);
                string strImgDir                  = GetUrl(ImagePath);
                string strCallToAction            = GetUrl(ThirdPartyLegal); 

                StringBuilder sbStory             = new StringBuilder();

                string hedline                    = string.Empty;
                string htmlStory                  = string.Empty;
                string copyright                  = string.Empty;
                string resource                   = string.Empty;
                // Stays at DateTime's default value unless the publication time is reached and
                // parsed.
                DateTime publicationDateTime      = new DateTime();

                #region Extract News Story Xml Into Strings For Each HTML Tag
                // Any required element missing from document/nitf/head/title,
                // document/nitf/body/body.content or the meta Resource chain throws
                // NullReferenceException, which is caught by the outer handler, so CreateHtml
                // returns string.Empty.
                try
                {
                    // The title is stored on the instance as well as being used for the page, so
                    // StoryTitle reflects the last story rendered.
                    this.StoryTitle = xmlDocNewsStoryXml.Element(Document).Element(Nitf).Element(Head).Element(Title).Value;
                    //hedline is optional, may not be included in every doc => lookup only
                    //If no headline is present init to string.Empty
                    XElement element = xmlDocNewsStoryXml.Element(Document).
                                                   Element(Nitf).
                                                   Element(Body).
                                                   Element(BodyHead);
                    // body.head and hedline are both optional; the null checks let a story without
                    // them render with an empty headline.
                    element = element != null ? element.Element(HeadLine) : null;
                    if (element != null)
                    {
                        hedline = element.Value;
                    }

                    // ToString serialises the providerName element itself, markup included, unlike
                    // the other fields, which use Value.
                    resource = xmlDocNewsStoryXml.Element(Document).
                                                  Element(meta + Resource).
                                                  Element(meta + ProviderName).ToString();

                    string dtpublicationTime = xmlDocNewsStoryXml.Element(Document).
                                                         Element(meta + Resource).
                                                         Element(meta + PublicationTime).Value;

                    // Convert.ToDateTime uses the current culture, and a format it cannot read
                    // throws FormatException, which ends up in the outer catch.
                    publicationDateTime = Convert.ToDateTime(dtpublicationTime);
                    string publicationDate = publicationDateTime.ToShortDateString();
                    string publicationClockTime = publicationDateTime.ToShortTimeString();
                    // Rebuilds the display stamp as "<short time> ET <short date>" in the current
                    // culture, for example "2:30 PM ET " followed by the short date.
                    dtpublicationTime = publicationClockTime + ET + publicationDate;
                    var quotesRow = string.Empty;
                    // The quote table is optional: with no quotes, or if building it fails,
                    // quotesRow stays empty and the story still renders.
                    if (quoteList != null && quoteList.Count > 0)
                    {
                        try
                        {
                            quotesRow = this.GetQuoteTable(quoteList, theme).ToString();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error Creating Quote Table : ParseXML",ex);
                        }
                    }

                    // The whole body.content element is serialised, so its own tags wrap the story
                    // text in the page.
                    sbStory.Append(xmlDocNewsStoryXml.Element(Document).
                                                      Element(Nitf).
                                                      Element(Body).
                                                      Element(BodyContent).ToString());
                    
                     _xmlnodes = xmlDocNewsStoryXml.Element(Document).
                                                    Element(meta + Resource).
                                                    Elements(meta + VendorData);

                    if (_xmlnodes != null)
                    {
                        foreach (XElement vendorData in _xmlnodes)
                        {
                            // Matching is done on an upper-cased copy so the marker is found in
                            // any case, but the CSS itself is cut from the original text and keeps
                            // its case.
                            if (vendorData.Value.ToUpper().Contains(BizWireCss))
                            {
                                sbStory.Append(StyleOpenTag);
                                // The CSS starts one character after the last marker occurrence.
                                // The marker is 12 characters long, so a marker at index 5 puts
                                // the CSS at 5 + 12 + 1 = 18.
                                sbStory.Append(vendorData.Value. Substring(vendorData.Value.ToUpper().LastIndexOf(BizWireCss) + BizWireCss.Length + 1));
                                sbStory.Append(StyleCloseTag);
                                // Only the first vendorData entry carrying the marker contributes
                                // a stylesheet.
                                break;
                            }
                        }
                    }
                    element = xmlDocNewsStoryXml.Element(Document).Element(meta + Resource).
                                                   Element(meta + CopyRight);
                    if (element != null)
                    {
                        copyright = element.Value;
                    }
                   
                    #endregion Extract News Story Xml Into Strings For Each HTML Tag

                    #region  Create Complete HTML
                    // The property names of this object are the variables that ParseAsTemplate
                    // merges into the embedded template.
                    var storyWindowData    = new StoryWindowData
                        {
                            Title                     = this.StoryTitle,
                            ThemeCssUri               = string.Format("{0}/{1}{2}", strCssDir, theme, "Style.css"),
                            ThirdPartyContentTermsOfUseUri = strCallToAction,
                            ImageUri                  = string.Format("{0}/", strImgDir),
                            ThemeimageUri             = string.Format("{0}/{1}_", strImgDir,theme),
                            Headline                  = hedline,
                            HeadlineTimestamp         = string.Format("{0} {1}", resource.ToUpper(), dtpublicationTime),
                            QuoteTable                = quotesRow,
                            StoryBody                 = sbStory.ToString(),
                            LegalDisclaimer           = copyright
                        };

                    try
                    {
                        // GetManifestResourceStream returns null for an unknown resource name, and
                        // the StreamReader constructor then throws, which is caught here and
                        // leaves htmlStory empty.
                        using (var reader = new System.IO.StreamReader(typeof(NewsStoryParser).Assembly.GetManifestResourceStream(NewsModulePathWPF)))
                        {
                            string parserHtml = reader.ReadToEnd();
                            htmlStory = StringOperations.ParseAsTemplate(parserHtml, storyWindowData);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A template failure is logged separately from data failures, but both
                        // leave the result as string.Empty.
                        this.Logger.Error(string.Format("Error Reading  the Template. Method: {0} ", System.Reflection.MethodBase.GetCurrentMethod()), ex);
                    }

                    #endregion Create Complete HTML
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Error Creating the News Story HTML. Method: {0}", System.Reflection.MethodBase.GetCurrentMethod()), ex);
                }

                // Either the full page or string.Empty; callers cannot tell which failure occurred
                // except through the log.
                return htmlStory;
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Scans the configuration for the environment-dependent endpoint.
            /// </summary>
            /// <returns>The URL component of the target endpoint; otherwise, empty string.</returns>
            private string GetUrl(string endPointKey)
            {
                // Without configuration, every URL is empty and only a debug message is written.
                if (Config != null)
                {
                    string endPointUrl;
                    var dictionary = Config.GetDictionary(NewsStoryDictionary);

                    // Keys are the csspath, imagepath and thirdpartylegal constants; a missing key
                    // gives string.Empty rather than an exception.
                    if (dictionary.TryGetValue(endPointKey, out endPointUrl))
                    {
                        return endPointUrl;
                    }

                    this.Logger.Debug("EndPoint " + endPointKey + "Not Found");
                    return string.Empty;
                }

                this.Logger.Debug(string.Format("Cannot Access Configuration File to get the Css/Images. Method: {0}", System.Reflection.MethodBase.GetCurrentMethod()));
                return string.Empty;
            }

            /// <summary>
            /// Creates the html portion of the Quote Related to the News Story
            /// </summary>
            /// <param name="quoteList">The list of News Story related quotes</param>
            /// <param name="theme">The application theme used as part of CSS URI (bright or dark)</param>
            /// <returns>String Builder Object containing the Quotes (Formated Html)</returns>
            private StringBuilder GetQuoteTable(List<Quote> quoteList, string theme)
            {
                string lastQuoteDate   = string.Empty;
                string lastQuoteTime   = string.Empty;
                // Starting from MinValue means any quote with a parsed time replaces it, while
                // quotes with blank date and time never set the footer.
                DateTime lastQuoteDateTime = DateTime.MinValue;
                var quoteListFiltered  = new List<Quote>();
                var sbStory            = new StringBuilder();

                if (quoteList == null)
                {
                    this.Logger.Debug(string.Format("{0} : The specified reference to a list of news-related quotes is null", System.Reflection.MethodBase.GetCurrentMethod()));
                }

                if (quoteList.Count == 0)
                {
                    this.Logger.Debug(string.Format("{0} : The specified list of news-related quotes is empty.", System.Reflection.MethodBase.GetCurrentMethod()));
                }
                                                  
                foreach (Quote quote in quoteList)
                {
                    // Joins the date and time with a space, so a quote with neither gives " ",
                    // which is skipped below and keeps a MinValue time.
                    var dateTime        = string.Format("{0} {1}", quote.LastDate, quote.LastTime);
                    DateTime quoteTime  = DateTime.MinValue;

                    try
                    {
                        // Only non-blank strings are parsed; a blank pair keeps the quote in the
                        // table with no timestamp.
                        if (dateTime != null && dateTime != string.Empty && dateTime != " ")
                            quoteTime = DateTime.Parse(dateTime);
                    }
                    catch (Exception ex)
                    {
                          this.Logger.Error(string.Format("{0} : News-related quote for, '{1}', contains an invalid date and time.", System.Reflection.MethodBase.GetCurrentMethod(), ex));
                          // Quotes whose date and time fail to parse are dropped from the table
                          // entirely, not just from the timestamp.
                          continue;
                    }

                    quoteListFiltered.Add(quote);

                    // Keeps the date and time strings of the newest quote for the "QUOTES AS OF"
                    // footer.
                    if (quoteTime > lastQuoteDateTime)
                    {
                        lastQuoteDateTime = quoteTime;
                        lastQuoteDate = quote.LastDate;
                        lastQuoteTime = quote.LastTime;

                    }
                }

                if (quoteListFiltered.Count == 0)
                {
                    this.Logger.Debug("The specified list of news-related quotes contains none assigned valid date/time values.");
                }

                    // Produces "<imgdir>/<theme>_", to which "up.gif" or "down.gif" is appended
                    // for tick arrows.
                    string imageUrl = string.Format("{0}/{1}_", GetUrl(ImagePath) ,theme);

                   
                    // The header and footer are written even when no quote survives filtering,
                    // giving an empty table with an "as of" line.
                    sbStory.Append("<DIV id=\"y-article-related\" class=\"mod-group\">");
                    sbStory.Append("<DIV class=\"ofxTable\">");
                    sbStory.Append("<TABLE id=\"yfi_ms_accordion\" >");
                    sbStory.Append("<THEAD>");
                    sbStory.Append("<TR class=\"ofxSolidLine\">");
                    sbStory.Append("<TH>Symbol</TH>");
                    sbStory.Append("<TH class=\"ofxRight\">Last</TH>");
                    sbStory.Append("<TH class=\"ofxRight\">Price Change</TH>");
                    sbStory.Append("</TR>");
                    sbStory.Append("</THEAD>");

                    foreach (Quote quote in quoteListFiltered)
                    {
                        var priceChange = string.Empty;
                        var priceSymbol = string.Empty;
                        // Above the close price the cell gets the up class and a "+" before both
                        // numbers. Change 0.5 and ChangePercent 5 become "+0.5 (+5%)". Below the
                        // close price it gets the down class with no added sign; when equal there
                        // is no class and no sign.
                        if (quote.LastPrice > quote.ClosePrice)
                        {
                            priceChange = "ofxChangeUp";
                            priceSymbol = "+";
                        }
                        else if (quote.LastPrice < quote.ClosePrice)
                        {
                            priceChange = "ofxChangeDown";
                        }
                        
                        sbStory.Append("<TR class=\"ofxDottedLine\">");
                        sbStory.Append("<td class=\"ofxQuoteLink\">");
                        sbStory.Append(quote.Security.Symbol);
                        sbStory.Append("</td>");
                        sbStory.Append("<TD class=\"ofxRight\"><SPAN id=\"yfs_l10_axp\">");
                        sbStory.Append(quote.LastPrice);
                        // Tick "U" or "D" adds an arrow image inside the price span before closing
                        // it; any other tick closes the span without an image.
                        if ("U".Equals(quote.Tick))
                        {
                            sbStory.Append("<img src=" + "\"" + imageUrl + "up.gif\" alt=\"up\" width=\"8\" height=\"9\">" + "</SPAN>");
                        }
                        else if ("D".Equals(quote.Tick))
                        {
                            sbStory.Append("<img src=" + "\"" + imageUrl + "down.gif\" alt=\"down\" width=\"8\" height=\"9\">" + "</SPAN>");
                        }
                        else
                        {
                            sbStory.Append("</SPAN>");
                        }

                        sbStory.Append("</TD>");
                        // priceChange is prepended to ofxRight, so an unchanged price yields class
                        // " ofxRight".
                        sbStory.Append("<TD class=\"" + priceChange + " ofxRight\"><SPAN id=\"yfs_c10_axp\">");
                        sbStory.Append(priceSymbol);
                        sbStory.Append(Convert.ToString(quote.Change));
                        sbStory.Append(" (");
                        sbStory.Append(priceSymbol);
                        sbStory.Append(Convert.ToString(quote.ChangePercent));
                        sbStory.Append("%)</SPAN>" + "</TD>");
                        sbStory.Append("</TR>");    
                    }
                    sbStory.Append("<TR class=\"ofxAsOfDate\">");
                    sbStory.Append("<TD class=\"ofxRight\" colspan=\"3\">");
                    // Uses the newest parsed quote's strings; with no dated quote both are empty
                    // and the line reads "QUOTES AS OF  ET  ".
                    sbStory.Append(string.Format("QUOTES AS OF {0} ET {1} ", lastQuoteTime.ToUpper(), lastQuoteDate));
                    sbStory.Append("</td>");
                    sbStory.Append("</TR>");
                    sbStory.Append("</TABLE>");
                    sbStory.Append("</DIV>");
                    sbStory.Append("</DIV>");
                    
                    // The builder is returned unconverted; CreateHtml calls ToString on it.
                    return sbStory;

            }
            #endregion private Methods
        }
        /// <summary>
        /// Enumerates become variables to be merged into the News Parser html template
        /// </summary>
        public class StoryWindowData
        {
            /// <summary>
            /// Title, Headline, HeadlineTimestamp and LegalDisclaimer hold text, the Uri properties
            /// hold configured paths, and QuoteTable and StoryBody hold ready-made HTML.
            /// </summary>
            public string Title { get; set; }
            public string ThemeCssUri { get; set; }
            public string ThirdPartyContentTermsOfUseUri { get; set; }
            public string ImageUri { get; set; }
            public string ThemeimageUri { get; set; }
            public string Headline { get; set; }
            public string HeadlineTimestamp { get; set; }
            public string QuoteTable { get; set; }
            public string StoryBody { get; set; }
            public string LegalDisclaimer { get; set; }
        }
}
