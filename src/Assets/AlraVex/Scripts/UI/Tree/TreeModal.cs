/*
 * Drives the tournament tree modal through its lifecycle events. On attach it takes the
 * TreeViewModel on the same object and copies the node's transition flag; on show it starts the
 * tree's Init coroutine and allows closing. A close click ends the tournament through the event
 * bus and navigates according to tournament type and round. On exit it either plays the OUT
 * animations or, for a finished tournament with a transition, immediately releases the avatars and
 * notifies the node.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Navigation;
using Jalbelio.Utils;

namespace AlraVex {
	public class TreeModal : MHMonoBehaviour, IModalEventListener {
	
		private ModalViewModel myModalView;

		private TreeViewModel tree;

		/// <summary>
		/// True only from AtModalShow until AtModalHide or AtModalExit; close clicks outside that
		/// window are ignored.
		/// </summary>
		private bool canClose;
		
		public void AtModalAttach (AtModalAttach e)
		{		
			myModalView = e.modalViewModel;

			tree = gameObject.GetComponent<TreeViewModel>();
			tree.isWithTransition = ((TournamentTreeNode)myModalView.node).HasTransition();
		}

		public void AtModalShow (AtModalShow e)
		{
			Log("TreeModal", gameObject.name, "Tournament tree entered screen");
			StartCoroutine(tree.Init());
			canClose = true;
		}

		public void AtModalClickOverlay (AtModalClickOverlay e)
		{

		}

		public void AtModalClickClose (AtModalTouchClose e)
		{
			
			if (!canClose) {
				return;
			}

			// The listener receives the tournament manager through the provider request and ends
			// the tournament with false. For a TournamentManager it also resets the cooldown.
			Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager> >(this,
				(Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) => {
					ev.instance.EndTournament(false);
				if (ev.instance is TournamentManager) {
					((TournamentManager)ev.instance).ResetCooldown();
				}
			});

			int round = tree.GetCurrentRound ();
			TournamentType type = tree.GetTournamentType();
			// Closing a Normal tournament in round 1 clears the navigation stack; in later rounds
			// a quit popup opens instead. Practice always clears the stack, and other types do
			// nothing.
			switch (type) {
				case TournamentType.Normal:
					if (round == 1) {
						EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack());
					} else {
						EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new MHNavigationChannel.QuitScreen(Manager.ScreenType.Popup), true));
					}
				break;
				case TournamentType.Practice:
					EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack());
				break;
			}
		}

		public void AtModalHide (AtModalHide e)
		{
			Log("TreeModal", gameObject.name, "I know the modal is hidden now");
			canClose = false;
		}

		public void AtModalDetach (AtModalDetach e)
		{
			Log("TreeModal", gameObject.name, "I know I exit the scene");

			AvatarView[] views = transform.GetComponentsInChildren<AvatarView>(true);
			// Each avatar view gets a growing delay argument (1, 2, 3 …) so the releases are
			// staggered.
			for( int i = 0; i < views.Length; ++i )
			{
				views[i].ReleaseObjectDelayed(i+1);
			}
			
		}
		
		public void TreeFinished() {
			Log("TreeModal", "Tree finished");
			if (myModalView != null) {
				myModalView.Finish();
			}
		}
		
		public void AtModalEnter (AtModalEnter e)
		{

		}

		public void AtModalExit (AtModalExit e)
		{
			Log("TreeModal", "AtModalExit");
			canClose = false;
			// With a transition and a finished tournament the OUT animations are skipped and
			// cleanup runs at once.
			if (tree.isWithTransition && tree.HasFinishedTournament()) {
				OutAnimationsFinished();
			} else {
				Log("TreeModal", "Starting out animation");
				AnimationHelper.StartAllAnimationsInChildren(gameObject, "OUT");
			}
		}

		public void AtModalInAnimationFinished (AtModalInAnimationFinished e)
		{

		}

		public void AtModalOutAnimationFinished (AtModalOutAnimationFinished e)
		{
		}
		
		public void OutAnimationsFinished()
		{
			AvatarView[] views = transform.GetComponentsInChildren<AvatarView>(true);
			for( int i = 0; i < views.Length; ++i )
			{
				views[i].ReleaseObjectDelayed(i+1);
			}
			Log("TreeModal", "AfterExitAnimationFinished");
			myModalView.node.AfterExitAnimationFinished();
		}
	}
	
}
