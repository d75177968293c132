using Jalbelio;

/// <summary>
/// Quests node.
/// </summary>
namespace Jalbelio.Navigation
{
    using System.Collections.Generic;
    using Jalbelio.Base;
    using Jalbelio.ResourceLoading;

    /// <summary>
    /// Navigation node that opens the quests view as a modal and declares the prefabs that view
    /// spawns.
    /// </summary>
    public class QuestsV2Node : Node
    {
        /// <summary>
        /// Ask the node to validate the no parameters were given.
        /// </summary>
        /// <returns><c>true</c>, if valid was ised, <c>false</c> otherwise.</returns>
        /// <param name="args">Arguments.</param>
        public override bool IsValid(object args)
        {
            // Any args are accepted, including null.
            return true;
        }

        /// <summary>
        /// Create and Attach the Quest Prefab Slot
        /// </summary>
        /// <param name="screen">Screen.</param>
        /// <param name="args">Arguments.</param>
        public override void Attach(MHScreen screen, object args)
        {		
            // Attach via modal slot prefab
            AttachModalWithCallback(GetResourceSlug("QuestsV2ViewModal"), screen);
        }

        /// <summary>
        /// Deattach from Screen
        /// </summary>
        /// <param name="screen">Screen.</param>
        /// <param name="args">Arguments.</param>
        public override void Deattach(MHScreen screen, object args)
        {

        }

        /// <summary>
        /// Get feature slug describing the node/screen etc.
        /// </summary>
        /// <returns>The feature slug.</returns>
        public override string GetFeatureSlug()
        {
            return "QuestsV2";
        }

        /// <summary>
        /// Return the possible required prefabs for this node
        /// </summary>
        /// <returns>The resource paths.</returns>
        public override NodeResources GetResourcePaths()
        {
            // Without a QuestMHModule, the node declares no quest prefabs and uses the base
            // resources.
            if(MHObject.GetMHModule<QuestMHModule>() != null)
            {
                var resourceOptions = new List<ResourceOptions>();
                // These slugs must match the prefab names QuestsV2ViewModel loads: the modal
                // itself plus the fallback, new, open and finished quest cards.
                resourceOptions.Add(new ResourceOptions(GetResourceSlug("QuestsV2ViewModal"),      ResourceType.Required, 1));
                resourceOptions.Add(new ResourceOptions(GetResourceSlug("QuestV2Fallback"),  ResourceType.Pooled, 3));
                resourceOptions.Add(new ResourceOptions(GetResourceSlug("QuestV2New"),  ResourceType.Pooled, 3));
                resourceOptions.Add(new ResourceOptions(GetResourceSlug("QuestV2Open"),  ResourceType.Pooled, 3));
                resourceOptions.Add(new ResourceOptions(GetResourceSlug("QuestV2Finished"),  ResourceType.Pooled, 3));

                return new NodeResources(resourceOptions);
            }
            else
            {
                return base.GetResourcePaths();
            }
        }
    }
}
