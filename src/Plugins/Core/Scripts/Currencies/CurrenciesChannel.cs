using System;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Currencies
{
	/// <summary>
	/// Requests to the currency managers and what they announce. Synchronous: a callback has run when Publish returns.
	/// </summary>
	public class CurrenciesChannel : GameEvent
	{
		public string channelName = "CurrenciesChannel";

		public delegate void UserAvailableCurrency(int quantity);

		/// <summary>
		/// Adds quantity (negative to spend) to the balance of T; the callback gets the new balance.
		/// </summary>
		public class UpdateCurrencyQuantity<T> : CurrenciesChannel where T : Currency
		{
			public int quantity { get; private set; }
			public CurrencyUpdateSource source { get; private set; }
			public Action<int> callback { get; private set; }

			public UpdateCurrencyQuantity(int quantity, CurrencyUpdateSource source, Action<int> callback = null)
			{
				this.quantity = quantity;
				this.source = source;
				this.callback = callback;
			}
		}

		/// <summary>
		/// Asks whether the balance of T holds amountToCheck (1 when not given).
		/// </summary>
		public class CheckAvailableCurrency<T> : CurrenciesChannel where T : Currency
		{
			public int amountToCheck { get; private set; }
			public Action<bool> callback { get; private set; }

			public CheckAvailableCurrency() : this(1, null)
			{
			}

			public CheckAvailableCurrency(Action<bool> callback) : this(1, callback)
			{
			}

			public CheckAvailableCurrency(int amountToCheck, Action<bool> callback)
			{
				this.amountToCheck = amountToCheck;
				this.callback = callback;
			}
		}

		public class GetAvailableCurrency<T> : CurrenciesChannel where T : Currency
		{
			public UserAvailableCurrency callback { get; private set; }

			public GetAvailableCurrency(UserAvailableCurrency callback)
			{
				this.callback = callback;
			}
		}

		public class GetAvailableCurrencyByName : CurrenciesChannel
		{
			public CurrencyName currency { get; private set; }
			public Action<int> callback { get; private set; }

			public GetAvailableCurrencyByName(CurrencyName currency, Action<int> callback)
			{
				this.currency = currency;
				this.callback = callback;
			}
		}

		/// <summary>
		/// Overwrites the balance of a currency (the CIL restore).
		/// </summary>
		public class SetAvailableCurrencyByName : CurrenciesChannel
		{
			public CurrencyName currency { get; private set; }
			public int quantity { get; private set; }

			public SetAvailableCurrencyByName(CurrencyName currency, int quantity)
			{
				this.currency = currency;
				this.quantity = quantity;
			}
		}

		public class UpdateCurrencyByName : CurrenciesChannel
		{
			public CurrencyName currency { get; private set; }
			public int quantity { get; private set; }
			public CurrencyUpdateSource updateSource { get; private set; }
			public Vector3 animationStartPos { get; private set; }
			public bool withAnimation { get; private set; }

			public UpdateCurrencyByName(CurrencyName currency, int quantity, CurrencyUpdateSource updateSource, Vector3 animationStartPos, bool withAnimation)
			{
				this.currency = currency;
				this.quantity = quantity;
				this.updateSource = updateSource;
				this.animationStartPos = animationStartPos;
				this.withAnimation = withAnimation;
			}
		}

		/// <summary>
		/// A manager announces that the stored balance of T changed from oldValue to newValue.
		/// </summary>
		public class CurrencyQuantityHasBeenUpdated<T> : CurrenciesChannel where T : Currency
		{
			public int oldValue { get; private set; }
			public int newValue { get; private set; }
			public CurrencyUpdateSource source { get; private set; }

			public CurrencyQuantityHasBeenUpdated(int oldValue, int newValue, CurrencyUpdateSource source)
			{
				this.oldValue = oldValue;
				this.newValue = newValue;
				this.source = source;
			}

			public int GetDifference()
			{
				return newValue - oldValue;
			}
		}

		/// <summary>
		/// Only the shown balance of T should move (the stored one was already updated).
		/// </summary>
		public class CurrencyQuantityVisualUpdate<T> : CurrenciesChannel where T : Currency
		{
			public int oldValue { get; private set; }
			public int newValue { get; private set; }
			public CurrencyUpdateSource source { get; private set; }

			public CurrencyQuantityVisualUpdate(int oldValue, int newValue, CurrencyUpdateSource source)
			{
				this.oldValue = oldValue;
				this.newValue = newValue;
				this.source = source;
			}

			public int GetDifference()
			{
				return newValue - oldValue;
			}
		}

		/// <summary>
		/// A free reward (daily free, rewarded ad) was claimed through a package.
		/// </summary>
		public class RewardWasClaimed<T> : CurrenciesChannel where T : IFreeCurrencyReward
		{
			public T reward { get; private set; }
			public DRADAFEN.CurrencyPackage package { get; private set; }

			public RewardWasClaimed(T reward, DRADAFEN.CurrencyPackage package)
			{
				this.reward = reward;
				this.package = package;
			}
		}
	}
}
