/*
 * Exchanges user preferences with a remote SOAP endpoint and keeps them in a shared preference
 * data store. A fetch builds a GET envelope listing the requested names and sends it through the
 * base class's Update with a success and a failure callback. On success, the returned rows are
 * parsed into the store, versions are set, every imported migration runs and changed entries are
 * flagged dirty. A save gathers dirty entries allowed for the current product into a MODIFY
 * envelope, and its success callback clears the dirty flags. The Execute methods and the callbacks
 * all lock on the instance, and each request is completed through InvokeComplete, either directly
 * or from the callback handed to Update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using IConfiguration = Tellevex.Kali.Common.Abstractions.IConfiguration;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// This service handles the communication between the client and the server for operations related
    /// to EDB preference messages.
    /// </summary>
    [Export(typeof (IPreferenceService))]
    [PartCreationPolicy(CreationPolicy.Shared)]

    public class PreferenceService : BaseHttpService, IPreferenceService
    {
        #region constants

        /// string constants used for HTTP message manipulations.

        private const string RowTag = "ROW";
        /// <summary>
        /// Child element names read from each ROW of a GET reply, all qualified with Namespace
        /// before lookup.
        /// </summary>
        private const string NameTag = "PREFERENCE_NM_CD";
        private const string VersionTag = "PREFERENCE_VERSION_NO";
        private const string ValueTag = "PREFERENCE_VAL_TXT";

        /// <summary>
        /// ParseErrorsInPreferenceServiceResponse looks these up under ErrorNamespace; finding any
        /// Error element makes a fetch report ErrorMessage.
        /// </summary>
        private const string Errortag = "Error";
        private const string ErrorCodetag = "ErrorCode";

        /// <summary>
        /// Marker strings placed in the Response of a successful fetch so the caller knows which
        /// migration applies: full defaults when no profile rows arrived, or layout migration when
        /// ATPWEB was asked for but not returned.
        /// </summary>
        private const string MigratePreferences = "MigratePreferences";
        private const string MigrateLayoutPreferences = "MigrateLayoutPreferences";

        /// <summary>
        /// Response text for a fetch whose reply holds error elements; the status stays Error in
        /// that case.
        /// </summary>
        private const string ErrorMessage = "Error in getting Prefernces";

        /// <summary>
        /// Key into the base class's _endpoints map; the same endpoint serves both fetch and save.
        /// </summary>
        private const string PREFERENCES_ENDPOINT = "EdbPreferencesPassthroEndpoint";

        /// <summary>
        /// String.Format template for a save, where {0} receives the concatenated PREFERENCES_ITEM
        /// elements. The doubled braces come out as single braces after formatting, so the literal
        /// ${rt.az.uuid} is sent as the user id text.
        /// </summary>
        private const string MODIFY_PREF_REQUEST_TEMPLATE = @"<?xml version='1.0' encoding='UTF-8'?>
                                <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
                                    <soapenv:Header>
                                    <ServiceInputHeader soapenv:mustUnderstand='1' xmlns='http://brokerage.example/ns/fbc/messages/2003-08'>
                                        <ServiceName>MODIFY_PERSON_PREFERENCES</ServiceName>
                                        <ConsumerRole/>
                                    </ServiceInputHeader>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    <MODIFY_PERSON_PREFERENCES xmlns='http://brokerage.example/ns/edb/service/IPCSubWSServices/2003-08'>
                                        <USER_ID>${{rt.az.uuid}}</USER_ID>
                                        <ID_TYPE>SID</ID_TYPE>
                                        <REALM/>
                                        <APPLICATION_NM>SOLVENOR</APPLICATION_NM>
                                        <ACTION>MODIFY</ACTION>
                                        <PREFERENCES>{0}</PREFERENCES>
                                    </MODIFY_PERSON_PREFERENCES>
                                    </soapenv:Body>
                                </soapenv:Envelope>";

        /// <summary>
        /// Fetch template, where {0} receives one PREFERENCE_TEMPLATE block per requested type;
        /// braces are escaped the same way as in the save template.
        /// </summary>
        private const string GET_PREF_REQUEST_TEMPLATE = @"<?xml version='1.0' encoding='UTF-8'?>
                                    <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
                                      <soapenv:Header>
                                        <fbc:ServiceInputHeader soapenv:mustUnderstand='1' xmlns:fbc='http://brokerage.example/ns/fbc/messages/2003-08'>
                                          <ServiceName xsi:type='xsd:string'>GET_PERSON_PREFERENCES</ServiceName>
                                          <TimeOut xsi:type='xsd:string'>120</TimeOut>
                                          <ReturnPerfStats xsi:type='xsd:boolean'>false</ReturnPerfStats>
                                        </fbc:ServiceInputHeader>
                                      </soapenv:Header>
                                      <soapenv:Body>
                                        <GET_PERSON_PREFERENCES xmlns='http://brokerage.example/ns/edb/services/SOLVENORServices/2003-08'>
                                          <USER_ID>${{rt.az.uuid}}</USER_ID>
                                          <ID_TYPE>SID</ID_TYPE>
                                          <APPLICATION_NM>SOLVENOR</APPLICATION_NM>
                                          <PREFERENCES>
                                            {0}
                                          </PREFERENCES>
                                        </GET_PERSON_PREFERENCES>
                                      </soapenv:Body>
                                    </soapenv:Envelope>";

        /// <summary>
        /// One entry per requested type: {0} is the name from NameOf and {1} is the version.
        /// </summary>
        private const string PREFERENCE_TEMPLATE = @"<PREFERENCE>
                                        <PREFERENCE_NAME_CD>{0}</PREFERENCE_NAME_CD>
                                        <VERSION_NO>{1}</VERSION_NO>
                                    </PREFERENCE>
                                    ";

        //Migration did not exist in v1, preferences values defaulted to 4.0 
        private const string PREFERENCE_VERSION = "4.0";

        #endregion

        // Data-Members and properties
        private ILog _logger;
        /// <summary>
        /// Store keyed by PreferenceType. Indexing, enumeration, Serialize and Deserialize all go
        /// through it, and every use here happens under the instance lock.
        /// </summary>
        private IPreferenceDataStore _preferenceDataStore;

        
        /// <summary>
        /// The string converts implicitly to an XNamespace; adding a tag name to it gives the
        /// qualified XName used by Descendants and Element.
        /// </summary>
        private XNamespace Namespace = "http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08";
        private XNamespace ErrorNamespace = "http://brokerage.example/ns/fbc/messages/2003-08";

        /// <summary>
        /// Set by MEF composition. Its ProductId decides which profile is saved and which one is
        /// migrated, so it must be set before a save or a reply is parsed, since both read it.
        /// </summary>
        [Import]
        public SessionModel SessionModelData { get; set; }

        /// <summary>
        /// Every exported migration is imported. Because each is wrapped in Lazy, an instance is
        /// created only when its Value is first read during reply parsing.
        /// </summary>
        [ImportMany(typeof(IPreferenceMigration))]
        public IEnumerable<Lazy<IPreferenceMigration>> PreferencesToMigrate { get; set; }

        /// <summary>
        /// CallBack function to synchronize the execution on the object.
        /// </summary>
        /// <typeparam name="P"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        private AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            // Wraps a callback so it runs inside lock(this), the same lock the Execute methods
            // take. The callbacks write to the store and complete requests, so this keeps them
            // from interleaving with an Execute on another thread. Monitor locks are reentrant, so
            // a callback run on the calling thread while Execute still holds the lock does not
            // deadlock.
            return context =>
                       {
                           lock (this)
                           {
                               action(context);
                           }
                       };
        }

        /// <summary>
        /// Constructor that takes IOC instance and log objects.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="logger"></param>

        [ImportingConstructor]
        public PreferenceService([Import]IConfiguration configuration, [Import]ILog logger, [Import] IPreferenceDataStore preferenceDataStore)
            : base(configuration,logger)
        {
            // The base class receives its own reference; this copy is used by the failure and save
            // callbacks, while reply parsing logs through Logger.
            _logger = logger;
            _preferenceDataStore = preferenceDataStore;
        }
       

        /// <summary>
        /// Requests the given preference types from the server.
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<PreferenceType[], ResponseWrapper<object>> request)
        {
            // Held while the request is built and dispatched, so the request is built without
            // another Execute or callback touching this instance.
            lock (this)
            {
                var values = new Dictionary<string, object>();
                var preferenceNames = new StringBuilder();

                // Adds one PREFERENCE block per requested type, in request order; an empty array
                // gives an empty PREFERENCES element. For example, [ATB, ATP] yields two blocks
                // named ATB and ATP, each with version 4.0.
                for (int i = 0; i < request.RequestParams.Length; i++)
                {
                    preferenceNames.AppendFormat(PREFERENCE_TEMPLATE, NameOf(request.RequestParams[i]), PREFERENCE_VERSION);
                }

                // The whole envelope travels as the single REQUEST_XML value. The success callback
                // parses the reply, while the failure callback only logs and reports Error.
                values.Add("REQUEST_XML", string.Format(GET_PREF_REQUEST_TEMPLATE, preferenceNames));

                Update(_endpoints[PREFERENCES_ENDPOINT], request, values, this.GetShuntedAction<PreferenceType[], ResponseWrapper<object>>(LoadPreferencesResponseAsync), this.GetShuntedAction<PreferenceType[], ResponseWrapper<object>>(HandleATExceptionAsync), "");
            }
        }

        /// <summary>
        /// Serializes the requested preference and reports whether any data was produced.
        /// </summary>
        /// <param name="request"></param>

        public void Execute(Request<PreferenceType, ResponseWrapper<bool>> request)
        {
            lock(this)
            {
                // No server call is made here: the store entry for the requested type is
                // serialized, and only whether that text is blank decides the status.
                var strData = _preferenceDataStore.Serialize(_preferenceDataStore[request.RequestParams]);
                
                if (!string.IsNullOrWhiteSpace(strData))
                {
                    // Response is true in both branches, so callers must read Status rather than
                    // Response to tell data from no data.
                    request.InvokeComplete(new ResponseWrapper<bool>(null)
                    {
                        Status = ResponseStatusCode.Successful,
                        Response = true
                    });
                }
                else
                {
                    // Blank or whitespace-only output is reported as NoData.
                    request.InvokeComplete(new ResponseWrapper<bool>(null)
                    {
                        Status = ResponseStatusCode.NoData,
                        Response = true
                    });
                }
            }
        }

        /// <summary>
        /// Saves all modified preferences to the server.
        /// </summary>
        /// <param name="request"></param>

        public void Execute(Request<object, ResponseWrapper<bool>> request)
        {
            lock (this)
            {
                // Count() is the LINQ extension over the store's enumeration; an empty store
                // completes at once with NoData.
                if (_preferenceDataStore.Count() > 0)
                {
                    var values = new Dictionary<string, object>();
                    var preferencesToUpdate = new StringBuilder();

                    // Enumerates key/value pairs; StringBuilder.Append formats preference.Value
                    // through its ToString into the CDATA section.
                    foreach (var preference in _preferenceDataStore)
                    {
                        // Only dirty entries are candidates, so clean entries are never sent.
                        if (_preferenceDataStore[preference.Key].DirtyFlag)
                        {
                            // ATB and OASIMULATEDPOS are always saved. ATPWEB is saved only for
                            // the solvenor product, and ATP only for the atp product. A dirty
                            // preference for the other product stays dirty and is not sent.
                            if (preference.Key == PreferenceType.ATB ||
                                preference.Key == PreferenceType.OASIMULATEDPOS ||
                                (preference.Key == PreferenceType.ATPWEB &&
                                   SessionModelData.ProductId == ProductId.Solvenor) ||
                                (preference.Key == PreferenceType.ATP &&
                                    SessionModelData.ProductId == ProductId.ActiveTrader))
                            {
                                // Each item carries the name, the fixed version 4.0 and the value.
                                // For example, a dirty ATB entry becomes an item with
                                // PREFERENCE_NM_CD ATB, PREFERENCE_VERSION 4.0 and the value
                                // inside CDATA.
                                preferencesToUpdate.Append("<PREFERENCES_ITEM><PREFERENCE_NM_CD>");
                                preferencesToUpdate.Append(NameOf(preference.Key));
                                preferencesToUpdate.Append("</PREFERENCE_NM_CD><PREFERENCE_VERSION>");
                                preferencesToUpdate.Append(PREFERENCE_VERSION);
                                preferencesToUpdate.Append("</PREFERENCE_VERSION><PREFERENCE_VAL_TXT><![CDATA[");
                                preferencesToUpdate.Append(preference.Value);
                                preferencesToUpdate.Append("]]></PREFERENCE_VAL_TXT></PREFERENCES_ITEM>");
                            }
                        }
                    }

                    // If nothing qualified because every entry was clean or held by the product
                    // filter, the request completes with NoData and nothing is sent.
                    if (preferencesToUpdate.Length > 0)
                    {
                        values.Add("REQUEST_XML", String.Format(MODIFY_PREF_REQUEST_TEMPLATE, preferencesToUpdate.ToString()));
                        // On success, ProcessUpdatePreferencesAsync clears the dirty flags; on
                        // failure they stay set, so a later save sends those entries again.
                        Update(_endpoints[PREFERENCES_ENDPOINT], request, values, this.GetShuntedAction<object, ResponseWrapper<bool>>(ProcessUpdatePreferencesAsync), this.GetShuntedAction<object, ResponseWrapper<bool>>(HandleUpdatePreferencesAsync), "");
                    }
                    else
                    {
                        request.InvokeComplete(new ResponseWrapper<bool>(null)
                        {
                            Status = ResponseStatusCode.NoData,
                            Response = true
                        });
                    }
                }
                else
                {
                    request.InvokeComplete(new ResponseWrapper<bool>(null)
                    {
                        Status = ResponseStatusCode.NoData,
                        Response = true
                    });
                }
            }
        }

        /// <summary>
        /// This method handles the data marshalling(deserialization)
        /// </summary>
        /// <param name="xmlData"></param>
        /// Once it is completely deserialized, the call back method on the request object is called(send notification to the UI)
        
        protected void LoadPreferencesResponseAsync(HttpServiceContext<PreferenceType[], ResponseWrapper<object>> asyncContext)
        {
            // The parsed reply document, supplied by the base class through the context.
            var xmlData = asyncContext.Context.XmlData;

            // Status starts as Error, so an early return after server errors, a null document or
            // an exception all leave Error; only the fully handled paths set Successful.
            var response = new ResponseWrapper<object>(Logger) { Status = ResponseStatusCode.Error };

            try
            {
                if (xmlData != null)
                {
                    var requestParams = asyncContext.Request.RequestParams;

                    // Any error element ends parsing here, leaving the store unchanged.
                    if (ParseErrorsInPreferenceServiceResponse(xmlData))
                    {
                        response.Response = ErrorMessage;
                        return;
                    }

                    // Only the first requested type is checked. Saved tickets and orders skip row
                    // parsing, and the raw document is returned as the response.
                    // So does All, whose document the login migrates the old preferences from.
                    if (requestParams.Length > 0 && (requestParams[0] == PreferenceType.SavedTickets || requestParams[0] == PreferenceType.SavedOrders ||
                                                     requestParams[0] == PreferenceType.All))
                    {
                        // The raw document is handed back as is: the store is untouched and no
                        // migration runs.
                        response.Response = xmlData;
                        response.Status = ResponseStatusCode.Successful;
                        return;
                    }

                    // rowsRetrieved becomes true for a known profile row other than OASIMULATEDPOS
                    // that has both a name and a value; loadedFromOldPrefs becomes true only when
                    // such an ATPWEB row was loaded.
                    bool rowsRetrieved = false;
                    bool loadedFromOldPrefs = false;

                    // Rows are found at any depth. If the same name appears twice, or as both ATB
                    // and ActiveTrader, the later row is deserialized into the same entry after
                    // the earlier one.
                    foreach (var rowElement in xmlData.Descendants(Namespace + RowTag))
                    {
                        if (rowElement != null)
                        {
                            var nameElem = rowElement.Element(Namespace + NameTag);
                            // A missing child gives an empty string, so a row lacking a name or a
                            // value falls to the empty-preferences log branch.
                            var strName = (nameElem != null) ? nameElem.Value : string.Empty;

                            var valueElem = rowElement.Element(Namespace + ValueTag);
                            var strValue = (valueElem != null) ? valueElem.Value : string.Empty;

                            var versionElem = rowElement.Element(Namespace + VersionTag);
                            var strVersion = (versionElem != null) ? versionElem.Value : string.Empty;

                            // Logged for every row, including rows that are later skipped.
                            this.Logger.Info(MethodBase.GetCurrentMethod(), string.Format("Received preferences for {0} {1}", strName, strVersion));

                            if (!string.IsNullOrWhiteSpace(strName) && !string.IsNullOrWhiteSpace(strValue))
                            {
                                PreferenceData preferenceData = null;

                                // ATB is saved under its name; the server may also send it as
                                // "ActiveTrader". Any other name is ignored.
                                switch (strName)
                                {
                                    case "ATB":
                                    case "ActiveTrader":
                                        preferenceData = _preferenceDataStore[PreferenceType.ATB];
                                        break;
                                    case "OASIMULATEDPOS":
                                        preferenceData = _preferenceDataStore[PreferenceType.OASIMULATEDPOS];
                                        break;
                                    case "ATP":
                                        preferenceData = _preferenceDataStore[PreferenceType.ATP];
                                        break;
                                    case "ATPWEB":
                                        preferenceData = _preferenceDataStore[PreferenceType.ATPWEB];
                                        loadedFromOldPrefs = true;
                                        break;
                                }

                                if (preferenceData != null)
                                {
                                    // Deserializes into the existing store entry, so that object
                                    // is updated in place rather than replaced.
                                    _preferenceDataStore.Deserialize(strValue, preferenceData);

                                    // Version.TryParse needs at least a major and a minor part, so
                                    // a bare major is padded: "6" becomes "6.0" and parses to 6.0,
                                    // while "4.0" is left as is. An empty version becomes ".0",
                                    // fails to parse, and the entry keeps its previous version.
                                    if (!strVersion.Contains('.'))
                                    {
                                        strVersion = string.Format("{0}.0",strVersion);
                                    }

                                    Version version;
                                    if (Version.TryParse(strVersion, out version))
                                    {
                                        preferenceData.version = version;
                                    }                                    
                                    
                                    // OASIMULATEDPOS alone does not count as profile data, so a
                                    // reply holding only that row still ends with
                                    // MigratePreferences.
                                    if (strName != "OASIMULATEDPOS")
                                    {
                                        rowsRetrieved = true;
                                    }
                                }
                            }
                            else
                            {
                                this.Logger.Info(MethodBase.GetCurrentMethod(), string.Format("{0} Preferences found but empty. Loading defaults", strName));
                            }
                        }
                    }

                    // For example, with a request of [ATB, ATPWEB] and a reply holding only an ATB
                    // row, rowsRetrieved is true and loadedFromOldPrefs false, so the response
                    // becomes MigrateLayoutPreferences. When neither branch applies, Response is
                    // left unset.
                    if (requestParams.Contains(PreferenceType.ATPWEB) && !loadedFromOldPrefs && rowsRetrieved != false)
                    {
                        //ATPWEB preferences was requested but not found, but we retrieved some prefrences - lets check v4 for potential migration of v6 values
                        this.Logger.Debug(MethodBase.GetCurrentMethod(), string.Format("ATPWEB preferences not found. Loading Layouts from V4"));
                        response.Response = MigrateLayoutPreferences;
                    }
                    else if (!rowsRetrieved)
                    {
                        this.Logger.Debug(MethodBase.GetCurrentMethod(), string.Format("No preferences found. Loading defaults"));
                        response.Response = MigratePreferences;
                    }
                    // The migration source is ATP when ProductId is ActiveTrader and ATPWEB
                    // otherwise; the target version always comes from ATB.
                    var preferenceToMigrate = (SessionModelData.ProductId == ProductId.ActiveTrader) ? PreferenceType.ATP : PreferenceType.ATPWEB;

                    // Both versions are read once, before any migration runs, so every migration
                    // receives the same pair of arguments.
                    var fromPreferenceVersion = _preferenceDataStore[preferenceToMigrate].version;
                    var toPreferenceVersion = _preferenceDataStore[PreferenceType.ATB].version;
                    var migrationOccurred = false;

                    foreach (var preferenceMigration in PreferencesToMigrate)
                    {
                        // result is computed before the OR, so every migration runs even after an
                        // earlier one has reported true.
                        var result = preferenceMigration.Value.MigratePreferences(toPreferenceVersion,fromPreferenceVersion);
                        //Any migration that ran marks the preferences for saving
                        migrationOccurred = migrationOccurred || result;
                    }

                    if (migrationOccurred)
                    {
                        // Marking both the source and ATB dirty makes the next save send them,
                        // still subject to the product filter in the save Execute.
                        _preferenceDataStore[preferenceToMigrate].DirtyFlag = true;
                        //                        Manually force ATB into "dirty" state to push down changes from migration
                        _preferenceDataStore[PreferenceType.ATB].DirtyFlag = true;
                    }

                    // Successful is set even when Response holds a migration marker; callers tell
                    // the cases apart by Response.
                    response.Status = ResponseStatusCode.Successful;
                }
            }
            catch (Exception ex)
            {
                if (xmlData == null)
                {
                    this.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Failed to read preferences - empty data set was received"));
                }
                else
                {
                    // The raw document and the stack trace are logged; finally then completes the
                    // request with Error.
                    this.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Failed to read preferences {0} - {1}", xmlData, ex.StackTrace));
                }
                response.Status = ResponseStatusCode.Error;
            }
            finally
            {
                // Also runs after the returns inside try, so every path through this method
                // completes the request once.
                asyncContext.Request.InvokeComplete(response);
            }
        }

        protected void HandleATExceptionAsync(HttpServiceContext<PreferenceType[], ResponseWrapper<object>> asyncContext)
        {
            // Failure callback for a fetch: it completes with Error and no data, and the store is
            // unchanged.
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving OLTX Preferences");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<object>(null)
            {
                Status = ResponseStatusCode.Error
            });
        }

        protected void ProcessUpdatePreferencesAsync(HttpServiceContext<object, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Info(MethodBase.GetCurrentMethod(), "Updated Preferences");
            // Clears the flag on every dirty entry, including dirty entries the product filter
            // left out of the request.
            foreach (var storedValue in _preferenceDataStore)
            {
                if (_preferenceDataStore[storedValue.Key].DirtyFlag)
                {
                    _preferenceDataStore[storedValue.Key].DirtyFlag = false;
                }
            }
            // Response is not set here and keeps its default value.
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
            {
                Status = ResponseStatusCode.Successful
            });
        }
        protected void HandleUpdatePreferencesAsync(HttpServiceContext<object, ResponseWrapper<bool>> asyncContext)
        {
            // Logged at Info level; the dirty flags stay set.
            _logger.Info(MethodBase.GetCurrentMethod(), "Error updating preferences");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
            {
                Status = ResponseStatusCode.Error
            });
        }

        /// <summary>
        /// The name a type is asked for and saved under. A profile has several names in the enum
        /// (its categories), of which ToString may give any, so its own is written here.
        /// </summary>
        private static string NameOf(PreferenceType type)
        {
            // The four profile types get fixed names; every other type uses the enum value's
            // ToString.
            switch (type)
            {
                case PreferenceType.ATB: return "ATB";
                case PreferenceType.ATP: return "ATP";
                case PreferenceType.ATPWEB: return "ATPWEB";
                case PreferenceType.OASIMULATEDPOS: return "OASIMULATEDPOS";
                default: return type.ToString();
            }
        }

        /// <summary>
        /// This method is to be used to identify any errors happened on the service call
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        private bool ParseErrorsInPreferenceServiceResponse(XDocument xmlData)
        {
            bool errorsPresent = false;

            // Every Error element under ErrorNamespace anywhere in the document is logged with its
            // ErrorCode, not just the first; a single one is enough to return true.
            foreach (var errorElement in xmlData.Descendants(ErrorNamespace + Errortag))
            {
                Logger.Error(MethodBase.GetCurrentMethod(), string.Format("ErrorCode : {0}", errorElement.GetElemValue(ErrorNamespace + ErrorCodetag)));
                errorsPresent = true;
            }
            return errorsPresent;
        }
    }
}
