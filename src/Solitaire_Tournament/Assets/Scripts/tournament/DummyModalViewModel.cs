using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace AlraVex
{
	/// <summary>
	/// The content of a modal that only stands for a step of a meta queue (TreeModal's DummyTournamentStart): it shows
	/// nothing and finishes as soon as it is shown, so the queue goes on to its next screen.
	/// </summary>
	public class DummyModalViewModel : MHMonoBehaviour, IModalEventListener
	{
		private ModalViewModel myModalView;

		/// <summary>
		/// The modal view is taken on attach, which AtModalShow needs to have run first.
		/// </summary>
		public void AtModalAttach(ModalChannel.AtModalAttach e) { myModalView = e.modalViewModel; }
		/// <summary>
		/// Finishing as soon as it is shown lets the meta queue go straight on to its next screen.
		/// </summary>
		public void AtModalShow(ModalChannel.AtModalShow e) { myModalView.Finish(); }
		/// <summary>
		/// The remaining events need no action.
		/// </summary>
		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }
		public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { }
		public void AtModalHide(ModalChannel.AtModalHide e) { }
		public void AtModalDetach(ModalChannel.AtModalDetach e) { }
		public void AtModalEnter(ModalChannel.AtModalEnter e) { }
		public void AtModalExit(ModalChannel.AtModalExit e) { }
		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }
		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
	}
}
