/*
 * Navigation node for the new-game shop; it is valid for any argument and attaches the
 * NewGameShopModal resource through the base node's callback helper.
 */
using Jalbelio.Currencies;
using Jalbelio.ResourceLoading;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class NewGameShopNode : Node
    {

        public NewGameShopNode() : base()
        {
        }
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("NewGameShopModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "NewGameShop";
        }

        public override NodeResources GetResourcePaths()
        {
            // Declares the modal prefab as a required resource of this node.
            List<ResourceOptions> options = new List<ResourceOptions>();
            options.Add(new ResourceOptions(GetResourceSlug("NewGameShopModal"), ResourceType.Required, 1));
            return new NodeResources(options);
        }
    }
}
