using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The tower flavour starts as the player starts it: splash, the tower home with its menu bar, then the round.</summary>
	public class TowerStartTests : World
	{
		const string Screens = "MHNavManager/CanvasScreen/";

		[Fact]
		public void SplashLeadsToTheTowerHomeWithScorePlayAndProfile()
		{
			Player.Scene.Build("tower");
			var bar = Player.Scene.Find(Screens + "SplashScreenLoader/modal_base(Clone)/Content/SplashScreenLoader(Clone)/ProgressBar");
			Assert.NotNull(bar);

			// Steps frame by frame until the menu bar exists. The 200-frame cap makes a splash
			// that never ends fail the asserts below instead of hanging.
			for (int frame = 0; frame < 200 && Player.Scene.Find(Screens + "MenuBar") == null; frame++) Engine.Step();

			// The bar object is still held from before the splash went, so this checks it had
			// filled to 1.
			Assert.Equal(1f, bar.GetComponent<Slider>().value);
			Assert.Null(Player.Scene.Find("SplashScreenLoader(Clone)"));
			var home = Player.Scene.Find(Screens + "TowerModal/modal_base(Clone)/Content/TowerModal(Clone)");
			Assert.NotNull(home);
			Assert.True(home.transform.Find("Background/Bottom/BackPiece_1-3_/Ground").gameObject.activeSelf);
			var menu = Player.Scene.Find(Screens + "MenuBar/modal_base(Clone)/Content/MenuBar(Clone)");
			Assert.NotNull(menu);
			// Each test has its own fresh data folder, so no score is saved yet.
			Assert.Equal("0", menu.transform.Find("ScoreArea/ScoreTextContainer/Score").GetComponent<Text>().text);
			Assert.NotNull(menu.transform.Find("NewGameButton").GetComponent<Button>());
			Assert.NotNull(menu.transform.Find("ProfileButton").GetComponent<Button>());

			// the curtains open the tower round on their own: the game modal with its board, and the bar's buttons come alive
			Engine.Run(3f);
			var game = Player.Scene.Find(Screens + "GameModal/modal_base(Clone)/Content/GameModal(Clone)");
			Assert.NotNull(game);
			Assert.NotNull(game.transform.Find("SolitaireBoardUser"));
			// The board deals seven tableau piles.
			Assert.Equal(7, game.transform.Find("Tableau/GameboardPiles").childCount);
			Assert.True(menu.transform.Find("NewGameButton").GetComponent<Button>().IsInteractable());
		}
	}
}
