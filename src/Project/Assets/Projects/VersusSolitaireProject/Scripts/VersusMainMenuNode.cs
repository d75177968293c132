/*
 * Navigation node that shows the versus main menu as a modal. GetResourcePaths declares the menu
 * prefab as a required resource, and Attach loads that same slug as the modal, so both must use
 * the same key.
 */
using System.Collections.Generic;
using Jalbelio.ResourceLoading;
using Jalbelio.VersusSolitaire;
using Jalbelio;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
    public class VersusMainMenuNode : Node
    {

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("MainMenuPrefab"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }


        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> optionsList = new List<ResourceOptions>();

            optionsList.Add(new ResourceOptions(GetResourceSlug("MainMenuPrefab"), ResourceType.Required, 1));

            return new NodeResources(optionsList);
        }

        /// <summary>
        /// The same string is passed when the start ribbon attaches its quit button prefab.
        /// </summary>
        public override string GetFeatureSlug()
        {
            return "MainMenuModal";
        }
    }
}
