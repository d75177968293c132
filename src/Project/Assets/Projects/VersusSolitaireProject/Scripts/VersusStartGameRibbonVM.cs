/*
 * Drives the two-player ready ribbon shown before a versus game or over a paused one. Init
 * attaches one ribbon prefab per player and a hidden quit button. When a ready button is shown,
 * the quit button appears and input is accepted. Once every attached ribbon reports ready, the
 * quit button is removed and the EXIT tweens play; their completion publishes PlayersReady, and
 * VersusStartGameModal answers it by finishing the modal. In pause mode, the game stop, finish or
 * results events close the ribbon at once instead.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio;
using AlraVex;
using DG.Tweening;

namespace Jalbelio.VersusSolitaire
{
	public class VersusStartGameRibbonVM : MHMonoBehaviour
	{
		/// <summary>
		/// Counts the ribbons attached through the setup callback; PlayerClickedStart compares
		/// playersReady against it.
		/// </summary>
		private int                         playerCount;
        private int                         playersReady;
        private bool                        startedExit;
        private Button                      quitButton;
        private int                         round;
        private bool                        isReadyToTakeInput;

		/// <summary>
		/// True before a game starts. False when the ribbon is shown over a running game, which
		/// Init then pauses and AtFinishExitAnimation later resumes.
		/// </summary>
		public bool                         isStartGame = true;
		
		void Start()
		{
			base.Start();
			Init();
		}

		void Init()
		{
			if( !isStartGame)
			{
                eventBus.Publish( new GameChannel.PauseGame());

				eventBus.AddListener<GameChannel.BeforeStopGame>   (this, AtBeforeStopGame );
				eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtGameHasFinished);
				eventBus.AddListener<TournamentChannel.GameResultsModalAnimationInStarted> (this, AtGameResultsModalAnimationInStarted);
			}

            // Stores the current round from the tournament manager, cast to
            // VersusTournamentManager. The ribbon text reads round when its setup callback runs,
            // and round is 0 until this listener has fired.
            eventBus.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, ( Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager> ev ) => {
                round = ((VersusTournamentManager)ev.instance).versusTournament.GetRoundNumber();
			});

            SlotChannel.CustomModalSetup	gameObjectSetup = new SlotChannel.CustomModalSetup(go => {
				go.ResetLocalPositionScaleRotation(true);
				VersusPlayerReadyButton versusPlayerReadyButton = go.GetComponentInChildren<VersusPlayerReadyButton>();

				// Removing the handler before adding it keeps a reused button from calling
				// PlayerClickedStart twice per click.
				versusPlayerReadyButton.OnReadyButtonPressed -= PlayerClickedStart;
				versusPlayerReadyButton.OnReadyButtonPressed += PlayerClickedStart;
				versusPlayerReadyButton.AtShow.AddListener(AtShowReadyButtons);

				playerCount++;

                var roundNumberText = go.transform.Find( "Container/Background/RIbbon/RibbonText" );
                if( roundNumberText == null )
                {
                    Debug.LogError("VersusStartGameRibbonVM cannot find in prefab RibbonText in "+go.name);
                } else {
                    Text roundNumberTextComponent = roundNumberText.gameObject.GetComponent<Text>();

                    string languageKey = "GAME_START_ROUND";
                    var languageSwapParams = new System.Collections.Generic.Dictionary<string, string>();

                    languageSwapParams.Add( "round_number", round.ToString());

                    roundNumberTextComponent.text = Language.Get(languageKey, languageSwapParams);
                }

			});

			//create player ribbon
			eventBus.Publish(new SlotChannel.AttachPrefab("StartGameModal", "VersusStartGamePlayerRibbon", "user_bottom_start_ribbon", gameObjectSetup, gameObject));
			eventBus.Publish(new SlotChannel.AttachPrefab("StartGameModal", "VersusStartGamePlayerRibbon", "user_top_start_ribbon", gameObjectSetup, gameObject));
			
			//enable buttons after animation in
			eventBus.Publish(new GameVersusChannel.StartGameModalAnimationIn());

			//add quit button
			eventBus.Publish(new SlotChannel.AttachPrefab("MainMenuModal", "QuitButton", "ver_quit_button", new SlotChannel.CustomModalSetup(delegate (GameObject go) {
				// Kept hidden until AtShowReadyButtons runs, so it cannot be pressed while the
				// ribbon animates in.
				quitButton = go.GetComponent<Button>();
				quitButton.onClick.AddListener(PlayerPressedQuitButton);
				quitButton.gameObject.SetActive(false);
			}), gameObject));
		}

		//by design decistion to show only quit button after animation in
		//decition was taken cause of bugs, modal processing in different way in widle and pause losing mode
		void AtShowReadyButtons()
		{
			quitButton.gameObject.SetActive(true);
			isReadyToTakeInput = true;
		}

		void PlayerPressedQuitButton()
		{
			eventBus.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new VersusNavigationChannel.QuitScreen(Jalbelio.Navigation.Manager.ScreenType.Modal),this.isStartGame));
		}

		void PlayerClickedStart( bool pressedState )
		{
            if(startedExit)
			{
				return;
			}

			if(pressedState)
			{
				playersReady++;
			}
			else
			{
				playersReady--;
			}

			// With 2 ribbons, the first press gives 1 < 2 and returns, and the second gives 2 and
			// starts the exit. Unpressing before that drops the count back.
			if(playersReady < playerCount)
			{
				return;
			}
			
			BothPlayersAreReady();
		}

        public void BothPlayersAreReady()
        {
            // Ignores calls made before the ready buttons are shown or after the exit has begun.
            // VersusStartGameModal also calls this when it is closed in pause mode.
            if(startedExit || !isReadyToTakeInput) return;

            //disable buttons and send event to start game or wait for another event
            quitButton.onClick.RemoveAllListeners();
            quitButton.gameObject.SetActive(false);
            quitButton = null;
            startedExit = true;

            // Only tweens whose id is EXIT are replayed from the start; each of them with an
            // onComplete handler calls AtFinishExitAnimation when it ends.
            DOTweenAnimation[] animationsInChildern = this.gameObject.GetComponentsInChildren<DOTweenAnimation>();

            foreach( DOTweenAnimation animation in animationsInChildern )
            {
                if (animation.id == "EXIT")
                {
                    animation.tween.Restart(true);
                    animation.tween.PlayForward();
                    if( animation.hasOnComplete )
                    {
                        animation.onComplete.AddListener(AtFinishExitAnimation);
                    }
                 }
            }
        }

		void AtFinishExitAnimation()
		{
			eventBus.Publish(new GameVersusChannel.PlayersReady(isStartGame));
			// Init paused the game in this mode, so the game is resumed once the ribbon has left.
			if(!isStartGame)
			{
				eventBus.Publish(new GameChannel.ResumeGame());
			}
		}

		/// <summary>
		/// Subscribed only in pause mode. If the buttons have not shown yet, no exit can start, so
		/// the modal is closed at once. Otherwise the usual exit animation runs, unless it has
		/// already started.
		/// </summary>
		public void AtBeforeStopGame( GameChannel.BeforeStopGame e )
		{
			//if we press back button in pause mode we need close this modal correctly
			if( !isStartGame && !isReadyToTakeInput )
			{
				ForceClose();
			}
			else {
				BothPlayersAreReady();
			}
		}

		void AtGameHasFinished( GameChannel.TheGameHasFinished e )
		{
			ForceClose();
		}

		void AtGameResultsModalAnimationInStarted( TournamentChannel.GameResultsModalAnimationInStarted ev )
		{
			ForceClose();
		}

		void ForceClose()
		{
			// Stops the child tweens, finishes the modal through VersusStartGameModal, drops every
			// listener and hides the object. Unlike the exit path, this method itself publishes
			// neither PlayersReady nor ResumeGame.
			AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, false);
			GetComponent<VersusStartGameModal>().Close();
			eventBus.RemoveAllListeners(this);
			gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			eventBus.RemoveAllListeners(this);
		}
	}
}
