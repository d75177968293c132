/*
 * Navigation node that shows the in-game quit screen modal and passes it the optional in-tree
 * flag. Attach stores the argument, and CustomModalSetup copies it onto the created
 * QuitScreenModal when one was given.
 */
using System.Collections.Generic;
using Jalbelio.ResourceLoading;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class QuitScreenNode : Node
    {
        bool? isInTree;

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // A null or non-bool argument gives null, and the modal then keeps its default
            // isInTree value of false.
            this.isInTree = args as bool?;

            AttachModalWithCallback(GetResourceSlug("QuitScreenModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "QuitScreen";
        }

        protected override void CustomModalSetup(GameObject go)
        {
            if (this.isInTree != null) {
                var quitScreenModal = go.GetComponent<QuitScreenModal>();

                quitScreenModal.isInTree = (bool)this.isInTree;
            }
        }

        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> paths = new List<ResourceOptions>();
            paths.Add(new ResourceOptions(GetResourceSlug("QuitScreenModal"), ResourceType.Required, 1));
            NodeResources nodeResources = new NodeResources(paths);
            return nodeResources;
        }

    }
}
