/*
 * Builds and runs a Unity shop modal, driven by modal lifecycle events and by events on the shared
 * EventBus. AtModalAttach stores the modal view and asks for the package status.
 * AtModalInAnimationFinished registers the currency-animation listeners and starts the ShowModal
 * coroutine, which calls the overridable InitShopModel, attaches the info bubble, balance,
 * conversion slider and product list prefabs through slot events, announces that the shop opened
 * and then listens for purchases and rewarded ads. Each close this class performs goes through
 * FinishModal, which removes listeners, publishes ShopModalFinished and finishes the view. A
 * subclass must set model in InitShopModel, because later steps read it.
 */
using System;
using System.Collections;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Currencies.Converters;
using Jalbelio.AdsFree;
using CrossPromo;
using UnityEngine.UI;
using Jalbelio.Coins;

public class ShopModal : MHMonoBehaviour, IModalEventListener 
{
    /// <summary>
    /// Set in AtModalAttach; every later handler calls into it without a null check.
    /// </summary>
    [HideInInspector]
    public ModalViewModel myModalView;

    public DRADAFEN.ShopType shopType;
    public GameObject shopBlocker;
	public bool hasConversionSlider;

    /// <summary>
    /// Filled by the attach callback, so it stays null until the slider prefab has been attached.
    /// </summary>
    protected GameObject conversionSlider;
    public string titlei18nKey = "GET_MAGIC";
    public bool hasInfoBubble = true;
    public bool hasBalance = true;
    public bool orderDescForDolphin = true;
    /// <summary>
    /// Stays null unless an override of InitShopModel assigns it; ShowModal reads it when it
    /// publishes ShopModalOpened, and PopulateShopListVM throws when it is null.
    /// </summary>
    protected ShopModel model;
    /// <summary>
    /// Set by AtPurchaseEnd; on close it decides whether an interstitial may be shown before
    /// finishing.
    /// </summary>
    protected bool purchased;
    protected bool infoBubbleIsOpened;
	public bool hasNoInternetFallback;
	protected bool hasNoInternetFallbackAttached;
    public bool closeAtPurchase;
    /// <summary>
    /// Becomes true only when the PackagesStatus callback runs; FillProductList reads it to choose
    /// the no-internet fallback list.
    /// </summary>
    protected bool packagesLoadedSoomla;
    /// <summary>
    /// False until AfterModalShowIsDone runs and reset by FinishModal, so close clicks before the
    /// shop is built, or after it has finished, are ignored.
    /// </summary>
    protected bool canClose;

    public virtual void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
        EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        myModalView.ShowCloseButton();

        Transform titleRibbon = transform.Find("TitleRibbon/RibbonText");
        if (titleRibbon != null)
        {
            titleRibbon.GetComponent<Text>().text = Language.Get(this.titlei18nKey);
        }

        // The flag is set inside a callback, so it may still be false when the first product list
        // is filled.
        EventBus.Instance.Publish(new DRADAFEN.IAPChannel.PackagesStatus(this, ()=>
        {
            packagesLoadedSoomla = true;
        }));
    }

	public void AtModalShow (ModalChannel.AtModalShow e)
	{
		
	}

	/// <summary>
	/// Runs after the in-animation. It waits one frame after InitShopModel before attaching
	/// prefabs, and one more frame before attaching the balance.
	/// </summary>
	IEnumerator ShowModal()
	{
        InitShopModel();
		yield return null;

		if (hasInfoBubble)
		{
			// When present, the bubble's click handler receives the model.
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab ("ShopModals", "InfoBubble", "slot_info_bubble", (GameObject go) =>
			{
				var infoBubbleClickHandler = go.GetComponentInChildren<InfoBubbleClickHandler>();

				if (infoBubbleClickHandler != null)
				{
					infoBubbleClickHandler.SetParentShop(model);
				}
			}, gameObject));
		}

        if (hasBalance)
        {
            yield return null;

            // Turns off the coins view's state and timer, and shows the conversion text only when
            // this shop has a slider. The prefab must carry a BalanceHolder, otherwise the
            // callback throws.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", (GameObject go) =>
            {
                var coinsUiVm = go.GetComponent<CoinsBalanceVM>();
                if (coinsUiVm != null)
                {
                    coinsUiVm.ChangeState(false);
                    coinsUiVm.forceNoTimer = true;
                }
                var conversionText = go.transform.Find("ConversionText");
                if (conversionText != null)
                {
                    conversionText.gameObject.SetActive(hasConversionSlider);
                }
                BalanceHolder bh = go.GetComponent<BalanceHolder>();
                if (bh != null)
                {
                    bh.AddComponentsInHolders(gameObject, model);
                }
                else
                {
                    throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                }
            }, gameObject));
        }

        if(hasConversionSlider)
		{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab ("ShopModals", "ConversionSlider", "slot_convert_slider", 
                (GameObject go) =>
				{
					conversionSlider = go;
                }, gameObject));
		}

		// The last argument is true when the model has no packages.
		EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(this.model, transform.parent, !this.model.HasPackages()));

        // An override that does not call the base version leaves canClose false, and then every
        // close click is ignored.
        AfterModalShowIsDone();

        // These listeners are added at the end of ShowModal, so purchase or ad events raised
        // earlier do not reach this modal.
        EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseStart>(this, AtPurchaseStart);
        EventBus.Instance.AddListener<RewardedAdChannel.WatchStart>(this, AtWatchStart);
        EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
		EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);
    }

    void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
    {
		// Remembered so that a close click closes the bubble instead of the shop.
		infoBubbleIsOpened = e.bubbleOpened;
        if (shopBlocker != null)
        {
            shopBlocker.SetActive(e.bubbleOpened);
        }
    }

    public void OnShopBlockerClick()
    {
        EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
    }

    protected virtual void InitShopModel() { }


    protected virtual void AfterModalShowIsDone()
    {
        myModalView.ShowCloseButton();
        canClose = true;
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

    /// <summary>
    /// Ignored until canClose is true. An open bubble is closed by publishing ShopBlockerPressed.
    /// Without a purchase, on any shop type except narrowLoss, and when an interstitial is
    /// available, the modal shows it and finishes only after XPromoClosed. Otherwise it finishes at
    /// once.
    /// </summary>
    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        if (!canClose)
            return;

		if (infoBubbleIsOpened) 
		{
			EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
		} 
        else if (!purchased)
        {
            if (shopType != DRADAFEN.ShopType.narrowLoss && RenlaLor.GetInstance().HasAnyValidInterstitials(MHxPromo.PlacementZone.INTERSTITIAL_AFTER_SHOP_CLOSED))
            {
                if (hasConversionSlider && conversionSlider != null )
                {
                    //force xPromo buttons to be normal
                    conversionSlider.GetComponentInChildren<ConversionSliderVM>().StopAnimations();
                }

                // FinishModal removes this listener together with all the others, so later
                // XPromoClosed events do not finish the modal again.
                EventBus.Instance.AddListener<XPromoChannel.XPromoClosed>(this, (xpromoEvent) =>
                {
                    FinishModal(purchased);
                });

                RenlaLor.GetInstance().ShowAnyInterstitialType(MHxPromo.PlacementZone.INTERSTITIAL_AFTER_SHOP_CLOSED);
            }
            else
            {
                FinishModal(purchased);
            }
        }
        else
        {
            FinishModal(purchased);
        }
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
        myModalView.HideCloseButton();
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
    {
    }
    
    /// <summary>
    /// A result of success or notValid counts as a purchase. The shop closes here only when it has
    /// no balance and closeAtPurchase is set; otherwise it waits for the currency animation events.
    /// Any other result shows the close button that AtPurchaseStart hid.
    /// </summary>
    protected virtual void AtPurchaseEnd(DRADAFEN.IAPChannel.PurchaseEnd e)
    {
        if (e != null && e.result == DRADAFEN.PurchaseResult.success || e.result == DRADAFEN.PurchaseResult.notValid)
        {
            purchased = true;

            if (!hasBalance && closeAtPurchase)
            {
                FinishModal(true);
            }
        }
        else 
        {
            purchased = false;
            myModalView.ShowCloseButton();
        }
    }

    /// <summary>
    /// The event's closeModal flag decides between closing and showing the close button again.
    /// </summary>
    private void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic> e)
    {
        if (e.closeModal)
        {
            FinishModal(true);
        }
        else
        {
            myModalView.ShowCloseButton();
        }
    }

    private void AtCoinsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Coins> e)
    {
        if (e.closeModal)
        {
            FinishModal(true);
        }
        else
        {
            myModalView.ShowCloseButton();
        }
    }

    private void AtDiamondsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Diamonds> e)
    {
        // Shops without a conversion slider also close after the diamonds animation.
        if (e.closeModal || !hasConversionSlider)
        {
            FinishModal(true);
        }
        else
        {
            myModalView.ShowCloseButton();
        }
    }

    protected void FinishModal(bool purchased)
    {
        // Cleared first, and listeners are removed before publishing, so no close click or bus
        // event reaches this modal while it finishes.
        canClose = false;
        EventBus.Instance.RemoveAllListeners(this);
        
        // Each step has its own try/catch, so a throwing ShopModalFinished subscriber still lets
        // the view finish.
        try
        {
            EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(model, purchased, !model.HasPackages()));
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        try
        {
            myModalView.Finish();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
        // Drops every listener this object has registered on the bus up to this point.
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
        myModalView.HideCloseButton();
    }

    public virtual void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
		// Registered before the coroutine starts, so animation results are caught even while the
		// shop is still being built.
		EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic>>(this, AtMagicAnimationFinished);
        EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Coins>>(this, AtCoinsAnimationFinished);
		EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Diamonds>>(this, AtDiamondsAnimationFinished);

        StartCoroutine(ShowModal());
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }

	public ShopModel GetShopModel()
	{
		return model;
	}

	protected void AtWatchStart(RewardedAdChannel.WatchStart ev)
	{
		myModalView.HideCloseButton();
	}

	protected void AtPurchaseStart(DRADAFEN.IAPChannel.PurchaseStart e)
	{
		myModalView.HideCloseButton();
	}

	protected void FillProductList()
	{
		// Treats a null list and an empty list the same way.
		var packagesAreEmpty = model.GetPackages() == null || model.GetPackages().Count == 0;
		if (hasNoInternetFallback && (!packagesLoadedSoomla || packagesAreEmpty))
		{
			// The flag keeps the fallback prefab from being attached again on repeated calls.
			if (!hasNoInternetFallbackAttached)
			{
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "FallbackListViewPrefab", "slot_shop_products_list"));
			    hasNoInternetFallbackAttached = true;
			}
		} 
		else
		{
		    PopulateShopListVM();
        }
	}

    protected void PopulateShopListVM()
    {
        // Stops any pending Invoke or InvokeRepeating of FillProductList, so a later call cannot
        // replace the real list.
        CancelInvoke("FillProductList");

        if (model == null)
        {
            throw new UnityException("Shop shown without shop model! Did you forget to override InitShopModel ?" + this.gameObject.name);
        }

        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "ShopProductsListViewPrefab", "slot_shop_products_list",
                (goInstance) =>
                {
                    // Cleared once the real list is attached, so FillProductList may attach the
                    // fallback again later.
                    hasNoInternetFallbackAttached = false;
                    var shopListVM = goInstance.GetComponent<IShopListVM>();
                    if (shopListVM == null)
                    {
                        throw new UnityException("IShopListVM not found in prefab " + gameObject.name);
                    }

                    shopListVM.AttachModel(model);
                }, gameObject));
    }

	void OnDestroy()
	{
		// Removes listeners even when the object is destroyed without going through FinishModal or
		// AtModalDetach.
		EventBus.Instance.RemoveAllListeners(this);
	}
}
