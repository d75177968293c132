/*
 * Watches both players' scores and signals when the opponent leads the local player by at least
 * the module's advance_points. On start, if the module exists and is enabled, it listens on the
 * global bus for board readiness and game end, and each ready board's bus then feeds score
 * updates. Entering or leaving the behind state publishes AnimateBeingBehind true or false once
 * per change, and opponent score changes while behind also start the "RedGlow" animations no more
 * than once per cooldown. Stopping, finishing or destroying kills the glow and removes every
 * listener.
 */
using System;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Base;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// When Opponent Is Ahead Of Player (Being Behind) Notify UI
    /// </summary>
    public class BeingBehindViewModel : MHMonoBehaviour
    {
        private SolitaireBoardModel userBoard;
        private SolitaireBoardModel oppBoard;
        /// <summary>
        /// Latch that keeps AnimateBeingBehind to one publish per change of state, however many
        /// score updates arrive.
        /// </summary>
        private bool alreadyAnimatedBeingBehind = false;
        private int userScore = 0;
        private int opponentScore = 0;
        private BeingBehindMHModule module = null;
        /// <summary>
        /// Holds the Time.time of the last glow; starting at 0, with a 5 second cooldown the first
        /// glow cannot happen before Time.time reaches 5.
        /// </summary>
        protected float timeSinceLastAnimation = 0.0f;

        private void Start()
        {
            base.Start();
            this.module = GetMHModule<BeingBehindMHModule>();

            // Bail if module is not active
            if (this.module == null || !this.module.enabled.AsBool) return;

            EventBus.Instance.AddListener<GameChannel.StopGame>(this, this.AtTheGameHasStopped);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, this.AtTheGameHasFinished);
            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, this.AtBoardReadyAfterInitPlayer);
        }

        public void AtTheGameHasStopped(GameChannel.StopGame e)
        {
            this.StopAnimationAndRemoveListeners();
        }

        public void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            this.StopAnimationAndRemoveListeners();
        }

        /// <summary>
        /// Each update overwrites the stored score for its side, and opponent updates are flagged
        /// so that only they may start a glow.
        /// </summary>
        void AtScoreUpdateEvent(BoardChannel.ScoreUpdateEvent e)
        {
            if (e.player.isLocalPlayer)
            {
                userScore = e.score;
            }
            else
            {
                opponentScore = e.score;
            }
            // Opponent animation
            CheckForBeingBehindAnimations(!e.player.isLocalPlayer);
        }

        private void CheckForBeingBehindAnimations(bool isOpponent)
        {
            // With advance_points 6, opponent 20 against user 14 (a gap of 6) counts as behind,
            // but against user 15 (a gap of 5) it does not, which clears the latch if it was set.
            if (opponentScore - userScore >= this.module.advance_points.AsInt)   // Player is behind
            {
                if (!alreadyAnimatedBeingBehind)
                {
                    alreadyAnimatedBeingBehind = true;
                    EventBus.Instance.Publish<BoardChannel.AnimateBeingBehind>(new BoardChannel.AnimateBeingBehind(true));
                }

                // A change in the local player's score while still behind updates state but never
                // starts a glow.
                if (isOpponent)
                {
                    AnimateBoard();
                }
            }
            else if (alreadyAnimatedBeingBehind)  // Registered it in the past
            {
                alreadyAnimatedBeingBehind = false;
                EventBus.Instance.Publish<BoardChannel.AnimateBeingBehind>(new BoardChannel.AnimateBeingBehind(false));
            }
        }

        /// <summary>
        /// Animate the board
        /// </summary>
        private void AnimateBoard()
        {
            float currentTime = Time.time;
            float diffTime = currentTime - timeSinceLastAnimation;
            // Example: with a cooldown of 5, a glow at 10.0 and a request at 13.0 give a gap of 3,
            // so the request is skipped and the stored time stays 10.0.
            if (diffTime < this.module.glow_cooldown_seconds.AsFloat)
            {
                return;
            }
            timeSinceLastAnimation = currentTime;
            try
            {
                if (this.gameObject != null)
                {
                    AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "RedGlow");
                }
                else
                {
                    Logger.Error("BeingBehindVM - Somehow gameobject is null");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e)
        {
            // Both branches subscribe the same handler, which tells the sides apart by the event's
            // player; the boards are kept so their listeners can be removed later.
            if (e.board.player.isLocalPlayer)
            {
                this.userBoard = e.board;
                e.board.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, this.AtScoreUpdateEvent);
            }
            else
            {
                this.oppBoard = e.board;
                e.board.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, this.AtScoreUpdateEvent);
            }
        }

        private void OnDestroy()
        {
            this.StopAnimationAndRemoveListeners();
        }

        private void StopAnimationAndRemoveListeners()
        {
            // Separate try blocks make sure a failure while killing the animations still lets the
            // listeners be removed.
            try
            {
                if (this.gameObject != null)
                {
                    AnimationHelper.KillDOTweenAnimationsInChildren(this.gameObject, "RedGlow");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            try
            {
                if (this.userBoard != null && this.userBoard.myBus != null)
                    this.userBoard.myBus.RemoveAllListeners(this);
                if (this.oppBoard != null && this.oppBoard.myBus != null)
                    this.oppBoard.myBus.RemoveAllListeners(this);

                // Clearing the boards means a second call, for example stop followed by destroy,
                // skips the board buses and only clears the global bus again.
                this.userBoard = null;
                this.oppBoard = null;
                EventBus.Instance.RemoveAllListeners(this);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

    }
}
