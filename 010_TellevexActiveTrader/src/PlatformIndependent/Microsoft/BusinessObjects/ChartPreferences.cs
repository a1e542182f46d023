using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	/// <summary>
	/// Defines the Preferences that a Charting application can have.
	/// </summary>
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	[System.ComponentModel.Composition.Export(typeof(IChartPreferences))]
	public class ChartPreferences : BasePreferenceData, IChartPreferences
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChartPreferences" /> class.
		/// </summary>
		/// <param name="preferenceDataStore">The preference data store.</param>
		/// <param name="logger">The logger.</param>
		[System.ComponentModel.Composition.ImportingConstructor]
		public ChartPreferences([System.ComponentModel.Composition.Import] IPreferenceDataStore preferenceDataStore, [System.ComponentModel.Composition.Import] Tellevex.Kali.Common.Abstractions.ILog logger)
			: base(preferenceDataStore, logger, true)
		{
		}

        /// <summary>
        /// Gets or sets the Chart Preference Version
        /// </summary>
		public string ChartPreferenceVersion
		{
			get
			{
				// Every chart preference lives under the CountryRegion preference type.
				object preferenceValue = this[PreferenceType.CountryRegion, "ChartPreferenceVersion"];
				if (null == preferenceValue)
				{
					//this is an old preferences not containing version information.
					return string.Empty;
				}

				// A stored value that is not a string makes this cast throw.
				return (string)preferenceValue;
			}

			set
			{
				this[PreferenceType.CountryRegion, "ChartPreferenceVersion"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of default view that user setup in the preference
		/// </summary>
		/// <value>
		/// The name of default view.
		/// </value>
		public string DefaultViewName
		{
			get
			{
				object preferenceValue = this[PreferenceType.CountryRegion, "DefaultViewName"];
				// Missing means no default view has been chosen; an empty string is returned in
				// its place.
				if (null == preferenceValue)
				{
					return string.Empty;
				}

				return (string)preferenceValue;
			}

			set
			{
				this[PreferenceType.CountryRegion, "DefaultViewName"] = value;

				// Indicate that the chart views have been updated.
				this.RaisePropertyChanged("DefaultViewName");
			}
		}

		/// <summary>
		/// Gets or sets the name of the last used view.
		/// </summary>
		/// <value>
		/// The name of the last used view.
		/// </value>
		public string LastUsedViewName
		{
			get
			{
				object preferenceValue = this[PreferenceType.CountryRegion, "LastUsedViewName"];
				if (null == preferenceValue)
				{
					return string.Empty;
				}

				return (string)preferenceValue;
            }

			set
			{
				this[PreferenceType.CountryRegion, "LastUsedViewName"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the recent indicators.
		/// </summary>
		/// <value>
		/// The recent indicators. 
		/// We are just storing all the indicator names in this single space delimited string
		/// </value>
		public string RecentIndicators
		{
			get
			{
				// Indicator names are kept together in one space-delimited string; splitting it is
				// left to callers.
				object preferenceValue = this[PreferenceType.CountryRegion, "RecentIndicators"];
				if (null == preferenceValue)
				{
					return string.Empty;
				}

				return (string)preferenceValue;
			}

			set
			{
				this[PreferenceType.CountryRegion, "RecentIndicators"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the state of the current chart.
		/// </summary>
		/// <value>
		/// The state of the current chart.
		/// </value>
		public string CurrentChartState
		{
			get
			{
				// The chart state is kept as a single opaque string.
				object preferenceValue = this[PreferenceType.CountryRegion, "CurrentChartState"];
				if (null == preferenceValue)
				{
					return string.Empty;
				}

				return (string)preferenceValue;
			}

			set
			{
				this[PreferenceType.CountryRegion, "CurrentChartState"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the chart views.
		/// </summary>
		/// <value>
		/// The chart views.
		/// </value>
		public string ChartViews
		{
			get
			{
				// All saved chart views are held in one string, replaced as a whole on every set.
				object preferenceValue = this[PreferenceType.CountryRegion, "ChartViews"];
				if (null == preferenceValue)
				{
					return string.Empty;
				}

				return (string)preferenceValue;
			}

			set
			{
				this[PreferenceType.CountryRegion, "ChartViews"] = value;

				// Indicate that the chart views have been updated.
				this.RaisePropertyChanged("ChartViews");
			}
		}

		/// <summary>
		/// Gets or sets the drawing objects.
		/// </summary>
		/// <value>
		/// The drawing objects.
		/// </value>
		public string DrawingObjects
		{
			// Unlike the other members, this is held only in memory and not in the preference
			// store.
			get;
			set;
		}
	}
}
