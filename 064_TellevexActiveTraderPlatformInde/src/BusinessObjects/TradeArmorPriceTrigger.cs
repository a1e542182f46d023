/*
 * Wraps a PriceTrigger as a slider item, exposing a key, a formatted price, an editable price and
 * a sentence describing the trigger. Each member checks for a null trigger, which only the
 * wrapping constructor can pass in.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	using System.ComponentModel;

	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
	using Tellevex.Kali.Common.PAL;

	public class TradeArmorPriceTrigger : ObservableObject, IPriceSliderItem
	{
		#region Constants

		/// <summary>
		/// Prints 1234.5 as "1,234.50".
		/// </summary>
		private const string PriceFormat = "#,0.00";


		#region Constants

		const string KeyFormat = "PriceTrigger:{0}";

		const string PropertyNamePrice = "Price";

		#endregion
		#endregion

		readonly PriceTrigger _priceTrigger;


		


		public TradeArmorPriceTrigger()
		{
			_priceTrigger = new PriceTrigger();
		}

		/// <summary>
		/// With null, Key and DisplayText are empty, Price is 0, Description is null and setting
		/// the price does nothing.
		/// </summary>
		public TradeArmorPriceTrigger(PriceTrigger priceTrigger)
		{
			_priceTrigger = priceTrigger;
		}

		public PriceTrigger PriceTrigger
		{
			get { return _priceTrigger; }
		}

		public string Key
		{
			get
			{
				if (_priceTrigger == null)
				{
					return string.Empty;
				}

				return string.Format(KeyFormat, _priceTrigger.TriggerId);
			}
		}

		public string DisplayText
		{
			get
			{
				if (_priceTrigger == null)
				{
					return string.Empty;
				}

				return _priceTrigger.Price.ToString(PriceFormat);
			}
		}

		public double Price
		{
			get
			{
				if (_priceTrigger == null)
				{
					return 0;
				}

				return _priceTrigger.Price;
			}
			// Only "Price" is raised, even though DisplayText and Description also read the price.
			set
			{
				if (_priceTrigger != null)
				{
					_priceTrigger.Price = value;
					RaisePropertyChanged(PropertyNamePrice);
				}
			}
		}

		public string Description
		{
			get
			{
				if (_priceTrigger == null)
				{
					return null;
				}

				string priceTriggerDescription = null;

				// Only less-than and greater-than produce a sentence; any other operator yields an
				// empty string.
				switch (_priceTrigger.PriceTriggerOperator)
				{
					case PriceTriggerOperators.LessThan:
						priceTriggerDescription = string.Format("Price falls below ${0}", _priceTrigger.Price.ToString(PriceFormat));
						break;

					case PriceTriggerOperators.GreaterThan:
						priceTriggerDescription = string.Format("Price rises above ${0}", _priceTrigger.Price.ToString(PriceFormat));
						break;
					default:
						priceTriggerDescription = string.Empty;
						break;
				}

				return priceTriggerDescription;
			}
		}
	}
}
