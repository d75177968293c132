/*
 * Drives the single-offer welcome shop view by finding its child objects by path. AttachModel
 * fills the view from the model's packages, keeps a loading state until the callback sent with a
 * PackagesStatus event runs, and wires the buy and miss-out buttons. alreadyPurchased blocks
 * repeated purchase starts and is cleared when a purchase end is not a store success or notValid.
 * Listeners are removed when the shop modal finishes or the object is destroyed.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Currencies;
using UnityEngine.UI;
using DRADAFEN;

public class WelcomeShopViewModel : MonoBehaviour
{
	public ShopModel shopModel;

	private CurrencyPackage currencyPackageModel;

	private bool alreadyPurchased;

	/// <summary>
	/// Starts true, so the buy button does nothing until the PackagesStatus callback ends loading.
	/// </summary>
	private bool stillLoading = true;

	public void AttachModel(ShopModel model)
	{
		shopModel = model;
		CreateProductView();
		EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtModalFinished);
	}

	private void CreateProductView()
	{
		// Each package overwrites currencyPackageModel, so the view ends up with the last package
		// in the list.
		foreach (CurrencyPackage package in shopModel.GetPackages())
		{
			AddProductViewForPackage(package);
		}
	}

	private void AddProductViewForPackage(CurrencyPackage package)
	{
		currencyPackageModel = package;
		Update_UI_ProductInfo();
		ShouldBeLoading(isLoading: true);
		// The callback ends loading, which also rewrites the price and quantity text from the
		// package.
		EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, delegate
		{
			ShouldBeLoading(isLoading: false);
		}));
		Button component = base.transform.Find("BuyBtn").GetComponent<Button>();
		component.onClick.AddListener(BuyProduct);
		Button component2 = base.transform.Find("MissOutBtn").GetComponent<Button>();
		component2.onClick.AddListener(MissOut);
	}

	public void ShouldBeLoading(bool isLoading)
	{
		stillLoading = isLoading;
		// While loading, the spinner shows, the button is disabled and its label hidden; ending
		// loading reverses all three.
		base.transform.Find("BuyBtn/Loading").gameObject.SetActive(isLoading);
		base.transform.Find("BuyBtn").GetComponent<Button>().enabled = !isLoading;
		base.transform.Find("BuyBtn/Text").gameObject.SetActive(!isLoading);
		if (!isLoading)
		{
			Update_UI_ProductInfo();
		}
	}

	private void Update_UI_ProductInfo()
	{
		Text component = base.transform.Find("BuyBtn/Price").GetComponent<Text>();
		component.text = currencyPackageModel.displayPrice;
		Text component2 = base.transform.Find("WelcomePackageImage/CurrencyPackage/CurrencyQty").GetComponent<Text>();
		// The quantity comes from the package's first product only.
		component2.text = currencyPackageModel.GetFirstProduct().GetQuantity().ToString();
	}

	public void BuyProduct()
	{
		// Example: a second tap while a purchase is pending finds alreadyPurchased true and
		// publishes nothing.
		if (!stillLoading && !alreadyPurchased)
		{
			alreadyPurchased = true;
			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(currencyPackageModel));
		}
	}

	private void MissOut()
	{
		// Publishes the animation-finished event for the package's currency without any
		// CurrencyPackReceived; currencies other than Magic and Diamonds throw.
		switch (currencyPackageModel.currencyType)
		{
		case CurrencyName.Magic:
			EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Magic>());
			break;
		case CurrencyName.Diamonds:
			EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>());
			break;
		default:
			throw new UnityException("Welcome package Missout : currency " + currencyPackageModel.currencyType + " not implemented");
		}
	}

	private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
	{
		GameObject gameObject = base.transform.Find("WelcomePackageImage/CurrencyPackage").gameObject;
		// A store success or notValid animates only for this view's package; one for another
		// package neither animates nor clears alreadyPurchased. Any other result lets the player
		// buy again.
		if (e.package.IsStorePackage() && (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid))
		{
			if (gameObject != null && currencyPackageModel == e.package)
			{
				SetCurrencyAnimationPositionForItem(gameObject);
			}
		}
		else
		{
			alreadyPurchased = false;
		}
	}

	private void SetCurrencyAnimationPositionForItem(GameObject item)
	{
		Vector3 position = item.transform.position;
		switch (currencyPackageModel.currencyType)
		{
		case CurrencyName.Magic:
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(position));
			break;
		case CurrencyName.Diamonds:
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(position));
			break;
		default:
			throw new UnityException("Welcome package purchase end : currency " + currencyPackageModel.currencyType + " not implemented");
		}
	}

	private void AtModalFinished(ShopChannel.ShopModalFinished e)
	{
		// The shop model's listeners are removed only in OnDestroy.
		RemoveListeners();
	}

	private void RemoveListeners()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	private void OnDestroy()
	{
		shopModel.RemoveListeners();
		RemoveListeners();
	}
}
