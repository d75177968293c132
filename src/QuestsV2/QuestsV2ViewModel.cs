/*
 * Builds and maintains the quest list panel. Init subscribes to the event bus, receives the quest
 * manager asynchronously, and then spawns either a fallback entry or one pooled view per quest
 * under questsSlots. Views are tracked in questViewObjects, so each rebuild (forced, or after a
 * pending progress update finishes) first releases the old ones. Reward payout events publish a
 * currency update placed at the matching quest view, notify the caller and request the quest's
 * removal. InAnimationFinished claims finished rewards, marks accepted quests as open and starts
 * view animations; Release unsubscribes and returns views to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Currencies;

namespace Jalbelio.QuestsV2
{
	public class QuestsV2ViewModel : MHMonoBehaviour
	{
		public GameObject questsSlots;

		public GameObject closeButtonBackground;
		public Button closeButton;

		/// <summary>
		/// Last quest list passed to UpdateQuestsUI; the manager calls in InAnimationFinished run
		/// only when it is non-empty.
		/// </summary>
		List<QuestModel> visibleQuests = new List<QuestModel>();
		/// <summary>
		/// Every spawned view, including the fallback entry, so a rebuild or Release can return
		/// them all to the pool.
		/// </summary>
		List<QuestV2ViewModel> questViewObjects = new List<QuestV2ViewModel>();

		QuestManager questV2Manager;

		public Sprite backgroundMidSprite, backgroundSideSprite;
		/// <summary>
		/// Taken from the manager when it arrives; while true, new views show a loading animation
		/// and the finish event triggers a rebuild.
		/// </summary>
		private bool isUpdateQuestRequestRunning = false;

		public event Action onCloseButtonClicked;

		void Start()
		{
			base.Start();
		}

		/// <summary>
		/// showCloseButton toggles the background and hasOwnCloseButton the button itself. The
		/// payout and force-update listeners are registered at once, but quest views appear only
		/// when the provider callback delivers a manager.
		/// </summary>
		public void Init(bool showCloseButton = true, bool hasOwnCloseButton = false)
		{

			closeButtonBackground.SetActive(showCloseButton);
			closeButton.gameObject.SetActive(hasOwnCloseButton);

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, (StickyChannel.ProviderRequestAsync<QuestManager> ev) =>
			{
				questV2Manager = ev.instance;

				// A null manager, or one with nothing to show, yields a single fallback entry
				// instead of quest views; the message separates no quests at all from none
				// currently visible.
				if(questV2Manager == null || !questV2Manager.HasAnythingToShow())
				{
					var UIObj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("QuestsV2", "QuestV2Fallback"));
					UIObj.transform.SetParent(questsSlots.transform, false);
					UIObj.transform.localScale = Vector3.one;

					// Init fallback ui
					var fallbackUI = UIObj.GetComponent<QuestV2FallbackViewModel>();
					if (fallbackUI != null)
					{
						// No quests in quest api is critical
						if(questV2Manager == null || !questV2Manager.HasQuests())
						{
							fallbackUI.Init(Language.Get("QUESTS_NO_INTERNET"));
						}
						else
						{
							fallbackUI.Init(Language.Get("NO_QUEST"));
						}
					}

					questViewObjects.Add(fallbackUI);
					this.Log("No quests to show! Display fallback UI...");
				}
				else
				{
					isUpdateQuestRequestRunning = questV2Manager.IsUpdateRequestRunning();
					UpdateQuestsUI(questV2Manager.GetQuestsToShow());
				}

				// Subscribes to the finish event only when a progress update was running, so the
				// list is rebuilt once fresh progress arrives.
				if(isUpdateQuestRequestRunning)
				{
					EventBus.Instance.AddListener<QuestChannel.FinishedUpdateProgressForQuests>(this, AtFinishedUpdateProgressForQuests);
				}
			});

			// Claim selected quest rewards
			EventBus.Instance.AddListener<QuestChannel.PayOutRewardForQuest>(this, AtPayOutRewardForQuest);

			EventBus.Instance.AddListener<QuestChannel.ForceUpdateQuestsUI>(this, AtForceUpdateQuestsUI);
		}

		private void AtForceUpdateQuestsUI(QuestChannel.ForceUpdateQuestsUI ev)
		{
			if(questViewObjects != null)
			{
				// Remove all quests from ui
				foreach(var quest in questViewObjects)
				{
					quest.gameObject.SetActive(false);
					quest.ReleaseObject();
				}
				questViewObjects.Clear();
			}

			UpdateQuestsUI(ev.questsToShow);
		}

		/// <summary>
		/// Appends views without clearing existing ones, so callers must release the previous views
		/// first. Backgrounds alternate by position: index 0 gets the side sprite, 1 the mid
		/// sprite, 2 the side sprite again.
		/// </summary>
		private void UpdateQuestsUI(List<QuestModel> questsToShow)
		{
			this.Log("UpdateQuestsUI");

			int backgroundIndex = 0;
			visibleQuests = questsToShow;
			GameObject UIObj = null;
			foreach(var quest in questsToShow)
			{
				switch(quest.status)
				{
					case QuestStatus.Finished:
					case QuestStatus.NotClaimed:
						// Spawn completed quest
						UIObj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("QuestsV2", "QuestV2Finished"));
						break;
					case QuestStatus.Open:
						// Spawn incomplete quest
						UIObj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("QuestsV2", "QuestV2Open"));
						break;
					case QuestStatus.Accepted:
						// spawn new quest
						UIObj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("QuestsV2", "QuestV2New"));
						break;
					default:
						// A status without a prefab stops the rebuild with an exception, leaving
						// earlier quests already spawned.
						throw new UnityException("Unknown quest state to display. Maybe missing a prefab ?");
				}
				UIObj.transform.SetParent(questsSlots.transform, false);
				UIObj.transform.localScale = Vector3.one;

				var viewModel = UIObj.GetComponent<QuestV2ViewModel>();
				viewModel.Init(quest, backgroundIndex % 2 == 0 ? backgroundSideSprite : backgroundMidSprite);

				if(isUpdateQuestRequestRunning)
				{
					viewModel.SetLoadingAnimation(true);
				}

				questViewObjects.Add(viewModel);
				backgroundIndex++;
			}
		}

		private void ClearAndUpdateQuestsUI()
		{
			if(questViewObjects != null)
			{
				// Remove all quests from ui
				foreach(var quest in questViewObjects)
				{
					quest.gameObject.SetActive(false);
					quest.ReleaseObject();
				}
				questViewObjects.Clear();
			}

			// Relies on questV2Manager having been set by Init's provider callback.
			UpdateQuestsUI(questV2Manager.GetQuestsToShow());
		}

		private void AtFinishedUpdateProgressForQuests(QuestChannel.FinishedUpdateProgressForQuests ev)
		{
			isUpdateQuestRequestRunning = false;
			ClearAndUpdateQuestsUI();
		}

		private void AtPayOutRewardForQuest(QuestChannel.PayOutRewardForQuest ev)
		{
			// The quest view's position is passed as the reward origin; looking it up also starts
			// that view's animations.
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(
						ev.quest.rewardName,
						ev.quest.rewardValue,
						CurrencyUpdateSource.QuestsV2,
						GetQuestUIPositions(ev.quest),
						true // Ignores normal rewarding limitation
						)
					);
			
			// The caller is told of success right after the currency update is published, and then
			// the quest is sent for removal from the not-claimed list.
			ev.uiResponse.Invoke(true);
			EventBus.Instance.Publish(new QuestChannel.RemoveNotClaimedQuest(ev.quest));
		}

		/// <summary>
		/// Matches views by quest id; if none matches, it logs and returns the world origin.
		/// </summary>
		private Vector3 GetQuestUIPositions(QuestModel quest)
		{
			foreach(var q in questViewObjects)
			{
				if(q.GetQuestModel().id == quest.id)
				{
					q.StartAnimations();
					return q.transform.position;
				}
			}
			this.Log("Something went wrong! Quest not found in UI!");
			return Vector3.zero;
		}

		/// <summary>
		/// Claims finished rewards before marking accepted quests as open, then animates each view
		/// whose model is set and not Finished; views with no model are skipped.
		/// </summary>
		public void InAnimationFinished()
		{
			PayOutRewardsForCompleteQuests();
			MarkNewQuestsAsSeen();

			//start animations for quests that are not finished
			foreach(var quest in questViewObjects)
			{
				if(quest.GetQuestModel() != null &&
					quest.GetQuestModel().status != QuestStatus.Finished
				)
				{
					quest.StartAnimations();
				}
			}
		}

		private void MarkNewQuestsAsSeen()
		{
			// if the questmanager is ready
			if(questV2Manager != null && visibleQuests != null && visibleQuests.Count > 0)
			{
				questV2Manager.UpdateAcceptedQuestsAsOpen(visibleQuests);
			}
		}

		private void PayOutRewardsForCompleteQuests()
		{
			// if the questmanager is ready
			if(questV2Manager != null && visibleQuests != null && visibleQuests.Count > 0)
			{
				questV2Manager.ClaimRewardsForFinishedQuests ();
			}
		}

		public void OnCloseButtonClick()
		{
			if (onCloseButtonClicked != null)
				onCloseButtonClicked.Invoke();

			// Disables the button after notifying listeners, so repeated clicks do not raise the
			// event again.
			closeButton.interactable = false;
		}

		public void Release()
		{
			// Removes every listener this object registered before releasing the views, so no
			// later event can rebuild the list.
			EventBus.Instance.RemoveAllListeners (this);
			ClearQuestViewObjects();
		}

		private void ClearQuestViewObjects()
		{
			if(questViewObjects != null)
			{
				// Remove all quests from ui
				foreach(var quest in questViewObjects)
				{
					// Unlike the rebuild paths, views are released here without being deactivated
					// first.
					quest.ReleaseObject();
				}
				questViewObjects.Clear();
			}
		}
	}
}
