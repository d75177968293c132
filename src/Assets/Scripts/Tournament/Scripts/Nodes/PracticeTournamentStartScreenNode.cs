/*
 * A navigation node that starts a practice tournament. Its constructor listens for the
 * BaseTournamentManager provider and keeps the instance when it is a TournamentManager. The node
 * is valid only once such a manager is known and no tournament has started. Attaching starts a
 * practice match and opens the "DummyTournamentStart" modal.
 */
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Modals;
using Jalbelio.Navigation;

namespace Jalbelio.Navigation
{
    public class PracticeTournamentStartScreenNode : Node
    {
        private TournamentManager tm;

        public PracticeTournamentStartScreenNode()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
            {
                // If the provided instance is not a TournamentManager, the cast gives null and
                // IsValid stays false.
                tm = ev.instance as TournamentManager;
            });
            hasModal = true;
        }


        public override bool IsValid(System.Object args)
        {
            return tm != null && !tm.IsTournamentStarted();
        }

        public override void Attach(MHScreen screen, System.Object args)
        {
            if (tm == null)
            {
                Debug.LogError("TournamentMetaScreenNode does not have tournamentManager");
            }
            else
            {
                tm.StartPracticeMatch();
            }

            // The modal is attached even when tm is null, after only logging an error.
            AttachModalWithCallback(GetResourceSlug("DummyTournamentStart"), screen);
        }

        public override void Deattach(MHScreen screen, System.Object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "TreeModal";
        }
    }
}
