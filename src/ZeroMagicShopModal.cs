/*
 * Shop modal that builds a zero-shop model each time the sticky provider delivers a non-null user
 * manager, and once shown calls FillProductList at once and then every 3 seconds.
 */
using DRADAFEN;
using AlraVex;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using UnityEngine;

public class ZeroMagicShopModal : ShopModal
{
    private void InitShop()
	{
		UserManager uManager = null;
		EventBus.Instance.AddListener(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager> ev)
		{
			uManager = ev.instance;
			if (uManager != null)
			{
				// Each non-null delivery replaces the current model.
				model = new ShopModel(ShopType.zeroShop, OfferType.none, uManager.UserPayingStatus, null, orderDescForDolphin);
			}
		});
	}

	public override void AtModalAttach(AtModalAttach e)
	{
		base.AtModalAttach(e);
	}

	protected override void InitShopModel()
	{
		base.InitShopModel();
		InitShop();
	}

	protected override void AfterModalShowIsDone()
	{
		base.AfterModalShowIsDone();
		InvokeRepeating("FillProductList", 0f, 3f);
	}
}
