/*
 * Tower-mode board view model. It wires itself to a board model's bus and to the global event bus,
 * connects the hint, undo, magic, buy-magic and auto-end power-up prefabs to the board, and
 * resizes tableau pile views. AttachModel must run before board events matter: it drops the old
 * model's listeners, stores the new model, registers every handler, then stores the game modal.
 * Score animations stay disabled from attachment until StartGame. Pause and resume toggle
 * isEnabled, and StopGame removes all listeners from both buses.
 */
using System.Collections.Generic;

using UnityEngine;

using Jalbelio.Base;
using Jalbelio.Events;


using AlraVex;
using static AlraVex.GameBoardInsertable;

using DG.Tweening;

namespace Jalbelio.Tower
{
    /// <summary>
    /// view model monobeh called piles that represent a game board. all pile holder monobeh should handle logic of placement etc while this class shows them on the screen.
    /// </summary>
    public class SolitaireBoardVMTower : SolitaireBoardKlondikeVM
    {
        protected Coroutine magicCardAnimationCoroutine;
        /// <summary>
        /// magicBtnGO and deckResetGO are never assigned in this class; they are only read to pass
        /// into the hint animator.
        /// </summary>
        public GameObject magicBtnGO;
        public GameObject deckResetGO;
        protected GameObject endGameTimerGO;

        /// <summary>
        /// Holds whatever AttachModel received, which is null when the caller uses the default.
        /// </summary>
        public GameModalKlondike gameModal;

        protected ScoringAnimationsViewModel scoreingAnimationsVM;

        /// <summary>
        /// Fetches helper components from this GameObject and gives the pile and card animators a
        /// reference back to this view model. It then creates empty model-to-view lookup tables;
        /// calling Init again replaces them with new empty ones.
        /// </summary>
        public override void Init()
        {
            if (enabledLogging) { this.Log("SBVM", "Init is enabled" + isEnabled); }

            viewPrefabs = GetComponent<SolitaireBoardViewPrefabs>();
            pileController = GetComponent<SolitaireBoardPileController>();
            pileAnimator = GetComponent<SolitaireBoardPileAnimator>();
            pileAnimator.boardViewModel = this;
            cardAnimator = GetComponent<SolitaireBoardCardAnimator>();
            cardAnimator.boardViewModel = this;

            pileModelToViewModel = new Dictionary<CardPileModel, CardPileViewModel>();
            cardModelToViewModel = new Dictionary<Card, CardViewModel>();
            deckDrawAfterReset = GetComponent<DeckDrawAfterReset>(); ;
            // The animation layer is looked up by name in the loaded scenes and stays null if no
            // such object exists.
            animationLayer = GameObject.Find("AnimationLayer");
        }

        /// <summary>
        /// Every position counts as inside the board.
        /// </summary>
        public override bool isInBoundries(Vector3 position)
        {
            return true;
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

        /// <summary>
        /// Board handlers go on the current model's bus and game lifecycle handlers go on the
        /// global bus. Every registration after the first reads boardModel directly, so boardModel
        /// must be set before this runs, as AttachModel ensures.
        /// </summary>
        public void AttachListeners()
        {
            if (boardModel != null)
            {
                boardModel.myBus.AddListener<BoardChannel.UpdateMoveCardViewsFromPileToPile>(this, AtUpdateMoveCardViewsFromPileToPile);
            }
            boardModel.myBus.AddListener<SolitaireChannel.StartDeal>(this, AtStartDeal);
            boardModel.myBus.AddListener<BoardChannel.GenerateCardsAfterDeal>(this, AtGenerateCards);

            boardModel.myBus.AddListener<SolitaireChannel.AttachedFoundation>(this, AtAttachedFoundation);
            boardModel.myBus.AddListener<SolitaireChannel.AttachedTableau>(this, AtAttachedTableau);
            boardModel.myBus.AddListener<SolitaireChannel.AttachedDrawAndDiscard>(this, AtAttachedDrawAndDiscard);
            boardModel.myBus.AddListener<SolitaireChannel.AttachedMovingLayer>(this, AtAttachedMovingLayer);

            // Each power-up kind reaches its own AtConnectPowerUp overload, which is chosen by the
            // generic event type.
            boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint>>(this, AtConnectPowerUp);
            boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>>(this, AtConnectPowerUp);
            boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>>(this, AtConnectPowerUp);
            boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.BuyMagic>>(this, AtConnectPowerUp);
            boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd>>(this, AtConnectPowerUp);

            boardModel.myBus.AddListener<SolitaireChannel.AttachedScoreAnimations>(this, AtAttachedScoreAnimation);
            boardModel.myBus.AddListener<BoardChannel.MoveCardsFromPileToPileStart>(this, AtMoveCardsFromPileToPileStart);
            boardModel.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);

            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        }


        /// <summary>
        /// Removes this object's handlers from the current model's bus and from the global bus, so
        /// boardModel must be non-null here.
        /// </summary>
        protected void DetachListeners()
        {
            boardModel.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// The order matters. Detaching while boardModel still points to the old model clears the
        /// old bus. AttachListeners reads boardModel, so the new model has to be stored first. The
        /// modal is stored last.
        /// </summary>
        public override void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal = null)
        {
            this.Log("SBVM", "Attached model ", newBoardModel.ToString());
            //remove the old listeners only if it was attached
            if (boardModel != null)
            {
                DetachListeners();
                boardModel = null;
            }
            boardModel = newBoardModel;
            AttachListeners();
            this.gameModal = gameModal;
        }

        //powerups
        public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint> e)
        {
            // The hint prefab needs HintButton, HintAnimator and AutoHint on its root. The
            // animator also receives the deck-reset and magic-button objects.
            e.prefabInstance.GetComponent<HintButton>().AttachToBoardBus(boardModel.myBus);
            e.prefabInstance.GetComponent<HintAnimator>().Init(this, deckResetGO, magicBtnGO);
            e.prefabInstance.GetComponent<AutoHint>().SetBoardViewModel(this);
        }
        public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo> e)
        {
            // The undo button is found through an interface on the prefab or its active children.
            // If it is missing, an exception is thrown and the power-up is not wired up.
            UndoPowerUp.IUndoButton undoButton = e.prefabInstance.GetComponentInChildren<UndoPowerUp.IUndoButton>();
            if (undoButton == null)
            {
                throw new UnityException("UseUndo prefab is missing UndoTouchInput component.");
            }
            undoButton.AttachToBoardBus(boardModel.myBus);
        }
        public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.BuyMagic> e)
        {
            // Passing true also searches inactive children, so a hidden buy button is still found.
            // This button receives the board model itself rather than its bus.
            AddMagicButton magicBuyButton = e.prefabInstance.transform.GetComponentInChildren<AddMagicButton>(true);
            if (magicBuyButton == null)
            {
                throw new UnityException("BuyMagic prefab is missing AddMagicButton component.");
            }
            magicBuyButton.boardModel = boardModel;
        }
        public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic> e)
        {
            // This lookup includes inactive children, and the button receives this view model
            // rather than the bus.
            MagicButtonBase magicButton = e.prefabInstance.transform.GetComponentInChildren<MagicButtonBase>(true);
            if (magicButton == null)
            {
                throw new UnityException("UseMagic prefab is missing MagicButton component.");
            }
            magicButton.AttachToBoardBus(this);
        }
        public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd> e)
        {
            // Unlike the two magic lookups, this one skips inactive children, and the button
            // receives the board bus.
            AutoWinButton winButton = e.prefabInstance.transform.GetComponentInChildren<AutoWinButton>();
            if (winButton == null)
            {
                throw new UnityException("UseHint prefab is missing HintButton component.");
            }
            winButton.AttachToBoard(boardModel.myBus);
        }

        public override void AtAttachedTableau(SolitaireChannel.AttachedTableau e)
        {
            base.AtAttachedTableau(e);
            foreach (CardPileViewModel v in pileModelToViewModel.Values)
            {
                if (v.GetModel().pileType == CardPileType.Tableau)
                {
                    // The height is read from the attached tableau view's rect, so a tableau 900
                    // units tall passes 900 to every tableau pile view.
                    float height = e.view.GetComponent<RectTransform>().rect.height;
                    v.SetNewBehaviourDynamic(height, true);
                }
            }
        }
        #region score animations

        //------------------------------------- Score ---------------------------

        private void AtAttachedScoreAnimation(SolitaireChannel.AttachedScoreAnimations e)
        {
            // The score animation view model is disabled as soon as it attaches and re-enabled
            // only in AtStartGame. This handler must run before StartGame; otherwise
            // scoreingAnimationsVM is still null there.
            scoreingAnimationsVM = (ScoringAnimationsViewModel)e.prefabInstance.GetComponent<ScoringAnimationsViewModel>();
            scoreingAnimationsVM.enabled = false;
            scoreingAnimationsVM.AttachToBoardBus(this);
        }

        #endregion

        #region Game
        //----------------------------------- Game --------------------------------------
        public void AtStartGame(GameChannel.StartGame e)
        {
            scoreingAnimationsVM.enabled = true;
        }

        public void AtPauseGame(GameChannel.PauseGame e)
        {
            // Pause and resume only flip isEnabled and leave all listeners in place.
            isEnabled = false;
        }

        public void AtResumeGame(GameChannel.ResumeGame e)
        {
            isEnabled = true;
        }

        public void AtStopGame(GameChannel.StopGame e)
        {
            // After a stop, both buses drop this object's handlers, so nothing here reacts until
            // AttachModel or AttachListeners registers them again.
            DetachListeners();
        }
        #endregion
        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            DisableWrongMoves();
        }
    }
}
