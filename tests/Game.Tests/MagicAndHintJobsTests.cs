using System.Linq;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The card hint, magic and the shops magic at 0 opens (welcome offer, zero-magic shop), played in the
	/// tournament's practice game the way a new player plays it.
	/// </summary>
	public class MagicAndHintJobsTests : World
	{
		/// <summary>
		/// Scene paths, name by name; Unity adds "(Clone)" to instantiated prefabs, so a renamed
		/// prefab or slot breaks every find and tap below.
		/// </summary>
		const string Board = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameModal(Clone)";
		const string Magic = Board + "/board_powerup_magic/MagicButton/ButtonUseMagicGame";
		const string Modals = "MHNavManager/CanvasModal/";
		const string Welcome = Modals + "WelcomePackagePrefab/modal_base(Clone)/Content/WelcomePackagePrefab(Clone)";
		const string Zero = Modals + "ZeroMagicShopPrefab/modal_base(Clone)";

		static int MagicPref() { return PlayerPrefs.GetInt(MagicManager.magicQuantityKey); }

		/// <summary>Fresh start, splash, the FTUE page's Next: the practice game is dealt.</summary>
		static void StartThePracticeGame()
		{
			Player.Scene.Build("tournament");
			// The first wait lets the splash give way to the FTUE page, whose Next must then be
			// tappable; the second lets the practice game be dealt.
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap(Modals + "FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
		}

		static void TapMagic()
		{
			Assert.True(Player.Scene.Tap(Magic));
			Engine.Run(2f);
		}

		/// <summary>The practice deal's 3♦ can't move: tapping it shows the hint of the card it waits for, then the hint goes.</summary>
		[Fact]
		public void TappingACardThatCannotMoveShowsItsHintAndThrowsNothing()
		{
			StartThePracticeGame();
			var hints = Player.Scene.Find(Board + "/card_hint_manager/CardHintManager").transform;

			Assert.True(Player.Scene.Tap(Board + "/slot_tableau/GameboardPiles/Pile1/Pile/Card 3♦ UP"));
			Engine.Run(0.5f);

			// Only one hint is lit: the 2♣, the card the 3♦ waits for.
			Assert.Equal(new[] { "CardHint 2♣" }, hints.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
			Assert.True(hints.Find("CardHint 2♣/HintTableau").gameObject.activeSelf);
			Assert.DoesNotContain(Engine.LoggedErrors, e => e.Contains("CardHint"));
			Engine.Run(5f);
			Assert.Empty(hints.Cast<Transform>().Where(t => t.gameObject.activeSelf));
		}

		/// <summary>Each magic sends a card home for one Magic, down to 0; then the button opens the shop.</summary>
		[Fact]
		public void MagicIsUsedUntilZeroAndThenOpensTheShop()
		{
			StartThePracticeGame();
			var foundations = Player.Scene.Find(Board + "/slot_foundation_user/PlayerFoundation");
			// A fresh start holds 5 Magic, so five uses bring it to 0.
			Assert.Equal(5, MagicPref());

			for (int used = 1; used <= 5; used++)
			{
				TapMagic();
				Assert.Equal(5 - used, MagicPref());
				Assert.Equal((5 - used).ToString(), Player.Scene.Find(Magic + "/Quantity").GetComponent<Text>().text);
			}
			// The five cards sent home are counted on the foundation and the draw pile's discard
			// together.
			int home = foundations.GetComponentsInChildren<CardViewModel>().Length + Player.Scene.Find(Board + "/slot_deck_draw_1/DeckContainer/Discard").GetComponentsInChildren<CardViewModel>().Length;
			Assert.Equal(5, home);

			// A sixth tap at 0 uses nothing: it opens the welcome offer and the count stays 0.
			TapMagic();
			Assert.NotNull(Player.Scene.Find(Welcome));
			Assert.Equal(0, MagicPref());
		}

		/// <summary>At 0 Magic a new player is offered the welcome pack once; "miss out" closes it, and the next time
		/// the zero-magic shop opens instead.</summary>
		[Fact]
		public void TheWelcomeOfferShowsItsPackOnceAndMissOutClosesIt()
		{
			// Set before the scene is built so the game starts with 0 Magic.
			MHPlayerPrefs.SetPref(PrefType.INT, MagicManager.magicQuantityKey, 0);
			StartThePracticeGame();

			TapMagic();
			Assert.Equal("10", Player.Scene.Find(Welcome + "/WelcomePackageImage/CurrencyPackage/CurrencyQty").GetComponent<Text>().text);
			Assert.Equal("$0.99", Player.Scene.Find(Welcome + "/BuyBtn/Price").GetComponent<Text>().text);
			Assert.True(Player.Scene.Tap(Welcome + "/MissOutBtn"));
			Engine.Run(2f);
			Assert.Null(Player.Scene.Find(Welcome));

			// The welcome offer shows once; at 0 again the zero-magic shop opens in its place.
			TapMagic();
			Assert.Null(Player.Scene.Find(Welcome));
			Assert.NotNull(Player.Scene.Find(Zero));
		}

		/// <summary>Once the welcome offer was shown, 0 Magic opens the zero-magic shop: the daily free Magic and the
		/// store packs of Magic and diamonds with their prices; its close button closes it.</summary>
		[Fact]
		public void TheZeroMagicShopListsItsPacksAndCloses()
		{
			MHPlayerPrefs.SetPref(PrefType.INT, MagicManager.magicQuantityKey, 0);
			// Marks the welcome offer as already shown, so the first tap at 0 goes straight to the
			// shop.
			MHPlayerPrefs.SetPref(PrefType.BOOL, "alreadyShownWelcomeShopKey", true);
			StartThePracticeGame();

			TapMagic();
			var products = Player.Scene.Find(Zero + "/Content/ZeroMagicShopPrefab(Clone)/Products/ShopProductsListViewPrefab");
			var shown = products.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
			// The free daily package comes first in the list.
			Assert.Equal("FreePackage 0_magic_0_free", shown.First());
			Assert.Contains("ShopProductPrefab 12_magic_3.99", shown);
			Assert.Contains("ShopProductPrefab 20_diamonds_1.99", shown);
			Assert.Equal("$3.99", products.transform.Find("ShopProductPrefab 12_magic_3.99/Price").GetComponent<Text>().text);
			Assert.DoesNotContain(shown, name => name.Contains("coins"));

			Assert.True(Player.Scene.Tap(Zero + "/CloseButton/Button"));
			Engine.Run(2f);
			Assert.Null(Player.Scene.Find(Zero));
		}
	}
}
