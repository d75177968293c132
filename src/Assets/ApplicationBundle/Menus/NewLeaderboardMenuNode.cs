/*
 * Navigation node for the new-leaderboard menu: it accepts any args, attaches the modal under the
 * NewLeaderboardMenuModal resource slug, does nothing on detach, and reports that slug as its only
 * required resource with a count of 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
	public class NewLeaderboardMenuNode : Node
	{		
		public NewLeaderboardMenuNode()
		{
		}

		public override bool IsValid( object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback( GetResourceSlug("NewLeaderboardMenuModal"), screen );
		}

		public override void Deattach(MHScreen screen, object args)
		{

		}

		public override string GetFeatureSlug()
		{
			return "NewLeaderboardMenu";
		}
		
		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> list = new List<ResourceOptions>();
			
			list.Add( new ResourceOptions( GetResourceSlug( "NewLeaderboardMenuModal" ), ResourceType.Required, 1 ) );
			
			return new NodeResources( list );
		}
	}
}
