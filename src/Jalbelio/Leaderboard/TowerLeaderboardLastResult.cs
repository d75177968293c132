/*
 * Shows a toast with the player's previous leaderboard result and grants its magic reward.
 * Init(IEventBus, ...) waits for the leaderboard provider and compares the latest result version
 * with the last version stored in player prefs. It then either finishes at once or calls Init(int,
 * int, int), which credits the reward, fills in the localized text and slides the toast in and
 * out. Finished is the single teardown path: it kills the tween, reports the closure on the board
 * bus, unsubscribes from both buses and destroys the object. Start closes the toast early when
 * another modal replaces the node that was on top.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Navigation;
using AlraVex;

namespace Jalbelio.Leaderboard {
	public class TowerLeaderboardLastResult : MHMonoBehaviour {
		/// <summary>
		/// Player-pref key that holds the last result version already shown, so each version is
		/// reported once.
		/// </summary>
		const string lastRewardVersionViewedKey = "tower_ldb_reward_version_viewed";

		// Configurable
		public int offScreenYPosition = 300;
		public float animationDuration = 0.5f;
		public float timeOnScreen = 4f;

		public Text text;
		public GameObject closeButton;
		public Transform tweenTarget;

		public bool withCloseButton = false;
		public string localizationKeyLastResult;
		public string localizationKeyNewLdb;

		LeaderboardBase ldbManager;
		LeaderboardRanksServerData leaderboardRankData;
		ILeaderboardTypes ldbTypesManager;
		PlayerStorageTowerBase storage;

		IEventBus boardBus;

		Sequence mainSequence;
		RectTransform rect;
		Node parentNode;

		void Start() {
			base.Start();
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel>>(this, delegate(StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel> e) {
				parentNode = e.instance.GetTopNode();
			});

			EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, delegate(SlotChannel.CurrentModalChanged e) {
				// The toast closes when a different modal takes over, except while the tracked
				// node is RateUsAfterWinNode; it is passed true so listeners know it was
				// displaced.
				if(parentNode != null && e.modalVM.node != parentNode && !(parentNode is RateUsAfterWinNode))
					Finished(true);
			});

			AttachManagers();
		}
		public void AttachManagers() {
			if(ldbTypesManager == null) {
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate(StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev) {
					this.ldbTypesManager = ev.instance;
				});
			}
			if(storage == null) {
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, delegate(StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase> ev) {
					this.storage = ev.instance;
				});
			}
		}

		/// <summary>
		/// Stores the board bus that Finished later publishes on, so this overload must run before
		/// Finished or AtClosePressed.
		/// </summary>
		public bool Init(IEventBus boardBus, bool forceShow = false, bool moveToNewLeaderboard = false) {
			this.boardBus = boardBus;

			bool returnValue = false;
			AttachManagers();
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, delegate(StickyChannel.ProviderRequestAsync<LeaderboardBase> e) {
				this.ldbManager = e.instance;

				this.leaderboardRankData = ldbManager.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
				if(this.leaderboardRankData != null) {
					// The default of -1 means a first result with version 0 or higher counts as
					// unseen.
					int lastRewardVersionViewed = (int)MHPlayerPrefs.GetPref(PrefType.INT, lastRewardVersionViewedKey, -1);
					int lastLeaderboardVersion = this.leaderboardRankData.GetLastVersionVersion();
					int lastLeaderboardPoints = this.leaderboardRankData.GetLastVersionPoints();
					int lastLeaderboardRank = this.leaderboardRankData.GetLastVersionRank();
					int lastLeaderboardReward = this.leaderboardRankData.GetLastVersionReward();
					// A result shows when forced, or when its version is newer than the stored one
					// and its rank, points and reward are all positive. For example, with the pref
					// at 3 and a last version of 4, rank 2, 150 points and reward 5, the toast is
					// shown and 4 is stored; a later call with version 4 finishes instead.
					if(forceShow || (lastLeaderboardVersion > lastRewardVersionViewed && lastLeaderboardRank > 0 && lastLeaderboardPoints > 0 && lastLeaderboardReward > 0)) {
						if(moveToNewLeaderboard) {
							// Forced values simulate winning first place: 9999 points, rank 1,
							// reward 5.
							lastLeaderboardPoints = 9999;
							lastLeaderboardRank = 1;
							lastLeaderboardReward = 5;
						}

						// A first place outside Hall of Fame only publishes LeaderboardReset and
						// closes without showing the toast. It does not store the version, so the
						// same result qualifies again on the next Init.
						if(lastLeaderboardRank == 1 && ldbTypesManager.GetCurrentLeaderboardType() != LeaderboardTypes.Types.TOWER_HOF) {
							EventBus.Instance.Publish(new Tower.TowerChannel.LeaderboardReset(lastLeaderboardPoints, lastLeaderboardRank, lastLeaderboardReward));
							this.Finished();
							returnValue = false;
						}
						else {
							MHPlayerPrefs.SetPref(PrefType.INT, lastRewardVersionViewedKey, lastLeaderboardVersion);
							EventBus.Instance.Publish(new Tower.TowerChannel.LeaderboardReset(lastLeaderboardPoints, lastLeaderboardRank, lastLeaderboardReward));
							this.Init(lastLeaderboardPoints, lastLeaderboardRank, lastLeaderboardReward);
							returnValue = true;
						}

					}
					else {
						this.Finished();
						returnValue = false;
					}
				}
				else {
					this.Finished();
					returnValue = false;
				}
			});
			return returnValue;
		}

		public void Init(int points, int rank, int magic) {
			AttachManagers();
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, delegate (GameChannel.BeforeStopGame e) { 
	            this.Finished();
	        });

			EventBus.Instance.Publish(
				new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(magic, CurrencyUpdateSource.Reward)
			);

			string currentKey = localizationKeyLastResult;
			// Rank 1 outside Hall of Fame uses the new-leaderboard text; every other case uses the
			// last-result text. Both receive the points, rank and magic values as placeholders.
			if(rank == 1 && ldbTypesManager.GetCurrentLeaderboardType() != LeaderboardTypes.Types.TOWER_HOF) currentKey = localizationKeyNewLdb;
			text.text = Language.Get(currentKey, new Dictionary<string, string> { { "points", points.ToString() }, { "rank", rank.ToString() }, { "magic", magic.ToString() } });

			if(tweenTarget == null) tweenTarget = this.transform;
			this.rect = tweenTarget.GetComponent<RectTransform>();
			// Starts the toast offScreenYPosition units up, so the first tween slides it down to y
			// 0.
			rect.anchoredPosition = new Vector2(0, offScreenYPosition);
			closeButton.SetActive(withCloseButton);

			mainSequence = DG.Tweening.DOTween.Sequence();
			mainSequence.AppendCallback(delegate() {
				boardBus.Publish(new BoardChannel.ToastMessageOpened());
			});
			mainSequence.Append(DG.Tweening.ShortcutExtensions46.DOAnchorPosY(rect, 0, animationDuration, true).SetEase(Ease.Linear));
			// With a close button the toast stays until AtClosePressed; without one it holds for
			// timeOnScreen, slides back out and finishes itself.
			if(!withCloseButton) {
				mainSequence.AppendInterval(timeOnScreen);
				mainSequence.Append(DG.Tweening.ShortcutExtensions46.DOAnchorPosY(rect, offScreenYPosition, animationDuration, true).SetEase(Ease.Linear));
				mainSequence.AppendCallback(delegate() {
					Finished();
				});
			}
			mainSequence.Play();

			// Clears the stored reward after it has been credited above.
			ldbManager.ClearLastVersionReward(ldbTypesManager.GetCurrentLeaderboardType());
		}
		public void Finished(bool closedByOtherModal = false) {
			// Killing the sequence keeps a pending slide-out callback from calling Finished a
			// second time after the object is destroyed.
			if(mainSequence != null) mainSequence.Kill();
			boardBus.Publish(new BoardChannel.ToastMessageClosed(closedByOtherModal));
			boardBus.RemoveAllListeners(this);
			EventBus.Instance.RemoveAllListeners(this);

			Destroy(this.gameObject);
		}

		public void AtClosePressed() {
			// Slides the toast back to its off-screen position before tearing it down.
			DG.Tweening.ShortcutExtensions46.DOAnchorPosY(rect, offScreenYPosition, animationDuration, true).SetEase(Ease.Linear).OnComplete(delegate() {
				Finished();
			});
		}
	}
}
