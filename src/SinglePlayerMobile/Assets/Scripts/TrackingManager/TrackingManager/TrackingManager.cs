/*
 * Turns game events heard on the global EventBus into analytics calls: LogEvent(category, action,
 * label[, value or extras]). The constructor subscribes to provider announcements for the user,
 * magic, tournament and FTUE services, which fill the fields that labels read. It then registers
 * the event listeners in the overridable AttachListeners. During a game it also listens on the
 * board and end-game buses handed over by StartGame, and drops them on StopGame. Tournament state
 * lives in tournamentTracking (made anew per tournament), roundNumber and tournamentStartOrigin,
 * which feed the "Round N" and origin labels. Quest tracking is rebuilt whenever the user or magic
 * manager arrives.
 */
using System;
using System.Collections.Generic;
using AlraVex;
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using UnityEngine;

/// <summary>
/// The game's analytics: it hears the game, tournament, shop, session and cross-promo events and logs each as a
/// TrackingChannel.LogEvent (category, action, label[, value]); the trackers (Google Analytics, MH analytics) and the
/// quests take them from there. The flavours (versus, single player, tower, instant) subclass it and change which
/// events they hear and their labels.
/// </summary>
public class TrackingManager : TrackingBase
{
	/// <summary>
	/// Set at StartGame and cleared once a round result is logged, so each game logs one result. It
	/// also picks the Pause label.
	/// </summary>
	protected bool isGameRunning;
	protected IEventBus solitaireBoardBus;
	protected IEventBus endGameBus;
	protected BaseTournamentManager tournamentManager;
	protected TournamentTracking tournamentTracking;
	protected QuestEventsTrackingManager questEventTracking;
	/// <summary>
	/// Set by TournamentOriginChanged before a tournament starts and used for its start action. It
	/// is reset to UNKNOWN at tournament end, so one tournament's origin is not logged for the
	/// next.
	/// </summary>
	protected StartOrigin tournamentStartOrigin = StartOrigin.UNKNOWN;
	protected IFtueStorage ftueManager;
	/// <summary>
	/// -1 means no slide has been tracked yet, so slide 0 still logs on first show.
	/// </summary>
	protected int ftueLastSlideTracked = -1;

	/// <summary>
	/// Type name of the last top modal, used as the label for Pause and for a shop opened from it.
	/// It stays empty until a modal with a node is reported.
	/// </summary>
	protected string lastTopModal = string.Empty;
	/// <summary>
	/// Counted per tournament from round-start events. It is the last fallback for the round label
	/// when neither the event nor the tournament model gives a round above 0.
	/// </summary>
	protected int roundNumber;

	public TrackingManager()
	{
		// Each arrival of the user or magic manager rebuilds quest tracking with both current
		// managers. Whichever arrives second therefore leaves an instance that has both.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => {
			userManager = e.instance;
			CreateQuestEventTracking();
		});
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this, e => {
			magicManager = e.instance;
			CreateQuestEventTracking();
		});
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => tournamentManager = e.instance);
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, e => ftueManager = e.instance);

		// If a provider handler above has already built quest tracking, it is kept. Otherwise it
		// is built now with whichever managers are set, which may be null.
		if (questEventTracking == null)
		{
			questEventTracking = new QuestEventsTrackingManager(userManager, magicManager);
		}

		// This is a virtual call from a constructor: a subclass override runs before the
		// subclass's own constructor body. The override can't rely on fields that body assigns.
		AttachListeners();

		// Announces this manager only after all its listeners are registered.
		EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<TrackingManager>(this));
	}

	protected void CreateQuestEventTracking()
	{
		// Carries the running tournament over, so quest tracking rebuilt mid-tournament still sees
		// its rounds.
		questEventTracking = new QuestEventsTrackingManager(userManager, magicManager);
		if (tournamentTracking != null)
		{
			questEventTracking.SetTournamentTracking(tournamentTracking);
		}
	}

	protected virtual void AttachListeners()
	{
		EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
		EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, AtTournamentStarted);
		EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);
		EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, AtTournamentOriginChanged);
		EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
		EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
		EventBus.Instance.AddListener<NavigationChannelTournament.FirstAppOpenTracking>(this, AtFirstAppOpened);
		EventBus.Instance.AddListener<NavigationChannelTournament.RateUsTracking>(this, AtRateUsTrackingEvent);
		EventBus.Instance.AddListener<NavigationChannelTournament.FTUETracking>(this, AtFTUETrackingEvent);
		EventBus.Instance.AddListener<FacebookChannel.SessionStart>(this, AtSessionStart);
		EventBus.Instance.AddListener<FacebookChannel.FacebookButtonPressed>(this, AtFacebookButton);
		EventBus.Instance.AddListener<XPromoChannel.LogEvent>(this, AtXpromoLogEvent);
		EventBus.Instance.AddListener<XPromoChannel.XpromoInstallFromOtherSource>(this, AtXpromoInstallFromDifferentSource);
		EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonOpened>(this, AtSoundButtonOpened);
		EventBus.Instance.AddListener<VolumeEventChannel.SoundButtonPressed>(this, AtSoundButtonPressed);
		EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, AtSplashScreenFinished);
		EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
		EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, AtTopModalChanged);
		EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtAutoOpenNode);
		EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtAutoCloseNode);
		EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);
		EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
		EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
		EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);
		EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuOpened>(this, AtQuitMenuOpened);
		EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, AtQuitMenuClosed);
		EventBus.Instance.AddListener<UserProfileSettingsChannel.AutoWin>(this, AtProfileAutoWinToggle);
	}

	#region Game

	protected void AtStartGame(GameChannel.StartGame e)
	{
		// Errors are written to the log and do not propagate out of the handler.
		try
		{
			isGameRunning = true;
			solitaireBoardBus = e.boardBus;
			endGameBus = e.endGameBus;
			if (tournamentTracking != null)
			{
				tournamentTracking.RoundStarted();
			}
			LogEvent("Game", "Play", GetTournamentTrackingLabel());
			// Runs after the buses are stored, because AddBoardListeners reads those fields and
			// skips a null bus.
			AddBoardListeners();
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	protected void AtStopGame(GameChannel.StopGame e)
	{
		try
		{
			// Unsubscribes before the fields are cleared, because RemoveBoardListeners needs the
			// buses.
			RemoveBoardListeners();
			solitaireBoardBus = null;
			endGameBus = null;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	protected virtual void AddBoardListeners()
	{
		if (solitaireBoardBus != null)
		{
			solitaireBoardBus.AddListener<BoardChannel.HintActionEventValid>(this, AtHintActionEventValid);
			solitaireBoardBus.AddListener<BoardChannel.AutoHintActionEvent>(this, AtAutoHintActionEventValid);
			solitaireBoardBus.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndoActionEventValid);
		}
		if (endGameBus != null)
		{
			endGameBus.AddListener<BoardChannel.UserGotStuck>(this, AtUserGotStuck);
		}
	}

	protected virtual void RemoveBoardListeners()
	{
		if (solitaireBoardBus != null)
		{
			// Removes every listener this manager holds on that bus, including any a subclass
			// added in its override.
			solitaireBoardBus.RemoveAllListeners(this);
		}
		if (endGameBus != null)
		{
			endGameBus.RemoveAllListeners(this);
		}
	}

	protected void AtUserGotStuck(BoardChannel.UserGotStuck e)
	{
		// Only the local player getting stuck is logged. Events about another user, or with no
		// user, are ignored.
		if (e.user != null && e.user.isLocalPlayer)
		{
			LogEvent("Game", "Stuck", GetTournamentTrackingLabel());
		}
	}

	protected void AtHintActionEventValid(BoardChannel.HintActionEventValid e)
	{
		LogEvent("Game", "Hint", GetTournamentTrackingLabel());
	}

	protected void AtAutoHintActionEventValid(BoardChannel.AutoHintActionEvent e)
	{
		LogEvent("Game", "Auto hint", GetTournamentTrackingLabel());
	}

	protected virtual void AtUndoActionEventValid(BoardChannel.UndoActionEventValid e)
	{
		LogEvent("Game", "Undo", GetTournamentTrackingLabel());
		if (questEventTracking != null)
		{
			questEventTracking.AtUserUsedUndo(e);
		}
	}

	protected virtual void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
	{
		// The sign of the change picks the event. +5 logs "Magic in" / "5 magic". -1 logs a magic
		// use with the round label and marks the last tracked round as having used magic. 0 logs
		// nothing.
		int difference = e.GetDifference();
		if (difference > 0)
		{
			LogEvent("Magic", "Magic in", string.Format("{0} magic", difference));
		}
		else if (difference < 0)
		{
			LogEvent("Magic", "Magic", GetTournamentTrackingLabel());
			if (tournamentTracking != null && tournamentTracking.GetLastRound() != null)
			{
				tournamentTracking.GetLastRound().usedMagic = true;
			}
		}
	}

	#endregion

	#region Tournament

	protected virtual void AtTournamentStarted(TournamentChannel.TournamentStarted e)
	{
		// A fresh tracking object per tournament, shared with quest tracking so both record the
		// same rounds. The round count restarts at 0.
		tournamentTracking = new TournamentTracking();
		if (questEventTracking != null)
		{
			questEventTracking.SetTournamentTracking(tournamentTracking);
		}
		roundNumber = 0;
		// The action comes from the origin announced before this event ("Unknown" if none), and
		// the label from the current connection, e.g. "Main menu" / "Wifi".
		LogEvent("Tournament start", GetTournamentOriginAction(tournamentStartOrigin), GetNetworkConnectionTypeLabel(DeviceUtils.GetNetworkConnectionType()));
	}

	protected void AtTournamentEnded(TournamentChannel.TournamentEnded e)
	{
		LogEvent("Tournament end", e.userWon ? "Win" : "Lose", GetTournamentTrackingLabel());
		// Cleared so the next tournament logs "Unknown" unless a new origin is announced.
		tournamentStartOrigin = StartOrigin.UNKNOWN;
	}

	protected void AtTournamentOriginChanged(TournamentChannel.TournamentOriginChanged e)
	{
		// Maps each navigation origin one-to-one to the tracking enum; any other value becomes
		// UNKNOWN.
		switch (e.origin)
		{
			case TournamentStartOrigin.MainMenu:
				tournamentStartOrigin = StartOrigin.MAIN_MENU;
				break;
			case TournamentStartOrigin.TournamentCooldown:
				tournamentStartOrigin = StartOrigin.COOLDOWN;
				break;
			case TournamentStartOrigin.TournamentCooldownAfterLoss:
				tournamentStartOrigin = StartOrigin.COOLDOWN_AFTER_LOSS;
				break;
			case TournamentStartOrigin.TournamentWithoutCooldown:
				tournamentStartOrigin = StartOrigin.WITHOUT_COOLDOWN;
				break;
			case TournamentStartOrigin.TournamentWin:
				tournamentStartOrigin = StartOrigin.TOURNAMENT_WIN;
				break;
			case TournamentStartOrigin.AfterPractice:
				tournamentStartOrigin = StartOrigin.AFTER_PRACTICE;
				break;
			default:
				tournamentStartOrigin = StartOrigin.UNKNOWN;
				break;
		}
	}

	protected virtual void AtTournamentRoundStart(NavigationChannelTournament.TournamentRoundStart e)
	{
		roundNumber++;
	}

	protected virtual void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
	{
		try
		{
			// The flag limits logging to one result per started game, and skips round ends that
			// come without a running game or without a result.
			if (isGameRunning && e.gameResult != null)
			{
				// Labels with the event's round, e.g. lastPlayedRoundNumber 3 gives "Round 3". A
				// value of 0 or less falls back as GetTournamentTrackingLabel does.
				LogEvent("Game", GetGameResultAction(e.gameResult.GetResult()), GetTournamentTrackingLabel(e.lastPlayedRoundNumber));
				isGameRunning = false;
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		// Quest tracking hears every round end, also when no result was logged or logging threw.
		if (questEventTracking != null)
		{
			questEventTracking.AtTournamentRoundEnd(e);
		}
	}

	/// <summary>
	/// "Round N" of the running tournament (or of the given round).
	/// </summary>
	protected virtual string GetTournamentTrackingLabel(int customRoundNumber = 0)
	{
		// Takes the first positive round: the given one, then the tournament model's, then the
		// local count, with a floor of 1. For example, no argument, no model and roundNumber 0
		// give "Round 1".
		int round = customRoundNumber;
		if (round <= 0 && tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null)
		{
			round = tournamentManager.GetCurrentTournamentModel().GetRoundNumber();
		}
		if (round <= 0)
		{
			round = Math.Max(1, roundNumber);
		}
		return "Round " + round;
	}

	#endregion

	#region Session and navigation

	protected void AtSessionStart(FacebookChannel.SessionStart e)
	{
		LogEvent("Session", "Start", e.connected ? "Facebook" : "Guest");
	}

	protected void AtFirstAppOpened(NavigationChannelTournament.FirstAppOpenTracking e)
	{
		LogEvent("Session", "First app open", string.Format("Screen {0}", e.screenShown));
	}

	protected void AtSplashScreenFinished(SplashScreenLoaderChannel.SplashScreenLoaderFinished e)
	{
		// The value is the load time in milliseconds: 2.3456 seconds becomes 2346.
		LogEvent("Session", "Loading", GetNetworkConnectionTypeLabel(DeviceUtils.GetNetworkConnectionType()), (long)Mathf.Round(e.loadingTime * 1000f));
	}

	protected void AtApplicationPaused(ApplicationChannel.ApplicationPaused e)
	{
		// Inside a game the label is "In game"; otherwise it is the last top modal's type name,
		// empty if none was seen.
		LogEvent("Session", "Pause", isGameRunning ? "In game" : lastTopModal);
	}

	protected void AtTopModalChanged(SlotChannel.CurrentModalChanged e)
	{
		// A modal change without a node keeps the previous name.
		if (e.modalVM != null && e.modalVM.node != null)
		{
			lastTopModal = e.modalVM.node.GetType().Name;
		}
	}

	protected void AtBreadcrumbsEvent(BreadcrumbsChannel.LogEvent e)
	{
		LogEvent("Breadcrumbs", e.action, e.label, e.value);
	}

	protected virtual void AtAutoOpenNode(NavigationChannel.AutoOpen ev)
	{
		// Matches by type name alone. The label is the modal that was on top before the shop
		// opened.
		if (ev.screen != null && ev.screen.GetType().Name == typeof(MHNavigationChannel.MagicShopScreen).Name)
		{
			LogEvent("Shop", "Open from", lastTopModal);
		}
	}

	protected virtual void AtAutoCloseNode(NavigationChannel.AutoClose ev)
	{
	}

	protected void AtRateUsTrackingEvent(NavigationChannelTournament.RateUsTracking e)
	{
		LogEvent("Rate us", e.modalType.ToString(), e.pressedYes ? "Yes" : "No");
	}

	protected virtual void AtFTUETrackingEvent(NavigationChannelTournament.FTUETracking ev)
	{
		// Slides are numbered from 0, so screenShown 0 logs "Slide 1".
		if (ftueLastSlideTracked == ev.screenShown)
		{
			return;
		}
		ftueLastSlideTracked = ev.screenShown;
		// Events with fromGame set are filed under Settings, the rest under Ftue.
		LogEvent(ev.fromGame ? "Settings" : "Ftue", string.Format("Slide {0}", ev.screenShown + 1), GetFTUEGameNumberLabel());
	}

	protected void AtProfileAutoWinToggle(UserProfileSettingsChannel.AutoWin e)
	{
		LogEvent("Settings", "Auto-win", e.value ? "On" : "Off");
	}

	protected void AtFacebookButton(FacebookChannel.FacebookButtonPressed e)
	{
		LogEvent("Facebook", e.isLogout ? "Logout" : "Login", GetUserPayingStatus());
	}

	protected void AtSoundButtonOpened(VolumeEventChannel.SoundButtonOpened e)
	{
		LogEvent("Settings", "Sound", "Open");
	}

	protected void AtSoundButtonPressed(VolumeEventChannel.SoundButtonPressed e)
	{
		LogEvent("Settings", "Sound", e.soundActionType.ToString());
	}

	protected void AtCilRegister(Jalbelio.CIL.CilEventChannel.Register e)
	{
		LogEvent("Session", "Register", e.isFirstProject ? "First project" : "Other project");
	}

	protected void AtQuitMenuOpened(QuitScreenChannel.QuitAppMenuOpened e)
	{
		LogEvent("Settings", "Quit menu", "Open");
	}

	protected void AtQuitMenuClosed(QuitScreenChannel.QuitAppMenuClosed e)
	{
		LogEvent("Settings", "Quit menu", "Close");
	}

	#endregion

	#region Cross-promo

	protected void AtXpromoLogEvent(XPromoChannel.LogEvent e)
	{
		// Each extra passes through FormatString. The label is the placement zone's name, or empty
		// when there is no zone.
		var extras = new Dictionary<Extras, string>();
		extras[Extras.SOURCE_APP] = XPromoChannel.LogEvent.FormatString(e.source);
		extras[Extras.TARGET_APP] = XPromoChannel.LogEvent.FormatString(e.target);
		extras[Extras.BANNER] = XPromoChannel.LogEvent.FormatString(e.banner);
		extras[Extras.BANNER_VERSION] = XPromoChannel.LogEvent.FormatString(e.version);
		extras[Extras.ZONE] = XPromoChannel.LogEvent.FormatString(e.zone);
		LogEvent("Xpromo", e.eventType.ToString(), e.placementZone != null ? e.placementZone.Name : string.Empty, extras);
	}

	protected void AtXpromoInstallFromDifferentSource(XPromoChannel.XpromoInstallFromOtherSource e)
	{
		var extras = new Dictionary<Extras, string>();
		// The same extras as a cross-promo event, but with the referrer where the source app goes.
		// The tracker becomes the label.
		extras[Extras.REF] = XPromoChannel.LogEvent.FormatString(e.utm_source);
		extras[Extras.TARGET_APP] = XPromoChannel.LogEvent.FormatString(e.target);
		extras[Extras.BANNER] = XPromoChannel.LogEvent.FormatString(e.banner);
		extras[Extras.BANNER_VERSION] = XPromoChannel.LogEvent.FormatString(e.version);
		extras[Extras.ZONE] = XPromoChannel.LogEvent.FormatString(e.zone);
		LogEvent("Install", "Other source", XPromoChannel.LogEvent.FormatString(e.tracker), extras);
	}

	#endregion

	#region Shop

	protected void AtShopOpened(ShopChannel.ShopModalOpened e)
	{
		// A shop opened or closed without a model is not logged.
		if (e.shopModel == null)
		{
			return;
		}
		LogEvent("Shop", "Open", GetShopCategory(e.shopModel));
	}

	protected void AtShopClosed(ShopChannel.ShopModalFinished e)
	{
		if (e.shopModel == null)
		{
			return;
		}
		LogEvent("Shop", e.userPurchased ? "Close purchased" : "Close", GetShopCategory(e.shopModel));
	}

	protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
	{
		if (e.package == null)
		{
			return;
		}
		LogEvent("Purchase", "Start", e.package.GetSku());
	}

	protected void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
	{
		if (e.package == null)
		{
			return;
		}
		// The value is the price in cents, and only on success: a price of 4.99 gives 499, any
		// other result gives 0.
		long value = e.result == PurchaseResult.success ? (long)Mathf.Round(e.package.price * 100f) : 0;
		LogEvent("Purchase", e.result.ToString(), e.package.GetSku(), value);
	}

	protected void AtDailyFreeMagicClaim(CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeMagicCooldown> e)
	{
		LogEvent("Daily reward", "Claim", "Magic");
	}

	protected void AtDailyFreeCoinsClaim(CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeCoinsCooldown> e)
	{
		LogEvent("Daily reward", "Claim", "Coins");
	}

	/// <summary>
	/// The tracking name of a shop (per project, see TrackingManagerMHModule.GetShopTrackingData).
	/// </summary>
	protected virtual string GetShopCategory(ShopModel shop, bool isMissOut = false)
	{
		// A project module may supply the shop's tracking name. Without a module, or when it
		// throws, the shop type's enum name is used.
		var module = GetMHModule<TrackingManagerMHModule>();
		if (module != null)
		{
			try
			{
				return module.GetShopTrackingData(shop.GetShopType(), isMissOut);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		return shop.GetShopType().ToString();
	}

	#endregion

	#region Helpers

	public static string GetGameResultAction(ResultType result)
	{
		switch (result)
		{
			case ResultType.Won:
			// Won and Won1K share the "Win" action; results not listed log their enum name.
			case ResultType.Won1K:
				return "Win";
			case ResultType.Won4K:
				return "Win 4k";
			case ResultType.Draw:
				return "Draw";
			case ResultType.Lost:
				return "Lose";
			case ResultType.Lost4K:
				return "Lose 4k";
			case ResultType.Abandon:
				return "Abandon";
			case ResultType.Forfeit:
				return "Forfeit";
			case ResultType.DisconectedLose:
				return "Disconnected";
			default:
				return result.ToString();
		}
	}

	public static string GetTournamentOriginAction(StartOrigin origin)
	{
		switch (origin)
		{
			case StartOrigin.MAIN_MENU:
				return "Main menu";
			case StartOrigin.COOLDOWN:
				return "Cooldown";
			case StartOrigin.COOLDOWN_AFTER_LOSS:
				return "Cooldown after loss";
			case StartOrigin.WITHOUT_COOLDOWN:
				return "Skip cooldown";
			case StartOrigin.TOURNAMENT_WIN:
				return "Tournament win";
			case StartOrigin.AFTER_PRACTICE:
				return "After practice";
			default:
				return "Unknown";
		}
	}

	public static string GetNetworkConnectionTypeLabel(DeviceUtils.NetworkConnectionType type)
	{
		switch (type)
		{
			case DeviceUtils.NetworkConnectionType.WIFI:
				return "Wifi";
			case DeviceUtils.NetworkConnectionType.CARRIER:
				return "Carrier";
			default:
				return "Offline";
		}
	}

	protected string GetUserPayingStatus()
	{
		// "Unknown" until a user manager has arrived, and for any status not listed.
		if (userManager == null)
		{
			return "Unknown";
		}
		switch (userManager.UserPayingStatus)
		{
			case PayingStatus.nonPayer:
				return "Non payer";
			case PayingStatus.regular:
				return "Payer";
			case PayingStatus.dolphin:
				return "Dolphin";
			default:
				return "Unknown";
		}
	}

	protected string GetFTUEGameNumberLabel()
	{
		// GetStepFor counts from 0, so step 0 gives "Game 1", as does a missing FTUE manager.
		if (ftueManager == null)
		{
			return "Game 1";
		}
		return string.Format("Game {0}", ftueManager.GetStepFor() + 1);
	}

	#endregion
}
