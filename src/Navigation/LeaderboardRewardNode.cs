/*
 * Decides whether the leaderboard reward modal may open, and attaches it. A bool argument decides
 * validity directly. Otherwise IsValid subscribes to the sticky leaderboard provider and tests
 * whether the last-version global weekly reward quantity is positive. The method returns whatever
 * hasReward holds when AddListener returns, so a reward counts only if the handler has already run
 * by then.
 */
using UnityEngine;
using Jalbelio.Leaderboard;
using Jalbelio.Events;

namespace Jalbelio.Navigation 
{
	public class LeaderboardRewardNode : Node
	{
		
		public override bool IsValid(object args) 
		{
			// bypassing the check for reward, if args equal true, done because there is an issue when RewardModal is attached by BeforeWinTournamentMetaScreen
			if (args is bool) {
				// A true argument opens the modal with no reward check, and false blocks it.
				return (bool)args;
			}
			
			bool hasReward = false;
			
			EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, (ev) =>
			                                                                                                {
				// The listener removes itself after its first delivery, so the check runs once per
				// subscription.
				hasReward = ev.instance.GetLastVersionRewardQuantity(LeaderboardTypes.Types.GLOBAL_WEEKLY) > 0;
				EventBus.Instance.RemoveAllListeners(this);
			});
			
			return hasReward;
		}
		
		public override void Attach(MHScreen screen, object args) 
		{
			AttachModalWithCallback(GetResourceSlug("LeaderboardRewardPrefab"), screen);
		}
		
		public override void Deattach(MHScreen screen, object args) 
		{
			
		}
		
		public override string GetFeatureSlug()
		{
			return "LeaderboardRewardModal";
		}
		
	}
}
