/*
 * Modal offered when starting a new game; it either lets the player spend magic they already hold
 * or sells the cheapest magic package. Attaching requests package status, builds the shop model
 * once the UserManager arrives, and reads the magic balance to choose a mode. Use mode applies
 * when magic is available and usable; otherwise it polls FillProductList every three seconds until
 * packages can be shown, or shows a continue fallback. Purchases go out as PurchaseStart and come
 * back as PurchaseEnd, after which the UI refreshes either directly or after a currency animation.
 * Closing runs through FinishModal, and a choice to use magic is sent only after the out animation
 * finishes.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using Jalbelio;
using System;
using UnityEngine;
using UnityEngine.UI;



public class NewGameShopModal : MHMonoBehaviour, IModalEventListener
{
	[HideInInspector]
	private ModalViewModel myModalView;

	public CurrencyName overrideCurrencyName;

	public Button useMagicButton;
	public Button quitButton;
	public Text mainTextGiveUp;
	public Text mainTextMagic;
	public Text magicButtonText;
	public Text magicTextAmount;
	public Vector3 mainTextMagicPositionBuy;
	public Vector3 mainTextMagicPositionUse;
	public GameObject magicButtonLoader;

	/// <summary>
	/// Enables the continue-playing fallback for when packages or usable magic are not available.
	/// </summary>
	public bool hasNoInternetFallback = false;
	/// <summary>
	/// When true, a balance prefab is attached and purchased currency is animated before the UI
	/// refreshes.
	/// </summary>
	public bool hasBalance = false;

	public string buttonContinueKey = "CONTINUE_PLAYING";
	public string buttonMagicKey = "USE_MAGIC";
	public string currencyNameKey = "MAGIC_TEXT";

	private ShopModel shopModel;
	private int amountOfMagic;
	private DRADAFEN.CurrencyPackage currencyPackageModel;
	/// <summary>
	/// continueButtonActive marks fallback mode, which suppresses the use-magic event on close.
	/// alreadyPurchased blocks a second PurchaseStart until a failed result clears it. canPurchase
	/// makes the main button buy instead of using magic. shouldUseMagic is read after the out
	/// animation.
	/// </summary>
	bool continueButtonActive = false;
	bool alreadyPurchased = false;
	bool canPurchase = false;
	bool shouldUseMagic = false;
	bool hasPackagesInfo = false;
	bool hasNoInternetFallbackAttached = false;
	AlraVex.UserManager userManager;


	void Start ()
	{
		base.Start ();

		useMagicButton.onClick.AddListener (UseMagic);
		quitButton.onClick.AddListener (Quit);

		// All three animation listeners lead back to UpdateUIBasedOnMagicAmount.
		if (hasBalance) {
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("MagicBalance", "MagicBalancePrefab", "slot_magic_balance", null, gameObject, false));
			EventBus.Instance.AddListener <ShopChannel.CurrencyAnimationFinished<Currency.Magic>> (this, AtMagicAnimationFinished);
			EventBus.Instance.AddListener <ShopChannel.CurrencyAnimationFinished<Currency.Coins>> (this, AtCoinsAnimationFinished);
			EventBus.Instance.AddListener <ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>> (this, AtDiamondsAnimationFinished);
		}
	}

	void ToggleButtons (bool enabled)
	{
		useMagicButton.interactable = enabled;
		quitButton.interactable = enabled;
	}

	void InitShopModel ()
	{
		// shopModel stays null until this provider delivers a non-null UserManager. While it is
		// null, PopulateShopListVM throws, and FillProductList shows the continue mode if the
		// fallback is enabled.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this,(StickyChannel.ProviderRequestAsync<AlraVex.UserManager> ev) => {
			userManager = ev.instance;
			if(userManager != null){
				shopModel = new ShopModel(DRADAFEN.ShopType.newGameShop, DRADAFEN.OfferType.none, userManager.UserPayingStatus, overrideCurrencyName); 
			}
		});
	}

	public void AtModalAttach (ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		myModalView.ShowCloseButton ();
		EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseEnd> (this, AtPurchaseEnd);
		// The callback only records that package information has arrived; FillProductList waits
		// for this flag when the fallback is enabled.
		EventBus.Instance.Publish<DRADAFEN.IAPChannel.PackagesStatus>(new DRADAFEN.IAPChannel.PackagesStatus(this,()=>{
			hasPackagesInfo = true;
		}));
		InitModal ();
	}

	public void AtModalShow (ModalChannel.AtModalShow e)
	{
		// Reads shopModel, so the UserManager provider must have built it by the time the modal
		// shows.
		EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(shopModel,transform.parent,!shopModel.HasPackages()));
	}

	void InitModal ()
	{
		InitShopModel ();
		continueButtonActive = false;
		AtMagicQuantityUpdate (null);
		myModalView.ShowCloseButton ();
	}

	protected void AtMagicQuantityUpdate (CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> ev)
	{
		// amountOfMagic is set inside the callback; the UI update right after uses whatever value
		// it holds at that point.
		EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(
			new CurrenciesChannel.UserAvailableCurrency((int magic)=>{
				amountOfMagic = magic;
			})));
		UpdateUIBasedOnMagicAmount ();
	}

	void UseMagic ()
	{
		// In buy mode the tap starts a purchase. In use mode and fallback mode it closes the modal
		// and leaves shouldUseMagic set for AtModalOutAnimationFinished.
		if (canPurchase) {
			BuyProduct ();
		} else {
			ToggleButtons (false);
			FinishModal (false);
			shouldUseMagic = true;
		}
	}

	void Quit ()
	{
		ToggleButtons (false);
		FinishModal (false);
		EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(false));
	}

	bool CanUseMagic ()
	{
		// Returns false if any link in the player manager chain is null.
		bool canUse = false;
		if (userManager.userPlayer != null) {
			if (userManager.userPlayer.managers != null) {
				if (userManager.userPlayer.managers.playerMagicManager != null) {
					canUse = userManager.userPlayer.managers.playerMagicManager.CanUseMagic ();
				}
			}
		}
		return canUse;
	}

	void UpdateUIBasedOnMagicAmount ()
	{
		// Zero or negative magic, or magic the player manager refuses, switches to buying: the
		// main button hides and FillProductList runs now and then every 3 seconds.
		if (amountOfMagic <= 0 || !CanUseMagic ()) {
			useMagicButton.gameObject.SetActive (false);
			InvokeRepeating ("FillProductList", 0f, 3f);
		} else {
			canPurchase = false;
			mainTextMagic.transform.localPosition = mainTextMagicPositionUse;
			mainTextMagic.gameObject.SetActive (true);
			mainTextGiveUp.gameObject.SetActive (false);
			magicButtonText.text = Language.Get (buttonMagicKey);
			useMagicButton.gameObject.SetActive (true);
			magicTextAmount.gameObject.SetActive (false);
		}
	}

	protected void FillProductList ()
	{
		// With the fallback enabled, any missing piece (usable magic, model, packages or package
		// status) shows the continue mode once and keeps polling. A later pass with everything
		// present still switches to buy mode.
		if (hasNoInternetFallback && (!CanUseMagic () || shopModel == null || shopModel.GetPackages () == null || shopModel.GetPackages ().Count == 0 || !hasPackagesInfo)) {
			if (!hasNoInternetFallbackAttached) {
				mainTextMagic.gameObject.SetActive (false);
				mainTextGiveUp.gameObject.SetActive (true);
				magicButtonText.text = Language.Get (buttonContinueKey);
				useMagicButton.gameObject.SetActive (true);
				magicTextAmount.gameObject.SetActive (false);
				continueButtonActive = true;
				hasNoInternetFallbackAttached = true;
			}
			return;
		}
		PopulateShopListVM ();
	}

	protected void PopulateShopListVM ()
	{
		// Polling stops before the checks, so a throw here also ends it.
		CancelInvoke ("FillProductList");
		if (shopModel == null) {
			throw new UnityException ("Shop shown without shop model! Did you forget to override InitShopModel ? " + gameObject.name);
		}

		// Only the lowest-priced package is offered.
		currencyPackageModel = shopModel.GetLowestPricePackage ();
		if (currencyPackageModel == null) {
			throw new UnityException ("No packages found in shop model " + gameObject.name);
		}
		UpdateProductInfo ();
	}

	void UpdateProductInfo ()
	{
		magicButtonText.text = currencyPackageModel.displayPrice;
		// Shows the first product's quantity, e.g. a quantity of 50 gives "50 " followed by the
		// localized MAGIC_TEXT.
		magicTextAmount.text = currencyPackageModel.GetFirstProduct ().GetQuantity ().ToString () + " " + Language.Get (currencyNameKey);
		mainTextMagic.transform.localPosition = mainTextMagicPositionBuy;
		mainTextMagic.gameObject.SetActive (true);
		useMagicButton.gameObject.SetActive (true);
		magicTextAmount.gameObject.SetActive (true);
		mainTextGiveUp.gameObject.SetActive (false);
		canPurchase = true;
	}

	public void BuyProduct ()
	{
		// Prevents a double tap from sending two PurchaseStart events.
		if (alreadyPurchased) {
			return;
		}
		alreadyPurchased = true;
		EventBus.Instance.Publish (new DRADAFEN.IAPChannel.PurchaseStart (currencyPackageModel));
	}

	void AtPurchaseEnd (DRADAFEN.IAPChannel.PurchaseEnd ev)
	{
		// notValid is handled like success. Any other result, or a package that is not a store
		// package, clears alreadyPurchased so buying works again.
		if (ev.package.IsStorePackage () && (ev.result == DRADAFEN.PurchaseResult.success || ev.result == DRADAFEN.PurchaseResult.notValid)) {

			if (hasBalance) {
				// Only Magic and Diamonds packages start an animation; other currency types log an
				// error and the UI is not refreshed.
				switch (ev.package.currencyType) {
				case CurrencyName.Magic:
					SetCurrencyAnimationPositionForItem<Currency.Magic> ();
					break;
				case CurrencyName.Diamonds:
					SetCurrencyAnimationPositionForItem<Currency.Diamonds> ();
					break;
				default:
					Debug.LogError ("Currency not implemented in NewGameShopModal!");
					break;
				}
			} else {
				UpdateUIBasedOnMagicAmount ();
			}

		} else {
			alreadyPurchased = false;
		}
	}

	public void AtTheGameHasStopped (GameChannel.StopGame e)
	{
		FinishModal (false);
	}

	public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e)
	{
		FinishModal (false);
	}

	public void AtModalClickClose (ModalChannel.AtModalTouchClose e)
	{
		FinishModal (false);
	}

	public void AtModalHide (ModalChannel.AtModalHide e)
	{
		myModalView.HideCloseButton ();
	}

	public void AtModalDetach (ModalChannel.AtModalDetach e)
	{
		EventBus.Instance.RemoveAllListeners (this);
	}

	public void AtModalEnter (ModalChannel.AtModalEnter e)
	{
	}

	public void AtModalExit (ModalChannel.AtModalExit e)
	{
		myModalView.HideCloseButton ();
	}

	public void AtModalInAnimationFinished (ModalChannel.AtModalInAnimationFinished e)
	{
		// Currency updates and StopGame are received only after the in animation finishes.
		EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>> (this, AtMagicQuantityUpdate);
		EventBus.Instance.AddListener<GameChannel.StopGame> (this, AtTheGameHasStopped);
	}

	public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e)
	{
		// UseMagic also sets shouldUseMagic in fallback mode, so continueButtonActive keeps
		// UseMagincInShop from being sent.
		if (!continueButtonActive) {
			if (shouldUseMagic) {
				EventBus.Instance.Publish (new ShopChannel.UseMagincInShop (shopModel));
			}
		}
	}

	protected void FinishModal (bool userPurchased = false)
	{
		// The buttons are disabled as components, not just made non-interactable, so their clicks
		// stop firing while the modal closes.
		useMagicButton.enabled = false;
		quitButton.enabled = false;

		EventBus.Instance.RemoveAllListeners (this);
		// Finish and the finished event are wrapped separately, so a failure in the first still
		// lets ShopModalFinished be published.
		try {
			myModalView.Finish ();
		} catch (Exception ex) {
			Debug.LogException (ex);
		}
		try {
			EventBus.Instance.Publish (new ShopChannel.ShopModalFinished (shopModel, userPurchased, !shopModel.HasPackages ()));
		} catch (Exception ex) {
			Debug.LogException (ex);
		}
	}

	void SetCurrencyAnimationPositionForItem<T> () where T : Currency
	{
		// The currency animation starts from the main button's position.
		Vector3 fromPosition = useMagicButton.transform.position;
		EventBus.Instance.Publish (new ShopChannel.CurrencyPackReceived<T> (fromPosition, true));
	}

	void AtMagicAnimationFinished (ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
	{
		CurrencyInAnimationFinished ();
	}

	void AtCoinsAnimationFinished (ShopChannel.CurrencyAnimationFinished<Currency.Coins> e)
	{
		CurrencyInAnimationFinished ();
	}

	void AtDiamondsAnimationFinished (ShopChannel.CurrencyAnimationFinished<Currency.Diamonds> e)
	{
		CurrencyInAnimationFinished ();
	}

	void CurrencyInAnimationFinished ()
	{
		UpdateUIBasedOnMagicAmount ();
	}
}
