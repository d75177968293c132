using AlraVex;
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

		[Fact]
		public void VersusShopPackBuyEndsCanceledWithoutBillingAndCreditsNothing()
		{
			OpenVersusShopWithFiveCoins();
			Assert.Equal("$0.99", Player.Scene.Find(Products + "ShopProductPrefab/Price").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(Products + "ShopProductPrefab/Button"));
			Engine.Run(2f);

			Assert.Equal(5, CoinsPref());
			Assert.Equal("5", Player.Scene.Find(ShopBalance).GetComponent<Text>().text);
			Assert.NotNull(Player.Scene.Find(Shop + "CloseButton/Button"));
			Assert.True(Player.Scene.Find(Products + "ShopProductPrefab/Button").GetComponent<Button>().IsInteractable());
		}

		[Fact]
		public void VersusShopDailyFreeCoinsClaimAddsThemRestartsTheTimerAndTheMenuBalanceFollows()
		{
			OpenVersusShopWithFiveCoins();
			Assert.Equal("5", Player.Scene.Find(Products + "DailyFreePrefab/TextQuantity").GetComponent<Text>().text);

			Assert.True(Player.Scene.Tap(Products + "DailyFreePrefab/Button"));
			Engine.Run(2f);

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
	}
}
