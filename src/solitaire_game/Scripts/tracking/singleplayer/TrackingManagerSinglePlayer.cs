/*
 * Turns single-player events into LogEvent calls made of category, action and label strings.
 * AttachListeners connects global EventBus events to handlers, and AddBoardListeners adds board
 * events whenever a board bus exists. autoWinAvailableSend is reset for each board, so "Auto-win
 * Available" is logged at most once per board. Several new-game events choose their label from
 * solitaireBoardBus: a null bus gives the "win" labels and a non-null one the "lose" labels. Round
 * ends are split into separate bonus events taken from the single-player score data.
 */
using AlraVex;
using Jalbelio.Events;
using static Jalbelio.Events.FacebookChannel;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.SinglePlayer
{
    public class TrackingManagerSinglePlayer : TrackingManager
    {
        protected bool autoWinAvailableSend;

        /// <summary>
        /// Replaces the inherited listener setup without calling it, so every global event this
        /// tracker reacts to must be registered here.
        /// </summary>
        protected override void AttachListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, AtTournamentStarted);
            EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
            EventBus.Instance.AddListener<SessionStart>(this, AtSessionStart);
            EventBus.Instance.AddListener<XPromoChannel.LogEvent>(this, AtXpromoLogEvent);
            EventBus.Instance.AddListener<XPromoChannel.XpromoInstallFromOtherSource>(this, AtXpromoInstallFromDifferentSource);
            EventBus.Instance.AddListener<NavigationChannelTournament.FirstAppOpenTracking>(this, AtFirstAppOpened);
            EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonOpened>(this, AtSoundButtonOpened);
            EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonPressed>(this, AtSoundButtonPressed);
            EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, AtTournamentOriginChanged);
            EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, AtSplashScreenFinished);
            EventBus.Instance.AddListener<BreadcrumbsChannel.LogEvent>(this, AtBreadcrumbsEvent);
            EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtAutoOpenNode);
            EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtAutoCloseNode);
            EventBus.Instance.AddListener<MenuBarChannel.OpenNewGameContextMenu>(this, AtOpenNewGameContextMenu);
            EventBus.Instance.AddListener<MenuBarChannel.CloseNewGameContextMenu>(this, AtCloseNewGameContextMenu);
            EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGameSinglePlayerPressed);
            EventBus.Instance.AddListener<GameChannel.NewHighscoreTime>(this, AtNewHighscoreTime);
            EventBus.Instance.AddListener<GameChannel.NewHighscoreScore>(this, AtNewHighscoreScore);
            EventBus.Instance.AddListener<GameChannel.ClickOverlayNewGameContextMenu>(this, AtClickOverlayNewGameContextMenu);
            EventBus.Instance.AddListener<NavigationChannelTournament.RateUsTracking>(this, AtRateUsTrackingEvent);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
            EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, AtTopModalChanged);
			EventBus.Instance.AddListener<UserProfileSettingsChannel.AutoWin>(this, AtProfileAutoWinToggle);
        }

        protected override void AddBoardListeners()
        {
            base.AddBoardListeners();

            if (solitaireBoardBus != null)
            {
                // Reset whenever board listeners are attached, so each new board can report
                // auto-win availability again.
                autoWinAvailableSend = false;
                solitaireBoardBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
                solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            }
        }

        protected void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
        {
            // Logs on the first check that finds no face-down cards; later checks on the same
            // board are blocked by the flag.
            if (!e.hasFaceDownCards && !autoWinAvailableSend)
            {
                autoWinAvailableSend = true;
                LogEvent("Game", "Auto-win", "Available", null);
            }
        }

        protected void AtAutoWin(BoardChannel.AutoWin e)
        {
            // Unlike availability, this is logged on every AutoWin event.
            LogEvent("Game", "Auto-win", "Active", null);
        }

        protected override string GetTournamentTrackingLabel(int customRoundNumber = 0)
        {
            // Every round gets the same label, and customRoundNumber is ignored.
            return "Single player";
        }

        protected override void AtAutoOpenNode(NavigationChannel.AutoOpen ev)
        {
            base.AtAutoOpenNode(ev);
            // The checks are independent ifs on simple type names; the names differ, so at most
            // one event is logged per open.
            if(ev.screen.GetType().Name == typeof(SinglePlayerNavigationChannel.SettingsScreen).Name)
            {
                LogEvent("Settings", "Settings", "Open", null);
            }

            if (ev.screen.GetType().Name == typeof(SinglePlayerNavigationChannel.ScoreRulesScreen).Name)
            {
                LogEvent("Settings", "Score rules", "Open", null);
            }

            if (ev.screen.GetType().Name == typeof(SinglePlayerNavigationChannel.StatisticsScreen).Name)
            {
                LogEvent("Settings", "Statistics", "Open", null);
            }
        }

        protected override void AtAutoCloseNode(NavigationChannel.AutoClose ev)
        {
            base.AtAutoCloseNode(ev);
            // Close events match on ev.sender, whereas open events match on ev.screen.
            if (ev.sender.GetType().Name == typeof(SinglePlayerNavigationChannel.SettingsScreen).Name)
            {
                LogEvent("Settings", "Settings", "Close", null);
            }

            if (ev.sender.GetType().Name == typeof(SinglePlayerNavigationChannel.ScoreRulesScreen).Name)
            {
                LogEvent("Settings", "Score rules", "Close", null);
            }

            if (ev.sender.GetType().Name == typeof(SinglePlayerNavigationChannel.StatisticsScreen).Name)
            {
                LogEvent("Settings", "Statistics", "Close", null);
            }
        }

        protected void AtOpenNewGameContextMenu(MenuBarChannel.OpenNewGameContextMenu ev)
        {
            // With checkGameResult set, a null board bus logs "Open win" and an existing one logs
            // "Open lose"; otherwise the label is just "Open".
            if (ev.checkGameResult)
            {
                if(solitaireBoardBus == null)
                {
                    LogEvent("Settings", "New game", "Open win", null);
                }
                else
                {
                    LogEvent("Settings", "New game", "Open lose", null);
                }
            }
            else
            {
                LogEvent("Settings", "New game", "Open", null);
            }
        }

        protected void AtCloseNewGameContextMenu(MenuBarChannel.CloseNewGameContextMenu ev)
        {
            LogEvent("Settings", "New game", "Close", null);
        }

        protected void AtNewGameSinglePlayerPressed(GameChannel.NewGameSinglePlayerPressed ev)
        {
            // Uses the same bus rule: a redeal with a board bus logs "Redeal lose", and a new deal
            // with no bus logs "New deal win".
            if(solitaireBoardBus != null)
            {
                if (ev.isRedeal)
                {
                    LogEvent("Settings", "New game", "Redeal lose", null);
                }
                else
                {
                    LogEvent("Settings", "New game", "New deal lose", null);
                }
            }
            else
            {
                if (ev.isRedeal)
                {
                    LogEvent("Settings", "New game", "Redeal win", null);
                }
                else
                {
                    LogEvent("Settings", "New game", "New deal win", null);
                }
            }
        }

        protected void AtNewHighscoreScore(GameChannel.NewHighscoreScore ev)
        {
            LogEvent("Game", "Bonus", "New best score", null);
        }

        protected void AtNewHighscoreTime(GameChannel.NewHighscoreTime ev)
        {
            LogEvent("Game", "Bonus", "New best time", null);
        }

        protected override void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
        {
            base.AtTournamentRoundEnd(e);
            // The as cast lets other result types be logged as an error and skipped instead of
            // throwing; the base handling has already run by then.
            EndGameResultSinglePlayer result = e.gameResult as EndGameResultSinglePlayer;

            if(result == null)
            {
                Logger.Error("TrackingManagerSinglePlayer TournamentRoundEnd : result is not EndGameResultSinglePlayer!");
                return;
            }

            PlayerScoreSinglePlayerData data = result.GetScoreData();

            // Returns on any loss, so the bonus events below are logged only for rounds that are
            // not a loss.
            if(result.IsAnyLose())
            {
                return;
            }

            // Each check below is independent, so one round can log several events. For example,
            // an undo bonus of 50 with a time bonus of 0 logs "No undo" but not "Timer".
            if(data.scoreCards != PlayerScoreSinglePlayer.GetMaxTotalScoreCards())
            {
                LogEvent("Game", "Bonus", "Move foundation", null);
            }

            if(data.scoreUndoBonus > 0)
            {
                LogEvent("Game", "Bonus", "No undo", null);
            }

            if(data.scoreWrongBonus > 0)
            {
                LogEvent("Game", "Bonus", "No mistakes", null);
            }

            if (data.scoreTimeBonus > 0)
            {
                LogEvent("Game", "Bonus", "Timer", null);
            }
        }

        protected void AtClickOverlayNewGameContextMenu(GameChannel.ClickOverlayNewGameContextMenu ev)
        {
            // Logged as "Close lose" whatever the board state, unlike the menu events above, which
            // check solitaireBoardBus.
            LogEvent("Settings", "New game", "Close lose", null);
        }
    }
}
