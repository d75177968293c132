/*
 * Navigation node for the quit confirmation modal: it accepts any arguments, loads one required
 * resource, and forwards an optional bool from the attach arguments to the modal's view model.
 */
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using UnityEngine;
using System.Collections.Generic;

namespace Jalbelio.VersusSolitaire {
    public class VersusQuitScreenNode : Node {

        bool? isStartGame;

        public VersusQuitScreenNode() {
        }

        public override bool IsValid(object args) {
            return true;
        }
        
        public override void Attach(MHScreen screen, object args) {

            // Arguments that are not a bool, including null, leave isStartGame null.
            this.isStartGame = args as bool?;  
            
            AttachModalWithCallback(GetResourceSlug("QuitScreenModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args) {
            //NOT NEEDED
        }
        
        public override string GetFeatureSlug() {
            return "QuitScreen";
        }

        
		/// <summary>
		/// When no bool was passed, the view model's isStartGame is left untouched.
		/// </summary>
		protected override void CustomModalSetup(GameObject go) {
            VersusQuitScreenViewModel versusPauseModal;
            

            bool? aux = isStartGame;
            if (aux != null) {
                versusPauseModal = go.GetComponent<VersusQuitScreenViewModel>();
                versusPauseModal.isStartGame = (bool) isStartGame;
            }
        }
        
		public override NodeResources GetResourcePaths() {
			return new NodeResources(new List<ResourceOptions> {
				new ResourceOptions(GetResourceSlug("QuitScreenModal"), ResourceType.Required)
			});
		}
    }
}
