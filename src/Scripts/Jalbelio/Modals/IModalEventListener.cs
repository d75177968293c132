using Jalbelio.Events;

namespace Jalbelio.Modals
{
	/// <summary>
	/// A component in a modal's content that hears the modal's events (ModalInsertable relays them).
	/// </summary>
	public interface IModalEventListener
	{
		UnityEngine.GameObject gameObject { get; }

		void AtModalAttach(ModalChannel.AtModalAttach e);
		void AtModalShow(ModalChannel.AtModalShow e);
		void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e);
		void AtModalClickClose(ModalChannel.AtModalTouchClose e);
		void AtModalHide(ModalChannel.AtModalHide e);
		void AtModalDetach(ModalChannel.AtModalDetach e);
		void AtModalEnter(ModalChannel.AtModalEnter e);
		void AtModalExit(ModalChannel.AtModalExit e);
		void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e);
		void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e);
	}
}
