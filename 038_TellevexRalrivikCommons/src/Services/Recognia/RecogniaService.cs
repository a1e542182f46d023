/*
 * Sends requests to a remote Recognia API, parses the XML replies into typed results, and reports
 * every outcome through the onCompleted and onError callbacks rather than return values. Most
 * public methods validate the request, fill a query-string template, split the result at its first
 * "?" into an endpoint and a body, and post the body with a fresh HttpPostClient. Each of those
 * methods attaches a completion handler that removes itself in its finally block. Event lists are
 * fetched instead with a WebClient GET, and event types are read from an embedded resource on a
 * background task. The static event serializer is the only state that calls share.
 */
namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Commons.Composition.Attributes;
    using Commons.Extensions;

    /// <summary>
    /// Registered for composition as the IRecogniaService implementation named "Default".
    /// </summary>
    [ExportService(typeof(IRecogniaService), Name = "Default")]
    public class RecogniaService : IRecogniaService
    {
        // /api/education?eti=<The event type id of the description>&uid=<Your user id> &cid=<Your Group id> & pwd=<Your password>.
        private const string DescriptionQueryStringFormat = @"{0}/api/education?eti={1}{2}";

        // /api/education?tpg=events&uid=<Your user id>&cid=<Your Group id>&pwd=<your password>
        private const string DescriptionsQueryStringFormat = @"{0}/api/education?tpg=events{1}";

        // /api/stops?sch=charting&rsk=<1.5|3|4.5>&per=<I5|I15|D|W|M>&str=<yyyy-mm-dd>&end=<yyyy-mm-dd>&sym=<symbol>[:<exchange 1>:<exchange 2>:..:<exchange n>]&uid=<Your User Id>&cid=<Your Group Id>&pwd=<Your Password>
        private const string StopsQueryStringFormat = @"{0}/api/stops?sch=charting&rsk={1}&per={2}&str={3}&end={4}&sym={5}{6}{7}";

        // /api/supportandresistance?trm=<100|250|500>&per=<D|W|M>&srd=<yyyy-mm-dd>&sym=<symbol>[:<exchange 1>:<exchange 2>:<exchange 3>]&uid=<Your User Id>&cid=<Your Group Id>&pwd=<Your Password>
        private const string SupportResistanceQueryStringFormat = @"{0}/api/supportandresistance?trm={1}&per={2}&srd={3}&sym={4}{5}{6}";

        // uid=<Your User Id>&cid=<Your Group Id>&pwd=<Your Password>
        private const string UserInfoQueryStringFormat = @"&uid={0}&cid={1}&pwd={2}";

        // exc=<exchange 1>:<exchange 2>
        private const string ExchangeInfoQueryStringFormat = @"&exc={0}";

        /// <summary>
        /// {0} is the endpoint base and {1} the symbol; this template is fetched by GET in
        /// GetRecogniaEvents and gets no user info appended.
        /// </summary>
        private const string AnticipatedEventQueryStringFormat = @"{0}/partner/api/RecogniaAnticipatedEvents.asp?symbol={1}";

        /// <summary>
        /// Filled the same way as the anticipated-event template, and its reply goes through the
        /// same parsing path.
        /// </summary>
        private const string TechnicalEventQueryStringFormat = @"{0}/partner/api/RecogniaTechnicalEvents.asp?symbol={1}";

        /// <summary>
        /// Built once and shared by every event deserialization, including the parallel tasks
        /// started in GetRecogniaEvents.
        /// </summary>
        private static readonly XmlSerializer EventSerializer = new XmlSerializer(typeof(RecogniaEvent));
        
        public void GetTechnicalEvents(RecogniaEventRequest request, Action<List<RecogniaEvent>> onCompleted, Action<RecogniaError> onError)
        {
            // The only difference from GetAnticipatedEvents is the URL template passed on.
            GetRecogniaEvents(request, TechnicalEventQueryStringFormat, onCompleted, onError);
        }

        public void GetAnticipatedEvents(RecogniaEventRequest request, Action<List<RecogniaEvent>> onCompleted, Action<RecogniaError> onError)
        {
            // Shares all validation, fetching and parsing with GetTechnicalEvents; only the
            // template differs.
            GetRecogniaEvents(request, AnticipatedEventQueryStringFormat, onCompleted, onError);
        }

        public void GetSurportResistance(RecogniaSupportResistanceRequest request, Action<List<RecogniaSupportResistance>> onCompleted, Action<RecogniaError> onError)
        {
            // Validation and formatting run synchronously, so bad input throws to the caller
            // instead of reaching onError.
            Validate(request);
            string queryString = string.Format(
                SupportResistanceQueryStringFormat,
                request.EndPoint,
                ConvertTradingHorizon(request.TradingHorizon),
                ConvertPricePeriod(request.PricePeriod),
                request.CalculationDate.ToString("yyyy-MM-dd"),
                request.Symbol,
                GenerateExchangeList(request.Exchanges),
                GenerateUserInfoQueryString(request));

            // A new client per call means this handler sees only this request's completion.
            HttpPostClient<string, string> client = CreateHttpPostClient();
            // The split uses the first "?", so one inside EndPoint would cut there. An index of 0
            // means an empty endpoint, and a "?" in the last position means an empty query; both
            // are rejected.
            int endpointDelimiter = queryString.IndexOf("?");
            if (endpointDelimiter <= 0 || endpointDelimiter >= (queryString.Length - 1))
            {
                throw new ArgumentException("Invalid EndPoint or missing necessary query string.");
            }

            string endpoint = queryString.Substring(0, endpointDelimiter);
            string query = queryString.Substring(endpointDelimiter + 1);

            // Declared outside the handler so the finally block can close it whether or not
            // parsing succeeded.
            XmlReader reader = null;

            // Assigned null first so the lambda can refer to itself and unsubscribe once it has
            // run.
            EventHandler<Tellevex.Ralrivik.Commons.EventArgs<string>> completedEventHandler = null;
            completedEventHandler = (sender, args) =>
                {
                    try
                    {
                        // Trimming drops leading whitespace, which would otherwise make an XML
                        // declaration at the start of the reply fail to parse.
                        reader = XmlReader.Create(new StringReader(args.EventData.Trim()));
                        XDocument xDocument = XDocument.Load(reader);
                        // Namespaces are stripped because the lookups below use plain names, which
                        // match only elements that have no namespace.
                        xDocument.Root.RemoveNamespaces();

                        XElement headerElement = xDocument.Root.Descendants("header").FirstOrDefault();
                        XElement errorsElement = xDocument.Root.Descendants("errors").FirstOrDefault();
                        // A "header" element marks a well-formed reply. An "errors" element counts
                        // as a failure only when it contains at least one "parameter"; without one
                        // the reply is treated as a success.
                        if (headerElement != null)
                        {
                            if (errorsElement != null && errorsElement.Descendants("parameter").Count() > 0)
                            {
                                CallOnError(onError, GetErrorMessages(errorsElement));
                            }
                            else
                            {
                                // Descendants matches support_and_resistance elements at any depth
                                // under the root.
                                List<XElement> supportResistanceLevels = xDocument.Root.Descendants("support_and_resistance").ToList();
                                List<RecogniaSupportResistance> levels = new List<RecogniaSupportResistance>();
                                if (supportResistanceLevels.Count > 0)
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(RecogniaSupportResistance));
                                    supportResistanceLevels.ForEach(node =>
                                        {
                                            // Each node is deserialized on its own through its own
                                            // reader, so the elements can sit anywhere in the
                                            // tree.
                                            var supportResistance = (RecogniaSupportResistance)serializer.Deserialize(node.CreateReader());
                                            // The horizon is copied from the request onto every
                                            // parsed level.
                                            supportResistance.TradingHorizon = request.TradingHorizon;
                                            levels.Add(supportResistance);
                                        });
                                }

                                // When no levels are found, onCompleted still receives an empty
                                // list.
                                if (onCompleted != null)
                                {
                                    onCompleted(levels);
                                }
                            }
                        }
                        else
                        {
                            CallOnError(onError, "Invalid xml format.");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception lands here, including one thrown by onCompleted itself, so
                        // onError can follow a call that already completed.
                        CallOnError(onError, "Failed to get Recognia Support/Resistance levels.");
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }

                        // Detaching lets the handler run only once and drops the client's
                        // reference to this closure.
                        client.PostCompleted -= completedEventHandler;
                    }
                };

            // The handler is attached before Post so that it is already in place when the
            // completion event fires.
            client.PostCompleted += completedEventHandler;
            client.Post(new Uri(endpoint), query);
        }

        public void GetStops(RecogniaStopsRequest request, Action<List<RecogniaStop>> onCompleted, Action<RecogniaError> onError)
        {
            Validate(request);
            // "0.#" with the invariant culture gives "1.5", "3" or "4.5", always with a dot as the
            // decimal separator. The dates use "yyyy-MM-dd", and exchanges and user info are
            // appended after the symbol, as in GetSurportResistance.
            string queryString = string.Format(
                StopsQueryStringFormat,
                request.EndPoint,
                ConvertStopRiskFactor(request.RiskFactor).ToString("0.#", CultureInfo.InvariantCulture),
                ConvertPricePeriod(request.PricePeriod),
                request.StartDate.ToString("yyyy-MM-dd"),
                request.EndDate.ToString("yyyy-MM-dd"),
                request.Symbol,
                GenerateExchangeList(request.Exchanges),
                GenerateUserInfoQueryString(request));

            HttpPostClient<string, string> client = CreateHttpPostClient();
            // The same split rule applies as for support/resistance: a "?" at the start or end of
            // the string is rejected.
            int endpointDelimiter = queryString.IndexOf("?");
            if (endpointDelimiter <= 0 || endpointDelimiter >= (queryString.Length - 1))
            {
                throw new ArgumentException("Invalid EndPoint or missing necessary query string.");
            }

            string endpoint = queryString.Substring(0, endpointDelimiter);
            string query = queryString.Substring(endpointDelimiter + 1);

            XmlReader reader = null;

            EventHandler<Tellevex.Ralrivik.Commons.EventArgs<string>> completedEventHandler = null;
            completedEventHandler = (sender, args) =>
            {
                try
                {
                    reader = XmlReader.Create(new StringReader(args.EventData.Trim()));
                    XDocument xDocument = XDocument.Load(reader);
                    xDocument.Root.RemoveNamespaces();

                    XElement headerElement = xDocument.Root.Descendants("header").FirstOrDefault();
                    XElement errorsElement = xDocument.Root.Descendants("errors").FirstOrDefault();
                    if (headerElement != null)
                    {
                        if (errorsElement != null && errorsElement.Descendants("parameter").Count() > 0)
                        {
                            CallOnError(onError, GetErrorMessages(errorsElement));
                        }
                        else
                        {
                            // Every "stop" element anywhere under the root is a candidate.
                            List<XElement> stopElements = xDocument.Root.Descendants("stop").ToList();
                            List<RecogniaStop> stops = new List<RecogniaStop>();
                            if (stopElements.Count > 0)
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(RecogniaStop));
                                stopElements.ForEach(node =>
                                    {
                                        // A stop with neither an "upper" nor a "lower" descendant
                                        // is skipped, so the list can be shorter than the number
                                        // of stop elements.
                                        if (node.Descendants("upper").Count() > 0 || node.Descendants("lower").Count() > 0)
                                        {
                                            var stop = (RecogniaStop)serializer.Deserialize(node.CreateReader());
                                            // The risk factor and period are copied from the
                                            // request onto each stop.
                                            stop.RiskFactor = request.RiskFactor;
                                            stop.PricePeriod = request.PricePeriod;
                                            stops.Add(stop);
                                        }
                                    });
                            }

                            if (onCompleted != null)
                            {
                                // This can be an empty list if every stop element was skipped.
                                onCompleted(stops);
                            }
                        }
                    }
                    else
                    {
                        CallOnError(onError, "Invalid xml format.");
                    }
                }
                catch (Exception)
                {
                    // Parse failures and exceptions thrown by onCompleted both end here with this
                    // fixed message.
                    CallOnError(onError, "Failed to get Recognia Stops.");
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    client.PostCompleted -= completedEventHandler;
                }
            };

            client.PostCompleted += completedEventHandler;
            client.Post(new Uri(endpoint), query);
        }

        public void GetEventTypes(RecogniaEventTypeRequest request, Action<RecogniaEventTypes> onCompleted, Action<RecogniaError> onError)
        {
            // The resource is loaded on a thread-pool task, so both callbacks run on that task's
            // thread. The request argument is not read.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // When onCompleted is null, nothing is loaded and onError is never called.
                    if (onCompleted != null)
                    {
                        // If no resource has this name, the stream is null and XDocument.Load
                        // throws, which turns into the onError call below.
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Tellevex.Ralrivik.Commons.Recognia.Service.RecogniaEventTypes.xml"))
                        {
                            XDocument xDocument = XDocument.Load(stream);
                            XmlSerializer serializer = new XmlSerializer(typeof(RecogniaEventTypes));
                            // The "as" cast yields null instead of throwing if the result is not
                            // RecogniaEventTypes.
                            onCompleted(serializer.Deserialize(xDocument.CreateReader()) as RecogniaEventTypes);
                        }
                    }
                }
                catch (Exception)
                {
                    CallOnError(onError, "Failed to load Recognia event types.");
                }
            });
        }

        public void GetEventTypeDescription(RecogniaEventTypeDescriptionRequest request, Action<string> onCompleted, Action<RecogniaError> onError)
        {
            Validate(request);
            string queryString = string.Format(DescriptionQueryStringFormat, request.EndPoint, request.EventTypeId, GenerateUserInfoQueryString(request));
            HttpPostClient<string, string> client = CreateHttpPostClient();

            int endpointDelimiter = queryString.IndexOf("?");
            if (endpointDelimiter <= 0 || endpointDelimiter >= (queryString.Length - 1))
            {
                throw new ArgumentException("Invalid EndPoint or missing necessary query string.");
            }

            string endpoint = queryString.Substring(0, endpointDelimiter);
            string query = queryString.Substring(endpointDelimiter + 1);

            XmlReader reader = null;
            EventHandler<Tellevex.Ralrivik.Commons.EventArgs<string>> completedEventHandler = null;
            completedEventHandler = (sender, args) =>
                {
                    try
                    {
                        reader = XmlReader.Create(new StringReader(args.EventData.Trim()));
                        XDocument xDocument = XDocument.Load(reader);
                        xDocument.Root.RemoveNamespaces();

                        XElement headerElement = xDocument.Root.Descendants("header").FirstOrDefault();
                        XElement errorsElement = xDocument.Root.Descendants("errors").FirstOrDefault();
                        if (headerElement != null)
                        {
                            if (errorsElement != null && errorsElement.Descendants("parameter").Count() > 0)
                            {
                                CallOnError(onError, GetErrorMessages(errorsElement));
                            }
                            else
                            {
                                // Only the first "description" element anywhere in the reply is
                                // used. If there is none, the reply counts as malformed even
                                // though the header was present.
                                XElement descriptionElement = xDocument.Root.Descendants("description").FirstOrDefault();
                                if (descriptionElement != null)
                                {
                                    if (onCompleted != null)
                                    {
                                        // The text is the newline-joined paragraphs built by
                                        // GetDescription, and it can be empty.
                                        onCompleted(GetDescription(descriptionElement));
                                    }
                                }
                                else
                                {
                                    CallOnError(onError, "Invalid xml format.");
                                }
                            }
                        }
                        else
                        {
                            CallOnError(onError, "Invalid xml format.");
                        }
                    }
                    catch (Exception)
                    {
                        CallOnError(onError, "Failed to get Recognia event type description.");
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }

                        client.PostCompleted -= completedEventHandler;
                    }
                };

            client.PostCompleted += completedEventHandler;
            client.Post(new Uri(endpoint), query);
        }

        public void GetEventTypeDescriptions(RecogniaRequest request, Action<IDictionary<string, string>> onCompleted, Action<RecogniaError> onError)
        {
            // /api/education?tpg=events&uid=<Your user id>&cid=<Your Group id>&pwd=<your password>
            Validate(request);
            string queryString = string.Format(DescriptionsQueryStringFormat, request.EndPoint, GenerateUserInfoQueryString(request));
            HttpPostClient<string, string> client = CreateHttpPostClient();

            int endpointDelimiter = queryString.IndexOf("?");
            if (endpointDelimiter <= 0 || endpointDelimiter >= (queryString.Length - 1))
            {
                throw new ArgumentException("Invalid EndPoint or missing necessary query string.");
            }

            string endpoint = queryString.Substring(0, endpointDelimiter);
            string query = queryString.Substring(endpointDelimiter + 1);

            XmlReader reader = null;
            EventHandler<Tellevex.Ralrivik.Commons.EventArgs<string>> completedEventHandler = null;
            completedEventHandler = (sender, args) =>
                {
                    try
                    {
                        reader = XmlReader.Create(new StringReader(args.EventData.Trim()));
                        XDocument xDocument = XDocument.Load(reader);
                        xDocument.Root.RemoveNamespaces();

                        XElement headerElement = xDocument.Root.Descendants("header").FirstOrDefault();
                        XElement errorsElement = xDocument.Root.Descendants("errors").FirstOrDefault();
                        if (headerElement != null)
                        {
                            if (errorsElement != null && errorsElement.Descendants("parameter").Count() > 0)
                            {
                                CallOnError(onError, GetErrorMessages(errorsElement));
                            }
                            else
                            {
                                // Keys are topic ids and values are the descriptions built by
                                // GetDescription.
                                Dictionary<string, string> descriptions = new Dictionary<string, string>();
                                List<XElement> topicElements = xDocument.Root.Descendants("topic").ToList();
                                // A topic is skipped if it has no direct "id" child, a blank id,
                                // or no "description" descendant. When ids repeat, the last topic
                                // wins, because the indexer overwrites.
                                topicElements.ForEach(topic =>
                                    {
                                        var idElement = topic.Element("id");
                                        if (idElement != null)
                                        {
                                            var id = idElement.Value;
                                            if (!string.IsNullOrWhiteSpace(id))
                                            {
                                                var descriptionElement = topic.Descendants("description").FirstOrDefault();
                                                if (descriptionElement != null)
                                                {
                                                    descriptions[id] = GetDescription(descriptionElement);
                                                }
                                            }
                                        }
                                    });
                                if (onCompleted != null)
                                {
                                    // This can be an empty dictionary if no topic qualified.
                                    onCompleted(descriptions);
                                }
                            }
                        }
                        else
                        {
                            CallOnError(onError, "Invalid xml format.");
                        }
                    }
                    catch (Exception)
                    {
                        CallOnError(onError, "Failed to get Recognia all event type's description.");
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }

                        client.PostCompleted -= completedEventHandler;
                    }
                };

            client.PostCompleted += completedEventHandler;
            client.Post(new Uri(endpoint), query);
        }

        #region Private methods

        /// <summary>
        /// This fetches by GET with a WebClient, not by POST. No user info is added, and the symbol
        /// is inserted into the URL as given.
        /// </summary>
        private void GetRecogniaEvents(RecogniaEventRequest request, string queryStringFormat, Action<List<RecogniaEvent>> onCompleted, Action<RecogniaError> onError)
        {
            Validate(request);
            // A new WebClient per call means the handler sees only this download.
            WebClient client = new WebClient();
            string uri = string.Format(queryStringFormat, request.EndPoint, request.Symbol);
            XmlReader reader = null;

            DownloadStringCompletedEventHandler completedEventHandler = null;
            completedEventHandler = (sender, downloadEvent) =>
            {
                try
                {
                    // Reading Result throws when the download failed or was cancelled; that
                    // exception is caught below and reported as a generic failure.
                    reader = XmlReader.Create(new StringReader(downloadEvent.Result.Trim()));

                    XDocument xDocument = XDocument.Load(reader);
                    xDocument.Root.RemoveNamespaces();
                    // Event replies have no header check; the root element must be named "data"
                    // instead.
                    if (xDocument.Root.Name == "data")
                    {
                        // The root is normalized by the Trim and RemoveEmptyElements extensions
                        // before event nodes are selected.
                        xDocument.Root.Trim(true);
                        xDocument.Root.RemoveEmptyElements(true);
                        List<XElement> eventNodes = xDocument.Root.Descendants("event").ToList();
                        List<RecogniaEvent> events = new List<RecogniaEvent>();
                        if (eventNodes.Count > 0)
                        {
                            // Each event node is deserialized on its own task. The shared list is
                            // filled under a lock because List is not thread-safe.
                            var tasks = new List<Task>();
                            object locker = new object();
                            eventNodes.ForEach(node =>
                            {
                                var task = Task.Factory.StartNew(() =>
                                {
                                    var recogniaEvent = (RecogniaEvent)EventSerializer.Deserialize(node.CreateReader());
                                    lock (locker)
                                    {
                                        // Events are added in the order their tasks finish, so the
                                        // list need not follow document order.
                                        events.Add(recogniaEvent);
                                    }
                                });

                                tasks.Add(task);
                            });

                            // WaitAll blocks the completion handler until every node is parsed. If
                            // any task fails, it throws an AggregateException, which becomes
                            // onError.
                            Task.WaitAll(tasks.ToArray());
                        }

                        if (onCompleted != null)
                        {
                            onCompleted(events);
                        }
                    }
                    else
                    {
                        CallOnError(onError, "Invalid xml format.");
                    }
                }
                catch (Exception)
                {
                    CallOnError(onError, "Failed to get Recognia events.");
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    client.DownloadStringCompleted -= completedEventHandler;
                }
            };

            client.DownloadStringCompleted += completedEventHandler;
            // The handler is attached before the download starts so that the completion cannot be
            // missed.
            client.DownloadStringAsync(new Uri(uri));
        }

        /// <summary>
        /// Every request path runs this check. Because it throws first on a null request, the
        /// derived overloads can then read Symbol without a null check.
        /// </summary>
        private static void Validate(RecogniaRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("You must pass a request object for parameters.");
            }

            if (string.IsNullOrWhiteSpace(request.EndPoint))
            {
                throw new ArgumentException("Invalid EndPoint. You must pass a value for the endpoint.");
            }
        }

        /// <summary>
        /// Overloads are picked by the static type of the argument. Descriptions need only the
        /// endpoint check, while the symbol-based requests add a non-blank Symbol check.
        /// </summary>
        private static void Validate(RecogniaEventTypeDescriptionRequest request)
        {
            Validate(request as RecogniaRequest);
        }

        private static void Validate(RecogniaStopsRequest request)
        {
            Validate(request as RecogniaRequest);
            if (string.IsNullOrWhiteSpace(request.Symbol))
            {
                throw new ArgumentException("Invalid Symbol. You must pass a value for the symbol.");
            }
        }

        private static void Validate(RecogniaSupportResistanceRequest request)
        {
            Validate(request as RecogniaRequest);
            if (string.IsNullOrWhiteSpace(request.Symbol))
            {
                throw new ArgumentException("Invalid Symbol. You must pass a value for the symbol.");
            }
        }

        private static void Validate(RecogniaEventRequest request)
        {
            Validate(request as RecogniaRequest);
            if (string.IsNullOrWhiteSpace(request.Symbol))
            {
                throw new ArgumentException("Invalid Symbol. You must pass a value for the symbol.");
            }
        }

        /// <summary>
        /// The risk factor becomes the rsk parameter: Tight→1.5, Medium→3, Loose→4.5. Any other
        /// value, for example one cast from an int, throws.
        /// </summary>
        private static double ConvertStopRiskFactor(RecogniaStopRiskFactor riskFactor)
        {
            switch (riskFactor)
            {
                case RecogniaStopRiskFactor.Tight:
                    return 1.5d;
                case RecogniaStopRiskFactor.Medium:
                    return 3d;
                case RecogniaStopRiskFactor.Loose:
                    return 4.5d;
                default:
                    throw new ArgumentOutOfRangeException("Invalid risk factor.");
            }
        }

        /// <summary>
        /// The trading horizon becomes the trm parameter: ShortTerm→100, IntermediateTerm→250,
        /// LongTerm→500.
        /// </summary>
        private static int ConvertTradingHorizon(RecogniaEventTradingHorizon tradingHorizon)
        {
            switch (tradingHorizon)
            {
                case RecogniaEventTradingHorizon.ShortTerm:
                    return 100;
                case RecogniaEventTradingHorizon.IntermediateTerm:
                    return 250;
                case RecogniaEventTradingHorizon.LongTerm:
                    return 500;
                default:
                    throw new ArgumentOutOfRangeException("Invalid trading horizon.");
            }
        }

        /// <summary>
        /// Stop periods map to per codes, including the intraday I5 and I15.
        /// </summary>
        private static string ConvertPricePeriod(RecogniaStopPricePeriod period)
        {
            switch (period)
            {
                case RecogniaStopPricePeriod.FiveMinutes:
                    return "I5";
                case RecogniaStopPricePeriod.FifteenMinutes:
                    return "I15";
                case RecogniaStopPricePeriod.Daily:
                    return "D";
                case RecogniaStopPricePeriod.Weekly:
                    return "W";
                case RecogniaStopPricePeriod.Monthly:
                    return "M";
                default:
                    throw new ArgumentOutOfRangeException("Invalid price period.");
            }
        }

        /// <summary>
        /// Support/resistance periods have only the D, W and M codes.
        /// </summary>
        private static string ConvertPricePeriod(RecogniaSupportResistancePricePeriod period)
        {
            switch (period)
            {
                case RecogniaSupportResistancePricePeriod.Daily:
                    return "D";
                case RecogniaSupportResistancePricePeriod.Weekly:
                    return "W";
                case RecogniaSupportResistancePricePeriod.Monthly:
                    return "M";
                default:
                    throw new ArgumentOutOfRangeException("Invalid price period.");
            }
        }

        // uid=<Your User Id>&cid=<Your Group Id>&pwd=<Your Password>
        private static string GenerateUserInfoQueryString(RecogniaRequest request)
        {
            // For example, ClientUserId "u", ClientId 5 and Password "p" give
            // "&uid=u&cid=5&pwd=p". A null value formats as an empty string.
            return string.Format(UserInfoQueryStringFormat, request.ClientUserId, request.ClientId, request.Password);
        }

        // exc=<exchange 1>:<exchange 2>:<exchange n>
        private static string GenerateExchangeList(List<string> exchanges)
        {
            // A null or empty list adds no exc parameter. ["A","B"] gives "&exc=A:B".
            if (exchanges == null || exchanges.Count <= 0)
            {
                return string.Empty;
            }

            return string.Format(ExchangeInfoQueryStringFormat, string.Join(":", exchanges.ToArray()));
        }

        /// <summary>
        /// With a null onError, the error is silently dropped.
        /// </summary>
        private static void CallOnError(Action<RecogniaError> onError, string message)
        {
            if (onError != null)
            {
                onError(new RecogniaError(message));
            }
        }

        private static string GetErrorMessages(XElement element)
        {
            // Without a "count" attribute, the result is "No errors." even if parameters are
            // present.
            XAttribute countAttribute = element.Attribute("count");
            if (countAttribute == null)
            {
                return "No errors.";
            }

            try
            {
                IEnumerable<XElement> errorParameters = element.Descendants("parameter");
                StringBuilder sb = new StringBuilder();
                bool first = true;
                errorParameters.ToList().ForEach(error =>
                    {
                        // A parameter missing its "name" or "message" child causes a
                        // NullReferenceException, and the whole result becomes "Invalid xml
                        // format.".
                        string name = error.Element("name").Value;
                        string message = error.Element("message").Value;
                        // Entries where both name and message are empty are skipped. Separators go
                        // only between written entries, so ("a","bad"), ("",""), ("","m") gives
                        // "a:bad", a newline, then "m".
                        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(message))
                        {
                            if (!first)
                            {
                                sb.Append(Environment.NewLine);
                            }

                            first = false;

                            if (string.IsNullOrEmpty(name))
                            {
                                sb.Append(message);
                            }
                            else if (string.IsNullOrEmpty(message))
                            {
                                sb.Append(name);
                            }
                            else
                            {
                                sb.Append(string.Format("{0}:{1}", name, message));
                            }
                        }
                    });

                return sb.ToString();
            }
            catch (Exception)
            {
                return "Invalid xml format.";
            }
        }

        private static string GetDescription(XElement element)
        {
            StringBuilder description = new StringBuilder();
            // Only the first "long" element counts. If there is none, the result is an empty
            // string.
            var longElement = element.Descendants("long").FirstOrDefault();
            if (longElement != null)
            {
                var paragraphs = longElement.Descendants("paragraph").ToList();
                paragraphs.ForEach(paragraph =>
                    {
                        // Newlines go between paragraphs. Because the check uses the current
                        // length, an empty leading paragraph adds no separator before the next
                        // one.
                        if (description.Length > 0)
                        {
                            description.Append(Environment.NewLine);
                        }

                        description.Append(paragraph.Value);
                    });
            }

            return description.ToString();
        }

        private static HttpPostClient<string, string> CreateHttpPostClient()
        {
            return new HttpPostClient<string, string>()
                {
                    Deserialize = stream =>
                        {
                            // The whole response stream is read into one string, which the
                            // completion handlers then parse.
                            return new StreamReader(stream).ReadToEnd();
                        },
                    Serialize = (input, stream) =>
                        {
                            // The query text is written as UTF-8 bytes into the request stream as
                            // the POST body.
                            byte[] body = Encoding.UTF8.GetBytes(input);
                            stream.Write(body, 0, body.Length);
                        }
                };
        }

        #endregion
    }
}
