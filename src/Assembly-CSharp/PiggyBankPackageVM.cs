/*
 * Piggy bank package view model: during initialization it takes the piggy bank storage from a
 * provider event, shows the product matching the stored quantity, and uses the singular diamonds
 * label only when that quantity is exactly 1.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

public class PiggyBankPackageVM : CurrencyPackageVM
{
	public Text currencyName;

	private PiggyBankStorageBase storage;

	protected override void MySpecialInit()
	{
		base.MySpecialInit();
		// storage is used right after the listener is added, so this relies on the instance
		// arriving during AddListener.
		if (storage == null)
		{
			EventBus.Instance.AddListener<ProviderRequestAsync<PiggyBankStorageBase>>((object)this, (EventBus.EventDelegate<ProviderRequestAsync<PiggyBankStorageBase>>)delegate(ProviderRequestAsync<PiggyBankStorageBase> e)
			{
				storage = e.instance;
			});
		}
		SetProductBasedOnQuantity(storage.PiggyBankQuantity);
		if ((Object)(object)currencyName != (Object)null)
		{
			currencyName.text = ((storage.PiggyBankQuantity == 1) ? Language.Get("DIAMONDS_TEXT_SINGULAR") : Language.Get("DIAMONDS_TEXT"));
		}
	}
}
