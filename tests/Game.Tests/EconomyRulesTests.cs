/*
 * Drives the wallets, the tournament cooldown and its skips, the piggy bank, rewarded ads and the
 * daily free rewards through the main event bus, after ModulesTests.StartModules has started a
 * flavour's modules. Balances are read and changed only by publishing CurrenciesChannel requests
 * whose callbacks fill a local, which is the same path the game uses. Expected amounts come from
 * the module settings rather than fixed numbers, so the checks hold whatever values a flavour
 * sets. Close followed by another StartModules acts as a restart, so what is still there
 * afterwards shows what the player prefs keep.
 */
using System.Collections.Generic;
using AlraVex;
using DRADAFEN;
using Jalbelio.Coins;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Diamonds;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The wallets, the tournament cooldown and its skips, and the daily free rewards, as the flavours' module bundles
	/// start them.
	/// </summary>
	public class EconomyRulesTests : World
	{
		/// <summary>
		/// Starts at -1, so a request nobody answers reads as -1. The callback has to run inside
		/// Publish for the value to be set before the return.
		/// </summary>
		static int Balance<T>() where T : Currency
		{
			int balance = -1;
			EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<T>(q => balance = q));
			return balance;
		}

		/// <summary>
		/// The quantity may be negative. The result is the balance the wallet reports back after
		/// the change, or -1 if nobody answers.
		/// </summary>
		static int Add<T>(int quantity, CurrencyUpdateSource source = CurrencyUpdateSource.InGame) where T : Currency
		{
			int balance = -1;
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<T>(quantity, source, q => balance = q));
			return balance;
		}

		/// <summary>
		/// Asks whether at least the given amount is available. It stays false if no wallet
		/// answers.
		/// </summary>
		static bool Has<T>(int amount = 1) where T : Currency
		{
			bool has = false;
			EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<T>(amount, ok => has = ok));
			return has;
		}

		[Fact]
		public void TheMagicWalletStartsAtItsInstallAmountStopsAtZeroAndIsKeptAcrossARestart()
		{
			var announced = new List<string>();
			var shops = new List<MHScreen>();
			var packs = new List<Vector3>();
			// Added before the modules start, so the starting grant is caught. The shop and pack
			// listeners come after the start, so start-up events are not counted there.
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, e => announced.Add(e.oldValue + ">" + e.newValue + " " + e.source));
			ModulesTests.StartModules("tournament");
			EventBus.Instance.AddListener<NavigationChannel.Open>(this, e => shops.Add(e.screen));
			EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.Magic>>(this, e => packs.Add(e.packPosition));

			int install = ModulesTests.Module<MagicMHModule>().install_quantity.AsInt;

			Assert.Equal(install, Balance<Currency.Magic>());
			// The install grant is announced exactly once, from 0, with source StartingAmount.
			Assert.Equal(new[] { "0>" + install + " StartingAmount" }, announced);

			Assert.Equal(install - 2, Add<Currency.Magic>(-2));
			// A spend is written to the player prefs at once under magicQuantityKey.
			Assert.Equal(install - 2, (int)MHPlayerPrefs.GetPref(PrefType.INT, MagicManager.magicQuantityKey, -1));
			Assert.True(Has<Currency.Magic>());
			// No shop opens while the balance stays positive.
			Assert.Empty(shops);

			// Taking the whole install amount from install - 2 would go below zero. The wallet
			// stops at 0 instead (install 5: 3 - 5 gives 0), and that first empty balance opens
			// the magic shop once.
			Assert.Equal(0, Add<Currency.Magic>(-install));
			Assert.False(Has<Currency.Magic>());
			Assert.IsType<MHNavigationChannel.MagicShopMetaScreen>(Assert.Single(shops));

			// Granting by name with a position raises CurrencyPackReceived with that position, and
			// the balance goes from 0 to 4.
			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(CurrencyName.Magic, 4, CurrencyUpdateSource.Reward, new Vector3(1, 2, 0), true));
			Assert.Equal(new[] { new Vector3(1, 2, 0) }, packs);
			Assert.Equal(4, Balance<Currency.Magic>());

			Close();
			announced.Clear();
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, e => announced.Add(e.oldValue + ">" + e.newValue + " " + e.source));
			ModulesTests.StartModules("tournament");

			Assert.Equal(4, Balance<Currency.Magic>());
			// After the restart the saved 4 is read back and no starting grant is announced again.
			Assert.Empty(announced);
		}

		[Fact]
		public void ALostTournamentStartsTheCooldownWhichATokenMagicOrDiamondsSkipButNeverOnCredit()
		{
			int finished = 0;
			var origins = new List<TournamentStartOrigin>();
			var shops = new List<MHScreen>();
			GameObject magicButton = null, diamondsButton = null;
			// Listeners are added again inside start because start also runs after Close. It adds
			// the no-cooldown manager and both start buttons, each with its own Text for the cost,
			// steps once so they start, and returns the provided manager.
			System.Func<TournamentManager> start = () =>
			{
				EventBus.Instance.AddListener<TournamentChannel.CooldownFinished>(this, e => finished++);
				EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, e => origins.Add(e.origin));
				EventBus.Instance.AddListener<NavigationChannel.Open>(this, e => shops.Add(e.screen));
				ModulesTests.StartModules("tournament");
				new GameObject("TournamentWithoutCooldownManager").AddComponent<TournamentWithoutCooldownManager>();
				magicButton = new GameObject("StartWithMagic");
				magicButton.AddComponent<TournamentCooldownStartButton>().costText = magicButton.AddComponent<Text>();
				diamondsButton = new GameObject("StartWithDiamonds");
				diamondsButton.AddComponent<TournamentCooldownStartButtonDiamonds>().costText = diamondsButton.AddComponent<Text>();
				Engine.Step();
				return (TournamentManager)ModulesTests.Provided<BaseTournamentManager>();
			};
			// Half a second passes before each tap.
			System.Action<GameObject> tap = go => { Engine.Run(0.5f); UnityEngine.EventSystems.Tap.Send(go); };
			var tm = start();
			int cooldown = ModulesTests.Module<TournamentManagerMHModule>().cooldown_time_seconds_to_wait.AsInt;
			int price = ModulesTests.Module<DiamondsMHModule>().cooldownQuantity.AsInt;
			int magic = Balance<Currency.Magic>();

			// No cooldown yet: the button starts at once and takes nothing.
			tap(magicButton);
			// With no cooldown running, the tap finishes it at once (finished 1) and spends no
			// magic.
			Assert.Equal(1, finished);
			Assert.Equal(magic, Balance<Currency.Magic>());

			// A lost tournament starts the cooldown (15 minutes), kept across a restart.
			tm.EndTournament(false);
			// The lower bound allows for one second ticking away before the read.
			Assert.InRange(tm.GetCooldownSecondsRemained(), cooldown - 1, cooldown);
			Close();
			tm = start();
			// Wider margin: the restart takes more time.
			Assert.InRange(tm.GetCooldownSecondsRemained(), cooldown - 5, cooldown);

			// A free-tournament token goes first, before magic.
			Add<Currency.TournamentWithoutCooldown>(1, CurrencyUpdateSource.Reward);
			// A free-tournament token is spent before magic: the token goes back to 0, magic is
			// untouched, and the start origin is TournamentWithoutCooldown.
			tap(magicButton);
			Assert.Equal(0, tm.GetCooldownSecondsRemained());
			Assert.Equal(0, Balance<Currency.TournamentWithoutCooldown>());
			Assert.Equal(magic, Balance<Currency.Magic>());
			Assert.Equal(2, finished);
			Assert.Equal(TournamentStartOrigin.TournamentWithoutCooldown, origins[origins.Count - 1]);

			// Then one magic.
			tm.StartCooldown();
			tap(magicButton);
			Assert.Equal(0, tm.GetCooldownSecondsRemained());
			Assert.Equal(magic - 1, Balance<Currency.Magic>());
			Assert.Equal(3, finished);

			// With no magic left the cooldown stays and the shop opens.
			Add<Currency.Magic>(-(magic - 1));
			tm.StartCooldown();
			tap(magicButton);
			// Without magic the countdown runs on, finished stays 3, and a single shop screen
			// opens.
			Assert.InRange(tm.GetCooldownSecondsRemained(), cooldown - 1, cooldown);
			Assert.Equal(3, finished);
			Assert.IsType<MHNavigationChannel.MagicShopMetaScreen>(Assert.Single(shops));

			// Diamonds: the module's price, refused below it.
			Add<Currency.Diamonds>(price - 1 - Balance<Currency.Diamonds>(), CurrencyUpdateSource.Reward);
			tap(diamondsButton);
			Assert.Equal(price - 1, Balance<Currency.Diamonds>());
			Assert.InRange(tm.GetCooldownSecondsRemained(), cooldown - 1, cooldown);
			// The refused diamond start opens a second shop.
			Assert.Equal(2, shops.Count);
			Add<Currency.Diamonds>(1, CurrencyUpdateSource.Reward);
			tap(diamondsButton);
			// Paying exactly the price empties the wallet and ends the cooldown.
			Assert.Equal(0, Balance<Currency.Diamonds>());
			Assert.Equal(0, tm.GetCooldownSecondsRemained());
			Assert.Equal(4, finished);
		}

		[Fact]
		public void WonRoundsFillThePiggyBankByTheirRoundAndBreakingItTurnsItIntoDiamondsOncePerPurchase()
		{
			ModulesTests.StartModules("tournament");
			var tm = (TournamentManager)ModulesTests.Provided<BaseTournamentManager>();
			var piggy = ModulesTests.Module<PiggyBankMHModule>();
			int r1 = piggy.round1VictoryReward.AsInt, r2 = piggy.round2VictoryReward.AsInt, r3 = piggy.round3VictoryReward.AsInt;
			// full is the install amount plus one victory reward for each of the three rounds.
			int full = piggy.install_quantity.AsInt + r1 + r2 + r3;
			Assert.Equal(piggy.install_quantity.AsInt, Balance<Currency.PiggyBank>());

			tm.StartNewTournament();
			TournamentRulesTests.PlayRound(tm, 120, 80);
			// A first-round win pays r1, giving install + r1, that is full - r2 - r3.
			Assert.Equal(full - r2 - r3, Balance<Currency.PiggyBank>());
			TournamentRulesTests.PlayRound(tm, 90, 90);            // a draw pays nothing
			// The draw pays nothing, and the next win still pays r2, so a draw does not move on to
			// the next round's reward.
			Assert.Equal(full - r2 - r3, Balance<Currency.PiggyBank>());
			TournamentRulesTests.PlayRound(tm, 110, 70);
			Assert.Equal(full - r3, Balance<Currency.PiggyBank>());
			TournamentRulesTests.PlayRound(tm, 140, 10);           // the final
			Assert.Equal(full, Balance<Currency.PiggyBank>());
			tm.StartNewTournament();
			TournamentRulesTests.PlayRound(tm, 10, 140);
			// A loss in a new tournament pays nothing.
			Assert.Equal(full, Balance<Currency.PiggyBank>());
			// The piggy balance is saved in player prefs under piggyBankQuantityKey.
			Assert.Equal(full, (int)MHPlayerPrefs.GetPref(PrefType.INT, PiggyBankPlayerPrefs.piggyBankQuantityKey, -1));

			var first = DefaultMagicPackages.Instance.GetPackage("1_piggybank_2.99");
			var second = DefaultMagicPackages.Instance.GetPackage("2_piggybank_4.99");
			Assert.True(first.IsValid());
			// The piggy packages are offered in order: only the first is valid before any
			// purchase.
			Assert.False(second.IsValid());
			int diamonds = Balance<Currency.Diamonds>();

			first.Consume(PurchaseResult.success);                 // what the store's successful purchase runs

			Assert.Equal(0, Balance<Currency.PiggyBank>());
			// Breaking the piggy turns each of its coins into one diamond and empties it.
			Assert.Equal(diamonds + full, Balance<Currency.Diamonds>());   // one diamond per coin in the piggy
			Assert.False(first.IsValid());
			// After one purchase the first package is spent and the second one opens.
			Assert.True(second.IsValid());
		}

		[Fact]
		public void RewardedAdsPayDiamondsUntilTheSessionLimitThenTheDailyLimitWhichANewDayLifts()
		{
			var limits = new List<string>();
			// Each start adds the limit listener again, starts the modules, checks that the
			// rewarded-ad SKU maps to a RewardedAdDiamondPackage, and returns the ad module.
			System.Func<RewardedAdMHModule> start = () =>
			{
				EventBus.Instance.AddListener<Jalbelio.AdsFree.RewardedAdChannel.RewardedAdLimitReached>(this, e => limits.Add(e.limitType + " " + e.currency));
				ModulesTests.StartModules("tournament");
				Assert.IsType<RewardedAdDiamondPackage>(DefaultMagicPackages.Instance.GetPackage(IAPMHModule.REWARDED_AD_DIAMONDS_SKU));
				return ModulesTests.Module<RewardedAdMHModule>();
			};
			// A watched ad that played, paying 3 diamonds.
			System.Action watched = () => EventBus.Instance.Publish(new Jalbelio.AdsFree.RewardedAdChannel.WatchEnd(true, 3));
			var ads = start();
			int perSession = ads.session_limit_max_count.AsInt, perDay = ads.daily_limit_max_count.AsInt;
			// Needed for the second session to reach the daily limit. For example, 3 per session
			// and 5 per day.
			Assert.True(perSession < perDay && perDay <= 2 * perSession);
			int diamonds = Balance<Currency.Diamonds>();

			Assert.True(ads.cooldown.CanBeClaimed());
			EventBus.Instance.Publish(new Jalbelio.AdsFree.RewardedAdChannel.WatchEnd(false, 0));   // an ad that did not play pays nothing
			Assert.Equal(diamonds, Balance<Currency.Diamonds>());
			// Starts at 1 because the ad that did not play still counts toward the limits. With 3
			// per session, the loop then pays two ads, +6 diamonds, which is 3 * (perSession - 1).
			int watchedToday = 1;
			while (ads.cooldown.CanBeClaimed())
			{
				watched();
				watchedToday++;
				Assert.True(watchedToday <= perSession);
			}
			Assert.Equal(perSession, watchedToday);
			Assert.Equal(diamonds + 3 * (perSession - 1), Balance<Currency.Diamonds>());
			Assert.Equal(new[] { "Session Diamonds" }, limits);

			// The next session may watch again, up to the daily limit.
			Close();
			// The count continues toward the daily limit in the new session.
			ads = start();
			Assert.True(ads.cooldown.CanBeClaimed());
			while (ads.cooldown.CanBeClaimed())
			{
				watched();
				watchedToday++;
				Assert.True(watchedToday <= perDay);
			}
			Assert.Equal(perDay, watchedToday);
			// When the daily limit is exactly two sessions (3 and 6), the second session also
			// reaches its session limit before the daily one. With 3 and 5, only the daily limit
			// is reported.
			Assert.Equal(perDay == 2 * perSession
				? new[] { "Session Diamonds", "Session Diamonds", "Daily Diamonds" }
				: new[] { "Session Diamonds", "Daily Diamonds" }, limits);
			Close();
			ads = start();
			// The daily count survives a restart, so a third session still cannot claim.
			Assert.False(ads.cooldown.CanBeClaimed());

			// A new day lifts the daily limit.
			MHPlayerPrefs.SetPref(PrefType.INT, "ads_free_unix", DateTimeUtil.GetUnixTimestampDate() - 86400);
			Assert.True(ads.cooldown.CanBeClaimed());
		}

		[Fact]
		public void FreeCoinsGatherPerIntervalUpToTheMaximumAndFreeMagicWaitsItsDailyCooldown()
		{
			// Coins are checked in the versus flavour and free magic in the tournament flavour.
			ModulesTests.StartModules("versus");
			var coinsDaily = ModulesTests.Provided<CoinManager>().GetDailyCooldown();
			var freeCoins = DefaultMagicPackages.Instance.GetPackage(IAPMHModule.DAILY_FREE_COINS_SKU);
			var coinsModule = ModulesTests.Module<CoinsMHModule>();
			// interval is converted from minutes to seconds. most caps how many intervals can
			// build up.
			int interval = coinsModule.freeIntervalMinutes.AsInt * 60, perInterval = coinsModule.freeIntervalQuantity.AsInt, most = coinsModule.freeIntervalMaxIntervals.AsInt;
			int coins = Balance<Currency.Coins>();
			Assert.Equal(coinsModule.install_quantity.AsInt, coins);
			Assert.True(most >= 3);

			// A fresh install has one interval (4 hours) waiting; claiming restarts the interval.
			Assert.True(coinsDaily.CanBeClaimed());
			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(freeCoins));
			Engine.Run(0.1f);
			Assert.Equal(coins += perInterval, Balance<Currency.Coins>());
			Assert.False(coinsDaily.CanBeClaimed());
			// Claiming restarts the interval, allowing up to 3 seconds of clock drift.
			Assert.InRange(coinsDaily.GetRemainingSeconds(), interval - 3, interval);

			// Many intervals away only the maximum is paid.
			coinsDaily.SetLastClaim((most + 7) * interval);
			Assert.True(coinsDaily.IsAtMaxIntervals());
			Assert.Equal(0, coinsDaily.GetRemainingSeconds());
			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(freeCoins));
			Engine.Run(0.1f);
			Assert.Equal(coins += most * perInterval, Balance<Currency.Coins>());
			// Two and a half intervals away: two are paid and the half already waited counts toward the next.
			coinsDaily.SetLastClaim(5 * interval / 2);
			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(freeCoins));
			Engine.Run(0.1f);
			Assert.Equal(coins += 2 * perInterval, Balance<Currency.Coins>());
			Assert.InRange(coinsDaily.GetRemainingSeconds(), interval / 2 - 3, interval / 2);

			// Free magic (tournament): one a day, then nothing until the day has passed.
			Close();
			ModulesTests.StartModules("tournament");
			var magicDaily = ModulesTests.Provided<MagicManager>().GetDailyCooldown();
			var freeMagic = DefaultMagicPackages.Instance.GetPackage(IAPMHModule.DAILY_FREE_MAGIC_SKU);
			int magic = Balance<Currency.Magic>();
			var magicModule = ModulesTests.Module<MagicMHModule>();
			int day = magicModule.dailySecondsCD.AsInt;
			Assert.True(freeMagic.IsValid());
			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(freeMagic));
			Engine.Run(0.1f);
			Assert.Equal(magic + magicModule.dailyQuantity.AsInt, Balance<Currency.Magic>());
			Assert.False(freeMagic.IsValid());
			Assert.InRange(magicDaily.GetRemainingSeconds(), day - 3, day);
			// A claim day - 60 seconds ago leaves 60 s, within 3 s of drift.
			magicDaily.SetLastClaim(day - 60);
			Assert.InRange(magicDaily.GetRemainingSeconds(), 57, 60);
			Assert.False(freeMagic.IsValid());
			// Once a full day has passed, the free magic is valid again.
			magicDaily.SetLastClaim(day);
			Assert.True(freeMagic.IsValid());
		}
	}
}
