/*
 * Game modal component that follows the modal's lifecycle events. On show it activates the avatars
 * it finds among its children and starts the game through the IGameStarter on the same object. The
 * close button is accepted only between show and hide or exit, and it opens the quit popup. On
 * detach it removes its global listeners and releases pooled objects. Board views are released
 * first. Each object from the IGameRecycler then returns its IPoolRelease children and is itself
 * released to the pool. Finally the recycler list is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalbelio.Base;
using static Jalbelio.Navigation.Manager;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;

[DisallowMultipleComponent]
public class GameModal : AlraVex.GameModalKlondike, IModalEventListener
{
	/// <summary>
	/// True only from AtModalShow until AtModalHide or AtModalExit. Close touches outside that
	/// window do nothing.
	/// </summary>
	protected bool canClose = false;

	/// <summary>
	/// When false, close touches are ignored even while closing is allowed.
	/// </summary>
	public bool hasQuitScreen = true;

	#region IModalEventListener implementation

	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		// AtModalEnter relies on this reference, so attach must come before enter.
		this.myModalView = e.modalViewModel;
	}
		
	public void AtModalShow(ModalChannel.AtModalShow e)
	{
		//enable avatars
		List<AlraVex.AvatarView> avatars = GetComponentsInChildren<AlraVex.AvatarView>().ToList();
		foreach (AlraVex.AvatarView view in avatars)
		{
			view.gameObject.SetActive(true);
		}

		// The game starts only after the avatars are active.
		GetComponent<AlraVex.IGameStarter>().StartGame();

		// Closing is allowed only once the game has been started.
		canClose = true;
	}
	
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
	}
	
	
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
		if (canClose) {
            if (hasQuitScreen) {
                // This opens the quit screen as a popup. It does not close the modal itself.
                EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.MHNavigationChannel.QuitScreen(ScreenType.Popup), false));
            }
		}
	}
	
	public void AtModalHide(ModalChannel.AtModalHide e)
	{
		canClose = false;
	}
	
	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		EventBus.Instance.RemoveAllListeners(this);
		
		foreach (AlraVex.SolitaireBoardViewModel boardView in GetComponentsInChildren<AlraVex.SolitaireBoardViewModel>()) {
			boardView.ReleaseObjectsToPools();
		}

		AlraVex.IGameRecycler gameRecycler = GetComponent<AlraVex.IGameRecycler>();

		foreach (var go in gameRecycler.GetGOToRelease())
		{
			// Passing true also collects components on inactive children, so hidden pooled parts
			// are released too.
			IPoolRelease[] resourceList = go.GetComponentsInChildren<IPoolRelease>(true);

			foreach (var res in resourceList)
			{
				res.ReleaseObject();

			}

			// Children release their own resources before their root object goes back to the pool.
			PoolManager.ReleaseObject(go);
		}

		// Clearing the list stops a later detach from releasing the same objects twice.
		gameRecycler.ClearGOToReleaseList();
	}
	
	
	public void AtModalEnter(ModalChannel.AtModalEnter e)
	{
		// This passes the end of the enter animation on to the navigation node.
		myModalView.node.AfterEnterAnimationFinished();
	}
	
	public void AtModalExit(ModalChannel.AtModalExit e)
	{
		canClose = false;
	}
	
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
	{
	}
	
	public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
	{
	}
	#endregion
	
	
}
