/*
 * Listens to modal lifecycle events for the menu bar and keeps the modal view model handed over on
 * attach. Every other callback is an empty body, so showing, hiding, overlay or close clicks and
 * animations cause no reaction here.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.UI;

public class MenuBarModal : MHMonoBehaviour, IModalEventListener
{
    /// <summary>
    /// Null until the modal framework calls AtModalAttach.
    /// </summary>
    private ModalViewModel myModalView;

    public MenuBarModal() : base() { }

    // Use this for initialization
    private void Start()
    {
        base.Start();
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }
}
