/*
 * Navigation node for the profile menu: it accepts any args, attaches the modal under the Modal
 * resource slug and does nothing on detach.
 */
using UnityEngine;
using Jalbelio.UserProfile;
using Jalbelio.ResourceLoading;
using System.Collections.Generic;

namespace Jalbelio.Navigation
{
	public class ProfileMenuNode : Node
	{		
		public ProfileMenuNode()
		{
		}

		public override bool IsValid( object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback( GetResourceSlug("Modal") , screen );
		}

		public override void Deattach(MHScreen screen, object args)
		{
		}

		public override string GetFeatureSlug()
		{
			return "ProfileMenu";
		}
		
		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> listRequired = new List<ResourceOptions>();
			
			listRequired.Add( new ResourceOptions ( GetResourceSlug( "Modal" ), ResourceType.Required, 1 ) );
			// Besides the required modal, it asks for one pooled instance each of the Login and
			// Logout elements of the FacebookButtons feature skin, named by feature and element
			// rather than by this node's own slug.
			listRequired.Add( new ResourceOptions ( new FeatureSkinElementSlugs( "FacebookButtons", "Login" ), ResourceType.Pooled, 1 ) );
			listRequired.Add( new ResourceOptions ( new FeatureSkinElementSlugs( "FacebookButtons", "Logout" ), ResourceType.Pooled, 1 ) );
			return new NodeResources( listRequired );
		}
	}
}
