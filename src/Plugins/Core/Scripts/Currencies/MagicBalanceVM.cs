using AlraVex;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Currencies
{
	/// <summary>
	/// The shown magic balance: counts up when magic is received (from where the pack was), then announces
	/// CurrencyAnimationFinished&lt;Magic&gt;, which the modals that give magic wait for before they close.
	/// </summary>
	public class MagicBalanceVM : BaseCurrencyBalanceVM
	{
		private MagicManager magicManager;

		protected override void AttachListenersAndGetAmount()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this, ev =>
			{
				magicManager = ev.instance;
				currentAmount = magicManager.GetAvailableMagic();
			});

			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdated);
			EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.Magic>>(this, AtMagicPackReceived);
		}

		protected void AtMagicPackReceived(ShopChannel.CurrencyPackReceived<Currency.Magic> e)
		{
			startPosition = e.packPosition;
			isFromDailyFree = e.withDailyFree;
		}

		protected void AtMagicQuantityUpdated(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
		{
			if (e.newValue > e.oldValue)
			{
				StartCoroutine(AddToQuantityText(e.newValue - e.oldValue, e.newValue, true));
			}
			else
			{
				currentAmount = e.newValue;
				amount.text = currentAmount.ToString();
			}
		}

		protected override void AnimationForIconsFinished()
		{
			isFromDailyFree = false;
			EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Magic>());
		}

		private void OnDestroy()
		{
			RemoveListeners();
		}
	}
}
