/*
 * Drives the start-ribbon modal through its lifecycle callbacks. On attach it finds the child
 * GameStartViewModel, initializes it and listens for TheGameHasFinished, which removes this
 * object's listeners and finishes the modal. hadEnterAnimation is set only by AtModalEnter, and it
 * picks the branch in both AtModalShow and InAnimationsFinished. After an enter transition, the
 * end of IN tells the node. Otherwise showing loads the avatars and plays IN, and the end of IN
 * starts PLAY. On detach, the pooled avatars are released and their transition components are
 * destroyed.
 */
using UnityEngine;
using Jalbelio.Modals;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine.UI;

public class GameStartModal : MHMonoBehaviour, IModalEventListener
{
	ModalViewModel myModalView;

	GameStartViewModel viewModel;

	bool hadEnterAnimation;

	public string GetFeatureSlug ()
	{
		if (myModalView != null && myModalView.node != null) {
			return myModalView.node.GetFeatureSlug ();
		}
		return string.Empty;
	}

	public void AtModalAttach (ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;

		// Searched among all children; if none is found, Init and the later InitAvatars call are
		// both skipped.
		viewModel = gameObject.GetComponentInChildren<GameStartViewModel>();
		if (viewModel != null) {
			viewModel.Init ();
		}
		AttachListeners ();
		
	}

	private void AttachListeners () {
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>
			(this, delegate (GameChannel.TheGameHasFinished e) {
				Finished321();
			});
	}

	public void AtModalShow (ModalChannel.AtModalShow e)
	{
		// After an enter transition, IN has already run in AtModalEnter, so showing goes straight
		// to PLAY.
		if (hadEnterAnimation) {
			AnimationHelper.StartAllAnimationsInChildren (gameObject, "PLAY");
		} else {
			if (viewModel != null)
            {
				viewModel.InitAvatars();
			}
			AnimationHelper.StartAllAnimationsInChildren (gameObject, "IN");
			EventBus.Instance.Publish (new TournamentChannel.GameStartModalAnimationInStarted ());
		}
        EventBus.Instance.Publish(new GameChannel.StartRibbonPlay());
    }

	public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e)
	{
	}

	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
	}

	public void AtModalHide (ModalChannel.AtModalHide e)
	{
	}

	public void AtModalDetach (ModalChannel.AtModalDetach e)
	{

		// Passing true includes inactive children, so avatars under hidden placeholders are
		// released too.
		AvatarView[] avViews = transform.GetComponentsInChildren<AvatarView>(true);

		foreach (AvatarView av in avViews)
		{
			Destroy(av.GetComponent<NodeTransitionCommonElement>());
			av.ReleaseObject();
		}

		EventBus.Instance.Publish (new TournamentChannel.GameStartModalAnimationExited ());

	}

	public void AtModalEnter (ModalChannel.AtModalEnter e)
	{
		hadEnterAnimation = true;
		AnimationHelper.StartAllAnimationsInChildren (gameObject, "IN");
		EventBus.Instance.Publish (new TournamentChannel.GameStartModalAnimationInStarted ());
	}

	public void AtModalExit (ModalChannel.AtModalExit e)
	{
		AnimationHelper.StartAllAnimationsInChildren (gameObject, "OUT");
		EventBus.Instance.Publish (new TournamentChannel.GameStartModalAnimationOutStarted ());
	}

	public void AtModalInAnimationFinished (ModalChannel.AtModalInAnimationFinished e)
	{
	}

	public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e)
	{
	}

	public void Finished321()
		{
		// Listeners are removed before Finish, so a second game-finished event cannot call Finish
		// again.
		EventBus.Instance.RemoveAllListeners( this );
		myModalView.Finish ();
	}

	/// ANIMATIONS
	public void InAnimationsFinished()
	{
		if (hadEnterAnimation)
		{
			myModalView.node.AfterEnterAnimationFinished();
		}
        else
        {
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "PLAY");
        }
    }

	public void OutAnimationsFinished()
	{
		// Dropping listeners first means a game-finished event can no longer reach a modal that is
		// already exiting.
		EventBus.Instance.RemoveAllListeners( this );
		myModalView.node.AfterExitAnimationFinished();
	}


	// Sound Controll
	public void PlayInSound()
	{
        // The sound hooks only publish events; the same InStarted event is also published from
        // AtModalShow and AtModalEnter.
        EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationInStarted());
	}

	public void PlayOutSound()
	{
        EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationOutStarted());
	}

    void OnDestroy()
    {
        // Also clears listeners here, for the case where the object is destroyed without
        // Finished321 or the out animation running.
        EventBus.Instance.RemoveAllListeners(this);
    }
}
