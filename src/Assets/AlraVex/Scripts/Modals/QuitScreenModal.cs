/*
 * Links the quit screen's modal lifecycle to the QuitScreenViewModel on the same object. On attach
 * it stores the modal view and calls Init with isInTree. The close button acts like Continue, and
 * Finish lets the view model close the modal.
 */
using Jalbelio.Base;
using UnityEngine;
using Jalbelio.Modals;
using Jalbelio.Events;

public class QuitScreenModal : MHMonoBehaviour, IModalEventListener {
    private ModalViewModel myModalView;
    private QuitScreenViewModel quitScreenViewModel;
    /// <summary>
    /// Set in code by QuitScreenNode.CustomModalSetup rather than in the inspector.
    /// </summary>
    [HideInInspector]public bool isInTree;

    private void Start() {
        base.Start();
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e) {
        myModalView = e.modalViewModel;
        quitScreenViewModel = GetComponent<QuitScreenViewModel>();
        quitScreenViewModel.Init(isInTree);
    }

    public void AtModalShow(ModalChannel.AtModalShow e) {
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
        quitScreenViewModel.Continue();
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

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
    }

    public void Finish() {
        myModalView.Finish();
    }

}
