/*
 * Holds one row of option trade statistics (call and put volume, their percentages, a call/put
 * ratio and totals) as a bindable object. Key, description and type are fixed by the constructor,
 * while the values are filled in only from within the assembly through internal setters. Each
 * setter stores the new value and raises PropertyChanged only when it differs from the current
 * one, reusing one cached event-args instance per property.
 */
using System;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	public class OptionTradeStatisticViewModel : ValidatingObservableObject
	{
		/// <summary>
		/// These args are shared by every instance, and their strings must match the property names
		/// exactly or bound views will not refresh.
		/// </summary>
		private static readonly PropertyChangedEventArgs _callVolumePropertyChanged = new PropertyChangedEventArgs("CallVolume");
		private static readonly PropertyChangedEventArgs _putVolumePropertyChanged = new PropertyChangedEventArgs("PutVolume");
		private static readonly PropertyChangedEventArgs _callPercentagePropertyChanged = new PropertyChangedEventArgs("CallPercentage");
		private static readonly PropertyChangedEventArgs _putPercentagePropertyChanged = new PropertyChangedEventArgs("PutPercentage");
		private static readonly PropertyChangedEventArgs _callPutRatioPropertyChanged = new PropertyChangedEventArgs("CallPutRatio");
		private static readonly PropertyChangedEventArgs _totalPropertyChanged = new PropertyChangedEventArgs("Total");
		private static readonly PropertyChangedEventArgs _totalPercentagePropertyChanged = new PropertyChangedEventArgs("TotalPercentage");
		
		private readonly OptionTradeStatisticKeys _key;
		private readonly String _description;
		private readonly OptionTradeStatisticType _type;

		private Double? _callVolume;
		private Double? _callPercentage;
		private Double? _putVolume;
		private Double? _putPercentage;
		/// <summary>
		/// The ratio is kept as text rather than a number, so a change is detected by string value
		/// equality.
		/// </summary>
		private String _callPutRatio;
		private Double? _total;
		private Double? _totalPercentage;

		#region Main Constructor

		/// <summary>
		/// Rows built without a type default to Standard.
		/// </summary>
		internal OptionTradeStatisticViewModel(OptionTradeStatisticKeys key, String description)
			: this(key, description, OptionTradeStatisticType.Standard)
		{

		}

		internal OptionTradeStatisticViewModel(OptionTradeStatisticKeys key, String description, OptionTradeStatisticType type)
		{
			_key = key;
			_description = description;
			_type = type;
		}

		#endregion

		#region Public Properties

		public OptionTradeStatisticType Type
		{
			get { return _type; }
		}

		public String Description
		{
			get { return _description; }
		}

		public Double? CallVolume
		{
			get { return _callVolume; }
			internal set
			{
				// Nullable comparison means null to null raises nothing, null to 0 raises, and a
				// NaN value compares unequal to itself, so assigning NaN again raises each time.
				if (_callVolume != value)
				{
					_callVolume = value;
					RaisePropertyChanged(_callVolumePropertyChanged);
				}
			}
		}

		public Double? PutVolume
		{
			get { return _putVolume; }
			internal set
			{
				if (_putVolume != value)
				{
					_putVolume = value;
					RaisePropertyChanged(_putVolumePropertyChanged);
				}
			}
		}

		public Double? CallPercentage
		{
			get { return _callPercentage; }
			internal set
			{
				if (_callPercentage != value)
				{
					_callPercentage = value;
					RaisePropertyChanged(_callPercentagePropertyChanged);
				}
			}
		}

		public Double? PutPercentage
		{
			get { return _putPercentage; }
			internal set
			{
				if (_putPercentage != value)
				{
					_putPercentage = value;
					RaisePropertyChanged(_putPercentagePropertyChanged);
				}
			}
		}

		/// <summary>
		/// Unlike the numeric properties, this setter compares strings, so null and an empty string
		/// count as different values.
		/// </summary>
		public String CallPutRatio
		{
			get { return _callPutRatio; }
			internal set
			{
				if (_callPutRatio != value)
				{
					_callPutRatio = value;
					RaisePropertyChanged(_callPutRatioPropertyChanged);
				}
			}
		}

		public Double? Total
		{
			get { return _total; }
			internal set
			{
				if (_total != value)
				{
					_total = value;
					RaisePropertyChanged(_totalPropertyChanged);
				}
			}
		}

		public Double? TotalPercentage
		{
			get { return _totalPercentage; }
			internal set
			{
				if (_totalPercentage != value)
				{
					_totalPercentage = value;
					RaisePropertyChanged(_totalPercentagePropertyChanged);
				}
			}
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// The key stays internal so that only code within the assembly can use it to match this
		/// row.
		/// </summary>
		internal OptionTradeStatisticKeys Key
		{
			get { return _key; }
		}

		#endregion
	}
}
