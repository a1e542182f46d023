using System;
using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	using Tellevex.Kali.Common.Abstractions;
	using Tellevex.Kali.Common.Util;
	using Tellevex.Ralrivik.Commons.Services.Preferences;

	/// <summary>
	/// Interprets the requests from the Method calls and calls the ATP's Service methods.
	/// </summary>
	[System.ComponentModel.Composition.Export(typeof(Tellevex.Ralrivik.Commons.Services.Preferences.IPreferenceService))]
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
	public class ChartPreferencesService : Tellevex.Ralrivik.Commons.Services.Preferences.IPreferenceService
	{
       #region Private Fields
        /// <summary>
        /// A single timer is shared by all saves of this instance and also serves as the lock
        /// object for rescheduling and saving.
        /// </summary>
        private Timer _delayedSaveTimer;
        #endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ChartPreferencesService"/> class.
		/// </summary>
		public ChartPreferencesService()
		{
			// Both collaborators come from ClassFactory instead of MEF, and either may be null;
			// each method checks before using them.
			this.ATPreferenceService = ClassFactory.CreateInstance<IPreferenceService>();
			this.ATChartPreferences = ClassFactory.CreateInstance<IChartPreferences>();
			// Created stopped (infinite due time); it is started only by SetPreference.
			_delayedSaveTimer = new Timer(this.DelayedSaveProc, null, Timeout.Infinite, Timeout.Infinite);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the ATP preference service.
		/// </summary>
		/// <value>
		/// The ATP preference service.
		/// </value>
		public IPreferenceService ATPreferenceService
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the ATP preferences.
		/// </summary>
		/// <value>
		/// The ATP preferences.
		/// </value>
		public IChartPreferences ATChartPreferences
		{
			get;
			set;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Deletes the preference.
		/// </summary>
		/// <param name="config">The configuration.</param>
		/// <param name="name">The name.</param>
		/// <param name="onCompleted">The on completed.</param>
		/// <param name="onError">The on error.</param>
		public void DeletePreference(PreferenceRequest config, string name, Action onCompleted, Action<PreferenceError> onError)
		{
		}

        /// <summary>
        /// Gets a preference value of a specific name.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="name">The name of the preference you want to get.</param>
        /// <param name="onCompleted">A lamda expression that gets executed on success of the above call.</param>
        /// <param name="onError">A lamda expression that gets executed on Error.</param>
        public void GetPreference(PreferenceRequest config, string name, Action<PreferenceValue> onCompleted, Action<PreferenceError> onError)
        {
            PreferenceValue value = null;
            // Unknown names, blank names or missing preferences complete nothing, and onError is
            // never called.
            if (ATChartPreferences != null && !string.IsNullOrWhiteSpace(name))
            {
                // This dictionary is filled but not returned; callers get only the single value.
                var preferences = new System.Collections.Generic.Dictionary<string, PreferenceValue>();

                switch (name)
                {
                    case "DEFAULT_VIEW_NAME":
                        value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.DefaultViewName);
                        preferences.Add("DEFAULT_VIEW_NAME", value);
                        break;
                    case "LAST_USED_VIEW_NAME":
                        value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.LastUsedViewName);
                        preferences.Add("LAST_USED_VIEW_NAME", value);
                        break;
                    case "RECENT_INDICATORS":
                        value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.RecentIndicators);
                        preferences.Add("RECENT_INDICATORS", value);
                        break;
                    case "CURRENT_CHART_STATE":
                        value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.CurrentChartState);
                        preferences.Add("CURRENT_CHART_STATE", value);
                        break;
                    case "CHART_VIEWS":
                        value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.ChartViews);
                        preferences.Add("CHART_VIEWS", value);
                        break;
                    default:
                        break;
                }
                
                if (onCompleted != null && value != null)
                {
                    onCompleted(value);
                }
            }
        }

        /// <summary>
        /// Gets all the  preference values.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="onCompleted">A lamda expression that gets executed on success of the above call.</param>
        /// <param name="onError">A lamda expression that gets executed on Error.</param>
        public void GetPreferences(PreferenceRequest config, Action<PreferencesResponse> onCompleted, Action<PreferenceError> onError)
        {
            PreferenceValue value = null;
            if (ATChartPreferences != null)
            {
                var preferences = new System.Collections.Generic.Dictionary<string, PreferenceValue>();
                value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.DefaultViewName);
                preferences.Add("DEFAULT_VIEW_NAME", value);
                value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.LastUsedViewName);
                preferences.Add("LAST_USED_VIEW_NAME", value);
                value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.RecentIndicators);
                preferences.Add("RECENT_INDICATORS", value);
                value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.CurrentChartState);
                preferences.Add("CURRENT_CHART_STATE", value);
                value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.ChartViews);
                preferences.Add("CHART_VIEWS", value);
                // Drawing objects are reported only for version "1.0"; for any other version the
                // key is left out.
                if (ATChartPreferences.ChartPreferenceVersion == "1.0")
                {
                    value = new PreferenceValue(ATChartPreferences.ChartPreferenceVersion, ATChartPreferences.DrawingObjects);
                    preferences.Add("DRAWING_OBJECTS", value);
                }

                if (onCompleted != null)
                {
                    // Always reports success; onError is never used.
                    onCompleted(new PreferencesResponse(preferences));
                }
            }
        }

        /// <summary>
        /// Sets the preference.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="version">The version.</param>
        /// <param name="onCompleted">The on completed.</param>
        /// <param name="onError">The on error.</param>
        public void SetPreference(PreferenceRequest config, string name, string value, string version, Action onCompleted, Action<PreferenceError> onError)
		{
			// Blank values are ignored entirely, so a preference cannot be cleared to empty
			// through this method.
			if (string.IsNullOrWhiteSpace(name) == false &&
				string.IsNullOrWhiteSpace(value) == false &&
				string.IsNullOrWhiteSpace(version) == false &&
				this.ATChartPreferences != null &&
				this.ATPreferenceService != null)
			{
			    // The version is global rather than per name, so saving any one preference
			    // re-stamps all of them with this version.
			    if (this.ATChartPreferences.ChartPreferenceVersion != version)
			    {
			        this.ATChartPreferences.ChartPreferenceVersion = version;
			    }
			        
                switch (name)
                {
					case "DEFAULT_VIEW_NAME":
                        this.ATChartPreferences.DefaultViewName = value;
                        break;
                    case "LAST_USED_VIEW_NAME":
                        this.ATChartPreferences.LastUsedViewName = value;
                        break;
                    case "RECENT_INDICATORS":
                        this.ATChartPreferences.RecentIndicators = value;
                        break;
                    case "CURRENT_CHART_STATE":
                        this.ATChartPreferences.CurrentChartState = value;
                        break;
                    case "CHART_VIEWS":
                        this.ATChartPreferences.ChartViews = value;
                        break;
                    case "DRAWING_OBJECTS":
                        this.ATChartPreferences.DrawingObjects = value;
                        break;
                    // An unknown name still updates the version and schedules a save.
                    default:
                        break;
                }

                lock (_delayedSaveTimer)
                {
                    // Each call pushes the save 100 ms later, so a burst of calls, for example
                    // while a drawing is dragged, ends in one save 100 ms after the last call.
                    _delayedSaveTimer.Change(100, Timeout.Infinite);
                }

                if (onCompleted != null)
                {
                    onCompleted();
                }
			}
		}

		/// <summary>
		/// Sets the preference.
		/// </summary>
		/// <param name="config">The configuration.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		/// <param name="onCompleted">The on completed.</param>
		/// <param name="onError">The on error.</param>
		public void SetPreference(PreferenceRequest config, string name, string value, Action onCompleted, Action<PreferenceError> onError)
		{
			// Uses the request's version; a blank config.Version makes the call a no-op, and a
			// null config throws.
			this.SetPreference(config, name, value, config.Version, onCompleted, onError);
		}

        /// <summary>
        /// This method will be called from a Timer that is set in the SetPreference method.
        /// Two SetPreference calls in a raw (on the same timed slice) will be combined in to one save call.
        /// This prevents terrible performance when drawings are moved or changed.
        /// </summary>
        private void DelayedSaveProc(object state)
        {
            // Holding the same lock as SetPreference means a reschedule waits until the current
            // save request has been issued.
            lock (_delayedSaveTimer)
            {
                // The save request carries no data; the service persists what it already holds.
                var request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(ATPreferenceService);
            }
        }
        #endregion
	}
}
