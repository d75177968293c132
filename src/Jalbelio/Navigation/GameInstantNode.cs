/*
 * Shows the game modal for a tournament round and closes it when the round ends. Attach sets the
 * teardown flags, subscribes to round-end on the node's eventBus, attaches the modal, registers
 * the shared cooldown handler on the global bus, and then publishes the round-start event. The
 * round result decides whether only this screen closes or the whole navigation stack resets.
 * GetResourcePaths lists the resources this node needs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation {
	public class GameInstantNode : Node {
		#region Events
		/// <summary>
		/// Static, so every instance registers the same delegate. Each provider request for the
		/// tournament manager stamps the cooldown start with the current Unix timestamp.
		/// </summary>
		private static EventBus.EventDelegate<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>> ev = delegate (StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager> e) {
			e.instance.SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp());
		};
		#endregion

		public GameInstantNode() {
		}

		#region Implements Node
		/// <summary>
		/// Accepts any args, including null.
		/// </summary>
		public override bool IsValid (System.Object args)
		{
			return true;
		}

		public override void Attach (MHScreen screen, System.Object args)
		{
			// With both flags set, the modal is destroyed at detach and the exit transition is
			// skipped.
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;

			eventBus.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);

			// Uses the same "GameModal" slug that GetResourcePaths lists as required.
			AttachModalWithCallback(GetResourceSlug("GameModal"), screen);

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, ev);
			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());
		}

		public override void Deattach (MHScreen screen, System.Object args)
		{
			// Removes only the listeners registered on EventBus.Instance under this node. The
			// round-end listener sits on eventBus and is removed at the end of
			// AtTournamentRoundEnd.
			EventBus.Instance.RemoveAllListeners(this);
		}

        /// <summary>
        /// Tells the game modal it is in front again by publishing GameModalResumed.
        /// </summary>
        public override void Resume(System.Object args) {
            EventBus.Instance.Publish(new GameChannel.GameModalResumed());
        }

		public void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e) 
		{
			Logger.Info("[NavMgr] AtTournamentRoundEnd result " + e.gameResult.GetResult() + ""
					    + " next round =  " + e.tournament.GetRoundNumber() + ""
					    + " isFinished " + e.tournament.IsFinishedWithFinalePlayed());
			// Six normal outcomes close only this screen. Forfeit clears pending transitions and
			// resets the stack. Any other value throws before the listeners are removed, so a new
			// ResultType needs its own case here.
			switch (e.gameResult.GetResult())
			{
				case ResultType.Won:
				case ResultType.Won4K:
				case ResultType.Draw:
				case ResultType.Lost:
				case ResultType.Lost4K:
				case ResultType.Abandon:
					EventBus.Instance.Publish(new NavigationChannel.Close(screen));
					break;
				case ResultType.Forfeit:
					EventBus.Instance.Publish(new NavigationChannel.CloseTransitionsAndResetStack());
					break;
				default:
					throw new UnityException("Unknown Result type " + e.gameResult.GetResult());
			}
			// Runs after a close has been published, so later round-end events no longer reach
			// this node.
			eventBus.RemoveAllListeners(this);
		}

		public override NodeResources GetResourcePaths() {
			List<ResourceOptions> list = new List<ResourceOptions>();
			list.Add(new ResourceOptions(GetResourceSlug("GameModal"), ResourceType.Required, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard"), ResourceType.Required, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoardOpponent"), ResourceType.Required, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerFoundation"), ResourceType.Pooled, 2));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "GameboardPiles"), ResourceType.Pooled, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("DeckContainer", "DeckContainer"), ResourceType.Pooled, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("ScoreText", "ScoreTextPlayer"), ResourceType.Pooled, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("ScoreText", "ScoreTextOpponent"), ResourceType.Pooled, 1));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationGenerator"), ResourceType.Pooled, 2));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerName"), ResourceType.Pooled, 2));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Card", "Card"), ResourceType.Pooled, 58));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Pile", "Pile"), ResourceType.Pooled, 30));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "Avatar"), ResourceType.Pooled, 5));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "AvatarMedium"), ResourceType.Pooled, 2));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "AvatarSmall"), ResourceType.Pooled, 2));
			list.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationNumber"), ResourceType.Pooled, 15));
			return new NodeResources(list);
		}

		/// <summary>
		/// Same key as the modal slug used in Attach and GetResourcePaths.
		/// </summary>
		public override string GetFeatureSlug() {
			return "GameModal";
		}
		#endregion
	}
}
