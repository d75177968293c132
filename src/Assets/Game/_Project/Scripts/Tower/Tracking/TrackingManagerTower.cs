/*
 * Turns tower-game events from the global event bus and from each solitaire board's bus into
 * analytics calls to LogEvent, building on the shared tracking manager. AttachListeners registers
 * the global handlers, and AddBoardListeners registers the per-board ones. Between events the
 * handlers keep three pieces of state: a once-per-board auto-win flag, a best-score flag carried
 * from a server data update to the next round start, and whether the leaderboard was opened
 * explicitly. Round labels come from the tower tournament model's started-round count, grouped
 * into ranges.
 */
using UnityEngine;
using Jalbelio.Events;
using System;
using Jalbelio.Navigation;
using Jalbelio.Base;
using Jalbelio.Tower;
using DRADAFEN;
using Jalbelio.SinglePlayer;
using Jalbelio.SplitTests;

namespace Jalbelio.Tower
{
	public class TrackingManagerTower : TrackingManager
	{
		/// <summary>
		/// Set when server data reports a new best score; the bonus event is held back until the
		/// next round start and then cleared.
		/// </summary>
		protected bool newBestScoreLastRound = false;
		/// <summary>
		/// Guards the auto-win Available event so it is sent at most once per board; it is reset
		/// whenever board listeners are attached.
		/// </summary>
		protected bool autoWinAvailableSend = false;
		/// <summary>
		/// Filled asynchronously by the sticky provider request in the constructor, so it stays
		/// null until a split tests manager instance is provided.
		/// </summary>
		protected SplitTestsManager splitTestManager;
		/// <summary>
		/// Records whether the last leaderboard open came with a true bool argument; the matching
		/// close is logged only in that case.
		/// </summary>
		protected bool LeaderboardisExplicitOpenByuser = false;
		
		public TrackingManagerTower() : base()
		{
			// Because the request is sticky, the instance may arrive now or later; the field is
			// overwritten each time one arrives.
			EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.SplitTests.SplitTestsManager>>(this, (e) => {
				splitTestManager = e.instance;
			});
		}

		/// <summary>
		/// Registers the global-bus handlers only; board events are added separately in
		/// AddBoardListeners because each board has its own bus.
		/// </summary>
		protected override void AttachListeners ()
		{
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
			
			EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, AtTournamentStarted);
			EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);
			
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
			
			EventBus.Instance.AddListener<FacebookChannel.SessionStart>(this, AtSessionStart);
			
			EventBus.Instance.AddListener<XPromoChannel.LogEvent>(this, AtXpromoLogEvent);
			EventBus.Instance.AddListener<XPromoChannel.XpromoInstallFromOtherSource>(this, AtXpromoInstallFromDifferentSource);
			
			EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonPressed>(this, AtSoundButtonPressed);
			
			EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, AtTournamentOriginChanged);
			
			EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtAutoOpenNode);
			EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtAutoCloseNode);
			
			EventBus.Instance.AddListener<MenuBarChannel.OpenNewGameContextMenu>(this, AtOpenNewGameContextMenu);
			EventBus.Instance.AddListener<MenuBarChannel.CloseNewGameContextMenu>(this, AtCloseNewGameContextMenu);

			EventBus.Instance.AddListener<ShopChannel.UseMagincInShop>(this, AtMagicUsed);

			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
			
			EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, AtTopModalChanged);
			EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, AtSplashScreenFinished);
			
			EventBus.Instance.AddListener<FacebookChannel.FacebookButtonPressed>(this, AtFacebookButton);
			
			EventBus.Instance.AddListener<PlayerPropertiesChannel.TowerServerDataUpdated>(this, AtTowerDataUpdated);		
			
			EventBus.Instance.AddListener<NavigationChannelTournament.RateUsTracking>(this, AtRateUsTrackingEvent);
			
			EventBus.Instance.AddListener<Jalbelio.CIL.CilEventChannel.Register>(this, AtCilRegister);
			
			EventBus.Instance.AddListener<NavigationChannelTournament.FTUETracking>(this, AtFTUETrackingEvent);

			EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
			EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);

			EventBus.Instance.AddListener<AlraVex.UserProfileSettingsChannel.AutoWin>(this, AtProfileAutoWinToggle);

			EventBus.Instance.AddListener<TowerChannel.FurnitureTapped>(this, AtFurnitureTapped);
			EventBus.Instance.AddListener<TowerChannel.BackgroundTapped>(this, AtBackgroundTapped);

			EventBus.Instance.AddListener<LeaderboardChannel.NewLeadearboardModalOpened>(this, AtNewLeaderboardModalOpened);
			EventBus.Instance.AddListener<LeaderboardChannel.NewLeadearboardModalClosed>(this, AtNewLeaderboardModalClosed);

			EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuOpened>(this, AtQuitMenuOpened);
			EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, AtQuitMenuClosed);
			
			EventBus.Instance.AddListener<Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currencies.Currency.Magic>>(this, AtMagicQuantityUpdate);
			
			EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
			EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);

		}

		
		protected override void AddBoardListeners ()
		{
			base.AddBoardListeners ();
			
			// A null board bus means no tower board events are tracked for that board.
			if(solitaireBoardBus != null)
			{
				// Reset here so a new board can report auto-win availability again.
				autoWinAvailableSend = false;
				solitaireBoardBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
				solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
			}
		}

		protected void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
		{
			// Fires the first time a check finds no face-down cards; later checks on the same
			// board are ignored, even if face-down cards show up again.
			if(!e.hasFaceDownCards && !autoWinAvailableSend)
			{
				autoWinAvailableSend = true;
				LogEvent( "Game", "Auto-win", "Available");
			}
		}
		
		protected void AtAutoWin(BoardChannel.AutoWin e)
		{
			LogEvent( "Game", "Auto-win", "Active");
		}

		protected void AtMagicUsed(ShopChannel.UseMagincInShop e)
		{
			// Only magic used from the new-game shop is tracked; other shop types are ignored.
			if(e.shopModel.GetShopType() == ShopType.newGameShop)
			{
				LogEvent( "Magic", "New game Magic", GetTournamentTrackingLabel(0));
			}
		}

		protected override string GetTournamentTrackingLabel (int customRoundNumber = 0)
		{
			// The label comes from the started-round count, not from customRoundNumber. Example: 3
			// gives Round 3, 7 gives Round 6-10, 11 gives Round 10+, and 0 or a negative count
			// also takes the first branch.
			int ROUND = ((TowerTournamentManager)tournamentManager).modelAsTower.GetRoundStarted();

			if(ROUND <= 5)
			{
				return "Round ##round##".Replace("##round##", ROUND.ToString());
			}
			else if(ROUND > 5 && ROUND <= 10)
			{
				return "Round ##round##".Replace("##round##", "6-10");
			}
			else
			{
				return "Round ##round##".Replace("##round##", "10+");
			}
		}

		protected override void AtAutoOpenNode (NavigationChannel.AutoOpen ev)
		{
			base.AtAutoOpenNode(ev);

			// Screens are matched by short type name only, so the namespace of the screen type is
			// not compared.
			if(ev.screen.GetType().Name == typeof(TowerNavigationChannel.ProfileMenuScreen).Name)
			{
				LogEvent( "Settings", "Profile", "Open" );
			}
			if(ev.screen.GetType().Name == typeof(TowerNavigationChannel.TowerLeaderboardScreen).Name)
			{
				// Defaults to false, so a missing or non-bool argument counts as an automatic open
				// after a game.
				LeaderboardisExplicitOpenByuser = false;
				if(ev.args != null && ev.args is bool)
				{
					LeaderboardisExplicitOpenByuser = (bool)ev.args;
				}

				// An explicit open is logged as a Settings event; an automatic open is logged as
				// Win or Lose from the tournament game result.
				if(LeaderboardisExplicitOpenByuser)
				{
					LogEvent( "Settings", "Leaderboard", "Open" );
				}
				else if(((TowerTournamentManager)tournamentManager).GetGameResult().IsAnyWin())
				{
					LogEvent( "Game", "Leaderboard", "Win" );
				}
				else
				{
					LogEvent( "Game", "Leaderboard", "Lose" );
				}
			}
			if(ev.screen.GetType().Name == typeof(SinglePlayerNavigationChannel.ScoreRulesScreen).Name)
			{
				LogEvent( "Settings", "Score rules", "Open" );
			}
			if(ev.screen.GetType().Name == typeof(AlraVex.MHNavigationChannel.FTUEScreen).Name)
			{
				// Reset so the first slide of a reopened tutorial is tracked again by
				// AtFTUETrackingEvent.
				this.ftueLastSlideTracked = -1;
				LogEvent( "Settings", "Tutorial", "Open" );
			}
		}

		protected override void AtAutoCloseNode (NavigationChannel.AutoClose ev)
		{
			base.AtAutoCloseNode(ev);
			
			if(ev.sender.GetType().Name == typeof(TowerNavigationChannel.ProfileMenuScreen).Name)
			{
				LogEvent( "Settings", "Profile", "Close" );
			}
			// Closing is logged only for explicitly opened leaderboards, mirroring the Open event
			// in AtAutoOpenNode.
			if(ev.sender.GetType().Name == typeof(TowerNavigationChannel.TowerLeaderboardScreen).Name && LeaderboardisExplicitOpenByuser)
			{
				LogEvent( "Settings", "Leaderboard", "Close" );
			}
			if(ev.sender.GetType().Name == typeof(SinglePlayerNavigationChannel.ScoreRulesScreen).Name)
			{
				LogEvent( "Settings", "Score rules", "Close" );
			}
			if(ev.sender.GetType().Name == typeof(AlraVex.MHNavigationChannel.FTUEScreen).Name)
			{
				LogEvent( "Settings", "Tutorial", "Close" );
			}
		}
		
		protected void AtNewLeaderboardModalOpened(LeaderboardChannel.NewLeadearboardModalOpened ev)
		{
			// The label carries the user's paying status rather than an action detail.
			LogEvent( "Hall of Fame", "Open", GetUserPayingStatus());
		}
		
		protected void AtNewLeaderboardModalClosed(LeaderboardChannel.NewLeadearboardModalClosed ev)
		{
			LogEvent( "Hall of Fame", "Close", GetUserPayingStatus());
		}

		protected void AtOpenNewGameContextMenu(MenuBarChannel.OpenNewGameContextMenu ev)
		{
			LogEvent( "Settings", "New game", "Open" );
		}

		protected void AtCloseNewGameContextMenu(MenuBarChannel.CloseNewGameContextMenu ev)
		{
			LogEvent( "Settings", "New game", "Close" );
		}
		
		protected void AtNewGameSinglePlayerPressed(GameChannel.NewGameSinglePlayerPressed ev)
		{
		}
		
		protected void AtNewHighscoreScore(GameChannel.NewHighscoreScore ev)
		{
		}
		
		protected void AtNewHighscoreTime(GameChannel.NewHighscoreTime ev)
		{
		}
		
		protected override void AtTournamentRoundEnd (NavigationChannelTournament.TournamentRoundEnd e)
		{
			base.AtTournamentRoundEnd (e);
		}
		
		protected void AtClickOverlayNewGameContextMenu(GameChannel.ClickOverlayNewGameContextMenu ev)
		{
		}

		/// <summary>
		/// Does not call the base handler. It only sends a pending best-score bonus recorded by
		/// AtTowerDataUpdated, so each new best is logged once, at the following round start.
		/// </summary>
		protected override void AtTournamentRoundStart (NavigationChannelTournament.TournamentRoundStart e)
		{
			if(newBestScoreLastRound)
			{
				LogEvent( "Game", "Bonus", "New best score");
				newBestScoreLastRound = false;
			}
		}

		void AtTowerDataUpdated(PlayerPropertiesChannel.TowerServerDataUpdated ev)
		{
			// Best score is deferred to the next round start, while best rank and best floor below
			// are logged immediately.
			if(ev.newBestScore)
			{
				newBestScoreLastRound = true;
			}
			
			if(ev.newBestRank)
			{
				LogEvent( "Game", "Bonus", "New best rank");
			}
			
			if(ev.newBestFloor)
			{
				LogEvent( "Game", "Bonus", "New best floor");
			}
		}

		protected override void AtFTUETrackingEvent(NavigationChannelTournament.FTUETracking ev)
		{
			// Logs only during an FTUE game and only when the slide differs from the last one
			// tracked, so repeated events for the same slide are dropped.
			if(ftueManager.IsFTUEGame() && ftueLastSlideTracked != ev.screenShown)
			{
				ftueLastSlideTracked = ev.screenShown;
				// Slides are zero-based in the event; for example, screenShown 0 is logged as
				// Slide 1.
				string extraStr =  string.Format("Slide {0}", ev.screenShown + 1);
				LogEvent("Ftue", extraStr, GetFTUEGameNumberLabel());
			}
		}

		protected void AtFurnitureTapped(TowerChannel.FurnitureTapped ev)
		{
			// Taps are only tracked while a game is running.
			if(isGameRunning)
			{
				LogEvent( "Game", "Tap furniture", GetTournamentTrackingLabel());
			}
		}

		protected void AtBackgroundTapped(TowerChannel.BackgroundTapped ev)
		{
			if(isGameRunning)
			{
				LogEvent( "Game", "Tap background", GetTournamentTrackingLabel());
			}
		}

		protected override string GetShopCategory (ShopModel shop, bool isMissOut = false)
		{
			return base.GetShopCategory (shop, isMissOut);
		}

		/// <summary>
		/// Returns the packages_trackings_suffix value from the current split test data as a
		/// string; if there is no data or no such resource, it logs a warning and returns an empty
		/// string.
		/// </summary>
		string GetShopCategorySuffixSplitTest()
		{
			if(splitTestManager.HasData())
			{
				SplitTestServerData splitPackagesCategorySuffixData = splitTestManager.GetCurrentData();
				if(splitPackagesCategorySuffixData.HasResource("packages_trackings_suffix"))
				{
					return splitPackagesCategorySuffixData.GetValueFor("packages_trackings_suffix", "0").AsString;
				}
				else
				{
					Logger.Warn("TOW1 should have abtest for packages, if not remove this code.");
				}
			}
			else
			{
				Logger.Warn("TOW1 should have abtest for packages, if not remove this code.");
			}
			
			return string.Empty;
		}
	}
}
