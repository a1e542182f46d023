/*
 * Fetches session data over HTTP and turns the returned XML into an ActivData result. Execute
 * passes the "ActiveSessionEndpoint" URL and two callbacks to the base class's Update. On success,
 * ProcessActiveDataAsync builds the time-zone maps and session id, stores GMT conversion data on
 * the injected SessionModel, and then completes the request. On error, the request completes with
 * null. Both parsers do nothing unless a dataSources element exists and its incompleteData
 * attribute reads false; a missing attribute counts as incomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Because of NonShared creation, the container makes a new instance for each import.
    /// </summary>
    [Export(typeof(IActivSessionService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ActivSessionService : BaseHttpService, IActivSessionService, IService<object, ActivData>
    {
        // XML Tags
        private const string DataSourcesTag = "dataSources";
        /// <summary>
        /// The dataSources element carries incompleteData as an attribute. sessionData, MAP,
        /// GMTConversion and Day are elements, and the remaining names are attributes read from
        /// those elements.
        /// </summary>
        private const string SessionDataTag = "sessionData";
        private const string IsIncompleteTag = "incompleteData";
        private const string MAPTag = "MAP";
        private const string GMTConversionTag = "GMTConversion";
        private const string CurrentOffsetTag = "CurrentOffSet";
        private const string AlternateOffsetTag = "AlternateOffSet";
        private const string AlternateDateTag = "AlternateDate";
        private const string NameTag = "Name";
        private const string CountryTag = "Country";
        private const string TZ_WinTag = "TZ_Win";
        private const string TypeTag = "Type";
        private const string ExchangeTag = "Exchange";
        private const string DayTag = "Day";
        private const string OffsetTag = "Offset";
        private const string DateTag = "Date";

        private ILog _logger;
        /// <summary>
        /// The injected session model, written by ExtractGMTInformation.
        /// </summary>
        private SessionModel _sessionModelData;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivSessionService" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="sessionModelData">The session model data.</param>
        [ImportingConstructor]
        public ActivSessionService(IConfiguration configuration,
                                                            ILog logger, SessionModel sessionModelData)
            : base(configuration, logger)
        {
            _logger = logger;
            _sessionModelData = sessionModelData;
        }

        #region IService<object, ActivData> Members

        /// <summary>
        /// Executes the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Execute(Request<object, ActivData> request)
        {
            // The request sends no extra arguments.
            Dictionary<string, object> requestArgs = new Dictionary<string, object>();

            // The "ActiveSessionEndpoint" key must exist in the base class's _endpoints.
            base.Update(_endpoints["ActiveSessionEndpoint"], request,
                                      requestArgs,
                                        ProcessActiveDataAsync,
                                        HandleActiveDataExceptionAsync);
        }

        /// <summary>
        /// Processes the active data async.
        /// </summary>
        /// <param name="asyncContext">The async context.</param>
        private void ProcessActiveDataAsync(HttpServiceContext<object, ActivData> asyncContext)
        {
            ActivData activData = CreateActiveData(asyncContext.Context.XmlData);
            // GMT data is stored before InvokeComplete, so the session model is already updated
            // when completion callbacks run.
            ExtractGMTInformation(asyncContext.Context.XmlData);
            asyncContext.Request.InvokeComplete(activData);
        }

        /// <summary>
        /// Handles the active data exception async.
        /// </summary>
        /// <param name="asyncContext">The async context.</param>
        private void HandleActiveDataExceptionAsync(HttpServiceContext<object, ActivData> asyncContext)
        {
            // Failures complete the request with null rather than an exception, so callers must
            // check for null.
            asyncContext.Request.InvokeComplete(null);
        }

        /// <summary>
        /// Creates the active data.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        private ActivData CreateActiveData(XDocument document)
        {
            ActivData result = new ActivData();

            // A null document or root yields an empty ActivData rather than null.
            if (document != null && document.Root != null)
            {
                XElement dataSourcesElement = document.Root.Element(DataSourcesTag);

                // The default of true means a missing incompleteData attribute is treated as
                // incomplete, and no maps or session id are read.
                if (dataSourcesElement != null && dataSourcesElement.GetAttrValue<bool>(IsIncompleteTag, true, Convert.ToBoolean) == false)
                {
                    // Descendants searches the whole subtree, so MAP elements at any depth under
                    // dataSources are collected, and so are Day elements under each MAP. The query
                    // is deferred and runs when AddRange enumerates it.
                    var maps = from item in dataSourcesElement.Descendants(MAPTag)
                               select new ActivTimeZone
                               {
                                   Name = item.GetAttrValue(NameTag),
                                   Country = item.GetAttrValue(CountryTag),
                                   Exchange = item.GetAttrValue(ExchangeTag),
                                   Type = item.GetAttrValue(TypeTag),
                                   TZ_Win = item.GetAttrValue(TZ_WinTag),
                                   OffsetList = (from offset in item.Descendants(DayTag)
                                                 select new OffSetMap
                                                 {
                                                     // A missing Date attribute gives default(DateTime).
                                                     OffsetDate = offset.GetAttrValue(DateTag, default(DateTime), Convert.ToDateTime),
                                                     OffsetString = offset.GetAttrValue(OffsetTag),
                                                 }).ToList()
                               };
                    if (maps != null)
                    {
                        result.TimeZoneList.AddRange(maps);
                    }

                    // Only a direct sessionData child is read; an element with no text gives an
                    // empty session id.
                    XElement sessionDataElement = dataSourcesElement.Element(SessionDataTag);
                    if (sessionDataElement != null && sessionDataElement.Value != null)
                    {
                        result.SessionId = sessionDataElement.Value;
                        
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts the GMT information.
        /// </summary>
        /// <param name="document">The document.</param>
        private void ExtractGMTInformation(XDocument document)
        {
            XElement dataSourcesElement = document.Root.Element(DataSourcesTag);

            if (dataSourcesElement != null && dataSourcesElement.GetAttrValue<bool>(IsIncompleteTag, true, Convert.ToBoolean) == false)
            {
                XElement gMTConversionElement = dataSourcesElement.Element(GMTConversionTag);
                if (gMTConversionElement != null)
                {
                    // Missing offset attributes default to 0.
                    GMTData gMTObject = new GMTData(gMTConversionElement.GetAttrValue<int>(CurrentOffsetTag, 0, Convert.ToInt32),
                        gMTConversionElement.GetAttrValue<int>(AlternateOffsetTag, 0, Convert.ToInt32),
                        gMTConversionElement.GetAttrValue<DateTime>(AlternateDateTag, Convert.ToDateTime));

                    if (gMTObject != null)
                    {
                        // Each successful parse replaces the previous GMT info. If the
                        // GMTConversion element is absent, the earlier value is kept.
                        _sessionModelData.GMTTimeInfo = gMTObject;
                    }
                }
            }
        } 
        #endregion
        }
}
