/*
 * Navigation node that opens the Tower leaderboard modal, loading its single "Modal" resource as
 * required before attaching.
 */
using System.Collections.Generic;
using Jalbelio.Navigation;
using ResourceLoading=Jalbelio.ResourceLoading;

namespace Jalbelio.InstantSolitaire {
	public class InstantSolitaireLeaderboardNode : Node {

		public InstantSolitaireLeaderboardNode() {}


		/// <summary>
		/// Accepts any arguments, so the node can always be entered.
		/// </summary>
		public override bool IsValid(object args) {
			return true;
		}
		public override void Attach(MHScreen screen, object args) {
			AttachModalWithCallback(GetResourceSlug("Modal"), screen);
		}
		public override void Deattach(MHScreen screen, object args) {}
		public override string GetFeatureSlug() {
			return "TowerLeaderboard";
		}
		public override ResourceLoading.NodeResources GetResourcePaths() {
			List<ResourceLoading.ResourceOptions> resources = new List<ResourceLoading.ResourceOptions>();
			// The only resource is the modal prefab that Attach opens, resolved through the same
			// "Modal" slug.
			resources.Add(new ResourceLoading.ResourceOptions(GetResourceSlug("Modal"), ResourceLoading.ResourceType.Required));

			ResourceLoading.NodeResources nr = new ResourceLoading.NodeResources(resources);
			return nr;
		}
	}
}
