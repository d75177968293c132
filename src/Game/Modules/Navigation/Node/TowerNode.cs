/*
 * Navigation node that opens the tower game as a modal, lists the prefabs to load for it, and
 * closes its screen when the tower curtain end-game animation reports it has finished. Attach
 * opens the modal and subscribes to that animation event. Deattach removes every listener this
 * node registered, so the close request is only published while the node is attached.
 */
using UnityEngine;

using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Tower;

using System.Collections.Generic;

namespace Jalbelio.Navigation
{
	public class GameTowerNode : Node
    {
        public GameTowerNode() : base()
        {
        }

        /// <summary>
        /// Any args are accepted.
        /// </summary>
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // These flags are set before the modal is attached: the modal is destroyed immediately
            // on detach, and the exit transition is skipped.
            destroyModalImmediatelyAtDetach = true;
            ignoreExitTransition = true;

            AttachModalWithCallback(GetResourceSlug("GameModal"), screen);
            eventBus.AddListener<TowerChannel.TowerCourtainEndGameAnimationFinished>(this, AtTheTowerAnimationFinished);
        }

        public override void Deattach(MHScreen screen, object args)
        {
            eventBus.RemoveAllListeners(this);
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
        }

        private void AtTheTowerAnimationFinished(TowerChannel.TowerCourtainEndGameAnimationFinished e)
        {
            // The close request goes through the global event bus and carries this node's screen.
            EventBus.Instance.Publish(new NavigationChannel.Close(screen));
        }

        /// <summary>
        /// Each entry pairs a slug with Required or Pooled and a number. The number is 1 for single
        /// items and larger for repeated prefabs, for example 60 for Card, 25 for Pile, and 15 for
        /// gameboard piles and floating score numbers.
        /// </summary>
        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> list = new List<ResourceOptions>();

            list.Add(new ResourceOptions(GetResourceSlug("GameModal"), ResourceType.Required, 1));

            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard"), ResourceType.Required, 1));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerFoundation"), ResourceType.Pooled, 1));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "GameboardPiles"), ResourceType.Pooled, 15));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("DeckContainer", "DeckContainer"), ResourceType.Pooled, 1));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Card", "Card"), ResourceType.Pooled, 60));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("Pile", "Pile"), ResourceType.Pooled, 25));

            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("ScoreText", "ScoreTextContainer"), ResourceType.Required, 1));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationGenerator"), ResourceType.Required, 1));
            list.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationNumber"), ResourceType.Pooled, 15));

            return new NodeResources(list);
        }

        public override string GetFeatureSlug()
        {
            return "GameModal";
        }
    }
}
