/*
 * Game modal for the single-player game. It stores the modal view model on attach, tells its node
 * when the enter animation ends, and returns pooled game objects on detach. Detach first releases
 * every child SolitaireBoardViewModel. It then goes through the IGameRecycler on the same object,
 * releasing each IPoolRelease child of every listed object before the object itself, and finally
 * clears the recycler's list.
 */
using UnityEngine;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;

namespace Jalbelio.SinglePlayer
{
    public class GameSinglePlayerModal : GameModalKlondike, IModalEventListener
    { 
        public GameSinglePlayerModal() { }

        #region IModalEventListener Interface
        public new void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            // AtModalEnter dereferences myModalView, so attach must come before enter.
            myModalView = e.modalViewModel;
        }

        public new void AtModalShow(ModalChannel.AtModalShow e)
        {
        }
        
        public new void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }
        
        public new void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
        }

        public new void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public new void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            EventBus.Instance.RemoveAllListeners(this);

            // Trigger release on any solitaire board instances
            SolitaireBoardViewModel[] solitaireBoards = this.GetComponentsInChildren<SolitaireBoardViewModel>();
            foreach (SolitaireBoardViewModel solitaireBoard in solitaireBoards) {
                solitaireBoard.ReleaseObjectsToPools();
            }

            // Expects an IGameRecycler component on this object; without one, GetComponent returns
            // null and the loop below throws.
            IGameRecycler recycler = GetComponent<IGameRecycler>();
            foreach (GameObject go in recycler.GetGOToRelease()){
                // Inactive children are included, so disabled pooled parts are released too.
                IPoolRelease[] poolReleases = go.GetComponentsInChildren<IPoolRelease>(true);
                foreach (IPoolRelease poolRelease in poolReleases){
                    poolRelease.ReleaseObject();
                }
                PoolManager.ReleaseObject(go);

            }
            recycler.ClearGOToReleaseList();
        }

        public new void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            myModalView.node.AfterEnterAnimationFinished();
        }

        public new void AtModalExit(ModalChannel.AtModalExit e)
        {
        }

        public new void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public new void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }
        #endregion
    }
}
