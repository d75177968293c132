/*
 * Navigation node for the new-game menu: it accepts any args, attaches the modal found under the
 * NewGameMenuModal resource slug, does nothing on detach, and lists that same slug as its one
 * required resource with a count of 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
	public class NewGameMenuNode : Node
	{		
		public NewGameMenuNode()
		{
		}

		public override bool IsValid( object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback( GetResourceSlug("NewGameMenuModal"), screen );
		}

		public override void Deattach(MHScreen screen, object args)
		{

		}

		public override string GetFeatureSlug()
		{
			return "NewGameMenu";
		}
		
		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> list = new List<ResourceOptions>();
			
			list.Add( new ResourceOptions( GetResourceSlug( "NewGameMenuModal" ), ResourceType.Required, 1 ) );
			
			return new NodeResources( list );
		}
	}
}
