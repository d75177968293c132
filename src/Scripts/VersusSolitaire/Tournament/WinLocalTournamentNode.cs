/*
 * Navigation node for the WinLocalTournament feature, and it accepts any arguments. Attaching
 * opens its modal with no enter or exit transition, and the modal is destroyed immediately when
 * the node detaches. Its resources are one required modal plus two pooled copies each of the
 * bottom and top board score prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.ResourceLoading;
using Jalbelio.Navigation;
using Jalbelio.Modals;
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.VersusSolitaire
{
	public class WinLocalTournamentNode : Node
	{
		public override bool IsValid (object args)
		{
			return true;
		}

		public override void Attach (MHScreen screen, object args)
		{
			destroyModalImmediatelyAtDetach = true;
			ignoreEnterTransition = true;
			ignoreExitTransition = true;
			this.screen = screen;
			AttachModalWithCallback (GetResourceSlug ("Modal"), screen);
		}
		
		public override void Deattach (MHScreen screen, object args)
		{
		}
		
		public override NodeResources GetResourcePaths ()
		{
			List<ResourceOptions> resourceOptions = new List<ResourceOptions> ();
			resourceOptions.Add (new ResourceOptions (GetResourceSlug ("Modal"), ResourceType.Required, 1));
			resourceOptions.Add (new ResourceOptions (GetResourceSlug ("BoardScoreBottom"), ResourceType.Pooled, 2));
			resourceOptions.Add (new ResourceOptions (GetResourceSlug ("BoardScoreTop"), ResourceType.Pooled, 2));
			return new NodeResources (resourceOptions);
		}
		
		public override string GetFeatureSlug() {
			return "WinLocalTournament";
		}
	}
}
