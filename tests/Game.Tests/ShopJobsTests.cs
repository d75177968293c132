using System.IO;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The currency and shop jobs a player reaches from a flavour's first screens, driven by taps.</summary>
	public class ShopJobsTests : World
	{
		const string Modals = "MHNavManager/CanvasModal/";

		const string Menu = "MHNavManager/CanvasScreen/MainMenu/modal_base(Clone)/Content/VersusMainMenu(Clone)/";
		const string Shop = Modals + "DefaultMagicShop/modal_base(Clone)/";
		const string Products = Shop + "Content/DefaultMagicShop(Clone)/Products/ShopProductsListViewPrefab/";
		const string ShopBalance = Shop + "Content/DefaultMagicShop(Clone)/Balance/BalanceHolderPrefab/NoTimer/Amount";

		static int MagicPref() { return (int)MHPlayerPrefs.GetPref(PrefType.INT, MagicManager.magicQuantityKey, -1); }
		static int CoinsPref() { return (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyCoinsQuantity", -1); }

		/// <summary>Versus with 5 coins left from an earlier session: Play (cost 10) opens the shop.</summary>
		void OpenVersusShopWithFiveCoins()
		{
			MHPlayerPrefs.SetPref(PrefType.INT, "ppKeyCoinsQuantity", 5);
			Player.Scene.Build("versus");
			Engine.Run(3f);
			Assert.Equal("5", Player.Scene.Find(Menu + "CoinsBalance/MagicBalancePrefab/NoTimer/Amount").GetComponent<Text>().text);
			Assert.True(Player.Scene.Tap("PlayButton"));
			Engine.Run(2f);
			Assert.NotNull(Player.Scene.Find(Products + "ShopProductPrefab"));
		}

		/// <summary>A store that takes every payment (a test's own; the game's billing stand-in answers unpaid).</summary>
		class PayingStore : DRADAFEN.IBillingStore
		{
			public void Purchase(string sku, System.Action<bool, string> done) { done(true, "receipt " + sku); }
		}

		/// <summary>Without a store a pack's purchase ends cancelled and credits nothing; a store that takes the
		/// payment credits the pack's coins (PurchaseManager.Consume) and the shop closes on the menu's new balance.</summary>
		[Fact]
		public void APackIsCreditedOnlyWhenTheStoreTakesThePayment()
		{
			OpenVersusShopWithFiveCoins();
			Assert.Equal("$0.99", Player.Scene.Find(Products + "ShopProductPrefab/Price").GetComponent<Text>().text);
			Assert.Equal("100", Player.Scene.Find(Products + "ShopProductPrefab/TextQuantity").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(Products + "ShopProductPrefab/Button"));
			Engine.Run(2f);
			Assert.Equal(5, CoinsPref());
			Assert.Equal("5", Player.Scene.Find(ShopBalance).GetComponent<Text>().text);
			Assert.True(Player.Scene.Find(Products + "ShopProductPrefab/Button").GetComponent<Button>().IsInteractable());

			DRADAFEN.IAPLayer.Store = new PayingStore();
			try
			{
				Assert.True(Player.Scene.Tap(Products + "ShopProductPrefab/Button"));
				Engine.Run(4f);
			}
			finally
			{
				DRADAFEN.IAPLayer.Store = null;
			}
			Assert.Equal(105, CoinsPref());
			Assert.Null(Player.Scene.Find("DefaultMagicShop(Clone)"));
			Assert.Equal("105", Player.Scene.Find(Menu + "CoinsBalance/MagicBalancePrefab/NoTimer/Amount").GetComponent<Text>().text);
		}

		/// <summary>Play with enough coins starts the versus tournament and spends its play cost.</summary>
		[Fact]
		public void VersusPlayStartsTheGameAndSpendsThePlayCost()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			Assert.Equal("20", Player.Scene.Find(Menu + "CoinsBalance/MagicBalancePrefab/NoTimer/Amount").GetComponent<Text>().text);
			Assert.Equal("10", Player.Scene.Find(Menu + "PlayButton/PlayCost").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap("PlayButton"));
			Engine.Run(6f);

			Assert.Equal(10, CoinsPref());
			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameVersus(Clone)"));
		}

		[Fact]
		public void VersusShopDailyFreeCoinsClaimAddsThemRestartsTheTimerAndTheMenuBalanceFollows()
		{
			// a pack made before the coin manager gives its cooldown is not valid, and consuming it credits nothing
			var pack = new DRADAFEN.DailyFreeCoinPackage("0_coins_0_free", DRADAFEN.PayingStatus.any, DRADAFEN.OfferType.none, new System.Collections.Generic.List<DRADAFEN.ShopType>());
			Assert.False(pack.IsValid());
			pack.Consume(DRADAFEN.PurchaseResult.success);
			Assert.Equal(-1, CoinsPref());

			OpenVersusShopWithFiveCoins();
			Assert.Equal("5", Player.Scene.Find(Products + "DailyFreePrefab/TextQuantity").GetComponent<Text>().text);
			Assert.True(pack.IsValid());

			Assert.True(Player.Scene.Tap(Products + "DailyFreePrefab/Button"));
			Engine.Run(2f);

			Assert.False(pack.IsValid()); // on cooldown
			Assert.Equal(10, CoinsPref());
			Assert.Equal("10", Player.Scene.Find(ShopBalance).GetComponent<Text>().text);
			Assert.Null(Player.Scene.Find(Products + "DailyFreePrefab/Button"));
			Assert.StartsWith("3:59:", Player.Scene.Find(Products + "DailyFreePrefab/Countdown/CountdownText").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(Shop + "CloseButton/Button"));
			Engine.Run(2f);
			Assert.Null(Player.Scene.Find("DefaultMagicShop(Clone)"));
			Assert.Equal("10", Player.Scene.Find(Menu + "CoinsBalance/MagicBalancePrefab/Timer/Amount").GetComponent<Text>().text);
		}

		[Fact]
		public void TowerNewGameShopUseMagicSpendsOneMagic()
		{
			Player.Scene.Build("tower");
			Engine.Run(4f);
			var quantity = Player.Scene.Find("MagicArea").GetComponentInChildren<Text>();
			Assert.Equal("5", quantity.text);

			Assert.True(Player.Scene.Tap("NewGameButton"));
			Engine.Run(1f);
			var shop = Player.Scene.Find(Modals + "NewGameShopModal/modal_base(Clone)/Content/NewGameShopModal(Clone)");
			Assert.NotNull(shop);
			Assert.Equal("USE_MAGIC", shop.transform.Find("UseMagicButton/Text").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(Modals + "NewGameShopModal/modal_base(Clone)/Content/NewGameShopModal(Clone)/UseMagicButton"));
			Engine.Run(2f);

			Assert.Null(Player.Scene.Find("NewGameShopModal(Clone)"));
			Assert.Equal(4, MagicPref());
			Assert.Equal("4", quantity.text);
		}

		static int DiamondsPref() { return (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyDiamondsQuantity", -1); }

		/// <summary>Tournament, fresh start: splash, the FTUE page's Next, the practice game.</summary>
		static void StartTheTournamentPracticeGame()
		{
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
		}

		/// <summary>The convert-during-round shop, opened as the shop debug tool opens it, shows how much Magic the
		/// player's diamonds make; Convert turns them into Magic.</summary>
		[Fact]
		public void ConvertDuringRoundTurnsTheDiamondsIntoMagic()
		{
			MHPlayerPrefs.SetPref(PrefType.INT, "ppKeyDiamondsQuantity", 30);
			MHPlayerPrefs.SetPref(PrefType.INT, MagicManager.magicQuantityKey, 0);
			StartTheTournamentPracticeGame();

			EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.ConvertDuringRoundScreen(Manager.ScreenType.Modal), DRADAFEN.ShopType.convertDuringRound));
			Engine.Run(2f);
			string slider = Modals + "ConvertDuringRoundModal/modal_base(Clone)/Content/ConvertDuringRoundModal(Clone)/ConvertSlider/ConversionSlider";
			Assert.Equal("30", Player.Scene.Find(slider + "/Conversion/Movable/Diamonds").GetComponent<Text>().text);
			Assert.Equal("3", Player.Scene.Find(slider + "/Conversion/Movable/Magic").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(slider + "/ConvertButton"));
			Engine.Run(3f);

			Assert.Equal(0, DiamondsPref());
			Assert.Equal(3, MagicPref());
		}

		/// <summary>The narrow loss shop, opened as the end of a round (or the shop debug tool) opens it, offers its
		/// Magic and extra minutes at the pack's price; a purchase the store does not take closes it with nothing bought.
		/// (Closed unbought, it ends the round, EndGameManager: 1.5 s later the practice game's end pays its reward.)</summary>
		[Fact]
		public void TheNarrowLossShopOffersMagicAndTimeAndClosesWhenThePurchaseIsCancelled()
		{
			MHPlayerPrefs.SetPref(PrefType.INT, MagicManager.magicQuantityKey, 0);
			StartTheTournamentPracticeGame();

			EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.NarrowLossShopScreen(Manager.ScreenType.Modal), true));
			Engine.Run(2f);
			string shop = Modals + "NarrowLossShop/modal_base(Clone)/Content/NarrowLossShop(Clone)";
			Assert.StartsWith("3 ", Player.Scene.Find(shop + "/Offer/MagicText").GetComponent<Text>().text);
			Assert.StartsWith("1 ", Player.Scene.Find(shop + "/Offer/TimeText").GetComponent<Text>().text);
			Assert.Equal("$0.99", Player.Scene.Find(shop + "/BuyButton/Price").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(shop + "/BuyButton"));
			Engine.Run(1f);

			Assert.Null(Player.Scene.Find(shop));
			Assert.Equal(0, MagicPref());
		}

		/// <summary>With a rewarded-in-shop campaign served and today's daily free packs taken, the zero-magic shop shows
		/// the ads-free tile of the rewarded ad pack; with the debug menu's mock ad provider, its ad pays a diamond after 3 s.</summary>
		[Fact]
		public void TheShopHoldsTheAdsFreeTileOfTheRewardedAdPack()
		{
			string server = Path.Combine(dataDir, "server"); // the campaign a user places in the game server's content folder
			Directory.CreateDirectory(Path.Combine(server, "xpromo"));
			Directory.CreateDirectory(Path.Combine(server, "cdn"));
			File.WriteAllText(Path.Combine(server, "cdn", "ad.png"), "PNG");
			File.WriteAllText(Path.Combine(server, "xpromo", "CrossFetch"), "{\"banners\": [{\"slug\": \"ad\", \"type\": \"MOBILE_INTERSTITIAL\", \"chance\": 1," +
				" \"url\": \"https://example.com/ad\", \"placeholders\": [\"MOBILE_REWARDED_IN_SHOP\"], \"conditions\": {\"AND\": [{\"param\": \"is_jalbelio\", \"op\": \"=\", \"val\": \"1\"}]}," +
				" \"versions\": [{\"slug\": \"v1\", \"image\": {\"short\": \"ad.png\", \"size\": {\"width\": 640, \"height\": 960}}, \"packages\": {}, \"zones\": []}]}]}");
			MHPlayerPrefs.SetPref(PrefType.INT, MagicManager.magicQuantityKey, 0);
			MHPlayerPrefs.SetPref(PrefType.BOOL, "alreadyShownWelcomeShopKey", true);
			MHPlayerPrefs.SetPref(PrefType.INT, "rewardCooldownKey", DateTimeUtil.GetUnixTimestamp()); // the daily free magic, taken
			MHPlayerPrefs.SetPref(PrefType.INT, "diamondsCooldownKey", DateTimeUtil.GetUnixTimestamp()); // and diamonds
			StartTheTournamentPracticeGame();
			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			foreach (var entry in new[] { "Rewarded ads", "CreateDummyProvider", "Rewarded ads", "Dummy-Has Ad" })
				Assert.True(Player.Scene.Tap("DebugMenu/Panel/Entries/" + entry));
			Assert.True(Player.Scene.Tap("ButtonUseMagicGame"));
			Engine.Run(2f);

			string tile = Modals + "ZeroMagicShopPrefab/modal_base(Clone)/Content/ZeroMagicShopPrefab(Clone)/Products/ShopProductsListViewPrefab/FreePackage 1_diamonds_0_free_ad";
			Assert.NotNull(Player.Scene.Find(tile).GetComponent<DailyFreeViewModel>());
			Assert.True(Player.Scene.Tap(tile + "/Button"));
			Engine.Run(2.5f);
			Assert.Equal(0, (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyDiamondsQuantity", -1));
			Engine.Run(1f);

			Assert.Equal(1, (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyDiamondsQuantity", -1));
		}
	}
}
