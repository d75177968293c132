/*
 * Navigation node that shows the versus start-game modal. It skips the enter and exit transitions
 * and declares both the modal and the player ribbon prefab as required, because
 * VersusStartGameRibbonVM attaches that ribbon twice once the modal appears.
 */
using System.Collections.Generic;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.VersusSolitaire;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using AlraVex;
using Jalbelio.Currencies;
namespace Jalbelio.Navigation
{
    public class VersusStartGameNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // Set before attaching so the modal appears and leaves without the node's transitions;
            // the ribbon plays its own DOTween exit animation instead.
            ignoreEnterTransition = true;
            ignoreExitTransition = true;

            AttachModalWithCallback(GetResourceSlug("VersusStartGameModal"), screen);

        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> optionsList = new List<ResourceOptions>();

            optionsList.Add(new ResourceOptions(GetResourceSlug("VersusStartGameModal"), ResourceType.Required, 1));
            optionsList.Add(new ResourceOptions(GetResourceSlug("VersusStartGamePlayerRibbon"), ResourceType.Required, 1));

            return new NodeResources(optionsList);
        }


        public override string GetFeatureSlug()
        {
            return "StartGameModal";
        }
    }
}
