/*
 * Solitaire board view model: Init wires up sibling helper components, and attaching a model
 * subscribes it to that board's bus and to the global event bus. It answers those events by
 * connecting power-up prefabs, score, name and avatar views, the new-game button and the end-game
 * timer to the board. Attaching a new model first removes every listener from the previous one,
 * and a StopGame event does the same. Pause and resume only toggle isEnabled, and pooled avatar
 * and score-animation objects are handed back in ReleaseObjectsToPools.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
	public class SolitaireBoardViewModel : SolitaireBoardKlondikeVM
	{

		protected BaseAvatarView avatarView;
		
		protected Coroutine magicCardAnimationCoroutine;
		
		public GameObject magicBtnGO;
		public GameObject deckResetGO;
		protected GameObject endGameTimerGO;
		protected GameObject scoreAnimationsGO;
		public GameModalKlondike gameModal;
		
		/// <summary>
		/// Fetches the prefab, controller and animator components from this GameObject and gives
		/// both animators a back reference to this view model. It then creates fresh lookup tables,
		/// so calling it again drops any earlier pile-to-view and card-to-view mappings.
		/// </summary>
		public override void Init()
		{			
			if (enabledLogging)
			{
				this.Log("SBVM", "Init is enabled" + isEnabled);
			}
			viewPrefabs = GetComponent<SolitaireBoardViewPrefabs>();
			
			pileController = GetComponent<SolitaireBoardPileController>();
			
			pileAnimator = GetComponent<SolitaireBoardPileAnimator>();
			pileAnimator.boardViewModel = this;

			cardAnimator = GetComponent<SolitaireBoardCardAnimator>();
			cardAnimator.boardViewModel = this;

			pileModelToViewModel = new Dictionary<CardPileModel, CardPileViewModel>();
			cardModelToViewModel = new Dictionary<Card, CardViewModel>();

			deckDrawAfterReset = GetComponent<DeckDrawAfterReset>();
			
			// GameObject.Find only searches active objects by name, so this stays null if no
			// active AnimationLayer object exists.
			animationLayer = GameObject.Find("AnimationLayer");
		}

		/// <summary>
		/// Every position counts as inside the board, whatever its value.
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
		/// Every subscription is registered with this instance as owner, which lets DetachListeners
		/// clear them all with two calls. Subclasses add their own through AttachCustomListeners,
		/// which runs last.
		/// </summary>
		public void AttachListeners()
		{
			//Board Events 
			if (boardModel != null)
			{
				boardModel.myBus.AddListener<BoardChannel.UpdateMoveCardViewsFromPileToPile>(this, AtUpdateMoveCardViewsFromPileToPile);
			}

			//Solitaire Events 
			boardModel.myBus.AddListener<SolitaireChannel.StartDeal>(this, AtStartDeal);
			
			boardModel.myBus.AddListener<BoardChannel.GenerateCardsAfterDeal>(this, AtGenerateCards);

			boardModel.myBus.AddListener<SolitaireChannel.AttachedFoundation>(this, AtAttachedFoundation);
			boardModel.myBus.AddListener<SolitaireChannel.AttachedTableau>(this, AtAttachedTableau);
			boardModel.myBus.AddListener<SolitaireChannel.AttachedDrawAndDiscard>(this, AtAttachedDrawAndDiscard);
			boardModel.myBus.AddListener<SolitaireChannel.AttachedMovingLayer>(this, AtAttachedMovingLayer);
			boardModel.myBus.AddListener<SolitaireChannel.AttachedAvatarToPlayer>(this, AtAttachedAvatar);
			boardModel.myBus.AddListener<SolitaireChannel.AttachedNameViewToPlayer>(this, AtAttachedNameView);
			//Attach power up events
			
			boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint>>(this, AtConnectPowerUp);
			boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>>(this, AtConnectPowerUp);
			boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>>(this, AtConnectPowerUp);
			boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.BuyMagic>>(this, AtConnectPowerUp);
			boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.CardHint>>(this, AtConnectPowerUp);
			boardModel.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd>>(this, AtConnectPowerUp);

			boardModel.myBus.AddListener<SolitaireChannel.AttachedScoreViewToPlayer>(this, AtAttachedScoreView);
			boardModel.myBus.AddListener<SolitaireChannel.AttachedScoreAnimations>(this, AtAttachedScoreAnimation);
			boardModel.myBus.AddListener<BoardChannel.EnableNewGameButton>(this, AtEnabledNewGameButton);
			
			boardModel.myBus.AddListener<BoardChannel.StartEndGameTimer>(this, AtEndGameTimerStart);
			boardModel.myBus.AddListener<BoardChannel.StartNarrowLossTimer>(this, AtNarrowLossTimerStart);
			
			boardModel.myBus.AddListener<BoardChannel.MoveCardsFromPileToPileStart>(this, AtMoveCardsFromPileToPileStart);
			// Pause, resume and stop come from the global bus rather than the board's, so
			// DetachListeners has to clear both buses.
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
			AttachCustomListeners();
		}

		protected virtual void AttachCustomListeners()
		{
		}

		protected void DetachListeners()
		{
			boardModel.myBus.RemoveAllListeners(this);
			EventBus.Instance.RemoveAllListeners(this);
		}

		/// <summary>
		/// Detaching before the swap stops the old board's bus from still calling into this view.
		/// gameModal defaults to null, so a caller that omits it clears the stored modal.
		/// </summary>
		public override void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal = null)
		{
			this.Log("SBVM", "Attached model ", newBoardModel.ToString());
			if (boardModel != null)
			{
				DetachListeners();
				boardModel = null;
			}
			boardModel = newBoardModel;
			AttachListeners();
			this.gameModal = gameModal;
		}
		
		
		/*
		 * POWER UP HANDLERS
		 */
		public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint> e)
		{
			// The hint button is looked up among the prefab's children, and HintAnimator and
			// AutoHint are then read from that same GameObject. The animator receives deckResetGO
			// and magicBtnGO, so those fields should be set before this event arrives.
			var solHint = e.prefabInstance.transform.GetComponentInChildren<HintButton>();
			if (solHint == null)
				throw new UnityException("UseHint prefab is missing HintButton component.");
			solHint.AttachToBoardBus(boardModel.myBus);
			
			solHint.GetComponent<HintAnimator>().Init(this, deckResetGO, magicBtnGO);
			
			
			solHint.GetComponent<AutoHint>().SetBoardViewModel(this);
		}
		public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.CardHint> e)
		{
			// The card-hint component receives the view model itself, not the bus.
			var component = e.prefabInstance.transform.GetComponentInChildren<SolitaireBoardCardHint>();
			component.AttachBoardModel(this);
		}
		public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo> e)
		{
			var component = e.prefabInstance.GetComponentInChildren<UndoPowerUp.IUndoButton>();
			if (component == null)
				throw new UnityException("UseUndo prefab is missing UndoTouchInput component.");
			component.AttachToBoardBus(boardModel.myBus);
		}
		public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.BuyMagic> e)
		{
			// Passing true makes GetComponentInChildren include inactive children, so a button
			// that starts hidden is still found. It is given the board model directly rather than
			// the bus.
			var component = e.prefabInstance.transform.GetComponentInChildren<AddMagicButton>(true);
			if (component == null)
				throw new UnityException("BuyMagic prefab is missing AddMagicButton component.");
			component.boardModel = boardModel;
		}
		public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic> e)
		{
			var component = e.prefabInstance.transform.GetComponentInChildren<MagicButton>(true);
			if (component == null)
				throw new UnityException("UseMagic prefab is missing MagicButton component.");
			component.AttachToBoardBus(this);
		}
		public void AtConnectPowerUp(SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd> e)
		{
			var component = e.prefabInstance.transform.GetComponentInChildren<AutoWinButton>();
			component.AttachToBoard(boardModel.myBus);
		}
		
		public void AtAttachedScoreView(SolitaireChannel.AttachedScoreViewToPlayer e)
		{
			// A score view is identified either by a direct object reference or by a scene name.
			// The reference wins when it is set, and a lookup by name finds only active objects. A
			// missing ScoreView is logged, not thrown.
			var isLocalPlayer = boardModel.player.isLocalPlayer; 
			this.Log("SBVM", "AtAttachedScoreView", isLocalPlayer.ToString());
			ScoreView scoreView = null;
			if (e.textViewObject == null)
			{
				var scoreObject = GameObject.Find(e.textViewName);
				if (scoreObject)
				{
					scoreView = scoreObject.GetComponent<ScoreView>();
				}
			}
			else
			{
				scoreView = e.textViewObject.GetComponent<ScoreView>();
			}

			if (scoreView != null)
			{
				scoreView.AttachToBoardBus(e.board);
			}
			else
			{
				Logger.Error("Could not attach score view! Missing component on " +
						   (e.textViewObject != null
					    ? e.textViewObject.name
					    : e.textViewName));
			}
		}
		public void AtAttachedAvatar(SolitaireChannel.AttachedAvatarToPlayer e)
		{
			// When withTransition is set, the avatar object is deactivated right after it is bound
			// to the player.
			avatarView = e.view.GetComponent<BaseAvatarView>();
			avatarView.AttachModel(boardModel.player);
			if(e.withTransition)
            {
				e.view.gameObject.SetActive(false);
			}
		}
		
		public void AtAttachedNameView(SolitaireChannel.AttachedNameViewToPlayer e)
		{
			if (boardModel.player.isLocalPlayer)
			{
				this.Log("SBVM", "AtAttachedNameView");
			}
			PlayerNameView nameView = null;
			if (e.textViewObject == null)
			{
				var nameObject = GameObject.Find(e.textViewName);
				if (nameObject != null)
				{
					nameView = nameObject.GetComponent<PlayerNameView>();
				}
			}
			else
			{
				nameView = e.textViewObject.GetComponent<PlayerNameView>();
			}

			if (nameView != null)
			{
				// Binds to the player carried in the event; boardModel.player only decides whether
				// to log.
				nameView.AttachModel(e.player);
			}
			else
			{
				Logger.Error("Could not attach name view! Missing component on " +
						   (e.textViewObject != null
					    ? e.textViewObject.name
					    : e.textViewName));
			}
		}
		public void AtAttachedScoreAnimation(SolitaireChannel.AttachedScoreAnimations e)
		{
			scoreAnimationsGO = e.prefabInstance;
			// The score-animations object is kept so that ReleaseObjectsToPools can return it to
			// its pool.
			scoreAnimationsGO.GetComponent<ScoringAnimationsViewModel>().AttachToBoardBus(this);
		}
		
		protected void AtEnabledNewGameButton(BoardChannel.EnableNewGameButton readyEvent)
		{
			// The button is created only for boards with shouldHandleNewGameButton set. A fresh
			// instance is placed into slot_new_game through a SlotChannel event, renamed so
			// AtEndGameTimerStart can find it by name, then bound to the board and activated.
			if (boardModel.shouldHandleNewGameButton)
			{
				GameObject newGameButtonGO = Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("NewGameButton", "NewGameButton"));
				Insertable comp = newGameButtonGO.GetComponent<Insertable>();
				EventBus.Instance.Publish(new SlotChannel.AttachGameObject(comp, "slot_new_game"));
        
				newGameButtonGO.name = "NewGameButton";
				newGameButtonGO.GetComponent<NewGameButton>().AttachToBoard(boardModel);
				newGameButtonGO.SetActive(true);
			}
		}
		
		public void AtEndGameTimerStart(BoardChannel.StartEndGameTimer readyEvent)
		{
			if (boardModel.shouldHandleNewGameButton)
			{
				// The button is destroyed at once, and only when the timer is for this board's
				// player; the timer itself is created in every case.
				GameObject newGameButtonGO = GameObject.Find("NewGameButton");
				if(newGameButtonGO != null && readyEvent.player == boardModel.player)
					DestroyImmediate(newGameButtonGO);
			}
			
			
			// Each call instantiates a new timer and overwrites endGameTimerGO.
			AddEndGameTimerToBoard();
			endGameTimerGO.GetComponent<EndGameTimerManager>().endManagerBus = boardModel.endGameManagerBus;
			endGameTimerGO.GetComponent<EndGameTimerManager>().StartTimer(false);
		}
        
        public void AtNarrowLossTimerStart(BoardChannel.StartNarrowLossTimer readyEvent)
        {
                // The minutes are always added to the counter, but the timer is started only if it
                // was just created or its object is inactive in the hierarchy. Example: an active
                // existing timer just gains the minutes. Without a timer, one is created, topped
                // up and started with true, unlike the false that AtEndGameTimerStart passes.
                var isExistingTimer = true;
                if (endGameTimerGO == null)
                {
                    AddEndGameTimerToBoard();
                    isExistingTimer = false;
                }
                var timer = endGameTimerGO.GetComponent<EndGameTimerManager>();
                timer.AddMinutesToCounter(readyEvent.minutes, true);
                if (!isExistingTimer || !endGameTimerGO.activeInHierarchy)
                {
                    timer.StartTimer(true);
                    timer.endManagerBus = boardModel.endGameManagerBus;
                }
        }
        protected void AddEndGameTimerToBoard()
        {
            // Instantiate gives the copy a (Clone) suffix, so it is renamed to the plain prefab
            // name below.
            endGameTimerGO = Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("EndGameTimer", "EndGameTimer"));
            Insertable comp = endGameTimerGO.GetComponent<Insertable>();
			EventBus.Instance.Publish(new SlotChannel.AttachGameObject(comp, "slot_end_game_timer"));
			endGameTimerGO.name = "EndGameTimer";
        }
        public void AtPauseGame(GameChannel.PauseGame e)
        {
	        // Only the flag changes here; listeners stay attached.
	        isEnabled = false;
        }
        public void AtResumeGame(GameChannel.ResumeGame e)
        {
	        isEnabled = true;
        }

        public void AtStopGame(GameChannel.StopGame e)
        {
	        // Removes every listener on both buses; a later AttachModel registers them again.
	        DetachListeners();
        }

		/// <summary>
		/// Base pooled objects are released first, then the avatar and score-animation objects.
		/// Their fields are nulled so that a second call skips them.
		/// </summary>
		public override void ReleaseObjectsToPools()
		{
			base.ReleaseObjectsToPools();
			if (avatarView != null)
			{
				avatarView.ReleaseObject();
				avatarView = null;
			}
			if (scoreAnimationsGO != null)
			{
				scoreAnimationsGO.GetComponent<IPoolRelease>().ReleaseObject();
				scoreAnimationsGO = null;
			}
		}
	}
}
