/*
 * Navigation node for the searching-for-opponent screen. It accepts any arguments and attaches the
 * "modal" resource as a modal on Attach. It needs no teardown on Deattach, and it reports that
 * same slug as its single required resource.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.ResourceLoading;
using Jalbelio.Base;
using Jalbelio.Utils;
using AlraVex;
using Jalbelio.UI;

namespace Jalbelio.Navigation
{
	public class SearchingForOpponentNode : Node
	{
		public SearchingForOpponentNode () : base ()
		{
		}

		public override bool IsValid (object args)
		{
			return true;
		}

		public override void Attach (MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug ("modal"), screen);
		}

		public override void Deattach (MHScreen screen, object args)
		{
		}

		public override NodeResources GetResourcePaths ()
		{
			List<ResourceOptions> slugList = new List<ResourceOptions> ();
			// Uses the same "modal" slug that Attach opens.
			slugList.Add (new ResourceOptions (GetResourceSlug ("modal"), ResourceType.Required, 1));

			return new NodeResources (slugList);
		}

		public override string GetFeatureSlug ()
		{
			return "SearchingForOpponent";
		}
	}
}
