/*
 * Shop manager that registers itself as the IShopManager provider when constructed. It records the
 * shop model of the most recently opened shop modal or cross-promo sale. It always returns the
 * default shop type and never allows the convert shop during a round.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.XPromoChannel;
using DRADAFEN;
using AlraVex;

public class MagicSimpleShopManager : MHObject, IShopManager
{
	private ShopModel lastOpenedShop;

	public MagicSimpleShopManager()
	{
		// Listeners are attached before the provider request is published, so the manager already
		// tracks shop openings when consumers receive it.
		AttachListeners();
		EventBus.Instance.Publish(new ProviderRequestAsync<IShopManager>(this));
	}

	public bool CanOpenConvertShopDuringRound()
	{
		return false;
	}

	public ShopModel GetLastOpenedShop()
	{
		return lastOpenedShop;
	}

	public ShopType GetValidShopToOpen()
	{
		return ShopType.defaultShop;
	}

	private void AttachListeners()
	{
		EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>((object)this, (EventBus.EventDelegate<ShopChannel.ShopModalOpened>)AtShopOpened);
		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>((object)this, (EventBus.EventDelegate<ShopChannel.ShopModalFinished>)AtShopFinished);
		EventBus.Instance.AddListener<XPromoSaleOpened>((object)this, (EventBus.EventDelegate<XPromoSaleOpened>)AtXpromoLogEvent);
	}

	private void AtShopOpened(ShopChannel.ShopModalOpened e)
	{
		lastOpenedShop = e.shopModel;
	}

	/// <summary>
	/// The finished event leaves lastOpenedShop unchanged, so it still refers to the shop that just
	/// closed.
	/// </summary>
	private void AtShopFinished(ShopChannel.ShopModalFinished e)
	{
	}

	/// <summary>
	/// A cross-promo sale opening also overwrites lastOpenedShop.
	/// </summary>
	private void AtXpromoLogEvent(XPromoSaleOpened e)
	{
		lastOpenedShop = e.shopModel;
	}
}
