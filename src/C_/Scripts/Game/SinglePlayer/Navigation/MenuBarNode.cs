/*
 * Navigation node that loads the menu bar as a required modal resource, keeps the MenuBarTower
 * component of the created prefab, and forwards resume to it. While attached it listens on the
 * global bus for the tower curtain end-game animation. When that result counts as any loss, it
 * asks navigation to close its screen. Detach drops every global-bus listener this node
 * registered.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Tower;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class MenuBarNode : Node
    {
        private MenuBarTower menuBarTower;

        public MenuBarNode() : base() { }

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            EventBus.Instance.AddListener<TowerChannel.TowerCourtainEndGameAnimationFinished>(this, AtTheTowerAnimationFinished);

            AttachModalWithCallback(GetResourceSlug("MenuBar", null), screen);
        }

        protected override void CustomModalSetup(GameObject go)
        {
            // Resume relies on this having run; until the modal is set up, menuBarTower is null.
            menuBarTower = go.GetComponent<MenuBarTower>();
        }

        public override void Resume(object args)
        {
            menuBarTower.AtResume();
        }

        public override void Deattach(MHScreen screen, object args)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void AtTournamentFinished(TournamentChannel.TournamentEnded e)
        {
        }

        private void AtTheTowerAnimationFinished(TowerChannel.TowerCourtainEndGameAnimationFinished e)
        {
            // A win leaves the screen open, so MenuBarTower can go on to its next-floor elevator
            // sequence.
            if (e.gameResult.IsAnyLose())
            {
                eventBus.Publish<NavigationChannel.Close>(new NavigationChannel.Close(screen));
            }
        }

        public override string GetFeatureSlug()
        {
            return "MenuBar";
        }

        public override NodeResources GetResourcePaths()
        {
            var resourcePaths = new List<ResourceOptions>();
            // The resource slug matches the one attached in Attach, so the prefab loaded here is
            // the one shown.
            resourcePaths.Add(new ResourceOptions(GetResourceSlug("MenuBar", null), ResourceType.Required, 1));
            return new NodeResources(resourcePaths);
        }
    }
}
