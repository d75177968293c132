/*
 * Turns global and board events from the local two-player versus mode into
 * TrackingChannel.LogEvent analytics events, almost all labelled "Local multiplayer". On a versus
 * StartGame it takes both players' board buses plus the top user's end-game bus and subscribes to
 * hint, auto-hint, undo and stuck events on them; on StopGame it unsubscribes and clears those
 * references, so they are set only while a game is on. The isGameRunning flag, set at start and
 * cleared when the round result is logged, makes each started game report one result. Several
 * registered handlers are defined in TrackingManager and only partly overridden here.
 */
using Jalbelio.Events;
using static Jalbelio.Events.TrackingChannel;
using Jalbelio.Navigation;
using System.Collections.Generic;
using static Jalbelio.Events.FacebookChannel;
using AlraVex;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;
using static Jalbelio.Events.XPromoChannel;
using System;
using Jalbelio.Currencies;
using DRADAFEN;
using DG.Tweening;

namespace Jalbelio.VersusSolitaire
{
    public class TrackingManagerVersus : TrackingManager
    {
        // cache events

        private IEventBus solitaireBoardBusTop = null;
        /// <summary>
        /// Holds the bottom player's board bus while a game runs; null otherwise.
        /// </summary>
        private IEventBus solitaireBoardBusBottom = null;

        public TrackingManagerVersus()
        {
        }

        /// <summary>
        /// Does not call the base registration; every listener is keyed on this, so one
        /// RemoveAllListeners(this) on the global bus would drop them all.
        /// </summary>
        protected override void AttachListeners()
        {
            EventBus.Instance.AddListener<GameVersusChannel.StartGame>(this, AtStartGameVersus);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtEndGameVersus);
            EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, AtTournamentStarted);
            EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);

            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEndVersus);

            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);

            EventBus.Instance.AddListener<SessionStart>(this, AtSessionStart);

            EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.LogEvent>(this, AtXpromoLogEvent);
            EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XpromoInstallFromOtherSource>(this, AtXpromoInstallFromDifferentSource);

            EventBus.Instance.AddListener<NavigationChannelTournament.FirstAppOpenTracking>(this, AtFirstAppOpened);
            EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonOpened>(this, AtSoundButtonOpened);
            EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, AtTournamentOriginChanged);
            EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, AtSplashScreenFinished);

            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);

            EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtAutoOpenNode);
            EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtAutoCloseNode);
            EventBus.Instance.AddListener<GameVersusChannel.PlayersReady>(this, AtPlayersReady);
            EventBus.Instance.AddListener<GameVersusChannel.QuitTournament>(this, AtQuitTournament);
            EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, AtTopModalChanged);
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);
            EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);

            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<Currencies.Rewards.FreeMagicCooldown>>(this, AtDailyFreeMagicClaim);
            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<Currencies.Rewards.FreeCoinsCooldown>>(this, AtDailyFreeCoinsClaim);
            EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuOpened>(this, AtQuitMenuOpened);
            EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, AtQuitMenuClosed);
        }

        /// <summary>
        /// Any exception, including the null-bus exceptions from AddBoardListeners, is logged here
        /// and not rethrown.
        /// </summary>
        protected void AtStartGameVersus(GameVersusChannel.StartGame ev)
        {
            try
            {
                isGameRunning = true;
                // The Play event is logged and isGameRunning set before the buses are read, so
                // both happen even if reading them throws.
                LogEvent("Game", "Play", GetTournamentTrackingLabel(), null);
                solitaireBoardBusTop = ev.user_top.gameData.board.myBus;
                solitaireBoardBusBottom = ev.user_bottom.gameData.board.myBus;
                // Only the top user's end-game bus is taken, so UserGotStuck is heard from that
                // source alone.
                endGameBus = ev.user_top.gameData.board.endGameManagerBus;
                AddBoardListeners();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }

        protected void AtEndGameVersus(GameChannel.StopGame ev)
        {
            try
            {
                // Listeners are removed before the fields are nulled, because RemoveBoardListeners
                // needs the references to unsubscribe.
                RemoveBoardListeners();
                solitaireBoardBusTop = null;
                solitaireBoardBusBottom = null;
                endGameBus = null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void AtTournamentRoundEndVersus(NavigationChannelTournament.TournamentRoundEnd e)
        {
            try
            {
                // to get here with FALSE, it means the app has logged the start of a game triggered by a way other than 
                // starting a tournament (i.e. tapping reset from the Modal)
                if (isGameRunning)
                {
                    // The result type is mapped to an action string by GetGameResultAction; the
                    // flag is then cleared so a second TournamentRoundEnd for the same game logs
                    // nothing.
                    ResultType result = e.gameResult.GetResult();
                    string action = GetGameResultAction(result);
                    string categoryLabel = GetTournamentTrackingLabel();
                    LogEvent("Game", action, categoryLabel);

                    isGameRunning = false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Fills the event with a millisecond Unix timestamp and always publishes it on the global
        /// bus; enabledLogging only controls the console line.
        /// </summary>
        protected override void LogEvent(string category, string action, string label, long value, Dictionary<Extras, string> extras = null)
        {
            Jalbelio.Events.TrackingChannel.LogEvent ev = new Jalbelio.Events.TrackingChannel.LogEvent();
            ev.category = category;
            ev.action = action;
            ev.label = label;
            ev.value = value;
            ev.timestamp = DateTimeUtil.GetUnixTimestampMillis();
            ev.extras = extras;
            if (enabledLogging)
            {
                Logger.Info("LogEvent " + ev.GetGAEventToString());
            }

            EventBus.Instance.Publish(ev);
        }

        /// <summary>
        /// Throws if either player's bus is missing; the top bus is subscribed before the bottom
        /// one is checked, so a missing bottom bus leaves the top listeners attached. The end-game
        /// bus is optional.
        /// </summary>
        protected override void AddBoardListeners()
        {
            if (solitaireBoardBusTop == null)
            {
                throw new UnityException("TrackingVersus solitaireBoardBusTop is null");
            }

            solitaireBoardBusTop.AddListener<BoardChannel.HintActionEventValid>(this, AtHintActionEventValid);
            solitaireBoardBusTop.AddListener<BoardChannel.AutoHintActionEvent>(this, AtAutoHintActionEventValid);
            solitaireBoardBusTop.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndoActionEventValid);

            if (solitaireBoardBusBottom == null)
            {
                throw new UnityException("TrackingVersus solitaireBoardBusBottom is null");
            }

            solitaireBoardBusBottom.AddListener<BoardChannel.HintActionEventValid>(this, AtHintActionEventValid);
            solitaireBoardBusBottom.AddListener<BoardChannel.AutoHintActionEvent>(this, AtAutoHintActionEventValid);
            solitaireBoardBusBottom.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndoActionEventValid);

            if (endGameBus != null)
            {
                endGameBus.AddListener<BoardChannel.UserGotStuck>(this, AtUserGotStuck);
            }
        }

        /// <summary>
        /// Each bus is null-checked, so calling this before a game or twice in a row only skips the
        /// missing buses.
        /// </summary>
        protected override void RemoveBoardListeners()
        {
            if (solitaireBoardBusTop != null)
            {
                solitaireBoardBusTop.RemoveAllListeners(this);
            }

            if (solitaireBoardBusBottom != null)
            {
                solitaireBoardBusBottom.RemoveAllListeners(this);
            }

            if (endGameBus != null)
            {
                endGameBus.RemoveAllListeners(this);
            }
        }

        /// <summary>
        /// Returns the same label for every customRoundNumber, e.g. 3 still gives "Local
        /// multiplayer".
        /// </summary>
        protected override string GetTournamentTrackingLabel(int customRoundNumber = 0)
        {
            // for now custom round has been limited
            return "Local multiplayer";
        }

        /// <summary>
        /// Both boards route undo here, so the two players' undos produce identical events with no
        /// player information.
        /// </summary>
        protected override void AtUndoActionEventValid(BoardChannel.UndoActionEventValid e)
        {
            Logger.Info("tracking AtUndoActionEventValid");
            LogEvent("Game", "Undo", GetTournamentTrackingLabel());
        }

        /// <summary>
        /// A gain logs its size, e.g. +5 from FTUEReward gives category "Ftue", label "5 magic",
        /// and +5 from any other source gives category "Magic"; a zero or negative difference logs
        /// "Magic"/"Magic" with the tournament label.
        /// </summary>
        protected override void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
        {
            if (e.GetDifference() > 0)
            {
                if (e.source == CurrencyUpdateSource.FTUEReward)
                {
                    LogEvent("Ftue", "Magic in", string.Format("{0} magic", e.GetDifference()));
                }
                else
                {
                    LogEvent("Magic", "Magic in", string.Format("{0} magic", e.GetDifference()));
                }
            }
            else
            {
                LogEvent("Magic", "Magic", GetTournamentTrackingLabel());
            }
        }

        /// <summary>
        /// Base handling runs first; the pause modal is then matched by simple type name only, not
        /// by namespace or type identity.
        /// </summary>
        protected override void AtAutoOpenNode(NavigationChannel.AutoOpen ev)
        {
            base.AtAutoOpenNode(ev);

            if (ev.screen.GetType().Name == typeof(VersusNavigationChannel.VersusPauseModalScreen).Name)
            {
                LogEvent("Game", "Pause modal open", GetTournamentTrackingLabel());
            }
        }

        /// <summary>
        /// Empty override, so the base handling of AutoClose does not run for this manager.
        /// </summary>
        protected override void AtAutoCloseNode(NavigationChannel.AutoClose ev)
        {
        }

        /// <summary>
        /// Ready events from the pre-game ribbon log nothing; any other ready event is logged as
        /// leaving the pause modal.
        /// </summary>
        protected void AtPlayersReady(GameVersusChannel.PlayersReady ev)
        {
            if (ev.isStartRibbon)
            {
                
            }
            else
            {
                LogEvent("Game", "Pause modal close", GetTournamentTrackingLabel());
            }
        }

        /// <summary>
        /// The quit is labelled by where it came from: the pre-game ribbon or the pause modal.
        /// </summary>
        protected void AtQuitTournament(GameVersusChannel.QuitTournament ev)
        {
            if (ev.isStartRibbon)
            {
                LogEvent("Game", "Pre game ribbon quit", GetTournamentTrackingLabel());
            }
            else
            {
                LogEvent("Game", "Pause modal quit", GetTournamentTrackingLabel());
            }
        }
    }
}
