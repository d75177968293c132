/*
 * A navigation node that reuses the versus start-game modal as the pause modal. Attach loads the
 * modal by skin slugs. After it is on the scene, the ribbon view model is told that this is not a
 * game start. GetResourcePaths asks for the pooled pause button prefab. Deattach does nothing.
 */
using System.Collections.Generic;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using Jalbelio.Navigation;

namespace Jalbelio.VersusSolitaire {
	public class VersusPauseModalNode : Node {
		public VersusPauseModalNode() {
		}

		public override bool IsValid(object args) {
			return true;
		}

		public override void Attach(MHScreen screen, object args) {
			AttachModalWithCallback(new FeatureSkinElementSlugs("StartGameModal", "VersusStartGameModal"), screen);
		}

		protected override void AfterAttachOnScene(Modal model, ModalViewModel modalView) {
			base.AfterAttachOnScene(model, modalView);
			var vmb = modalView.gameObject.GetComponentInChildren<VersusStartGameRibbonVM>();
			// Fetches the ribbon view model from the modal's children. If no such component
			// exists, this assignment throws.
			vmb.isStartGame = false;
		}

		public override void Deattach(MHScreen screen, object args) {
		}

		public override NodeResources GetResourcePaths() {
			var res = new List<ResourceOptions>();
			res.Add(new ResourceOptions(new FeatureSkinElementSlugs("PauseModal", "PauseButton"), ResourceType.Pooled,
				2));
			return new NodeResources(res);
		}

		public override string GetFeatureSlug() {
			return "VersusPauseModal";
		}
	}
}
