/*
 * Shows the narrow-loss shop modal. After its in-animation finishes, it builds a narrowLoss shop
 * model, announces the opening and shows the close button. It also fills the bubble with the point
 * gap of the tournament loss. It then publishes a package-status request, and the callback takes
 * the model's first package and calls FinishedLoading to fill the magic, time and price texts and
 * enable the buy button. BuyProduct starts at most one purchase at a time, and AtPurchaseEnd
 * either finishes with success or clears the purchase flag and finishes with false.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NarrowLossShopModal : ShopModal
{
	private DRADAFEN.CurrencyPackage package;

	/// <summary>
	/// Set when a purchase starts so repeated taps don't publish a second PurchaseStart, and
	/// cleared again in AtPurchaseEnd's non-success branch.
	/// </summary>
	private bool alreadyPurchased;

	/// <summary>
	/// Stays true until the package-status callback reaches FinishedLoading, and BuyProduct ignores
	/// taps while it holds.
	/// </summary>
	private bool stillLoading = true;

	public Text bubbleText;

	public GameObject buyButton;

	public Text magicText;

	public Text timeText;

	public Text priceText;

	private void InitShop()
	{
		int pointDifference = 0;
		// pointDifference is read right after this listener is added, so it only gets a value if
		// the tournament manager is delivered during AddListener. Otherwise it stays 0 and the
		// warning below is logged.
		EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>((object)this, (EventBus.EventDelegate<ProviderRequestAsync<BaseTournamentManager>>)delegate(ProviderRequestAsync<BaseTournamentManager> ev)
		{
			EndGameResult endGameResult = (EndGameResult)(object)ev.instance.GetGameResult();
			if (endGameResult != null)
			{
				pointDifference = endGameResult.GetLossPointDifference();
			}
		});
		if (pointDifference == 0 && enabledLogging)
		{
			Logger.Warn("Opening narrow loss shop with point difference 0!");
		}
		string text = Language.Get("NARROW_LOSS_BUBBLE_TEXT", new Dictionary<string, string> { 
		{
			"score_diff",
			pointDifference.ToString()
		} });
		bubbleText.text = text;
		Button component = buyButton.GetComponent<Button>();
		if (component == null)
		{
			throw new UnityException("narrowLoss - buy button - missing Button component");
		}
		((UnityEvent)component.onClick).AddListener((UnityAction)BuyProduct);
		// model is set by InitShopModel, which AtModalInAnimationFinished calls before InitShop.
		if (model == null)
		{
			throw new UnityException("Narrow loss shop shown without shop model! Did you forget to override InitShopModel ?");
		}
		EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, delegate
		{
			// The packages are checked only when the status callback runs. An empty list throws
			// there and leaves stillLoading true, so the buy button stays inert.
			if (model.GetPackages().Count == 0)
			{
				throw new UnityException("Couldn't find package for narrow loss shop!");
			}
			package = model.GetPackages()[0];
			FinishedLoading();
		}));
	}

	private void FinishedLoading()
	{
		stillLoading = false;
		// For example, a quantity of 50 gives "50 " followed by the lower-cased localized magic
		// word.
		magicText.text = package.GetProduct<MagicProduct>().GetQuantity().ToString() + " " + Language.Get("MAGIC_TEXT").ToLower();
		timeText.text = package.GetProduct<InGameTimeProduct>().GetExtraTimeAmount().ToString() + " " + Language.Get("END_GAME_TIMER_MINUTES").ToLower();
		((Component)buyButton.transform.Find("Loading")).gameObject.SetActive(false);
		((Behaviour)buyButton.GetComponent<Button>()).enabled = true;
		((Component)buyButton.transform.Find("Text")).gameObject.SetActive(true);
		priceText.text = package.displayPrice;
	}

	public void BuyProduct()
	{
		if (!stillLoading && !alreadyPurchased)
		{
			// Set before publishing so a second tap can't start another purchase for the same
			// package.
			alreadyPurchased = true;
			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package));
		}
	}

	protected override void InitShopModel()
	{
		base.InitShopModel();
		// Replaces any model set by base.InitShopModel with a narrowLoss model built with no
		// explicit package collection.
		model = new ShopModel(ShopType.narrowLoss, OfferType.none, PayingStatus.any, (ICollection<DRADAFEN.CurrencyPackage>)null, true);
	}

	public override void AtModalAttach(AtModalAttach e)
	{
		base.AtModalAttach(e);
	}

	public override void AtModalInAnimationFinished(AtModalInAnimationFinished e)
	{
		// The model must exist before ShopModalOpened is published and before InitShop, which
		// throws on a null model. The last argument reports a load failure when the model has no
		// packages.
		InitShopModel();
		EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(model, ((Component)this).transform.parent, !model.HasPackages()));
		myModalView.MoveCloseButtonToPosition(((Component)this).transform.Find("CloseButtonPosition").position);
		myModalView.ShowCloseButton();
		canClose = true;
		InitShop();
		EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>((object)this, (EventBus.EventDelegate<IAPChannel.PurchaseEnd>)AtPurchaseEnd);
	}

	protected override void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
	{
		// Only a store package ending in success or notValid removes every bus listener of this
		// modal and finishes with true. Any other result clears alreadyPurchased so BuyProduct
		// works again, and finishes with false.
		if (e.package.IsStorePackage() && (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid))
		{
			EventBus.Instance.RemoveAllListeners((object)this);
			FinishModal(true);
		}
		else
		{
			alreadyPurchased = false;
			FinishModal(false);
		}
	}
}
