/*
 * Navigation node for the app-quit menu. It is always valid, attaches the QuitMenuModal resource
 * as a modal with a callback, and lists that resource as required for loading. Its feature slug is
 * the same as QuitScreenNode's.
 */
using System.Collections.Generic;
using Jalbelio.ResourceLoading;
using DRADAFEN;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class QuitMenuNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            this.AttachModalWithCallback(GetResourceSlug("QuitMenuModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "QuitScreen";
        }

        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> paths = new List<ResourceOptions>();
            // This must name the same slug as Attach, so the loaded resource is the one that gets
            // attached.
            paths.Add(new ResourceOptions(GetResourceSlug("QuitMenuModal"), ResourceType.Required, 1));
            NodeResources nodeResources = new NodeResources(paths);
            return nodeResources;
        }

    }
}
