/*
 * A navigation node that decides whether the leaderboard-lose modal should open and then attaches
 * it. A bool argument decides directly. Otherwise it uses the tournament manager captured from the
 * sticky provider request in the constructor and opens only while cooldown seconds remain.
 */
using UnityEngine;
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.Navigation
{
	public class LeaderboardLoseNode : Node
	{
		private TournamentManager tournamentManager;

		public LeaderboardLoseNode()
		{
			ignoreExitTransition = true;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
				// The cast with as yields null when the instance is not a TournamentManager, and
				// IsValid then throws.
				tournamentManager = (BaseTournamentManager)ev.instance as TournamentManager;
			});
		}
			
		public override bool IsValid(object args)
		{
			if (args is bool)
			{
				return (bool)args;
			}
			else
			{
				if (tournamentManager == null)
					throw new UnityException("TournamentCooldownNode ProviderRequest did not returned tournamentManager");

				// For example, 0 seconds left means the node is skipped, and 30 means the modal
				// opens.
				return tournamentManager.GetCooldownSecondsRemained() > 0;
			}

		}

		public override void Attach (MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("LeaderboardLose"), screen);
		}

		public override void Deattach (MHScreen screen, object args)
		{
		}

		public override string GetFeatureSlug()
		{
			return "LeaderboardLoseModal";
		}
	}
}
