/*
 * A navigation node that shows the start-ribbon modal. It accepts any arguments and attaches the
 * ribbon resource as a modal with a callback. Detaching does nothing. It declares that same
 * ribbon, found through the same slug, as its single required resource.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Navigation
{
	public class GameStartNode : Node
	{
        List<Player> players;
        private EventBus boardBus;

		public override bool IsValid (object args)
		{
			// This node is always valid
			return true;
		}

		public override void Attach (MHScreen screen, object args)
		{
			AttachModalWithCallback (GetResourceSlug ("StartRibbon", null), screen);
        }

		public override void Deattach (MHScreen screen, object args)
		{

		}

		public override NodeResources GetResourcePaths ()
		{
			List<ResourceOptions> max = new List<ResourceOptions> ();
			// Uses the same GetResourceSlug call as Attach, so the declared resource and the
			// attached modal name the same prefab.
			max.Add (new ResourceOptions (GetResourceSlug ("StartRibbon", null), ResourceType.Required, 1));
			
			return new NodeResources (max);
		}

		public override string GetFeatureSlug()
		{
			return "StartGameModal";
		}

    }
}
