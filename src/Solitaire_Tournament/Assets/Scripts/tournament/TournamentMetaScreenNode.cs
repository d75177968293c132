/*
 * Navigation node that starts a new tournament every time it is attached, using the tournament
 * manager it receives from the provider event; it shows no modal and is always valid.
 */
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using AlraVex;

namespace Jalbelio.Navigation
{
    public class TournamentMetaScreenNode : Node
    {
        private BaseTournamentManager tm;

        public TournamentMetaScreenNode()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, ev => {
                tm = ev.instance;
            });
            hasModal = false;
        }

        override public bool IsValid(object args)
        {
            return true;
        }

        override public void Attach(MHScreen screen, object args)
        {
            // If the manager was never received, attaching only logs an error and no tournament
            // starts.
            if (tm == null) {
                UnityEngine.Debug.LogError("TournamentMetaScreenNode does not have tournamentManager");
            } else {
                tm.StartNewTournament();
            }
        }

        override public void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "tournament_meta_screen";
        }

    }
}
