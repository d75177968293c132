/*
 * Navigation node with a modal that starts a new tournament and then attaches the start modal. It
 * is valid only once the tournament manager has been received and reports no tournament in
 * progress.
 */
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using AlraVex;

namespace Jalbelio.Navigation
{
    public class TournamentStartScreenNode : Node
    {
        private BaseTournamentManager tm;
        public TournamentStartScreenNode()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, ev => {
                tm = ev.instance;
            });
            hasModal = true;
        }

        override public bool IsValid(object args)
        {
            return tm != null && !tm.IsTournamentStarted();
        }

        override public void Attach(MHScreen screen, object args)
        {
            if (tm == null) {
                UnityEngine.Debug.LogError("TournamentMetaScreenNode does not have tournamentManager");
            } else {
                tm.StartNewTournament();
            }
            // The modal is attached even when no manager is present and no tournament was started.
            AttachModalWithCallback(GetResourceSlug("DummyTournamentStart"), screen);
        }

        override public void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "TreeModal";
        }

    }
}
