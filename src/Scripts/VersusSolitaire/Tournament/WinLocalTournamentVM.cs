/*
 * View model for the tournament win modal. It keeps the modal on attach. On show it registers a
 * listener that logs the tournament winner and then finishes the modal. Every listener it added is
 * removed on detach; the other callbacks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using AlraVex;

namespace Jalbelio.VersusSolitaire
{
	public class WinLocalTournamentVM : MHMonoBehaviour, IModalEventListener
	{
		private ModalViewModel myModalView;

		#region IModalEventListener implementation
		public void AtModalAttach(AtModalAttach e){myModalView = e.modalViewModel;}
		public void AtModalShow(AtModalShow e){
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
				(ev) => {Log("Show winner "+((VersusTournamentManager)ev.instance).versusTournament.GetTournamentWinner());});
			// Finish runs straight after registration, so the modal ends on its first show.
			myModalView.Finish();
		}
		public void AtModalClickOverlay(AtModalClickOverlay e){}
		public void AtModalHide(AtModalHide e){}
		public void AtModalDetach(AtModalDetach e){
			EventBus.Instance.RemoveAllListeners(this);
		}
		public void AtModalClickClose(AtModalTouchClose e){}
		public void AtModalEnter(AtModalEnter e){}
		public void AtModalExit(AtModalExit e){}
		public void AtModalInAnimationFinished (AtModalInAnimationFinished e){}
		public void AtModalOutAnimationFinished (AtModalOutAnimationFinished e){}
		#endregion
	}
}
