/*
 * Loads and saves chart preferences (saved views, drawing objects, recent indicators, default and
 * last used view names, and the current chart state) through an imported preference store. Load
 * either fetches every preference at once or a single one; Save writes each requested flag as its
 * own store entry. After a full load, views are checked against the requested version; on a
 * mismatch, preferences stored under the legacy application name and version are fetched and
 * merged in. Views stored in the legacy ChartView XML shape are detected and converted to
 * ChartPreference. Save callbacks share flag masks and an exception list, guarded by a static
 * lock, to report once all entries finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Extensions;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Exceptions;
using Tellevex.AdvancedChart.Extensions;
using Tellevex.AdvancedChart.Models;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Services.Cookie;
using Tellevex.Ralrivik.Commons.Services.Preferences;

namespace Tellevex.AdvancedChart.Services
{
    /// <summary>
    /// Shared creation policy means the container hands out one instance, so every caller works
    /// through the same imports. The static lock and serializers below would be shared across
    /// instances anyway.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportModel(typeof (IChartPreferencesService), Name = "Default")]
    public class ChartPreferencesService : IChartPreferencesService, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Used both as the message and as the inner exception's message when the cookie service
        /// reports the user is not logged in.
        /// </summary>
        private const string NotLoggedInMessage = "User not logged in.";
        /// <summary>
        /// Used when the PreferenceService import is null, which AllowDefault permits when nothing
        /// is exported.
        /// </summary>
        private const string ServiceNotAvailableMessage = "Preference service is not loaded.";

        /// <summary>
        /// Union of all six flags. Load treats a request equal to exactly this mask as a bulk load.
        /// Errors that are not tied to one entry are tagged with this mask.
        /// </summary>
        private const ChartPreferenceType AllPreferenceTypes =
            ChartPreferenceType.DrawingObjects | ChartPreferenceType.RecentIndicators |
            ChartPreferenceType.ChartViews | ChartPreferenceType.LastUsedViewName |
            ChartPreferenceType.DefaultViewName | ChartPreferenceType.CurrentChartState;

        /// <summary>
        /// Static lock guarding the saved/error masks and the exception list that parallel save
        /// callbacks update in SaveMultiplePreferences.
        /// </summary>
        private static readonly object PreferencesLock = new object();
        /// <summary>
        /// Application name and version that MergeOldPreferences sends to fetch preferences stored
        /// in the legacy format. LoadAllPreferences skips the merge when the request already uses
        /// this application name, which prevents a repeated legacy lookup.
        /// </summary>
        private static readonly string OldApplicationName = "WLCHART";
        private static readonly string OldVersion = "2.0";

        /// <summary>
        /// Built once and reused, because each XmlSerializer built with attribute overrides
        /// generates its own serialization assembly. The overrides come from ColorExtensions and
        /// let Color values serialize.
        /// </summary>
        private static XmlSerializer _chartPreferenceSerializer =
            new XmlSerializer(typeof (ChartPreference), ColorExtensions.CreateSerializationOverrides());

        /// <summary>
        /// Same caching reason as above, for the list form used by the saved-views entry.
        /// </summary>
        private static XmlSerializer _chartViewsSerializer =
            new XmlSerializer(typeof (List<ChartPreference>), ColorExtensions.CreateSerializationOverrides());

        /// <summary>
        /// AllowDefault leaves this null when no service is exported, and AllowRecomposition may
        /// swap it at runtime. For that reason, each public call re-checks it instead of relying on
        /// OnImportsSatisfied.
        /// </summary>
        [Import(typeof (IPreferenceService), AllowRecomposition = true, AllowDefault = true)]
        public IPreferenceService PreferenceService { get; set; }

        /// <summary>
        /// When this import is null, IsLoggedIn treats the user as logged in, so the login check
        /// applies only when a cookie service exists.
        /// </summary>
        [Import(typeof (ICookieService), AllowRecomposition = true, AllowDefault = true)]
        public ICookieService CookieService { get; set; }

        public void Load(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted,
                         Action<ChartPreferencesException> onError)
        {
            // Checks run in a fixed order: store availability, then login, then request shape.
            // Only the first two report through onError.
            if (!IsPreferenceServiceValid())
            {
                if (onError != null)
                {
                    // Tagged with every flag because no single preference could be attempted.
                    onError(new ChartPreferencesException(AllPreferenceTypes,
                                                          ServiceNotAvailableMessage,
                                                          new Exception(ServiceNotAvailableMessage)));
                }
                return;
            }
            if (!IsLoggedIn())
            {
                if (onError != null)
                {
                    onError(new ChartPreferencesException(AllPreferenceTypes, NotLoggedInMessage,
                                                          new Exception(NotLoggedInMessage)));
                }
                return;
            }
            // A null request, missing endpoint or None type returns without calling either
            // callback.
            if (!IsDataValid(data))
            {
                return;
            }
            // Exact equality: a request carrying, say, five of the six flags goes down the
            // single-preference path with a combined type.
            if (data.PreferenceType == AllPreferenceTypes)
            {
                LoadAllPreferences(data, onCompleted, onError);
            }
            else
            {
                LoadSinglePreference(data, onCompleted, onError);
            }
        }

        public void Save(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted)
        {
            // Save has no error callback, so failures are returned as a completed response with
            // type None, null preferences and a one-item exception list.
            if (!IsPreferenceServiceValid())
            {
                if (onCompleted != null)
                {
                    var exceptions = new List<Exception>
                                    {
                                        new ChartPreferencesException(AllPreferenceTypes, ServiceNotAvailableMessage,
                                                                      new Exception(ServiceNotAvailableMessage))
                                    };
                    onCompleted(new ChartPreferencesResponse(ChartPreferenceType.None, null, exceptions));
                }
                return;
            }
            if (!IsLoggedIn())
            {
                if (onCompleted != null)
                {
                    var exceptions = new List<Exception>
                                    {
                                        new ChartPreferencesException(AllPreferenceTypes, NotLoggedInMessage,
                                                                      new Exception(NotLoggedInMessage))
                                    };
                    onCompleted(new ChartPreferencesResponse(ChartPreferenceType.None, null, exceptions));
                }
                return;
            }
            // A request without a Preferences object cannot be serialized, so it returns with no
            // callback, just like an invalid request.
            if (!IsDataValid(data) || data.Preferences == null)
            {
                return;
            }
            // Each flag in the request becomes one store write, and onCompleted fires once all of
            // them have reported.
            SaveMultiplePreferences(data, onCompleted);
        }

        /// <summary>
        /// Fetches the whole dictionary for the request, restores it into a ChartPreferences
        /// object, and then either completes or merges in legacy data. Store failures reach onError
        /// with the store's message and no inner exception.
        /// </summary>
        private void LoadAllPreferences(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted,
                                        Action<ChartPreferencesException> onError)
        {
            PreferenceService.GetPreferences(data.PreferenceRequest, response =>
                                                                         {
                                                                             // Starts at None and gains one flag per entry that
                                                                             // restored with content, so the response reports
                                                                             // what was actually found.
                                                                             var preferenceType = ChartPreferenceType.None;
                                                                             ChartPreferences preferences =
                                                                                 RestorePreferences(response.Preferences,
                                                                                                    ref preferenceType);
                                                                             // Merges legacy data only when the request is not
                                                                             // itself the legacy application and either no views
                                                                             // were restored or the first view's version differs
                                                                             // from the requested one. For example, views read
                                                                             // from legacy XML carry version "1" after Convert,
                                                                             // so a request for any other version triggers the
                                                                             // merge.
                                                                             if (data.PreferenceRequest.ApplicationName !=
                                                                                 OldApplicationName &&
                                                                                 (preferences.ChartViews.Count <= 0 ||
                                                                                  ChartPreference.CompareVersion(
                                                                                      preferences.ChartViews[0].Version,
                                                                                      data.PreferenceRequest.Version) !=
                                                                                  0))
                                                                             {
                                                                                 // MergeOldPreferences calls onCompleted itself.
                                                                                 // onError is not passed on, so a failed legacy fetch
                                                                                 // still completes with the current data.
                                                                                 MergeOldPreferences(data, onCompleted,
                                                                                                     preferences,
                                                                                                     preferenceType);
                                                                             }
                                                                             else
                                                                             {
                                                                                 if (onCompleted != null)
                                                                                 {
                                                                                     onCompleted(new ChartPreferencesResponse
                                                                                                     (preferenceType,
                                                                                                      preferences));
                                                                                 }
                                                                             }
                                                                         }, loadException =>
                                                                                {
                                                                                    if (onError != null)
                                                                                    {
                                                                                        onError(new ChartPreferencesException
                                                                                                    (AllPreferenceTypes,
                                                                                                     loadException.
                                                                                                         Message, null));
                                                                                    }
                                                                                });
        }

        /// <summary>
        /// Runs each Restore method against the dictionary, ORs their returned flags into
        /// preferenceType, and then reconciles view names in Recomposite. Also called for the
        /// legacy dictionary in MergeOldPreferences.
        /// </summary>
        private ChartPreferences RestorePreferences(IDictionary<string, PreferenceValue> preferenceValues,
                                                    ref ChartPreferenceType preferenceType)
        {
            var preferences = new ChartPreferences();
            // Must run before the other restorers start: RestoreSavedViews, on the background
            // task, and RestoreCurrentView both copy preferences.DrawingObjects into legacy views.
            preferenceType |= RestoreDrawingObjects(preferenceValues, preferences);
            // The saved-views XML is parsed on a thread-pool task while the lighter entries are
            // restored on this thread. The task writes only ChartViews, and the other restorers
            // write other members.
            var chartViewsTask = Task.Factory.StartNew(() => RestoreSavedViews(preferenceValues, preferences));
            preferenceType |= RestoreRecentIndicators(preferenceValues, preferences);
            preferenceType |= RestoreDefaultView(preferenceValues, preferences);
            preferenceType |= RestoreLastView(preferenceValues, preferences);
            preferenceType |= RestoreCurrentView(preferenceValues, preferences);
            // Blocks until the views are parsed. Recomposite looks names up with FindView over
            // ChartViews, so it cannot run earlier.
            chartViewsTask.Wait();
            preferenceType |= chartViewsTask.Result;
            // Operates on the fully restored object and may clear name flags from preferenceType.
            Recomposite(preferences, ref preferenceType);
            return preferences;
        }

        /// <summary>
        /// Last used view marked and default view in empty if named defaulted view doesn't exist.
        /// </summary>
        private void Recomposite(ChartPreferences preferences, ref ChartPreferenceType preferenceType)
        {
            // A last used name that points at no restored view is blanked and its flag dropped.
            // For example, LastUsedViewName "Weekly" with views only "Daily" becomes empty, and
            // the response no longer claims that entry.
            if (preferenceType.HasFlag(ChartPreferenceType.LastUsedViewName) &&
                preferences.FindView(preferences.LastUsedViewName) == null)
            {
                preferences.LastUsedViewName = string.Empty;
                preferenceType &= ~ChartPreferenceType.LastUsedViewName;
            }

            // The same rule is applied to the default view name.
            if (preferenceType.HasFlag(ChartPreferenceType.DefaultViewName) &&
                preferences.FindView(preferences.DefaultViewName) == null)
            {
                preferences.DefaultViewName = string.Empty;
                preferenceType &= ~ChartPreferenceType.DefaultViewName;
            }

            // Without a stored current state, the current view starts as a copy of the default
            // view when FindView finds one. Copying keeps edits to the current view from changing
            // the saved view.
            if (!preferenceType.HasFlag(ChartPreferenceType.CurrentChartState))
            {
                var view = preferences.FindView(preferences.DefaultViewName);
                if (view != null)
                {
                    preferences.CurrentView = new ChartPreference(view);
                }
            }
        }

        /// <summary>
        /// Fetches the legacy application's preferences from the same endpoint and fills gaps in
        /// the current preferences. The current data always wins on conflicts. onCompleted is
        /// called on both success and failure of this second fetch.
        /// </summary>
        private void MergeOldPreferences(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted,
                                         ChartPreferences preferences, ChartPreferenceType preferenceType)
        {
            // Only the endpoint is carried over from the original request. Application name and
            // version are the legacy constants.
            var oldRequest = new PreferenceRequest
                             {
                                 ApplicationName = OldApplicationName,
                                 Version = OldVersion,
                                 EndPoint = data.PreferenceRequest.EndPoint
                             };
            PreferenceService.GetPreferences(oldRequest, response =>
                                                             {
                                                                 var oldPreferenceType = ChartPreferenceType.None;

                                                                 // Restoring through the same path means the legacy
                                                                 // data has already been passed through Recomposite.
                                                                 // Legacy default or last names that match no legacy
                                                                 // view are therefore already empty.
                                                                 var oldPreferences = RestorePreferences(
                                                                     response.Preferences, ref oldPreferenceType);
                                                                 // Views are merged first, so the name checks below
                                                                 // can find legacy views that were added, including
                                                                 // ones renamed with "_old".
                                                                 if (oldPreferenceType.HasFlag(
                                                                     ChartPreferenceType.ChartViews) &&
                                                                     oldPreferences.ChartViews.Count > 0)
                                                                 {
                                                                     MergeChartViews(preferences, oldPreferences,
                                                                                     ref preferenceType);
                                                                 }
                                                                 // Legacy recent indicators are used only when the
                                                                 // current list is empty. The two lists are never
                                                                 // interleaved.
                                                                 if (preferences.RecentIndicators.Count <= 0)
                                                                 {
                                                                     if (oldPreferenceType.HasFlag(
                                                                         ChartPreferenceType.RecentIndicators) &&
                                                                         oldPreferences.RecentIndicators.Count > 0)
                                                                     {
                                                                         oldPreferences.RecentIndicators.
                                                                             ForEach(indicator =>
                                                                                         {
                                                                                             preferences.
                                                                                                 RecentIndicators.Add(
                                                                                                     indicator);
                                                                                         });
                                                                         preferenceType |=
                                                                             ChartPreferenceType.RecentIndicators;
                                                                     }
                                                                 }

                                                                 // A legacy default name is adopted only if it is
                                                                 // non-empty, the current default is empty, and the
                                                                 // name resolves to a view after the merge. A current
                                                                 // default is never overwritten.
                                                                 if (oldPreferenceType.HasFlag(
                                                                     ChartPreferenceType.DefaultViewName) &&
                                                                     !string.IsNullOrEmpty(oldPreferences.
                                                                                               DefaultViewName) &&
                                                                     string.IsNullOrEmpty(preferences.
                                                                                              DefaultViewName) &&
                                                                     preferences.FindView(
                                                                         oldPreferences.DefaultViewName) != null)
                                                                 {
                                                                     preferences.DefaultViewName = oldPreferences.
                                                                         DefaultViewName;
                                                                     preferenceType |= ChartPreferenceType.
                                                                                           DefaultViewName;
                                                                 }
                                                                 // Same rule for the last used view name.
                                                                 if (oldPreferenceType.HasFlag(
                                                                     ChartPreferenceType.LastUsedViewName) &&
                                                                     !string.IsNullOrEmpty(oldPreferences.
                                                                                               LastUsedViewName) &&
                                                                     string.IsNullOrEmpty(preferences.
                                                                                              LastUsedViewName) &&
                                                                     preferences.FindView(
                                                                         oldPreferences.LastUsedViewName) != null)
                                                                 {
                                                                     preferences.LastUsedViewName = oldPreferences.
                                                                         LastUsedViewName;
                                                                     preferenceType |= ChartPreferenceType.
                                                                                           LastUsedViewName;
                                                                 }

                                                                 if (onCompleted != null)
                                                                 {
                                                                     onCompleted(
                                                                         new ChartPreferencesResponse(preferenceType,
                                                                                                      preferences));
                                                                 }
                                                             }, loadException =>
                                                                    {
                                                                        // A failed legacy fetch is not an error for the
                                                                        // caller: the already restored current preferences
                                                                        // and flags are returned unchanged.
                                                                        if (onCompleted != null)
                                                                        {
                                                                            onCompleted(
                                                                                new ChartPreferencesResponse
                                                                                    (preferenceType, preferences));
                                                                        }
                                                                    });
        }

        /// <summary>
        /// Adds every legacy view to the current list except one that matches a current view in
        /// both name and version. A name clash with a different version is resolved by renaming the
        /// legacy view.
        /// </summary>
        private void MergeChartViews(ChartPreferences preferences, ChartPreferences oldPreferences,
                                     ref ChartPreferenceType preferenceType)
        {
            foreach (var view in oldPreferences.ChartViews)
            {
                var currentView = preferences.FindView(view.ViewName);
                if (currentView != null)
                {
                    // Same name and same version is treated as the same view, so it is not added
                    // twice.
                    if (ChartPreference.CompareVersion(view.Version, currentView.Version) == 0)
                    {
                        continue;
                    }
                    // For example, current "Intraday" at version "3" and legacy "Intraday" at
                    // version "1" produce an added view named "Intraday_old".
                    var changedViewName = view.ViewName + "_old";
                    // The legacy default and last used names follow the rename. The name-adoption
                    // step in MergeOldPreferences can then point at the renamed view instead of
                    // the current one.
                    if (!string.IsNullOrEmpty(oldPreferences.DefaultViewName) &&
                        oldPreferences.DefaultViewName == view.ViewName)
                    {
                        oldPreferences.DefaultViewName = changedViewName;
                    }
                    if (!string.IsNullOrEmpty(oldPreferences.LastUsedViewName) &&
                        oldPreferences.LastUsedViewName == view.ViewName)
                    {
                        oldPreferences.LastUsedViewName = changedViewName;
                    }
                    view.ViewName = changedViewName;
                }
                // The legacy view object itself is added, including any rename, and the ChartViews
                // flag is set because the list grew.
                preferences.ChartViews.Add(view);
                preferenceType |= ChartPreferenceType.ChartViews;
            }
        }

        /// <summary>
        /// Fetches one named entry using the flag's ToName as the key, and fills only the matching
        /// member of a new ChartPreferences. The response echoes the requested type even if that
        /// entry held nothing.
        /// </summary>
        private void LoadSinglePreference(ChartPreferencesRequest data, Action<ChartPreferencesResponse> onCompleted,
                                          Action<ChartPreferencesException> onError)
        {
            PreferenceService.GetPreference(data.PreferenceRequest, data.PreferenceType.ToName(), value =>
                                                                                                      {
                                                                                                          var preferences =
                                                                                                              new
                                                                                                              ChartPreferences
                                                                                                              ();
                                                                                                          // Flags that Deserialize has no case for leave the
                                                                                                          // new object as constructed.
                                                                                                          Deserialize(
                                                                                                              data.
                                                                                                                  PreferenceType,
                                                                                                              value,
                                                                                                              preferences);
                                                                                                          if (onCompleted !=
                                                                                                              null)
                                                                                                          {
                                                                                                              onCompleted
                                                                                                                  (new
                                                                                                                   ChartPreferencesResponse
                                                                                                                   (data.
                                                                                                                        PreferenceType,
                                                                                                                    preferences
                                                                                                                   ));
                                                                                                          }
                                                                                                      }, loadException =>
                                                                                                             {
                                                                                                                 // Errors carry the requested type rather than the
                                                                                                                 // full mask, so callers can tell which entry failed.
                                                                                                                 if (onError !=
                                                                                                                     null)
                                                                                                                 {
                                                                                                                     onError
                                                                                                                         (new
                                                                                                                          ChartPreferencesException
                                                                                                                          (
                                                                                                                              data.
                                                                                                                                  PreferenceType,
                                                                                                                              loadException
                                                                                                                                  .
                                                                                                                                  Message,
                                                                                                                              null
                                                                                                                          ));
                                                                                                                 }
                                                                                                             });
        }

        /// <summary>
        /// A missing cookie service counts as logged in. Only a present service can block access.
        /// </summary>
        private bool IsLoggedIn()
        {
            return CookieService == null || CookieService.IsLoggedIn();
        }

        private bool IsPreferenceServiceValid()
        {
            return PreferenceService != null;
        }

        /// <summary>
        /// Requires a request, an inner PreferenceRequest, a non-blank endpoint and at least one
        /// flag.
        /// </summary>
        private static bool IsDataValid(ChartPreferencesRequest data)
        {
            return data != null && data.PreferenceRequest != null &&
                   !string.IsNullOrWhiteSpace(data.PreferenceRequest.EndPoint) &&
                   data.PreferenceType != ChartPreferenceType.None;
        }

        /// <summary>
        /// Starts one store write per flag and gathers the results into shared masks. The final
        /// response is sent when the saved and failed flags together equal the requested mask. For
        /// example, with ChartViews|DefaultViewName requested, if ChartViews succeeds and
        /// DefaultViewName fails, the second callback sees ChartViews|DefaultViewName and reports
        /// saved = ChartViews with one exception.
        /// </summary>
        private void SaveMultiplePreferences(ChartPreferencesRequest request, Action<ChartPreferencesResponse> onCompleted)
        {
            // Captured by every callback below. Their arguments are read inside the lock, so each
            // callback sees the masks as the others left them.
            var savedPreferenceTypes = ChartPreferenceType.None;
            var errorPreferenceTypes = ChartPreferenceType.None;
            var exceptions = new List<Exception>();

            // ToList splits the flag mask into its single flags. Each flag is serialized and sent
            // independently.
            request.PreferenceType.ToList().ForEach(preferenceType => SaveSinglePreference(preferenceType,
                                                                                           request.Preferences,
                                                                                           request.PreferenceRequest, () =>
                                                                                                                          {
                                                                                                                              lock (PreferencesLock) OnCompleted
                                                                                                                                  (preferenceType,
                                                                                                                                   request
                                                                                                                                       .
                                                                                                                                       Preferences,
                                                                                                                                   ref
                                                                                                                                   savedPreferenceTypes,
                                                                                                                                   errorPreferenceTypes
                                                                                                                                   ,
                                                                                                                                   request
                                                                                                                                       .
                                                                                                                                       PreferenceType,
                                                                                                                                   exceptions,
                                                                                                                                   onCompleted);
                                                                                                                          }, ex =>
                                                                                                                                 {
                                                                                                                                     lock (PreferencesLock) OnError
                                                                                                                                         (preferenceType,
                                                                                                                                          request
                                                                                                                                              .
                                                                                                                                              Preferences,
                                                                                                                                          ex,
                                                                                                                                          savedPreferenceTypes
                                                                                                                                          ,
                                                                                                                                          ref
                                                                                                                                          errorPreferenceTypes
                                                                                                                                          ,
                                                                                                                                          request
                                                                                                                                              .
                                                                                                                                              PreferenceType,
                                                                                                                                          exceptions,
                                                                                                                                          onCompleted);
                                                                                                                                 }));
        }

        /// <summary>
        /// Records a successful write. It fires the caller's callback only when this report
        /// completes the requested set, so one call produces at most one final response.
        /// </summary>
        private static void OnCompleted(ChartPreferenceType preferenceType, ChartPreferences preferences,
                                        ref ChartPreferenceType savedPreferenceTypes,
                                        ChartPreferenceType errorPreferenceTypes,
                                        ChartPreferenceType allPreferenceTypes, IList<Exception> exceptions,
                                        Action<ChartPreferencesResponse> onCompleted)
        {
            lock (PreferencesLock)
            {
                savedPreferenceTypes |= preferenceType;
                // The check uses equality with the requested mask rather than a count, so the
                // response waits until every requested flag has reported, as either saved or
                // failed.
                if ((savedPreferenceTypes | errorPreferenceTypes) == allPreferenceTypes && onCompleted != null)
                {
                    onCompleted(new ChartPreferencesResponse(savedPreferenceTypes, preferences, exceptions));
                }
            }
        }

        /// <summary>
        /// Records a failed write, appending an exception tagged with that flag and carrying the
        /// store's message. It then applies the same completion check as OnCompleted.
        /// </summary>
        private static void OnError(ChartPreferenceType preferenceType, ChartPreferences preferences,
                                    PreferenceError ex,
                                    ChartPreferenceType savedPreferenceTypes, ref ChartPreferenceType errorPreferenceTypes,
                                    ChartPreferenceType allPreferenceTypes, IList<Exception> exceptions,
                                    Action<ChartPreferencesResponse> onCompleted)
        {
            lock (PreferencesLock)
            {
                errorPreferenceTypes |= preferenceType;
                // The exception list is shared across callbacks and is mutated only while holding
                // PreferencesLock.
                exceptions.Add(new ChartPreferencesException(preferenceType, ex.Message, null));
                if ((savedPreferenceTypes | errorPreferenceTypes) == allPreferenceTypes && onCompleted != null)
                {
                    onCompleted(new ChartPreferencesResponse(savedPreferenceTypes, preferences, exceptions));
                }
            }
        }

        /// <summary>
        /// Serializes one member for the given flag and writes it under the flag's ToName key. The
        /// store's success and error callbacks are passed straight through.
        /// </summary>
        private void SaveSinglePreference(ChartPreferenceType type, ChartPreferences preferences,
                                          PreferenceRequest request, Action onCompleted,
                                          Action<PreferenceError> onError)
        {
            var value = Serialize(type, preferences);

            PreferenceService.SetPreference(request, type.ToName(), value, onCompleted, onError);
        }

        /// <summary>
        /// Maps a single flag to the string stored for it. Combined or unknown flags return null.
        /// </summary>
        private string Serialize(ChartPreferenceType type, ChartPreferences preferences)
        {
            switch (type)
            {
                case ChartPreferenceType.ChartViews:
                    return SerializeChartViews(preferences.ChartViews);
                case ChartPreferenceType.DrawingObjects:
                    // Drawing objects are written as an empty string under their own key.
                    return string.Empty;
                case ChartPreferenceType.DefaultViewName:
                    return preferences.DefaultViewName ?? string.Empty;
                case ChartPreferenceType.LastUsedViewName:
                    // A missing last used name falls back to the default view name.
                    return preferences.LastUsedViewName ?? preferences.DefaultViewName;
                case ChartPreferenceType.RecentIndicators:
                    return SerializeRecentIndicators(preferences.RecentIndicators);
                case ChartPreferenceType.CurrentChartState:
                    return SerializeChartView(preferences.CurrentView);
            }
            return null;
        }

        /// <summary>
        /// Inverse of Serialize for single-preference loads. DrawingObjects has no case here, so
        /// loading it alone returns an empty object.
        /// </summary>
        private void Deserialize(ChartPreferenceType type, PreferenceValue preferenceValue, ChartPreferences preferences)
        {
            switch (type)
            {
                case ChartPreferenceType.ChartViews:
                    {
                        // The stored version decides, together with the root element, whether the
                        // XML is parsed as legacy ChartView data.
                        preferences.ChartViews = DeserializeChartViews(preferenceValue.Value, preferenceValue.Version);
                        break;
                    }
                case ChartPreferenceType.LastUsedViewName:
                    {
                        preferences.LastUsedViewName = preferenceValue.Value ?? string.Empty;
                        break;
                    }
                case ChartPreferenceType.RecentIndicators:
                    {
                        preferences.RecentIndicators = DeserializeRecentIndicators(preferenceValue.Value);
                        break;
                    }
                case ChartPreferenceType.DefaultViewName:
                    {
                        // The default name is kept only when FindView resolves it among the views
                        // this object holds. This call sets no views in that case, so the name
                        // survives only if those existing views contain it.
                        preferences.DefaultViewName = preferenceValue.Value ?? string.Empty;
                        preferences.FindView(preferenceValue.Value);
                        if (preferences.FindView(preferenceValue.Value) == null)
                        {
                            preferences.DefaultViewName = string.Empty;
                        }
                        break;
                    }
                // A null or blank value gives a null current view; unparseable XML gives an empty
                // ChartPreference.
                case ChartPreferenceType.CurrentChartState:
                    {
                        preferences.CurrentView = DeserializeChartView(preferenceValue);
                        break;
                    }
            }
        }

        /// <summary>
        /// Detects the legacy saved-views XML by its root element name, which is what XmlSerializer
        /// writes for a List of ChartView. Malformed or empty text gives false rather than an
        /// exception.
        /// </summary>
        private static bool IsOldChartViews(string text)
        {
            try
            {
                using (var reader = XmlReader.Create(new StringReader(text)))
                {
                    if (reader.Read())
                    {
                        // If the first node read is the XML declaration, the reader moves past it
                        // before the element name is checked.
                        if (reader.Name.ToLower() == "xml")
                        {
                            reader.Skip();
                            if (!reader.Read())
                            {
                                return false;
                            }
                        }
                        if (reader.Name == "ArrayOfChartView")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {}

            // Any root name other than the legacy one, or a parse failure, leads here.
            return false;
        }

        /// <summary>
        /// Single-view counterpart of IsOldChartViews. XmlSerializer uses the class name ChartView
        /// as the root element of a serialized legacy view.
        /// </summary>
        private static bool IsOldChartView(string text)
        {
            try
            {
                using (var reader = XmlReader.Create(new StringReader(text)))
                {
                    if (reader.Read())
                    {
                        if (reader.Name.ToLower() == "xml")
                        {
                            reader.Skip();
                            if (!reader.Read())
                            {
                                return false;
                            }
                        }
                        if (reader.Name == "ChartView")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {}

            return false;
        }

        /// <summary>
        /// Maps one legacy ChartView into a ChartPreference holding exactly one Preference.
        /// Legacy-derived views therefore always have an element at index 0 for the drawing-object
        /// copies in the Restore methods.
        /// </summary>
        private static ChartPreference Convert(ChartView chartView)
        {
            var preference = new ChartPreference();
            var viewPreference = new Preference();
            // Converted views are stamped with the legacy version "1". LoadAllPreferences then
            // compares that stamp with the requested version when deciding whether to merge legacy
            // data.
            preference.Version = ChartView.PreferenceVersion;

            viewPreference.BarScaleValue = chartView.BarScaleValue;
            viewPreference.BarInterval = chartView.BarInterval;

            // The view name is stored both on the Preference and on the outer ChartPreference, and
            // null names become empty strings.
            viewPreference.Name = chartView.ViewName ?? string.Empty;
            preference.ViewName = viewPreference.Name;
            preference.Symbol = chartView.SymbolName ?? string.Empty;
            viewPreference.IndicatorsStr = chartView.IndicatorsStr ?? string.Empty;
            viewPreference.IsHistorySliderExpanded = chartView.IsHistorySliderExpanded;
            // Legacy events are a list of names. Each flag is set by exact, case-sensitive
            // membership, so "Dividends" would not match "Dividend".
            if (chartView.Events != null)
            {
                viewPreference.ShowDividends = chartView.Events.Contains("Dividend");
                viewPreference.ShowEarnings = chartView.Events.Contains("Earnings");
                viewPreference.ShowSplits = chartView.Events.Contains("Split");
            }
            // Legacy style names go through ChartStylesModelCollection to become current style
            // names.
            viewPreference.ChartSettings.ChartStyleName =
                ChartStylesModelCollection.ConvertToNewStyleName(chartView.ChartStyle);
            viewPreference.ChartSettings.PricingAxis = chartView.PricingAxis;
            viewPreference.ChartSettings.ShowExtendedHours = chartView.ExtendedHours;
            // Nullable legacy flags are copied only when present, otherwise the Preference's own
            // defaults stay in place.
            if (chartView.Watermark != null)
            {
                viewPreference.ChartSettings.ShowWatermark = chartView.Watermark.Value;
            }
            if (chartView.Volume != null)
            {
                viewPreference.ChartSettings.ShowVolume = chartView.Volume.Value;
            }
            if (chartView.PreviousClose != null)
            {
                viewPreference.ChartSettings.ShowPreviousClose = chartView.PreviousClose.Value;
            }
            viewPreference.ChartSettings.UpBarsBrush = chartView.UpBarsColor;
            viewPreference.ChartSettings.DownBarsBrush = chartView.DownBarsColor;
            viewPreference.ChartSettings.GridLineOpacity = chartView.GridLineOpacity;
            viewPreference.ChartSettings.WatermarkOpacity = chartView.WaterMarkOpacity;
            preference.SaveOptions.SaveChartSettings = chartView.SaveChartSettings;
            preference.SaveOptions.SaveEvents = chartView.SaveEvents;
            preference.SaveOptions.SaveIndicators = chartView.SaveIndicators;
            preference.SaveOptions.SaveTimeFrequency = chartView.SaveTimeFrequency;
            viewPreference.TimeScale.FrequencyScale = chartView.FrequencyScale;
            viewPreference.TimeScale.TimePeriod = chartView.TimePeriod;
            viewPreference.TimeScale.StateString = chartView.StateString ?? string.Empty;
            // A single Preference entry is added; the save options live on the outer object.
            preference.Preferences.Add(viewPreference);
            return preference;
        }

        /// <summary>
        /// Finds the entry stored under the flag's ToName key. A missing key returns null, which
        /// every Restore method treats like blank text.
        /// </summary>
        private static PreferenceValue LookUpPreferenceText(IDictionary<string, PreferenceValue> preferenceDic,
                                                            ChartPreferenceType preferenceType)
        {
            PreferenceValue preferenceValue;
            return !preferenceDic.TryGetValue(preferenceType.ToName(), out preferenceValue) ? null : preferenceValue;
        }

        /// <summary>
        /// Restores the saved-views list and returns the ChartViews flag whenever non-blank text
        /// was stored. The flag is returned even if parsing yields an empty list.
        /// </summary>
        private ChartPreferenceType RestoreSavedViews(IDictionary<string, PreferenceValue> dictionary,
                                                      ChartPreferences preferences)
        {
            var preferenceValue = LookUpPreferenceText(dictionary, ChartPreferenceType.ChartViews);
            if (preferenceValue == null || string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                return ChartPreferenceType.None;
            }
            preferences.ChartViews = DeserializeChartViews(preferenceValue.Value, preferenceValue.Version);
            // Only legacy-version views receive the standalone drawing-objects text. They hold it
            // in their single Preference, which Convert guarantees exists.
            if (ChartPreference.CompareVersion(preferenceValue.Version, ChartView.PreferenceVersion) == 0)
            {
                preferences.ChartViews.ForEach(view =>
                                                   {
                                                       view[0].DrawingObjects = preferences.DrawingObjects;
                                                   });
            }

            return ChartPreferenceType.ChartViews;
        }

        /// <summary>
        /// Restores the current chart state and assigns CurrentView even when the result is null.
        /// The CurrentChartState flag is set only for a non-null result, and Recomposite uses that
        /// flag to decide whether to fall back to the default view.
        /// </summary>
        private ChartPreferenceType RestoreCurrentView(IDictionary<string, PreferenceValue> dictionary,
                                                       ChartPreferences preferences)
        {
            var preferenceValue = LookUpPreferenceText(dictionary, ChartPreferenceType.CurrentChartState);
            var preferenceType = ChartPreferenceType.None;
            // Blank or missing text gives null. Text that fails to parse gives an empty non-null
            // ChartPreference, which still counts as a restored state.
            var chartView = DeserializeChartView(preferenceValue);
            if (chartView != null)
            {
                preferenceType = ChartPreferenceType.CurrentChartState;
                if (ChartPreference.CompareVersion(preferenceValue.Version, ChartView.PreferenceVersion) == 0)
                {
                    // Ensures index 0 exists before the drawing objects are copied in.
                    if (chartView.Preferences.Count <= 0)
                    {
                        chartView.Preferences.Add(new Preference());
                    }
                    chartView[0].DrawingObjects = preferences.DrawingObjects;
                }
            }

            preferences.CurrentView = chartView;
            return preferenceType;
        }

        /// <summary>
        /// Copies the stored default view name verbatim. Recomposite later blanks it if no restored
        /// view has that name.
        /// </summary>
        private ChartPreferenceType RestoreDefaultView(IDictionary<string, PreferenceValue> dictionary,
                                                       ChartPreferences preferences)
        {
            var preferenceValue = LookUpPreferenceText(dictionary, ChartPreferenceType.DefaultViewName);
            if (preferenceValue == null || string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                return ChartPreferenceType.None;
            }
            preferences.DefaultViewName = preferenceValue.Value;
            return ChartPreferenceType.DefaultViewName;
        }

        /// <summary>
        /// Reports the RecentIndicators flag only if at least one non-blank name survives parsing.
        /// Text such as "~ ~" gives an empty list and no flag.
        /// </summary>
        private ChartPreferenceType RestoreRecentIndicators(IDictionary<string, PreferenceValue> dictionary,
                                                            ChartPreferences preferences)
        {
            var preferenceValue = LookUpPreferenceText(dictionary, ChartPreferenceType.RecentIndicators);
            if (preferenceValue == null || string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                return ChartPreferenceType.None;
            }

            preferences.RecentIndicators = DeserializeRecentIndicators(preferenceValue.Value);

            return preferences.RecentIndicators.Count > 0
                       ? ChartPreferenceType.RecentIndicators
                       : ChartPreferenceType.None;
        }

        /// <summary>
        /// Resets the name to empty first, so a missing entry leaves an empty string rather than a
        /// previous value.
        /// </summary>
        private ChartPreferenceType RestoreLastView(IDictionary<string, PreferenceValue> dictionary,
                                                    ChartPreferences preferences)
        {
            var preferenceValue = LookUpPreferenceText(dictionary, ChartPreferenceType.LastUsedViewName);
            preferences.LastUsedViewName = string.Empty;
            if (preferenceValue == null || string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                return ChartPreferenceType.None;
            }

            preferences.LastUsedViewName = preferenceValue.Value;
            return ChartPreferenceType.LastUsedViewName;
        }

        /// <summary>
        /// Keeps the raw drawing-objects text unparsed. RestoreSavedViews and RestoreCurrentView
        /// copy it into legacy views.
        /// </summary>
        private ChartPreferenceType RestoreDrawingObjects(IDictionary<string, PreferenceValue> dictionary,
                                                          ChartPreferences preferences)
        {
            var preferenceValue = LookUpPreferenceText(dictionary, ChartPreferenceType.DrawingObjects);
            if (preferenceValue == null || string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                return ChartPreferenceType.None;
            }

            if (!string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                preferences.DrawingObjects = preferenceValue.Value;
                return ChartPreferenceType.DrawingObjects;
            }
            return ChartPreferenceType.None;
        }

        /// <summary>
        /// Appends "~" after every name, including the last. For example, ["RSI", "MACD"] becomes
        /// "RSI~MACD~", and an empty list becomes an empty string.
        /// </summary>
        private static string SerializeRecentIndicators(IList<string> recentIndicators)
        {
            var builder = new StringBuilder();

            foreach (var recentIndicator in recentIndicators)
            {
                builder.Append(recentIndicator);
                builder.Append("~");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits on '~', trims each piece and drops empty ones. For example, "RSI~ MACD~" gives
        /// ["RSI", "MACD"]. A name containing '~' would come back as two names.
        /// </summary>
        private static List<string> DeserializeRecentIndicators(string text)
        {
            var recentIndicators = new List<string>();

            if (string.IsNullOrWhiteSpace(text))
            {
                return recentIndicators;
            }

            try
            {
                var strArray = text.Split(new[] {'~'});
                recentIndicators
                    .AddRange(from t in strArray select t.Trim()
                                  into indicatorText where indicatorText.Length > 0 select indicatorText);
            }
            catch (Exception)
            {
            }

            return recentIndicators;
        }

        /// <summary>
        /// Serializes one view with the shared overrides-aware serializer. A serialization
        /// exception is swallowed, and whatever text the StringWriter holds is returned.
        /// </summary>
        private static string SerializeChartView(ChartPreference view)
        {
            TextWriter writer = new StringWriter();

            try
            {
                // ConvertToXmlWriter fixes the output settings so the stored value is a single
                // unindented line.
                _chartPreferenceSerializer.Serialize(ConvertToXmlWriter(writer), view);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reading a StringWriter after Close still returns its buffer, so ToString below
                // is valid.
                writer.Close();
            }

            return writer.ToString();
        }

        /// <summary>
        /// Parses legacy single-view XML. Blank input gives null. A parse failure gives a
        /// default-constructed ChartView, so Convert still produces a view with the constructor's
        /// defaults.
        /// </summary>
        private static ChartView DeserializeOldChartView(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                var xmlSerializer = new XmlSerializer(typeof (ChartView));
                return (ChartView) xmlSerializer.Deserialize(new StringReader(text));
            }
            catch (Exception)
            {
            }

            return new ChartView();
        }

        /// <summary>
        /// Chooses the legacy path when the root element is ChartView or the stored version equals
        /// the legacy version. Otherwise it uses the current ChartPreference serializer. A parse
        /// failure on the current path returns an empty ChartPreference rather than null.
        /// </summary>
        private static ChartPreference DeserializeChartView(PreferenceValue preferenceValue)
        {
            if (preferenceValue == null ||
                string.IsNullOrWhiteSpace(preferenceValue.Value))
            {
                return null;
            }
            // Either test alone selects the legacy path, so legacy-shaped XML is converted
            // whatever version it was stored under.
            if (IsOldChartView(preferenceValue.Value) ||
                ChartPreference.CompareVersion(preferenceValue.Version, ChartView.PreferenceVersion) == 0)
            {
                var chartView = DeserializeOldChartView(preferenceValue.Value);
                return Convert(chartView);
            }
            try
            {
                var chartView = (ChartPreference) _chartPreferenceSerializer.Deserialize(new StringReader(preferenceValue.Value));
                // Parsed views take the version recorded with the entry rather than any version
                // inside the XML.
                chartView.Version = preferenceValue.Version;
                return chartView;
            }
            catch (Exception)
            {
            }
            return new ChartPreference();
        }

        /// <summary>
        /// List counterpart of SerializeChartView, with the same output settings and the same
        /// swallowed exceptions.
        /// </summary>
        private static string SerializeChartViews(ICollection<ChartPreference> chartViews)
        {
            TextWriter writer = new StringWriter();

            try
            {
                _chartViewsSerializer.Serialize(ConvertToXmlWriter(writer), chartViews);
            }
            catch (Exception)
            {
            }
            finally
            {
                writer.Close();
            }

            return writer.ToString();
        }

        /// <summary>
        /// Parses a legacy list. Blank input and parse failures both give an empty list, never
        /// null.
        /// </summary>
        private static List<ChartView> DeserializeOldChartViews(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<ChartView>();
            }

            try
            {
                var xmlSerializer = new XmlSerializer(typeof (List<ChartView>));
                return (List<ChartView>) xmlSerializer.Deserialize(new StringReader(text));
            }
            catch (Exception)
            {
            }

            return new List<ChartView>();
        }

        /// <summary>
        /// Returns a list of ChartPreference for saved views and never returns null. Legacy XML or
        /// the legacy version goes through Convert; otherwise each parsed view is stamped with the
        /// stored version. For example, text rooted at ArrayOfChartView with two entries gives two
        /// converted views, each at version "1".
        /// </summary>
        private static List<ChartPreference> DeserializeChartViews(string text, string version)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<ChartPreference>();
            }
            if (IsOldChartViews(text) || ChartPreference.CompareVersion(version, ChartView.PreferenceVersion) == 0)
            {
                var rawChartViews = DeserializeOldChartViews(text);
                var preferences = new List<ChartPreference>();
                // Each converted view has exactly one Preference, as set up by Convert.
                rawChartViews.ToList().ForEach(view => { preferences.Add(Convert(view)); });
                return preferences;
            }
            try
            {
                var chartViews =
                    (List<ChartPreference>) _chartViewsSerializer.Deserialize(new StringReader(text));
                chartViews.ForEach(view =>
                                       {
                                           view.Version = version;
                                       });
                return chartViews;
            }
            catch (Exception)
            {
            }

            return new List<ChartPreference>();
        }

        /// <summary>
        /// No indentation, and NewLineHandling.None writes newline characters in text values
        /// unchanged, keeping the stored string compact and its content intact.
        /// </summary>
        private static XmlWriter ConvertToXmlWriter(TextWriter writer)
        {
            return XmlWriter.Create(writer, new XmlWriterSettings
                                            {
                                                NewLineHandling = NewLineHandling.None,
                                                Indent = false
                                            });
        }

        /// <summary>
        /// Nothing happens here when imports arrive; each public call checks PreferenceService and
        /// CookieService itself.
        /// </summary>
        public void OnImportsSatisfied()
        {
        }

        /// <summary>
        /// Shape of a view in the legacy XML format, used only for deserializing old data before
        /// Convert turns it into a ChartPreference. XmlElement names give the camel-case element
        /// names of that format, and properties without one use their own names.
        /// </summary>
        public class ChartView
        {
            /// <summary>
            /// Version string that marks legacy data. Entries stored with this version are parsed
            /// through the legacy path even when their root element does not match.
            /// </summary>
            internal const string PreferenceVersion = "1";

            /// <summary>
            /// XmlSerializer runs this constructor before reading elements, so these values remain
            /// for any element the stored XML omits.
            /// </summary>
            public ChartView()
            {
                Events = new List<string>();

                // All save options default to true, so an old view lacking these elements keeps
                // every part when converted.
                SaveChartSettings = true;
                SaveEvents = true;
                SaveIndicators = true;
                SaveTimeFrequency = true;

                BarScaleValue = 0;
                BarInterval = 1;

                IsHistorySliderExpanded = true;
                IndicatorsStr = string.Empty;
                ChartStyle = "bar";
                PricingAxis = 0;
                ExtendedHours = false;
                Watermark = true;
                Volume = true;
                PreviousClose = false;
                DownBarsColor = System.Windows.Media.Colors.Red;
                UpBarsColor = System.Windows.Media.Colors.Green;
                GridLineOpacity = 0.5;
                WaterMarkOpacity = 0.5;
                StateString = string.Empty;
                SymbolName = string.Empty;
                FrequencyScale = 0;
                TimePeriod = 0;
            }

            /// <summary>
            /// No XmlElement attribute, so the element name is the property name.
            /// </summary>
            public Tellevex.WealthLab.Enums.BarScaleType BarScaleValue { get; set; }

            public int BarInterval { get; set; }

            [XmlElement("viewName")]
            public string ViewName { get; set; }

            [XmlElement("saveChartSettings")]
            public bool SaveChartSettings { get; set; }

            [XmlElement("saveTimeFreq")]
            public bool SaveTimeFrequency { get; set; }

            [XmlElement("saveEvents")]
            public bool SaveEvents { get; set; }

            [XmlElement("saveIndicators")]
            public bool SaveIndicators { get; set; }

            [XmlElement("indicatorsStr")]
            public string IndicatorsStr { get; set; }

            [XmlArray("events")]
            public List<string> Events { get; set; }

            [XmlElement("chartStyle")]
            public string ChartStyle { get; set; }

            [XmlElement("pricingAxis")]
            public Tellevex.WealthLab.Chart.Enums.ScaleModeType PricingAxis { get; set; }

            [XmlElement("extendedHours")]
            public bool ExtendedHours { get; set; }

            /// <summary>
            /// Nullable so that Convert can tell a null value apart from one that is set. Only
            /// non-null values override the new Preference's settings.
            /// </summary>
            [XmlElement("watermark")]
            public bool? Watermark { get; set; }

            [XmlElement("volume")]
            public bool? Volume { get; set; }

            [XmlElement("previousClose")]
            public bool? PreviousClose { get; set; }

            /// <summary>
            /// Serialized with the plain Color shape, since the legacy serializer here is built
            /// without the color overrides.
            /// </summary>
            [XmlElement("upBarsColor")]
            public System.Windows.Media.Color UpBarsColor { get; set; }

            public double GridLineOpacity { get; set; }

            public double WaterMarkOpacity { get; set; }

            public string SymbolName { get; set; }

            [XmlElement("stateString")]
            public string StateString { get; set; }

            public bool IsHistorySliderExpanded { get; set; }

            [XmlElement("downBarsColor")]
            public System.Windows.Media.Color DownBarsColor { get; set; }

            public FrequencyScaleType FrequencyScale { get; set; }

            public TimePeriodType TimePeriod { get; set; }
        }
    }
}
