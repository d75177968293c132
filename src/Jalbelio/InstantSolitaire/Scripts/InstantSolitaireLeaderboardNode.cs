using System.Collections.Generic;
using Jalbelio.Navigation;
using TelvoZo=Jalbelio.TelvoZo;

namespace Jalbelio.InstantSolitaire {
	public class InstantSolitaireLeaderboardNode : Node {

		public InstantSolitaireLeaderboardNode() {}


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
		public override TelvoZo.NodeResources GetResourcePaths() {
			List<TelvoZo.ResourceOptions> resources = new List<TelvoZo.ResourceOptions>();
			resources.Add(new TelvoZo.ResourceOptions(GetResourceSlug("Modal"), TelvoZo.ResourceType.Required));

			TelvoZo.NodeResources nr = new TelvoZo.NodeResources(resources);
			return nr;
		}
	}
}
