/*
 * Navigation node that opens the GameResults modal when attached and declares the GameResults
 * resource as required. IsValid decides whether the node may be shown by asking the tournament
 * manager provider whether the game result is a forfeit.
 */
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class GameResultsNode : Node
    {
        public GameResultsNode() : base()
        {
        }

        public override bool IsValid(object args)
        {
            bool isValid = true;

            // The delegate can change the returned value only if the bus invokes it during
            // AddListener; a call made later has no effect on this return.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev)
                {
                    if (ev.instance.GetGameResult().GetResult() == ResultType.Forfeit)
                        isValid = false;
                }
            );

            return isValid;
        }

        public override void Attach(MHScreen screen, System.Object args)
        {
            this.screen = screen;
            // Opens the modal through the skin slugs for this node's feature slug.
            AttachModalWithCallback(new FeatureSkinElementSlugs(this.GetFeatureSlug(), "GameResults", null), screen);

        }

        public override void Deattach(MHScreen screen, System.Object args)
        {        
        }

        public override string GetFeatureSlug()
        {
            return "GameResults";
        }

        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> resourceOptionsList = new List<ResourceOptions>();

            resourceOptionsList.Add(new ResourceOptions(GetResourceSlug("GameResults"), ResourceType.Required, 1));

            return new NodeResources(resourceOptionsList);
        }
    }
}
