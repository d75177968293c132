/*
 * Adds leaderboard debug actions in debug builds only, so testers can reset, set or raise the
 * current leaderboard score, create fake entries, refresh ranks and show the last-result toast.
 * Start subscribes to four provider requests and stores each provider instance as it is delivered.
 * Arrival of the leaderboard provider is the trigger that registers every debug function. The
 * registered delegates read the storage, user and leaderboard-type fields only when a tester
 * invokes them, so those providers must have arrived by then.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Tower;
using static Jalbelio.Tower.TowerChannel;

namespace Jalbelio.Leaderboard {
	public class DebugTowerLeaderboard : MHMonoBehaviour {
		TowerLeaderboardManager ldbManager;
		PlayerStorageTowerBase storage;
		UserManager userManager;
		ILeaderboardTypes ldbTypesManager;

		void Start () {
			// Outside debug builds the method returns before base.Start, so no listeners are added
			// and no debug entries ever appear.
			if(!Debug.isDebugBuild) return;
			base.Start();

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, delegate(StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase> ev) {
				this.storage = ev.instance;
			});
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, delegate(StickyChannel.ProviderRequestAsync<UserManager> ev) {
				this.userManager = ev.instance;
			});
			// The provider is cast to TowerLeaderboardManager because the debug actions call
			// tower-specific members; AddServerDebug runs from here so the entries exist only once
			// a manager is available.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, delegate(StickyChannel.ProviderRequestAsync<LeaderboardBase> ev) {
				this.ldbManager = (TowerLeaderboardManager)ev.instance;

				AddServerDebug();
			});
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate(StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev) {
				this.ldbTypesManager = ev.instance;
			});
		}

		void AddServerDebug() {
			// Purge zeroes the points for the current leaderboard type and publishes a zero score
			// update on the player's board bus. It then deletes the user's server data and
			// re-sends it 0.5 seconds later, so the upload happens after the delete has been
			// issued.
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB purge" , function=delegate() {
				ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 0);
				userManager.userPlayer.gameData.board.myBus.Publish<BoardChannel.ScoreUpdateEvent>(new BoardChannel.ScoreUpdateEvent(0, 0, userManager.userPlayer, null, false));
				Sequence seq = DOTween.Sequence();
				seq.AppendCallback(delegate() {
					ldbManager.DeleteUserData();
				});
				seq.AppendInterval(0.5f);
				seq.AppendCallback(delegate() {
					ldbManager.SendUserDataToServer();
				});
				seq.Play();
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB set score 1100" , function=delegate() {
				// Each score entry changes the leaderboard points and mirrors the same value into
				// storage.ScoreCurrentMemory, then refetches ranks so the view reflects it.
				// Entries named "set" replace the score, while "+" entries add to it; for example,
				// 1100 followed by "+1000" leaves 2100 in both places.
				ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 1100);
				storage.ScoreCurrentMemory = 1100;
				ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB score +1000" , function=delegate() {
				ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 1000);
				storage.ScoreCurrentMemory += 1000;
				ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB score +10000" , function=delegate() {
				ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 10000);
				storage.ScoreCurrentMemory += 10000;
				ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB set score 50000" , function=delegate() {
				ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 50000);
				storage.ScoreCurrentMemory = 50000;
				ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB set score 100001" , function=delegate() {
				ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 100001);
				storage.ScoreCurrentMemory = 100001;
				ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB fake 9 users", function=delegate() {
				ldbManager.MakeFakeUsersForTowerDailyLdb();
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB fake PRO", function=delegate() {
				ldbManager.CreateFakeUnbeatablePlayer();
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB refresh", function=delegate() {
				ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
			} });
			eventBus.Publish(new AddDebugFunction() { name="Leaderboard/LDB Hall Of Fame", function=delegate() {
                // Looks up the navigation object by name and its GameTower child; if either is
                // missing the action silently does nothing.
                var go = GameObject.Find("MHNavManager");
                if(go != null) {
                    var t = go.GetComponentInChildren<GameTower>();
                    if(t != null) {
                        t.AttachLeaderboardLastResult(true, true);
                    }
                }
			} });
		}
	}
}
