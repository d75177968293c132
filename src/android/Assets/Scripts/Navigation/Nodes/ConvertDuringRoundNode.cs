/*
 * Navigation node for the convert-during-round feature, under the slug ConvertDuringRound. It
 * accepts any arguments as valid and attaches the ConvertDuringRoundModal resource as a modal with
 * a callback. It lists that same resource as required in its resource paths, and its detach does
 * nothing.
 */
using System.Collections.Generic;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
    public class ConvertDuringRoundNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("ConvertDuringRoundModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "ConvertDuringRound";
        }

        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> resourcePaths = new List<ResourceOptions>();
            resourcePaths.Add(new ResourceOptions(GetResourceSlug("ConvertDuringRoundModal"), ResourceType.Required));
            return new NodeResources(resourcePaths);
        }
    }
}
