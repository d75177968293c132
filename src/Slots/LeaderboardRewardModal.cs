/*
 * Modal that pays a fixed Magic reward for the last global weekly leaderboard. On attach it mounts
 * a currency balance holder, captures the leaderboard manager from the sticky provider, fills the
 * ribbon texts and wires the Get button. A claim clears the stored weekly reward, publishes the
 * fly-in position and the currency update, and then waits for the Magic animation-finished event
 * before finishing the modal. Closing the modal before claiming triggers the same claim. Detach
 * drops every bus listener this object added.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Leaderboard;
using Jalbelio.Currencies;


public class LeaderboardRewardModal : MHMonoBehaviour
, IModalEventListener
{
	private LeaderboardManager ldbManager;
	private bool alreadyRewarded;
	private ModalViewModel myModalView;
	/// <summary>
	/// This single value appears in the ribbon text and is also the amount credited, so both always
	/// agree.
	/// </summary>
	private int rewardAmount = 5;
	
	
	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		
		EventBus.Instance.Publish(
			new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance",
			                             delegate(GameObject go)
        {
			var balanceHolder = go.GetComponent<BalanceHolder>();
			if(balanceHolder!=null)
			{
				balanceHolder.AddComponentsInHolders(this.gameObject, null, true, this);
			}
			else
			{
				// The prefab attached into the "slot_balance" slot must carry BalanceHolder, or
				// attach fails here.
				throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
			}
			
		}, this.gameObject, false) );
		
		
		EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtAnimationFinished);
		EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, (ev) =>
        {
			// The cast assumes the provider instance is a LeaderboardManager. Clicking Get before
			// this handler runs throws.
			ldbManager = (LeaderboardManager)ev.instance;
		});
		
		Text magicText = transform.Find("RewardRibbon/Text").GetComponent<Text>();
		magicText.text = rewardAmount.ToString()+" "+Language.Get("MAGIC_TEXT");
		((Text)transform.Find("TitleRibbon/RibbonText").GetComponent<Text>()).text = Language.Get("LDB_REWARD_TITLE");
		
		var button = transform.Find("GetButton").GetComponent<Button>();
		
		button.onClick.AddListener(delegate() {
			
			if(ldbManager == null)
				throw new UnityException("Click on get ldb reward but no ldb manager yet");
			
			// alreadyRewarded and the disabled button together stop a second claim, including a
			// click simulated by closing the modal.
			if(alreadyRewarded) return;
			button.interactable = false;
			alreadyRewarded = true;
			// The fly-in position is published before the currency update, so the animation starts
			// from the ribbon text.
			SetMagicAnimationPositionForItem(magicText.transform.position);
			
			// The stored reward is cleared when it is claimed, so a later
			// LeaderboardRewardNode.IsValid check finds no reward.
			ldbManager.ClearLastVersionReward(LeaderboardTypes.Types.GLOBAL_WEEKLY);
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(rewardAmount,CurrencyUpdateSource.Reward,null));
		});
		
	}
	
	public void AtModalShow(ModalChannel.AtModalShow e)
	{
	}
	
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
		
	}
	
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
		//Simulate clicking of the get button if the reward has not been claimed
		Button getRewardButton = transform.Find("GetButton").GetComponent<Button>();
		// Closing after a claim does nothing. Otherwise the close acts as a click on Get, so the
		// reward is never skipped.
		if(!alreadyRewarded && getRewardButton.interactable)
		{
			getRewardButton.OnPointerClick(new PointerEventData(EventSystem.current));
		}
		
	}
	
	public void AtModalHide(ModalChannel.AtModalHide e)
	{
	}
	
	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		EventBus.Instance.RemoveAllListeners(this);
	}
	
	public void AtModalEnter(ModalChannel.AtModalEnter e)
	{
	}
	
	public void AtModalExit(ModalChannel.AtModalExit e)
	{
	}
	
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
	{
		
	}
	
	public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
	{
		
	}
	
	public void AtAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
	{
		// The modal closes only once the Magic currency animation reports that it has finished,
		// not at the click.
		myModalView.Finish();
	}
	
	private void SetMagicAnimationPositionForItem(Vector3 pos)
	{
		EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(pos));
	}
	
	
}
