/*
 * Extends the lose modal with a sequence of slides: quests (only when quests changed), then last
 * week's result (when allowed), then the start-tournament slide with the balance. AfterAttach
 * attaches the ranks, reset timer, quests and balance prefabs into slots, and their callbacks
 * store the view models. Public methods named after animation ends move the sequence forward.
 * Close clicks first dismiss an open info bubble, then the quests slide, and only then fall back
 * to the base close handling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using Jalbelio.Leaderboard;
using AlraVex;
using UnityEngine.UI;
using Jalbelio.Timers;

public class LeaderboardLoseModalWithQuests : LeaderboardLoseModalBase
{
	public GameObject questsSlide;
	public GameObject lastWeekResultSlide;
	public GameObject startTournamentSlide;

	public GameObject balanceHolder;

	public GameObject cooldownHolder;
	public Text lastWeekText;
	public Text cooldownText;

	public GameObject balanceBlocker;

	public GameObject costText;

	protected QuestManager questManager;
	protected QuestsV2ViewModel questViewModel;
	protected bool questPopupIsOpen = false;

	private bool infoBubbleIsOpened;

	#region MONO FUNCTIONS

	private void Awake()
	{
		// Each slide starts at y -2000, out of view, until its in-animation moves it.
		MoveOffScreen(questsSlide);
		MoveOffScreen(lastWeekResultSlide);
		MoveOffScreen(startTournamentSlide);
		MoveOffScreen(balanceHolder);
	}

	private void MoveOffScreen(GameObject go)
	{
		Vector3 temp = go.transform.localPosition;
		temp.y = -2000;
		go.transform.localPosition = temp;
	}
		
	protected override void AfterAttach ()
	{
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, delegate(StickyChannel.ProviderRequestAsync<QuestManager> ev) {
			questManager = ev.instance;
		});

		EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardRanks3",
			"LeaderboardSlotsAndTimer",
			"leaderboard_ranks_lose",
			delegate(GameObject go) {
				// Stores the ranks view model that ShowModal initialises and CanShowLastWeekSlide
				// reads.
				leaderboardRanks = go.GetComponentInChildren<LeaderboardRanksViewModel>();
			},
			gameObject
		));

		EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
			"LeaderboardResetTimer",
			"Timer",
			"leaderboard_timer_lose",
			null,
			gameObject
		));

		EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
			"QuestsV2",
			"MainPrefab",
			"slot_quests_v2_prefab",
			delegate(GameObject go)
			{
				questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();
				questViewModel.Init(true, true);

				// The quests close button leads into the same out-animation path as a close click
				// while the quests slide is open.
				questViewModel.onCloseButtonClicked += delegate() {
					QuestSlideClosed();
				};
			},
			gameObject
		));

		EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
			"CurrencyBalance",
			"BalanceHolderPrefab",
			"slot_balance",
			delegate(GameObject go) {
				Transform conversion = go.transform.Find("ConversionText");
				// The conversion label is hidden when the prefab has one; its absence is
				// tolerated.
				if(conversion != null)
				{
					conversion.gameObject.SetActive(false);
				}

				BalanceHolder bh = go.GetComponent<BalanceHolder>();
				if(bh != null)
				{
					bh.AddComponentsInHolders(gameObject, null, true, this);
					bh.SetAdditionalOptions(false, 1);
				}
				else
				{
                    throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
				}
			},
			gameObject
		));

		EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, delegate(ShopChannel.BalanceInfoBubbleOpened e) 
		{
			EnableBlocker(e);
		});

		// Adding these makes the base countdown hide the price and the cooldown display when time
		// runs out.
		costObjects.Add(costText);
		costObjects.Add(cooldownHolder);


		// Close stays blocked until ShowModal sets canClose again.
		canClose = false;
	}

	#endregion

	public override void AtModalClickClose (Jalbelio.Events.ModalChannel.AtModalTouchClose e)
	{
		// An open balance info bubble takes the close click and is asked to close, and the modal
		// stays open.
		if (infoBubbleIsOpened)
		{
			EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
			return;
		}
		if(canClose && questPopupIsOpen)
		{
			QuestSlideClosed();
			return;
		}
		base.AtModalClickClose(e);
	}

	private void RemoveQuestsPrefab()
	{
		StartCoroutine(RemoveQuestsPrefabCoroutine());
	}

	private IEnumerator RemoveQuestsPrefabCoroutine()
	{
		if(questViewModel != null)
		{
			questViewModel.Release();
			yield return null;
			Destroy(questViewModel.gameObject);
			questViewModel = null;
		}
	}

	/// <summary>
	/// Replaces the base version: it waits a frame, initialises the ranks, and waits another frame
	/// before starting the countdown. questManager must have been supplied by then.
	/// </summary>
	protected override IEnumerator ShowModal()
	{
		yield return true;

		if(leaderboardRanks != null)
		{
			leaderboardRanks.Init();
		}

		if(countdown != null)
		{
			yield return null;
			countdown.StartCount();
		}

		if(questManager.DidQuestsChanged())
		{
			myModalView.HideCloseButton();
			questPopupIsOpen = true;

			// Close is allowed while quests show, and AtModalClickClose then routes the click to
			// QuestSlideClosed.
			canClose = true;

			questsSlide.SetActive(true);

			balanceHolder.SetActive(true);

			AnimationHelper.StartAllAnimationsInChildren(questsSlide, "QUESTS_IN");
			AnimationHelper.StartAllAnimationsInChildren(balanceHolder, "BALANCE_IN");

			EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));
		}
		else
		{
			canClose = true;
			// With unchanged quests, the sequence jumps straight to the step that normally follows
			// the quests out-animation.
			QuestOutAnimationFinished();
		}
	}

	private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
	{
		// The flag mirrors the bubble state even when no blocker object is assigned.
		infoBubbleIsOpened = e.bubbleOpened;
		if (balanceBlocker != null)
		{
			balanceBlocker.SetActive(e.bubbleOpened);
		}
	}

	public void OnBlockerClick()
	{
		EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
	}

	public void QuestInAnimationFinished()
	{
		if(questViewModel != null)
		{
			questViewModel.InAnimationFinished();
		}
	}

	private void QuestSlideClosed()
	{
		AnimationHelper.StartAllAnimationsInChildren(questsSlide, "QUESTS_OUT");
		AnimationHelper.StartAllAnimationsInChildren(balanceHolder, "BALANCE_OUT");

		EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
	}

	/// <summary>
	/// Also called directly from ShowModal, so this is the shared entry into the last-week and
	/// start-tournament steps.
	/// </summary>
	public void QuestOutAnimationFinished()
	{
		RemoveQuestsPrefab();

		myModalView.ShowCloseButton();

		canClose = true;
		questPopupIsOpen = false;

		// When no last-week slide applies, the start-tournament slide is shown immediately.
		if(CanShowLastWeekSlide())
		{
			lastWeekText.text = GetLastWeekText();

			lastWeekResultSlide.SetActive(true);

			AnimationHelper.StartAllAnimationsInChildren(lastWeekResultSlide, "LAST_WEEK_IN");
		}
		else
		{
			LastWeekSlideOutAnimationFinished();
		}
	}

	public void LastWeekSlideInAnimationFinished()
	{
	}

	public void LastWeekSlideClosed()
	{
		AnimationHelper.StartAllAnimationsInChildren(lastWeekResultSlide, "LAST_WEEK_OUT");
	}

	public void LastWeekSlideOutAnimationFinished()
	{
		startTournamentSlide.SetActive(true);
		balanceHolder.SetActive(true);

		AnimationHelper.StartAllAnimationsInChildren(startTournamentSlide, "START_TOURNAMENT_IN");
		AnimationHelper.StartAllAnimationsInChildren(balanceHolder, "BALANCE_IN");
	}

	protected override void TournamentCooldownTimerValueChanged(string newValue)
	{
		// Receives the clock string of each countdown step.
		cooldownText.text = newValue;
	}
}
