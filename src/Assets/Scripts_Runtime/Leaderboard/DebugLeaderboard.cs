/*
 * In debug builds only, adds leaderboard entries to the debug menu by publishing AddDebugFunction
 * events. The entries that open the win, lose and reward modals are added right away in Start. The
 * server-side entries are added when a LeaderboardBase provider event arrives. The provided
 * instance is cast to LeaderboardManager, and all server entries then call that stored manager.
 */
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Base;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.DebugChannel;
using UnityEngine.Events;
using Jalbelio.Navigation;
using AlraVex;
using static Jalbelio.Navigation.Manager;
using static AlraVex.MHNavigationChannel;
	

namespace Jalbelio.Leaderboard
{
    public class DebugLeaderboard : MHMonoBehaviour
    {
        LeaderboardManager ldbManager;

        void Start()
        {
            // This check comes before base.Start, so in non-debug builds the base start-up does
            // not run either.
            if(!Debug.isDebugBuild) {
                return;
            }
            base.Start();
			// AddServerDebug runs on each delivery of the provider event, and every run publishes
			// the whole set of server entries again. A provider that is not a LeaderboardManager
			// throws at this cast.
			EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, delegate (ProviderRequestAsync<LeaderboardBase> ev) 
			{ 
				ldbManager = (LeaderboardManager)ev.instance;
				AddServerDebug();
			});
			AddModalDebug();
        }

		void AddModalDebug(){
			eventBus.Publish (new AddDebugFunction () { 
				name = "Leaderboard/Open LDB win",
				function = delegate { 				
					eventBus.Publish(new NavigationChannel.Open(new LeaderboardWinScreen(ScreenType.Modal))); 
				}
			});
			eventBus.Publish (new AddDebugFunction () { 
				name = "Leaderboard/Open LDB lose",
				function = delegate { 
					// The win modal is opened with the single-argument Open, while the lose and
					// reward modals pass true as a second argument.
					eventBus.Publish(new NavigationChannel.Open(new LeaderboardLoseScreen(ScreenType.Modal), true)); 
				}
			});
			eventBus.Publish (new AddDebugFunction () { 
				name = "Leaderboard/Open LDB Reward",
				function = delegate { 
					eventBus.Publish(new NavigationChannel.Open(new LeaderboardRewardScreen(ScreenType.Modal), true)); 
				}
			});
		}

        void AddServerDebug()
        {
            // The purge deletes the local user data first, so the following send pushes the
            // emptied state to the server.
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB purge", function = delegate {
                    ldbManager.DeleteUserData();
                    ldbManager.SendUserDataToServer();
                }
            });
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB +1", function = delegate {
                    // Adds one point to the GLOBAL_WEEKLY increment, then fetches ranks so the
                    // change shows up in the menu's view.
                    ldbManager.AddOrDeductPointsToIncrement (LeaderboardTypes.Types.GLOBAL_WEEKLY, 1);
                    ldbManager.FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
                }
            });
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB fake 5 users", function = delegate {
                ldbManager.MakeFakeUsersForWeeklyLdb();
                }
            });  
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB refresh", function = delegate {
                    ldbManager.FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
                }
            });
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB reset in 2 min", function = delegate {
                        // These two entries only toggle overrideServerData on the manager. What
                        // the override does is decided inside LeaderboardManager.
                        ldbManager.overrideServerData = true;
                }
            });
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB reset normal", function = delegate {
                        ldbManager.overrideServerData = false;
                }
            });
        }

        
    }
}
