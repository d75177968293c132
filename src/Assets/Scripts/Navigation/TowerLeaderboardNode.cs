/*
 * Decides whether the tower leaderboard results modal should open and sets it up. IsValid fetches
 * the tournament manager, leaderboard manager, leaderboard type, current score and latest ranks
 * through provider requests on the event bus, whose callbacks write into fields and local
 * variables. The checks after those requests only see values that the callbacks set before
 * AddListener returned. A bool argument skips all of that. The flags chosen in IsValid are applied
 * to TowerLeaderboardModal in CustomModalSetup, and Deattach resets autoHide.
 */
using Jalbelio.Framework;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Tower;
using AlraVex;
using Jalbelio.Leaderboard;
using System.Collections.Generic;

using UnityEngine;

namespace Jalbelio.Navigation
{
	public class TowerLeaderboardNode : Node
	{
        TowerTournamentManager tournamentManager;
        ILeaderboardTypes ldbTypesManager;

        TowerLeaderboardManager ldbManager;

        /// <summary>
        /// Set by the second LeaderboardBase callback: true only when ranks exist for the current
        /// type and the user is in the leaderboard with a rank-up animation.
        /// </summary>
        bool hasRankUpdate = false;

        /// <summary>
        /// Both flags are reset at the start of every IsValid call.
        /// </summary>
        bool autoHide = true;
        bool forceDisableRankUpAnimation = false;

        public override bool IsValid(object args)
		{
			autoHide = true;
            forceDisableRankUpAnimation = false;
            // An explicit bool decides directly: true shows the modal with auto-hide off and the
            // rank-up animation disabled, false hides it.
            if (args != null && args is bool)
            {
                autoHide = false;
                forceDisableRankUpAnimation = true;
                return (bool)args;
            }

            // Requested only while no manager is cached; if the provided instance is not a
            // TowerTournamentManager the as cast yields null and IsValid returns false.
            if (tournamentManager == null)
            {
                EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, (ProviderRequestAsync<BaseTournamentManager> e) =>
                {
                    tournamentManager = e.instance as TowerTournamentManager;
                });

            }
            if (tournamentManager == null)
            {
                return false;
            }

            bool show = false;
            int currentScore = 0;
            int leaderboardScore = 0;
            LeaderboardRanksServerData serverData = null;
            // Two listeners for LeaderboardBase: this one keeps the manager, the later one reads
            // ranks. The later one uses ldbTypesManager, so the ILeaderboardTypes request must be
            // registered before it.
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, (ProviderRequestAsync<LeaderboardBase> e) =>
            {
                ldbManager = (TowerLeaderboardManager)e.instance;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ProviderRequestAsync<PlayerStorageTowerBase> e) =>
            {
                currentScore = e.instance.ScoreCurrentMemory;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<ILeaderboardTypes>>(this, (ProviderRequestAsync<ILeaderboardTypes> ev) =>
                {
                    ldbTypesManager = ev.instance;
                }
            );
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, (ProviderRequestAsync<LeaderboardBase> e) =>
            {
                if (e.instance.rankRequestInprogress)
                {
                    
                }
                serverData = e.instance.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
                if (serverData != null && serverData.GetCurrentVersionPoints() != null)
                {
                    // Points are read only when present; otherwise leaderboardScore stays 0.
                    leaderboardScore = (int)serverData.GetCurrentVersionPoints();
                }
                
                hasRankUpdate = e.instance.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()) && e.instance.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType()).UserIsInLeaderboardAndHasRankUpAnimation();
            });
            
            // Without rank data the modal is never shown.
            if (serverData != null)
            {
                var result = (EndGameResultTower)tournamentManager.GetGameResult();
                // Example after a win: current 1200, leaderboard 1000 and a rank-up pending gives
                // show; current 900, or a current score of 0, keeps it hidden. After any other
                // result it is shown whenever data exists.
                if (result.IsAnyWin())
                {

                    if (serverData != null && currentScore != 0 && currentScore >= leaderboardScore && hasRankUpdate)
                    {
                        show = true;
                    }
                    
                }
                else
                {
                    show = true;
                }
            }

            //If previous tower ended, but now active ldb changed in the meantime
            if (ldbManager != null && ldbManager.alreadyMovingUserToNewLdb)
            {
                // Overrides every earlier decision, and clearing the flag means only this one
                // check is skipped.
                show = false;
                ldbManager.alreadyMovingUserToNewLdb = false;
            }
            return show;
        }

        /// <summary>
        /// Show Tower leaderboard results modal
        /// </summary>
        /// <param name="screen"></param>
        public override void Attach(MHScreen screen, object args)
        {
			// args is not read here; the choices made in IsValid take effect in CustomModalSetup.
			AttachModalWithCallback (GetResourceSlug ("Modal"), screen);
		}

        /// <summary>
        /// Uses the flags from the most recent IsValid call.
        /// </summary>
        protected override void CustomModalSetup(GameObject go)
        {
            if (autoHide)
            {
                go.GetComponent<TowerLeaderboardModal>().EnableAutoHide();
            }

            if (forceDisableRankUpAnimation)
            {
                go.GetComponent<TowerLeaderboardModal>().ForceDisableRankUpAnimation();
            }
        }

        /// <summary>
        /// Hide Tower leaderboard results modal
        /// </summary>
        /// <param name="screen"></param>
		public override void Deattach(MHScreen screen, object args)
        {
			// Only autoHide is reset here; forceDisableRankUpAnimation is reset by the next
			// IsValid.
			autoHide = true;
		}

		public override string GetFeatureSlug()
		{
			return "TowerLeaderboard";
		}

		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> resources = new List<ResourceOptions>();
			resources.Add(new ResourceOptions(GetResourceSlug("Modal"), ResourceType.Required));

			// Pools 4 instances of the same Avatar feature and element pair that the row views
			// attach in Init.
			resources.Add(new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "Avatar"), ResourceType.Pooled, 4));
			return new NodeResources(resources);
		}
	}
}
