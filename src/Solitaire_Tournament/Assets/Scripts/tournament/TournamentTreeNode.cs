/*
 * Declares two navigation nodes: one shows the tournament-win transition modal, the other shows
 * the tournament tree modal. Both are always valid and do nothing on detach; the tree node also
 * skips its enter transition and lists its own resources.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using System.Collections.Generic;
using Jalbelio;

namespace Jalbelio.Navigation
{
    public class TournamentWinTransitionNode : Node
    {
        public TournamentWinTransitionNode(): base()
        {
        }

        override public bool IsValid(object args)
        {
            return true;
        }

        override public void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("TournamentWinTransitionPrefab"), screen);
        }

        override public void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "TournamentWinModal";
        }

    }

    public class TournamentTreeNode : Node
    {
        /// <summary>
        /// Set only by the constructors and read through HasTransition; nothing in this node acts
        /// on it.
        /// </summary>
        private bool isWithTransition;
        public TournamentTreeNode()
            : base()
        {
            isWithTransition = false;
        }
        public TournamentTreeNode(bool withTransition)
            : base()
        {
            isWithTransition = withTransition;
        }

        override public bool IsValid(object args)
        {
            return true;
        }

        override public void Attach(MHScreen screen, object args)
        {
            // Set on every attach, before the modal is attached.
            ignoreEnterTransition = true;

            AttachModalWithCallback(GetResourceSlug("TournamentTreePrefab"), screen);
        }

        override public void Deattach(MHScreen screen, object args)
        {

        }

        public bool HasTransition()
        {
            return isWithTransition;
        }

        public override NodeResources GetResourcePaths()
        {
            // Declares the tree prefab and the TopRibbon/Ribbon skin element as the resources this
            // node needs.
            var archivePaths = new System.Collections.Generic.List<ResourceOptions>(){
                new ResourceOptions(GetResourceSlug("TournamentTreePrefab")),
                new ResourceOptions(new FeatureSkinElementSlugs("TopRibbon", "Ribbon"))
            };

            return new NodeResources(archivePaths);
        }

        public override string GetFeatureSlug()
        {
            return "TreeModal";
        }

    }
}
