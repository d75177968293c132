using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;

/// <summary>
/// The balances shown on top of a modal (shop, leaderboard, quests, tree...). The modal hands it its context; a tap on a
/// balance opens that currency's info bubble when the modal allows it.
/// </summary>
public class BalanceHolder : LanmeLia
{
	public bool autoScaling = true;

	protected GameObject parentModal;

	protected ShopModel shopModel;

	protected bool infoBubbleEnabled;

	protected LanmeLia otherModal;

	public void AddComponentsInHolders(GameObject parentModal, ShopModel shopModel = null, bool infoBubbleEnabled = false, LanmeLia otherModal = null)
	{
		this.parentModal = parentModal;
		this.shopModel = shopModel;
		this.infoBubbleEnabled = infoBubbleEnabled || shopModel != null;
		this.otherModal = otherModal;
	}

	/// <summary>
	/// Without auto scaling the holder keeps the fixed scale given.
	/// </summary>
	public void SetAdditionalOptions(bool autoScaling, int fixedScale = 1)
	{
		this.autoScaling = autoScaling;
		if (!autoScaling)
		{
			transform.localScale = Vector3.one * Mathf.Max(1, fixedScale);
		}
	}

	/// <summary>
	/// A balance was tapped: announce its info bubble.
	/// </summary>
	public void OpenInfoBubble(CurrencyName currency)
	{
		if (!infoBubbleEnabled)
		{
			return;
		}
		EventBus.Instance.Publish(new ShopChannel.CurrencyInfoBubbleOpened(shopModel, currency, otherModal));
		EventBus.Instance.Publish(new ShopChannel.BalanceInfoBubbleOpened(true));
	}
}
