/*
 * Navigation node that opens the four kings animation modal only when the tournament manager
 * reports a Won4K result. It also declares the pooled 3D cards that the modal's animation spawns.
 * The manager reference comes from a provider event the constructor listens to, and Deattach
 * removes that listener.
 */
using AlraVex;
using System.Collections.Generic;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using StickyChannel = Jalbelio.Events.StickyChannel;

namespace Jalbelio.Navigation
{
    public class FourKingsAnimationNode : Node
    {

        BaseTournamentManager tm;
        bool skipAnimations = false;

        public FourKingsAnimationNode ()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>> (this, delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
                tm = ev.instance;
            });
        }

        /// <summary>
        /// Returns false when no manager has arrived, when the manager has no game result yet, or
        /// when the result is anything but Won4K.
        /// </summary>
        public override bool IsValid (object args)
        {
            if (skipAnimations)
                return false;

            bool playAnimation = false;

            if (tm != null) {
                IEndGameResult gameResult = tm.GetGameResult ();
                if (gameResult == null) {
                    return false;
                }
                playAnimation = gameResult.GetResult () == ResultType.Won4K;
            }

            return playAnimation;
        }

        public override void Attach (MHScreen screen, object args)
        {
            // The modal is destroyed right away on detach, and the exit transition is skipped.
            destroyModalImmediatelyAtDetach = true;
            ignoreExitTransition = true;
            AttachModalWithCallback (GetResourceSlug ("4KingsAnimationModal"), screen);
        }

        public override void Deattach (MHScreen screen, object args)
        {
            EventBus.Instance.RemoveAllListeners (this);
        }

        public override NodeResources GetResourcePaths ()
        {
            var result = new List<ResourceOptions> ();
            // Pre-pools 52 instances of the 3DCard prefab. Card3DAnimationPlayer spawns that
            // prefab under the same feature name that GetFeatureSlug returns.
            result.Add (new ResourceOptions (GetResourceSlug ("3DCard"), ResourceType.Pooled, 52));
            return new NodeResources (result);
        }

        public override string GetFeatureSlug ()
        {
            return "4kingsAnimation";
        }
    }
}
