/*
 * Builds and maintains the list of package views inside a shop modal. AttachModel stores the
 * ShopModel, subscribes to purchase, reward-claim and piggy-bank events, then starts a coroutine
 * that spawns one pooled view per package per frame, sorting each into a free, piggy-bank or
 * regular product view. Once every view exists, and again after each purchase end, visibility
 * rules decide which views are active, with free offers, the piggy-bank package and the cheapest
 * package displacing one another. Claim and purchase events turn a view's position into a
 * CurrencyPackReceived event, and OnDestroy returns the views to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Rewards;
using DRADAFEN;
using Jalbelio.AdsFree;
using Jalbelio.ResourceLoading;
using AlraVex;

public class ShopViewModel : MHMonoBehaviour, IShopListVM
{
	public Sprite[] shopProductImages;

	public Sprite piggyBankImage;

	protected ShopModel model;

	protected PiggyBankMHModule piggyBankModule;

	/// <summary>
	/// Every spawned view, keyed by its package; free views are stored here and in freePackagesGO.
	/// </summary>
	private Dictionary<CurrencyPackage, GameObject> allPackagesGO;

	private Dictionary<CurrencyPackage, GameObject> freePackagesGO;

	private CurrencyPackage skuPiggyBankStorePackage;

	private GameObject skuPiggyBankStorePackageGO;

	private CurrencyPackage skuSmallestStorePackage;

	private GameObject skuSmallestStorePackageGO;

	/// <summary>
	/// Set once the free offer is claimed during this view model's life; from then on the free view
	/// stays hidden and the piggy-bank package takes its place.
	/// </summary>
	private bool dailyFreeAlreadySeenForModelOpen;

	/// <summary>
	/// Last package that passed AtPurchaseEnd's filter; SetVisiblePackages compares it to the free
	/// package to detect a claim.
	/// </summary>
	private CurrencyPackage purchasedPackage;

	private Dictionary<IFreePackageType, string> freePrefabs;

	public ShopViewModel()
	{
		// Maps each free package type to a prefab name in the DailyFreeInShop folder; any other
		// free type has no entry, so its lookup throws.
		Dictionary<IFreePackageType, string> dictionary = new Dictionary<IFreePackageType, string>();
		dictionary.Add(IFreePackageType.DailyFree, "DailyFreePrefab");
		dictionary.Add(IFreePackageType.AdsReward, "AdsFreePrefab");
		freePrefabs = dictionary;
	}

	public void AttachModel(ShopModel model)
	{
		this.model = model;
		// The module is looked up once and kept on later attaches; a null module switches
		// SetVisiblePackages to its rules without a piggy bank.
		if (piggyBankModule == null)
		{
			piggyBankModule = MHMonoBehaviour.GetMHModule<PiggyBankMHModule>();
		}
		EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
		EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown>>(this, AtDailyFreeClaimed);
		EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown>>(this, AtDailyFreeClaimed);
		EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<RewardedAdCooldownDiamonds>>(this, AtAdsFreeCooldownClaimed);
		EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank>>(this, AtUpdatePiggyBank);
		// Views are built over several frames, so the dictionaries fill only as the coroutine
		// advances.
		StartCoroutine(CreateProductViews());
	}

	protected IEnumerator CreateProductViews()
	{
		allPackagesGO = new Dictionary<CurrencyPackage, GameObject>(model.GetPackages().Count);
		// Capacity 1 is only a starting size; the dictionary grows if the model holds more free
		// packages.
		freePackagesGO = new Dictionary<CurrencyPackage, GameObject>(1);
		List<CurrencyPackage> packages = model.GetPackages();
		skuSmallestStorePackage = model.GetLowestPricePackage();
		if (skuSmallestStorePackage == null)
		{
			Debug.LogError("GetLowestPricePackage is null for " + model.ToString());
		}
		else
		{
			Log("skuSmallestStorePackage is " + skuSmallestStorePackage.ToString());
		}
		skuPiggyBankStorePackage = model.GetPiggyBankPackage();
		// A missing piggy-bank package is an error only when the piggy-bank module exists.
		if (skuPiggyBankStorePackage == null && piggyBankModule != null)
		{
			Debug.LogError("GetPiggyBankPackage is null for " + model.ToString());
		}
		else if (skuPiggyBankStorePackage != null)
		{
			Log("skuPiggyBankStorePackage is " + skuPiggyBankStorePackage.ToString());
		}
		// Counts regular products only, so free and piggy-bank packages use no sprite; for
		// packages free, A, piggy, B the sprites used are 0 and 1.
		int packageSpriteIndex = 0;
		for (int packageIndex = 0; packageIndex < packages.Count; packageIndex++)
		{
			CurrencyPackage package = packages[packageIndex];
			if (package.IsFree())
			{
				Dictionary<CurrencyPackage, GameObject> dictionary = allPackagesGO;
				CurrencyPackage key = package;
				// The same free view object is stored in both dictionaries.
				GameObject value = (freePackagesGO[package] = AddDailyFreeViewForPackage(package as IFreePackage, packageIndex));
				dictionary[key] = value;
			}
			else if (skuPiggyBankStorePackage != null && package.GetSku() == skuPiggyBankStorePackage.GetSku())
			{
				// Reached when the package's SKU equals the piggy-bank package's SKU; matching is
				// by SKU, not by reference.
				GameObject packageGO = AddPiggyBankViewForPackage(package, packageIndex);
				allPackagesGO[package] = packageGO;
				skuPiggyBankStorePackageGO = packageGO;
			}
			else
			{
				GameObject packageGO = AddProductViewForPackage(package, packageIndex, packageSpriteIndex);
				allPackagesGO[package] = packageGO;
				if (skuSmallestStorePackage != null && package.GetSku() == skuSmallestStorePackage.GetSku())
				{
					skuSmallestStorePackageGO = packageGO;
				}
				packageSpriteIndex++;
			}
			// Yielding after each package spawns one package view per frame.
			yield return null;
		}
		if (skuSmallestStorePackageGO == null)
		{
			Debug.LogError("Cannot find the smallest package GO");
		}
		if (skuPiggyBankStorePackageGO == null && piggyBankModule != null)
		{
			Debug.LogError("Cannot find the piggy bank package GO");
		}
		// Visibility is applied only after all views exist, since each was spawned inactive.
		RefreshPackageVisiblity();
		yield break;
	}

	private GameObject AddProductViewForPackage(CurrencyPackage package, int packageIndex, int packageSpriteIndex)
	{
		GameObject poolledGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("ShopModals", "ShopProductPrefab"));
		poolledGO.gameObject.transform.SetParent(base.transform);
		poolledGO.name = "ShopProductPrefab " + package.GetSku().ToString();
		GameObjectHelper.ResetLocalPositionScaleRotation(poolledGO, false);
		CurrencyPackageVM currencyPackageVM = poolledGO.GetComponent<CurrencyPackageVM>();
		currencyPackageVM.AttachPackage(package);
		// Example: with 6 images, orderDescForDolphin set and a dolphin user, sprite index 0 maps
		// to image 5 and index 1 to image 4.
		int num = packageSpriteIndex;
		if (model.orderDescForDolphin && model.GetUserPayingStatus() == PayingStatus.dolphin)
		{
			num = shopProductImages.Length - 1 - packageSpriteIndex;
		}
		// An index outside the array logs an error and falls back to the last image; with 6 images
		// a seventh regular product (index 6, or -1 when reversed) uses image 5.
		if (num < 0 || num >= shopProductImages.Length)
		{
			Debug.LogError("Not enough product images");
			num = shopProductImages.Length - 1;
		}
		currencyPackageVM.SetProductImageSprite(shopProductImages[num]);
		// Only the view for the model's last package hides its separator line.
		currencyPackageVM.HideSeparatorLine(packageIndex == model.GetNumberOfPackages() - 1);
        currencyPackageVM.EnableTagOnProduct(package.GetTags());
        // Left inactive; SetVisiblePackages decides later whether it shows.
        poolledGO.SetActive(false);
		return poolledGO;
	}

	private GameObject AddDailyFreeViewForPackage(IFreePackage package, int packageIndex)
	{
		string prefabName = freePrefabs[package.GetFreeType()];
		GameObject poolledGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("DailyFreeInShop", prefabName));
		poolledGO.gameObject.transform.SetParent(base.transform);
		poolledGO.name = "FreePackage " + package.GetSku().ToString();
		GameObjectHelper.ResetLocalPositionScaleRotation(poolledGO, false);
		DailyFreeViewModel dailyFreeViewModel = poolledGO.GetComponent<DailyFreeViewModel>();
		dailyFreeViewModel.AttachPackage(package as CurrencyPackage);
		dailyFreeViewModel.HideSeparatorLine(packageIndex == model.GetNumberOfPackages() - 1);
		poolledGO.SetActive(false);
		return poolledGO;
	}

	private GameObject AddPiggyBankViewForPackage(CurrencyPackage package, int packageIndex)
	{
		GameObject poolledGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("ShopModals", "PiggyBankProductPrefab"));
		poolledGO.gameObject.transform.SetParent(base.transform);
		poolledGO.name = "PiggyBankProductPrefab " + package.GetSku().ToString();
		GameObjectHelper.ResetLocalPositionScaleRotation(poolledGO, false);
		PiggyBankPackageVM piggyBankPackageVM = poolledGO.GetComponent<PiggyBankPackageVM>();
		piggyBankPackageVM.AttachPackage(package);
		piggyBankPackageVM.SetProductImageSprite(piggyBankImage);
		piggyBankPackageVM.HideSeparatorLine(packageIndex == model.GetNumberOfPackages() - 1);
        piggyBankPackageVM.EnableTagOnProduct(package.GetTags());
        poolledGO.SetActive(false);
		return poolledGO;
	}

	private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
	{
		// Non-store packages pass whatever the result; store packages pass only on success or
		// notValid. A passing package becomes purchasedPackage and animates from its view's
		// position, while visibility is refreshed after every purchase end, failed or not.
		if (!e.package.IsStorePackage() || e.result == PurchaseResult.success || e.result == PurchaseResult.notValid)
		{
			purchasedPackage = e.package;
			GameObject gameObject = allPackagesGO[e.package];
			if (gameObject == null)
			{
				return;
			}
			// Only Magic, Diamonds and PiggyBank have an animation event; other currencies are
			// logged and get none.
			switch (e.package.currencyType)
			{
			case CurrencyName.Magic:
				SetCurrencyAnimationPositionForItem<Currency.Magic>(gameObject);
				break;
			case CurrencyName.Diamonds:
				SetCurrencyAnimationPositionForItem<Currency.Diamonds>(gameObject);
				break;
			case CurrencyName.PiggyBank:
				SetCurrencyAnimationPositionForItem<Currency.PiggyBank>(gameObject);
				break;
			default:
				Debug.LogError("Currency not implemented in ShopViewModel!");
				break;
			}
		}
		RefreshPackageVisiblity();
	}

	private void AtDailyFreeClaimed(CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown> e)
	{
		// The free view's world position is the start point of the reward animation; both
		// daily-free handlers and the ad-reward handler publish with the daily-free flag set.
		if (freePackagesGO != null && freePackagesGO[e.package] != null)
		{
			Vector3 position = freePackagesGO[e.package].transform.position;
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(position, true));
		}
	}

	private void AtDailyFreeClaimed(CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown> e)
	{
		if (freePackagesGO != null && freePackagesGO[e.package] != null)
		{
			Vector3 position = freePackagesGO[e.package].transform.position;
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(position, true));
		}
	}

	private void AtAdsFreeCooldownClaimed(CurrenciesChannel.RewardWasClaimed<RewardedAdCooldownDiamonds> e)
	{
		if (freePackagesGO != null && freePackagesGO[e.package] != null)
		{
			Vector3 position = freePackagesGO[e.package].transform.position;
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(position, true));
		}
	}

	private void AtUpdatePiggyBank(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank> updateEv)
	{
		if (skuPiggyBankStorePackageGO != null)
		{
			PiggyBankPackageVM component = skuPiggyBankStorePackageGO.GetComponent<PiggyBankPackageVM>();
			// Updates the piggy-bank view from the new piggy-bank quantity.
			component.SetProductBasedOnQuantity(updateEv.newValue);
		}
	}

	private void RefreshPackageVisiblity()
	{
		CurrencyPackage currencyPackage = null;
		// Only the first free package returned by the model counts; a rewarded-ad package is told
		// it was viewed in this shop type.
		List<CurrencyPackage> freePackages = model.GetFreePackages(false);
		if (freePackages.Count > 0)
		{
			currencyPackage = freePackages[0];
			if (currencyPackage is IRewardedAdPackage)
			{
				((IRewardedAdPackage)currencyPackage).ProductWasViewedInShop(model.GetShopType());
			}
			Log("RefreshPackageVisiblity - found free " + currencyPackage);
		}
		else
		{
			Log("RefreshPackageVisiblity - no free");
		}
		// Null means no free offer, which lets the cheapest and piggy-bank packages show.
		SetVisiblePackages(currencyPackage);
	}

	private void SetVisiblePackages(CurrencyPackage firstValidFreepack)
	{
		// Rules in order: free views, then the piggy-bank package (only with the module), then the
		// cheapest package, then any other package, which shows when valid. Example with the
		// module: an unclaimed free offer shows the free view and hides the piggy-bank and
		// cheapest views; once the free package is the purchased one, the free view hides and the
		// piggy-bank view shows.
		foreach (CurrencyPackage package in allPackagesGO.Keys)
		{
			GameObject gameObject = allPackagesGO[package];
			bool flag = package == skuSmallestStorePackage;
			bool flag2 = package == skuPiggyBankStorePackage;
			if (package.IsFree())
			{
				if (piggyBankModule != null)
				{
					gameObject.SetActive(package == firstValidFreepack && !dailyFreeAlreadySeenForModelOpen);
					if (!dailyFreeAlreadySeenForModelOpen && purchasedPackage == package)
					{
						// The whole pass is rerun with the flag set, so views already handled in
						// this loop are updated too; the flag stops any further rerun.
						dailyFreeAlreadySeenForModelOpen = true;
						SetVisiblePackages(firstValidFreepack);
					}
				}
				else
				{
					gameObject.SetActive(package == firstValidFreepack);
				}
			}
			else if (flag2 && piggyBankModule != null)
			{
				// Shown when there is no free offer or the free offer was already claimed.
				gameObject.SetActive(firstValidFreepack == null || dailyFreeAlreadySeenForModelOpen);
				skuPiggyBankStorePackageGO = gameObject;
			}
			else if (flag)
			{
				// With the module, the cheapest package shows only when there is neither a free
				// offer nor a piggy-bank package; without it, whenever there is no free offer.
				bool active = ((piggyBankModule != null) ? (firstValidFreepack == null && skuPiggyBankStorePackage == null) : (firstValidFreepack == null));
				gameObject.SetActive(active);
			}
			else
			{
				gameObject.SetActive(package.IsValid());
			}
		}
	}

	private void SetCurrencyAnimationPositionForItem<T>(GameObject item, bool isDailyFree = false) where T : Currency
	{
		Vector3 position = item.transform.position;
		// Purchase ends use the default isDailyFree of false.
		EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(position, isDailyFree));
	}

	public void RemoveListeners()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	private void OnDestroy()
	{
		// The model's listeners are removed first, then this object's, before model is cleared.
		model.RemoveListeners();
		RemoveListeners();
		model = null;
		foreach (GameObject value in allPackagesGO.Values)
		{
			// Views already destroyed compare equal to null and are skipped; the rest go back
			// through their IPoolRelease component.
			if (value != null)
			{
				value.GetComponent<IPoolRelease>().ReleaseObject();
			}
		}
		allPackagesGO.Clear();
		freePackagesGO.Clear();
	}
}
