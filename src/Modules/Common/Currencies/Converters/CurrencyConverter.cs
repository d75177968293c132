/*
 * Converts TFrom into TTo through currency bus events: Convert asks for the TFrom balance, caps
 * the amount to it, prices it with GetMaximumConvertableValue, then publishes a TFrom debit and a
 * TTo credit, both marked as shop updates. Construction publishes the converter as a sticky
 * provider.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Currencies.Converters
{
	/// <summary>
	/// Converts TFrom into TTo through the currency managers: rate units of TTo per unit of TFrom,
	/// and no conversion below minimumFromValue units of TFrom. Announces itself as a sticky provider.
	/// </summary>
	public class CurrencyConverter<TFrom, TTo> : MHObject, ICurrencyConverter where TFrom : Currency where TTo : Currency
	{
		private readonly float rate;
		private readonly int minimumFromValue;

		public CurrencyConverter(float rate, int minimumFromValue)
		{
			this.rate = rate;
			// Kept at least 1, so a minimum of 0 or below still refuses an empty amount.
			this.minimumFromValue = Mathf.Max(1, minimumFromValue);
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<CurrencyConverter<TFrom, TTo>>(this));
		}

		public bool CanConvertAtLeastOne(int availableFrom)
		{
			return GetMaximumConvertableValue(availableFrom) >= 1;
		}

		public int GetMaximumConvertableValue(int availableFrom)
		{
			if (availableFrom < minimumFromValue || rate <= 0f)
			{
				return 0;
			}
			// Floored, with the small addition keeping a product that float rounding leaves just
			// under a whole number from losing a unit; rate 1.5 and 7 units give 10.5, floored to
			// 10.
			return Mathf.FloorToInt(availableFrom * rate + 0.0001f);
		}

		public void Convert(int fromAmount)
		{
			int availableFrom = 0;
			// If no balance is reported during Publish, availableFrom stays 0 and the conversion
			// is refused.
			EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<TFrom>(quantity => { availableFrom = quantity; }));

			// Capped so that no more than the held amount is debited.
			fromAmount = Mathf.Min(fromAmount, availableFrom);
			int toAmount = GetMaximumConvertableValue(fromAmount);
			if (toAmount <= 0)
			{
				Log("Convert refused: " + fromAmount + " of " + typeof(TFrom).Name + " out of " + availableFrom);
				return;
			}

			Log("Convert " + fromAmount + " " + typeof(TFrom).Name + " into " + toAmount + " " + typeof(TTo).Name);
			// The whole fromAmount is debited even when flooring drops a fraction: rate 0.3 and 5
			// units take 5 and give 1.
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<TFrom>(-fromAmount, CurrencyUpdateSource.Shop));
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<TTo>(toAmount, CurrencyUpdateSource.Shop));
		}
	}
}
