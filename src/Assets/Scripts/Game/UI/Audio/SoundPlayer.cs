/*
 * Turns game, UI, currency and tournament events into sound requests published to a sound
 * manager's event bus. One frame after Start it waits for a SoundManager provider event and stores
 * that manager's sound bus. It then optionally registers every named clip, subscribes its handlers
 * on the global bus, and announces itself as a SoundPlayer provider. Starting a game also
 * subscribes it to per-board buses for card moves, scores and board messages; stopping a game
 * removes those listeners and stops the looping attract sound. Every sound goes through Play,
 * which can register a clip right before the play request, while PlayThrottled drops requests
 * inside a 0.2 second window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Utils;
using Jalbelio.Currencies;
using DRADAFEN;

#region Channels

/// <summary>
/// Splash loader events. The nested types derive from this outer class, so each of them is also a
/// SplashScreenLoaderChannel.
/// </summary>
public class SplashScreenLoaderChannel : GameEvent
{
    #region Subchannels

    public class SplashScreenLoaderStarted : SplashScreenLoaderChannel { }

    /// <summary>
    /// Published when loading ends, carrying the measured loading time.
    /// </summary>
    public class SplashScreenLoaderFinished : SplashScreenLoaderChannel
    {
        public float loadingTime;
        public SplashScreenLoaderFinished(float loadingTime)
        {
            this.loadingTime = loadingTime;
        }
    }

    #endregion
}

#endregion

public class SoundPlayer : MHMonoBehaviour
{
    /// <summary>
    /// Keys for every sound this player can request. Each value's ToString() text is the key sent
    /// to the sound manager, for example "Win".
    /// </summary>
    public enum SoundName
    {
        ButtonPush,
        CardDraw,
        PlaceCard,

        ScorePoint,
        OpponenetScorePoint,

        Win,
        Lose,
        Draw,

        Hint,
        Undo,
        Magic,
        EndRoundAnimationIn,
        EndRoundAnimationOut,
        MagicAttractAnimation,

        FourKings,
        FlipDeck,

        Countdown,
        CountdownGo,

        WinTournament,

        PurchaseSuccessful,

        MagicGoesInInventory,

        WrongCardMove,

        ClearCooldownWithMagic,

        Error,

        Popup,
        LosePoint
    }

    /// <summary>
    /// When true, Play registers a clip's path right before each request. When false,
    /// LoadDefaultSounds registers all paths once, inside the provider callback.
    /// </summary>
    public bool loadOnDemand = true;

    /// <summary>
    /// Resource path for each SoundName. A name absent from this table, such as Popup, is still
    /// sent by Play as a play request but is never registered by this class.
    /// </summary>
    private Dictionary<SoundName, string> soundPathDictionary = new Dictionary<SoundName, string>
    {
        {SoundName.ButtonPush, "button_push"},
        {SoundName.CardDraw, "draw_card"},
        {SoundName.PlaceCard, "place_card"},
        {SoundName.ScorePoint, "score_point"},
        {SoundName.OpponenetScorePoint, "opponent_score_point"},
        {SoundName.Win, "win"},
        {SoundName.Lose, "lose"},
        {SoundName.Draw, "draw"},
        {SoundName.Hint, "hint"},
        {SoundName.Undo, "undo"},
        {SoundName.Magic, "magic"},
        {SoundName.EndRoundAnimationIn, "end_round_animation_in"},
        {SoundName.EndRoundAnimationOut, "end_round_animation_out"},
        {SoundName.MagicAttractAnimation, "magic_attract_animation"},
        {SoundName.MagicGoesInInventory, "magic_goes_in_inventory"},
        {SoundName.FlipDeck, "shuffle_cards"},
        {SoundName.Countdown, "321 numbers"},
        {SoundName.CountdownGo, "321_go"},
        {SoundName.WinTournament, "win_tournament"},
        {SoundName.WrongCardMove, "wrong_card_move"},
        {SoundName.ClearCooldownWithMagic, "clear_cooldown_with_magic"},
        {SoundName.Error, "error"},
		{SoundName.FourKings, "4_kings"},
        {SoundName.LosePoint, "lose_point"}

    };

    /// <summary>
    /// Waits in seconds before the 3-2-1 countdown of a non-practice game starts. Ticks land at
    /// 6.275, 7.175 and 8.075 and "go" at 8.975.
    /// </summary>
    private float gameStartCountdownInitialDelay = 6.275f;
    /// <summary>
    /// Shorter lead-in used for practice tournaments. Ticks land at 4.775, 5.675 and 6.575 and "go"
    /// at 7.475.
    /// </summary>
    private float PRACTICE_GAME_START_COUNTDOWN_INITIAL_DELAY = 4.775f;
    private float gameStartCountdownDelayBetweenTicks = 0.9f;

    /// <summary>
    /// Assigned only in the SoundManager provider callback. Every publish in RegisterSound, Play
    /// and StopSound goes through it, so those calls rely on that callback having run first.
    /// </summary>
    private IEventBus soundManagerBus;

    /// <summary>
    /// Buses of the boards whose card, hint, magic, score and message events produce sounds. A
    /// standard game has one entry and a versus game has both players' boards.
    /// </summary>
    private List<IEventBus> boardBus;
    /// <summary>
    /// Player board buses watched only for score updates. It stays empty in a versus game.
    /// </summary>
    private List<IEventBus> opponentsEventBus;

    /// <summary>
    /// Set by the start handlers and cleared by StopGame. AtMagicQuantityUpdate uses it to tell
    /// magic spent outside a game.
    /// </summary>
    private bool isInGame = false;

    /// <summary>
    /// One flag shared by all throttled sounds, so a CardDraw also blocks a WrongCardMove requested
    /// within the same 0.2 seconds.
    /// </summary>
    private bool playingThrottledSound = false;

    private void Start()
    {
        base.Start();
        StartCoroutine(InitDelayed());
    }

    /// <summary>
    /// yield return null resumes on the next frame, so Init runs after the first frame's Start
    /// calls.
    /// </summary>
    private IEnumerator InitDelayed()
    {
        yield return null;

        Init();
    }

    private void Init()
    {
        // Order matters inside the callback: the sound bus must be stored before LoadDefaultSounds
        // and any handler publishes to it, and this player announces itself only after its
        // listeners are in place.
        EventBus.Instance.AddListener<ProviderRequestAsync<SoundManager>>(this, ev => {
            this.soundManagerBus = ev.instance.soundBus;
            LoadDefaultSounds();
            AddListeners();
            EventBus.Instance.Publish(new ProviderRequestAsync<SoundPlayer>(this));
        });
    }

    private void LoadDefaultSounds()
    {
        // In on-demand mode registration happens inside Play instead, so nothing is preloaded
        // here.
        if (loadOnDemand) return;
        foreach (KeyValuePair<SoundName, string> sound in soundPathDictionary)
            RegisterSound(sound.Key, sound.Value);
    }

    private void RegisterSound(SoundName soundName, string path)
    {
        // The registration key is the enum's name, the same text Play uses for its request, which
        // ties the path to later play and stop requests.
        soundManagerBus.Publish(new SoundChannel.RegisterSoundClip(soundName.ToString(), path));
    }

    /// <summary>
    /// Subscribes the global handlers on the inherited eventBus. It is protected virtual, so a
    /// subclass can change this set.
    /// </summary>
    protected virtual void AddListeners()
    {
        eventBus.AddListener<SoundChannel.ButtonClickSoundEvent>(this, AtButtonClick);
        eventBus.AddListener<AtModalTouchClose>(this, AtModalTouchClose);
        eventBus.AddListener<BoardChannel.AnimateBeingBehind>(this, AtBeingBehind);
        eventBus.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
        eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtGameHasFinished);
        eventBus.AddListener<TournamentChannel.GameResultsModalAnimationInStarted>(this, AtResultsModalAnimationInStarted);
        eventBus.AddListener<TournamentChannel.GameResultsModalAnimationOutStarted>(this, AtResultModalAnimationOutStarted);
		eventBus.AddListener<TournamentChannel.GameStartModalAnimationInStarted>(this, AtGameStartModalAnimationInStarted);
		eventBus.AddListener<TournamentChannel.GameStartModalAnimationOutStarted>(this, AtGameStartModalAnimationOutStarted);
        eventBus.AddListener<TournamentChannel.StartGameModalCountdownTick>(this, AtGameStartModalCountdownTick);
        eventBus.AddListener<TournamentChannel.StartGameModalCountdownFinished>(this, AtGameStartModalCountdownFinished);

        eventBus.AddListener<TournamentChannel.GameResultsModalScoreAnimationStarted>(this, AtResultsModalScoreAnimationStarted);
        eventBus.AddListener<TournamentChannel.TournamentTreeCupAnimationStarted>(this, AtTournamentTreeCupAnimationStarted);
        eventBus.AddListener<TournamentChannel.GameCountdownStarted>(this, AtGameCountdownStarted);
        eventBus.AddListener<TournamentChannel.ShopHelpBubbleClicked>(this, AtShopPupUp);

        eventBus.AddListener<GameChannel.StartGame>(this, AtGameStart);
        eventBus.AddListener<Jalbelio.VersusSolitaire.GameVersusChannel.StartGame>(this, AtGameStartVersus);
        eventBus.AddListener<GameChannel.StopGame>(this, AtGameEnd);

        eventBus.AddListener<VolumeEventChannel.SoundButtonPressed>(this, AtVolumeButtonEvent);

        eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>>(this, AtMagicQuantityUpdate);
        eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(this, AtTWCDQuantityUpdate);
        eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins>>(this, AtCoinQuantityUpdate);
        eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>>(this, AtDiamondsQuantityUpdate);
        eventBus.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank>>(this, AtPiggyBankVisualQuantityUpdate);

        eventBus.AddListener<FTUENavigationChannel.FTUEPageChangeStarted>(this, AtFTUEPageChangeStarted);
    }

    /// <summary>
    /// Detaches from the sound bus when one was set, and from the global bus. Board buses are
    /// detached separately by RemoveGameEventListeners.
    /// </summary>
    private void RemoveListeners()
    {
        if (soundManagerBus != null) soundManagerBus.RemoveAllListeners(this);
        eventBus.RemoveAllListeners(this);
    }
    
    /// <summary>
    /// Won and Won4K share the win sound and Lost and Lost4K share the lose sound. Any other result
    /// plays nothing.
    /// </summary>
    private void PlayGameResultAudioClip(ResultType resultType)
    {
        switch (resultType)
        {
            case ResultType.Won:
            case ResultType.Won4K:
                Play(SoundName.Win);
                break;

            case ResultType.Lost:
            case ResultType.Lost4K:
                Play(SoundName.Lose);
                break;
            case ResultType.Draw:
                Play(SoundName.Draw);
                break;
        }
    }

    /// <summary>
    /// With the defaults it plays three ticks one second apart straight away, then "go".
    /// </summary>
    private void Play321Sequence(float initialDelay = 0f, float delayBetweenTicks = 1f)
    {
        StartCoroutine(Play321SequenceCoroutine(initialDelay, delayBetweenTicks));
    }

    private IEnumerator Play321SequenceCoroutine(float initialDelay, float delayBetweenTicks)
    {
        yield return new WaitForSeconds(initialDelay);

        // Each tick is followed by a wait, so "go" sounds one interval after the third tick. With
        // delays 4.775 and 0.9, "go" plays at 7.475 seconds.
        for(int i = 0; i < 3; i++)
        {
            Play(SoundName.Countdown);
            yield return new WaitForSeconds(delayBetweenTicks);
        }

        Play(SoundName.CountdownGo);
    }

    private void AtTournamentEnd(TournamentChannel.TournamentEnded e)
    {
        // Only a tournament the user won produces a sound.
        if (e.userWon)
        {
            Play(SoundName.WinTournament);
        }
    }

    private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
    {
        // Only canceled and failed purchases play the error sound. Success, notValid, skippedFlow
        // and unknown results stay silent.
        switch (e.result)
        {
            case PurchaseResult.success:
                break;
            case PurchaseResult.notValid:
                break;
            case PurchaseResult.skippedFlow:
                break;
            case PurchaseResult.canceled:
            case PurchaseResult.failed:
                Play(SoundName.Error);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Rebuilds both bus lists from the start event. The local board bus and every player's board
    /// bus from e.players are collected before AddGameEventListeners subscribes to them.
    /// </summary>
    private void AtGameStart(GameChannel.StartGame e)
    {
        isInGame = true;

        boardBus = new List<IEventBus>();
        boardBus.Add(e.boardBus);
        opponentsEventBus = new List<IEventBus>();

        for (int i = 0; i < e.players.Count; i++)
        {
            opponentsEventBus.Add(e.players[i].gameData.board.myBus);
        }

        AddGameEventListeners();
    }

    /// <summary>
    /// Both versus boards count as local boards. The opponent list is created empty, so no separate
    /// opponent score listeners are added.
    /// </summary>
    private void AtGameStartVersus(Jalbelio.VersusSolitaire.GameVersusChannel.StartGame e)
    {
        isInGame = true;

        boardBus = new List<IEventBus>();
        boardBus.Add(e.user_bottom.gameData.board.myBus);
        boardBus.Add(e.user_top.gameData.board.myBus);

        opponentsEventBus = new List<IEventBus>();

        AddGameEventListeners();
    }

    /// <summary>
    /// Stops the looping attract sound so it does not keep playing after the game.
    /// </summary>
    private void AtGameEnd(GameChannel.StopGame e)
    {
        isInGame = false;

        RemoveGameEventListeners();
        StopSound(SoundName.MagicAttractAnimation);
    }

    /// <summary>
    /// The null checks let it run with either list unset. Boards get the full handler set and
    /// opponents get only AtScoreUpdate.
    /// </summary>
    private void AddGameEventListeners()
    {
        if (boardBus != null) {
            foreach (IEventBus bus in boardBus)
            {
                bus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
                bus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
                bus.AddListener<BoardChannel.TouchCardFailed>(this, AtTouchCardFailed);
                bus.AddListener<BoardChannel.HintActionEvent>(this, AtHintAction);
                bus.AddListener<BoardChannel.WhichCardWillMoveWithMagic>(this, AtWhichCardWillMoveWithMagic);
                bus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdate);
                bus.AddListener<Jalbelio.BoardMessages.BoardMessagesChannel.ShowMessage>(this, AtShowBoardMessage);
            }
        }
        if(opponentsEventBus != null)
        {
            for (int i = 0; i < opponentsEventBus.Count; i++)
            {
                opponentsEventBus[i].AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdate);
            }        
        }
    }

    private void RemoveGameEventListeners()
    {
        if (boardBus != null)
        {
            foreach(IEventBus bus in boardBus)
            {
                bus.RemoveAllListeners(this);
            }
        }
        // boardBus is always cleared. The opponent list is cleared only when it had entries, so an
        // empty versus list is left in place.
        boardBus = null;

        if (opponentsEventBus != null && opponentsEventBus.Count > 0)
        {
            for (int i = 0; i < opponentsEventBus.Count; i++)
            {
                opponentsEventBus[i].RemoveAllListeners(this);
            }
            opponentsEventBus = null;
        }
    }

    /// <summary>
    /// An undo move always plays the undo sound. Otherwise a forward move can play a draw sound and
    /// a place sound, and a rolled-back move plays the wrong-move sound unless it was a short
    /// swipe.
    /// </summary>
    private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile e)
    {
        if (e.moveCardSource == BoardChannel.MoveCardSource.UNDO)
        {
            Play(SoundName.Undo);
        } else
        {
            if (!e.isRollback)
            {
                // Only a draw-pile to discard-pile move counts as drawing. It is throttled so fast
                // repeated draws give one sound per 0.2 seconds.
                if (e.fromPile.pileType == AlraVex.CardPileType.Deck_Draw && e.toPile.pileType == AlraVex.CardPileType.Deck_Discard)
                {
                    PlayThrottled(SoundName.CardDraw);
                }

                if (e.toPile.pileType == AlraVex.CardPileType.Tableau)
                {
                    Play(SoundName.PlaceCard);
                }

                // Foundation moves made by the automatic end-of-game run are silent. A manual
                // tableau to foundation move plays PlaceCard once.
                if (e.toPile.pileType == AlraVex.CardPileType.Foundation && e.moveCardSource != BoardChannel.MoveCardSource.AUTO_END)
                {
                    Play(SoundName.PlaceCard);
                }
            }
            else
            {
                if (!e.isShortSwipe)
                    PlayThrottled(SoundName.WrongCardMove);
            }
        }

    }

    private void AtDeckReset(BoardChannel.DeckReset e)
    {
        Play(SoundName.FlipDeck);
    }

    private void AtTouchCardFailed(BoardChannel.TouchCardFailed e)
    {
        PlayThrottled(SoundName.WrongCardMove);
    }

    /// <summary>
    /// The two checks are independent. A negative quantity outside a game plays the cooldown-clear
    /// sound, a positive quantity from any source but an FTUE reward plays the inventory sound, and
    /// zero plays nothing.
    /// </summary>
    private void AtMagicQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> e)
    {
        if (!isInGame && e.quantity < 0)
        {
            Play(SoundName.ClearCooldownWithMagic);
        }

        if (e.quantity > 0 && e.source != CurrencyUpdateSource.FTUEReward)
        {
            Play(SoundName.MagicGoesInInventory);
        }
    }

    /// <summary>
    /// Any positive coin update reuses the magic inventory sound.
    /// </summary>
    private void AtCoinQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins> e)
    {
        if (e.quantity > 0)
        {
            Play(SoundName.MagicGoesInInventory);
        }
    }

    private void AtTWCDQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> e)
    {
        if (e.quantity > 0)
        {
            Play(SoundName.MagicGoesInInventory);
        }
    }

    /// <summary>
    /// Throttled, so a burst of diamond updates within 0.2 seconds sounds once.
    /// </summary>
    private void AtDiamondsQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds> e)
    {
        if (e.quantity > 0)
        {
            PlayThrottled(SoundName.MagicGoesInInventory);
        }
    }
        
    /// <summary>
    /// Reacts to the visual change of the piggy bank rather than a quantity update, and only when
    /// the difference is positive.
    /// </summary>
    protected void AtPiggyBankVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank> e)
    {
        if (e.GetDifference() > 0)
            Play(SoundName.MagicGoesInInventory);
    }

    /// <summary>
    /// For the local player, isPositive() picks the score or lose-point sound. Any other player's
    /// update plays the opponent sound whatever its sign.
    /// </summary>
    private void AtScoreUpdate(BoardChannel.ScoreUpdateEvent e)
    {
        if (e.player.isLocalPlayer)
        {
            if (e.isPositive())
            {
                Play(SoundName.ScorePoint);
            } else
            {
                Play(SoundName.LosePoint);
            }
        } else
        {
            Play(SoundName.OpponenetScorePoint);
        }
    }

    private void AtHintAction(BoardChannel.HintActionEvent e)
    {
        Play(SoundName.Hint);
    }

    private void AtMagicAction(BoardChannel.MagicActionEvent e)
    {
        Play(SoundName.Magic);
    }

    private void AtWhichCardWillMoveWithMagic(BoardChannel.WhichCardWillMoveWithMagic e)
    {
        Play(SoundName.Magic);
    }

    /// <summary>
    /// The attract sound loops until a later event with shouldAnimate false, or StopGame, stops it
    /// by the same name.
    /// </summary>
    private void AtBeingBehind(BoardChannel.AnimateBeingBehind e)
    {
        if (e.shouldAnimate)
        {
            Play(SoundName.MagicAttractAnimation, loop: true);
        } else
        {
            StopSound(SoundName.MagicAttractAnimation);
        }
    }
    
    private void AtButtonClick(SoundChannel.ButtonClickSoundEvent e)
    {
        Play(SoundName.ButtonPush);
    }

    private void AtModalTouchClose(AtModalTouchClose e)
    {
        Play(SoundName.ButtonPush);
    }

    private void AtResultsModalAnimationInStarted(TournamentChannel.GameResultsModalAnimationInStarted e)
    {
        // Passes a 0.6 delay with the request. The start modal's animation-in gets no delay.
        Play(SoundName.EndRoundAnimationIn, delay: 0.6f);
    }

    private void AtResultModalAnimationOutStarted(TournamentChannel.GameResultsModalAnimationOutStarted e)
    {
        Play(SoundName.EndRoundAnimationOut);
    }

    private void AtGameStartModalAnimationInStarted(TournamentChannel.GameStartModalAnimationInStarted e)
    {
        Play(SoundName.EndRoundAnimationIn);
    }

    private void AtGameStartModalAnimationOutStarted(TournamentChannel.GameStartModalAnimationOutStarted e)
    {
        Play(SoundName.EndRoundAnimationOut);
    }

    /// <summary>
    /// Plays one tick per modal event, unlike the timed sequence started by AtGameCountdownStarted.
    /// </summary>
    private void AtGameStartModalCountdownTick(TournamentChannel.StartGameModalCountdownTick e)
    {
        Play(SoundName.Countdown);
    }

    private void AtGameStartModalCountdownFinished(TournamentChannel.StartGameModalCountdownFinished e)
    {
        Play(SoundName.CountdownGo);
    }

    private void AtResultsModalScoreAnimationStarted(TournamentChannel.GameResultsModalScoreAnimationStarted e)
    {
        PlayGameResultAudioClip(e.resultType);
    }

    private void AtResultsModalKingBonusAnimationStarted(TournamentChannel.GameResultsModalKingBonusAnimationStarted e)
    {
        Play(SoundName.FourKings);
    }

    private void AtTournamentTreeCupAnimationStarted(TournamentChannel.TournamentTreeCupAnimationStarted e)
    {
        Play(SoundName.WinTournament);
    }

    /// <summary>
    /// Practice tournaments use the shorter lead-in and all others the default. The tick spacing is
    /// 0.9 in both cases.
    /// </summary>
    private void AtGameCountdownStarted(TournamentChannel.GameCountdownStarted e)
    {
        float initialDelay = gameStartCountdownInitialDelay;
        if (e.tournamentType == TournamentType.Practice)
        {
            initialDelay = PRACTICE_GAME_START_COUNTDOWN_INITIAL_DELAY;
        }
            
        Play321Sequence(initialDelay, gameStartCountdownDelayBetweenTicks);
    }

    private void AtVolumeButtonEvent(VolumeEventChannel.SoundButtonPressed e)
	{
		// Any action other than soundOn counts as turning sound effects off.
		bool enabled = e.soundActionType == VolumeEventChannel.SoundButtonAction.soundOn;
        EventBus.Instance.Publish( new SoundChannel.SetSoundEffectsSetting(enabled) );
	}

    private void AtShopPupUp(TournamentChannel.ShopHelpBubbleClicked e)
	{
        // Only opening the bubble with playSound set gives a click, and closing it is silent.
        if (e.open && e.playSound)
        {
            Play(SoundName.ButtonPush);
        }
	}

    private void AtGameHasFinished(GameChannel.TheGameHasFinished e)
    {
        // Only a Won4K result adds the four-kings sound.
        if (e.gameResult.GetResult() == ResultType.Won4K)
        {
            Play(SoundName.FourKings);
        }
    }

    private void AtFTUEPageChangeStarted(FTUENavigationChannel.FTUEPageChangeStarted e)
    {
        Play(SoundName.CardDraw);
    }

    private void AtShowBoardMessage(Jalbelio.BoardMessages.BoardMessagesChannel.ShowMessage e)
    {
        // The message id is passed straight to Play as the sound to request.
        Play(e.messageId);
    }

    #region Playback
    
    /// <summary>
    /// With loadOnDemand, Play(SoundName.Win) publishes RegisterSoundClip("Win", "win") and then
    /// PlayAudioClip("Win", 1, false, 0). Registration is sent again on every call.
    /// </summary>
    protected void Play(SoundName soundName, float volume = 1.0f, bool loop = false, float delay = 0)
    {
        if (loadOnDemand && soundPathDictionary.ContainsKey(soundName)) RegisterSound(soundName, soundPathDictionary[soundName]);
        Play(soundName.ToString(), volume, loop, delay);
    }
    
    /// <summary>
    /// Publishes the request with the given key as is, without any registration step.
    /// </summary>
    protected void Play(string soundName, float volume = 1.0f, bool loop = false, float delay = 0)
    {
        soundManagerBus.Publish(new SoundChannel.PlayAudioClip(soundName, volume, loop, delay));
    }

    private void StopSound(SoundName soundName)
    {
        soundManagerBus.Publish(new SoundChannel.StopAudioClip(soundName.ToString()));
    }

    /// <summary>
    /// Drops the request while an earlier throttled sound's 0.2 second window is still open,
    /// whatever its name.
    /// </summary>
    private void PlayThrottled(SoundName soundName, float volume = 1.0f, bool loop = false, float delay = 0)
    {
        if (playingThrottledSound)
        {
            return;
        }

        StartCoroutine(PlayThrottledRoutine(soundName, volume, loop, delay));
    }

    private IEnumerator PlayThrottledRoutine(SoundName soundName, float volume = 1.0f, bool loop = false, float delay = 0)
    {
        // The flag is set before the play request, so calls made while the coroutine waits are
        // rejected.
        playingThrottledSound = true;
        Play(soundName, volume, loop, delay);
        // WaitForSeconds counts scaled time, so the window lengthens when Time.timeScale is below
        // one.
        yield return new WaitForSeconds(0.2f);
        playingThrottledSound = false;
    }

    #endregion
}
