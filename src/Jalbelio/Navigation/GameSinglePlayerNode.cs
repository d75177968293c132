using System;
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine.SceneManagement;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using AlraVex;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// Game mode navigation node which opens a modal that controls a single-player game of solitaire.
	/// </summary>
	public class GameSinglePlayerNode : Node
	{
		/// <summary>
		/// Navigation node for the single-player game modal. It is always valid.
		/// </summary>
		public GameSinglePlayerNode() { }

		public override Boolean IsValid(Object args) { return true; }

        /// <summary>
        /// Attach this navigation node to the provided MHScreen with the given transition data, opening a game mode modal
        /// with a specific prefab and sprite resources.
        /// 
        /// It also adds an event listener which closes the modal when the tournament has ended and, if the user won,
        /// launches the end game screen.
        /// </summary>
		public override void Attach(MHScreen screen, Object args)
		{
            // Destroy modal screen after closing
            destroyModalImmediatelyAtDetach = true;
            // Ignore exit transition because we are replacing the game mode modal with the meta end screen
            ignoreExitTransition = true;
			AttachModalWithCallback(GetResourceSlug("GameModal"), screen); // uses callback to get access to viewmodel
			// Added after the modal attach call. It is removed in Deattach.
			eventBus.AddListener<TournamentChannel.TournamentEnded>(this, AtGameFinished);
		}

		/// <summary>
		/// Removes event bus event listeners (probably unnecessary)
		/// </summary>
		public override void Deattach(MHScreen screen, Object args)
		{
			eventBus.RemoveAllListeners(this);
		}

		/// <summary>
		/// Launches the meta end screen if a player won the game. It also closes this game mode modal.
		/// </summary>
		private void AtGameFinished(TournamentChannel.TournamentEnded e)
		{
			// A loss or an abandoned game only closes the modal. A win opens the meta end screen
			// first, then publishes the close.
			if (e.userWon == true){
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.GameEndMetaScreen()));
			}
			eventBus.Publish(new NavigationChannel.Close(this.screen));
		}

        /// <summary>
        /// Get a list of required and preloaded resources for this node.
        /// </summary>
		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> resourceOptions = new List<ResourceOptions>();
			// Required entries are loaded before the node opens. Pooled entries are instanced that
			// many times up front.
			resourceOptions.Add(new ResourceOptions(GetResourceSlug("GameModal"), ResourceType.Required, 1));
			resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard"), ResourceType.Required, 1));
            resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerFoundation"), ResourceType.Pooled, 1));
            // Warms up 10 tableau containers, 60 cards and 25 piles, against one foundation
            // container.
            resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "GameboardPiles"), ResourceType.Pooled, 10));
            resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("DeckContainer", "DeckContainer"), ResourceType.Pooled, 1));

			resourceOptions.Add(
				new ResourceOptions(
					new FeatureSkinElementSlugs(
						"ScoreText", 
						"ScoreTextContainer"
					), 
					ResourceType.Required, 
					1
				)
			);

            resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationGenerator"), ResourceType.Required, 1));

			resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("Card", "Card"), ResourceType.Pooled, 60));
			resourceOptions.Add(new ResourceOptions(new FeatureSkinElementSlugs("Pile", "Pile"), ResourceType.Pooled, 25));

			return new NodeResources(resourceOptions);
		}

		/// <summary>
		/// Gets the skin slug for game mode modals and for the navigation node
		/// </summary>
		public override string GetFeatureSlug( ) { return "GameModal"; }
	}
}
