/*
 * Shows a cross-promotion banner when the local player does nothing on the top board during the
 * first round of a tournament game. The constructor subscribes to provider events that hand over
 * the game and the tournament manager, then to game start, pause, resume and finish. Starting
 * round 1 begins a DOTween countdown and listens on the top board's bus; a touch, or a magic or
 * undo move, cancels it. When the countdown ends, the banner is attached only if valid floating
 * banners exist, and the timer and board listeners are removed either way.
 */
using UnityEngine;
using DG.Tweening;
using System;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.VersusSolitaire {
    public class PlayAloneBanner : MHObject {

        private Sequence inactivityCount;
      
        private GameVersus gameScript;
        private VersusTournamentManager tournamentManager;

        private int secondsToShowDontPlayAloneBanner;

        private GameObject playAloneBannerContainer;

        public PlayAloneBanner() {
            
            // Delay in seconds, read from the module's inactivity_duration property, which
            // defaults to 15.
            this.secondsToShowDontPlayAloneBanner = GetMHModule<PlayAloneBannerMHModule>().inactivity_duration.AsInt;
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<GameVersus>>( this, e => {
                this.gameScript = e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>( this, e => {
                this.tournamentManager = (VersusTournamentManager) e.instance;
            });

            // Relies on both providers above having delivered their instances before the first
            // StartGame, because StartShowBannerTimer dereferences them.
            EventBus.Instance.AddListener<GameVersusChannel.StartGame>(this, e => {

                StartShowBannerTimer();
            });

            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);

            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, e => {
                StopAndRemoveListeners();
            });
        }

        /// <summary>
        /// Pausing hides any shown banner and freezes the countdown; AtResumeGame reverses both.
        /// </summary>
        public void AtPauseGame(GameChannel.PauseGame e) {
            if (this.playAloneBannerContainer != null) {
                this.playAloneBannerContainer.SetActive(false);
            }
            if (inactivityCount != null) {
                inactivityCount.Pause();
            }
        }

        public void AtResumeGame(GameChannel.ResumeGame e) {
            if (this.playAloneBannerContainer != null) {
                this.playAloneBannerContainer.SetActive(true);
            }
            if (inactivityCount != null) {
                inactivityCount.Play();
            }
        }

        private void StartShowBannerTimer() {

            // Only round 1 continues; later rounds return before subscribing or creating the
            // sequence.
            if (tournamentManager.GetTournamentModel().GetRoundNumber() != 1) {
                return;
            }

            gameScript.userTopBoardVM.getModel().myBus.AddListener<BoardChannel.TouchCard>(this, AtTopPlayerTouchCard);

            gameScript.userTopBoardVM.getModel().myBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCardsFromPileToPileWithAnimation);

            inactivityCount = DOTween.Sequence()
                .AppendInterval(secondsToShowDontPlayAloneBanner)
                .AppendCallback(ShowBanner);
            inactivityCount.Play(); 
        }

        private void AtTopPlayerTouchCard(BoardChannel.TouchCard e) {
            StopAndRemoveListeners();
        }

        private void AtMoveCardsFromPileToPileWithAnimation(BoardChannel.MoveCardsFromPileToPileWithAnimation e) {

            // Other move sources do not cancel the countdown; only MAGIC and UNDO count as player
            // activity here.
            if (e.moveCardSource == BoardChannel.MoveCardSource.MAGIC || e.moveCardSource == BoardChannel.MoveCardSource.UNDO)  {            
                StopAndRemoveListeners();
            }
        }

        /// <summary>
        /// Kills the sequence if one exists, so a later resume has nothing to replay, and
        /// unsubscribes both top-board handlers. It runs on touch, magic, undo, game end and after
        /// the banner step.
        /// </summary>
        private void StopAndRemoveListeners() {

            if (inactivityCount != null) {
                inactivityCount.Kill();
            }

            gameScript.userTopBoardVM.getModel().myBus.RemoveListener<BoardChannel.TouchCard>(this, AtTopPlayerTouchCard);

            gameScript.userTopBoardVM.getModel().myBus.RemoveListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCardsFromPileToPileWithAnimation);
        }

        private void ShowBanner() {

            if (CrossPromo.RenlaLor.GetInstance().HasValidBanners(CrossPromo.MHxPromo.Type.FLOATING_BANNER, CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_HALF_SCREEN)) {

                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("XpromoModalsAndBanners", "DontPlayAlone", "dont_play_alone", new SlotChannel.CustomModalSetup(go => {

                    GameObjectHelper.ResetLocalPositionScaleRotation(go);
                    this.playAloneBannerContainer = go;

                }), gameScript.gameObject));
            }
            
            StopAndRemoveListeners();
        }
    }
}
