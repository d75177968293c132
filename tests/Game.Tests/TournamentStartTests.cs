using System.Linq;
using AlraVex;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tournament flavour starts as the player starts it: splash, the FTUE page, then the practice game; once the
	/// practice game is over (quit from its close button), the next start opens the main menu.
	/// </summary>
	public class TournamentStartTests : World
	{
		const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)";

		[Fact]
		public void FirstStartDealsThePracticeGameAndTheNextStartOpensTheMainMenu()
		{
			Player.Scene.Build("tournament");
			var bar = Player.Scene.Find("MHNavManager/CanvasScreen/SplashScreenLoader/modal_base(Clone)/Content/SplashScreenLoader(Clone)/ProgressBar").GetComponent<Slider>();
			float barAtFinish = -1;
			// Read the bar inside the finish event, not after the run, so the check covers the bar
			// at the moment the splash ends; -1 fails the check if the event never fires.
			EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, e => barAtFinish = bar.value);
			Engine.Run(8f);
			// Compared to three decimal places.
			Assert.Equal(1f, barAtFinish, 3);
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasModal/FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);

			var piles = Player.Scene.Find(Game + "/Content/GameModal(Clone)/slot_tableau/GameboardPiles");
			Assert.NotNull(piles);
			// Pile i holds i cards with only its last face up: 1 + 2 + … + 7 = 28 cards dealt.
			for (int i = 1; i <= 7; i++)
			{
				var cards = piles.transform.Find("Pile" + i).GetComponentsInChildren<CardViewModel>();
				Assert.Equal(i, cards.Length);
				Assert.True(cards.Last().GetCard().IsFaceUp());
				Assert.All(cards.Take(i - 1), c => Assert.True(c.GetCard().IsFaceDown()));
			}
			Assert.NotNull(Player.Scene.Find(Game + "/Content/GameModal(Clone)/SolitaireBoardOpponent"));
			// The practice game is up with no main menu behind it.
			Assert.Null(Player.Scene.Find("MainMenuPrefab(Clone)"));

			// the player leaves the practice game: close, then Quit
			Assert.True(Player.Scene.Tap(Game + "/CloseButton/Button"));
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasPopup/QuitScreen/modal_base(Clone)/Content/QuitScreenModal(Clone)/RibbonBackground/QuitButton"));
			Engine.Run(5f);

			// A second start of the same flavour after the practice game has been quit.
			Restart("tournament");
			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasScreen/MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)/Panel/play"));
			Assert.Null(Player.Scene.Find("GameboardPiles"));
		}
	}
}
