/*
 * Modal listener for the tower screen. When the modal is shown, it publishes a navigation Open
 * request for the menu bar with the Screen type rather than Modal. Every other modal callback is
 * empty here, including the close tap and detach.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class TowerModal : MHMonoBehaviour, IModalEventListener {
	// Use this for initialization
	void Start () {
		base.Start();
	}

	public void AtModalAttach(ModalChannel.AtModalAttach e) {
	}
	public void AtModalShow(ModalChannel.AtModalShow e) {
		EventBus.Instance.Publish( new NavigationChannel.Open( new MHNavigationChannel.MenuBarScreen (Jalbelio.Navigation.Manager.ScreenType.Screen) ) );
	}
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
	}
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {

	}
	public void AtModalHide(ModalChannel.AtModalHide e) {
	}
	public void AtModalDetach(ModalChannel.AtModalDetach e) {
	}
	public void AtModalEnter(ModalChannel.AtModalEnter e) {

	}
	public void AtModalExit(ModalChannel.AtModalExit e) {

	}
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {

	}
	public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e) {


    }
}
