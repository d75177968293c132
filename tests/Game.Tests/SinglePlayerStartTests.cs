/*
 * Builds the single player scene and checks that the splash progress bar exists, then runs six
 * seconds. It then checks the dealt layout: seven tableau piles holding 1 to 7 cards with only the
 * last one face up, 24 cards in Draw, and the menu bar with score 0, a running timer, an enabled
 * New Game button and an Undo button.
 */
using System.Linq;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The single player flavour starts as the player starts it: splash, then the game screen with one dealt board and the menu bar.</summary>
	public class SinglePlayerStartTests : World
	{
		const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameModal(Clone)";
		const string Bar = "MHNavManager/CanvasModal/slot_menu_bar/MenuBar(Clone)";

		[Fact]
		public void SplashLeadsToOneDealtBoardAndTheMenuBar()
		{
			Player.Scene.Build("singleplayer");
			var bar = Player.Scene.Find("MHNavManager/CanvasScreen/SplashScreenLoader/modal_base(Clone)/Content/SplashScreenLoader(Clone)/ProgressBar");
			Assert.NotNull(bar);

			Engine.Run(6f);

			Assert.Equal(1f, bar.GetComponent<Slider>().value);
			Assert.Null(Player.Scene.Find("SplashScreenLoader(Clone)"));
			var game = Player.Scene.Find(Game);
			Assert.NotNull(game);
			Assert.Single(game.GetComponentsInChildren<SolitaireBoardViewModel>());
			for (int i = 1; i <= 7; i++)
			{
				var cards = game.transform.Find("Tableau/GameboardPiles/Pile" + i + "/Pile").GetComponentsInChildren<CardViewModel>();
				Assert.Equal(i, cards.Length);
				Assert.True(cards.Last().GetCard().IsFaceUp());
				// Take(i - 1) covers every card below the top one; for Pile1 it is empty, so only
				// the face-up check applies there.
				Assert.All(cards.Take(i - 1), c => Assert.True(c.GetCard().IsFaceDown()));
			}
			Assert.Equal(24, game.transform.Find("Deck/DeckContainer/Draw").GetComponentsInChildren<CardViewModel>().Length);

			var menu = Player.Scene.Find(Bar);
			Assert.NotNull(menu);
			Assert.Equal("0", menu.transform.Find("ScoreArea/ScoreTextContainer/Score").GetComponent<Text>().text);
			// A timer past "0:00" shows the clock started during the six seconds of run time.
			Assert.NotEqual("0:00", menu.transform.Find("TimerArea/BoardTimer/Time").GetComponent<Text>().text);
			Assert.True(menu.transform.Find("NewGameMenuButton").GetComponent<Button>().IsInteractable());
			Assert.NotNull(menu.transform.Find("UndoArea/UndoButton"));
		}
	}
}
