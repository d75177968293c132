/*
 * Builds the versus flavour, checks that the splash progress bar is present, runs three seconds of
 * game time, then checks that the splash is gone and the versus main menu shows an interactable
 * Play button, its cost and the coin balance.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The versus flavour starts as the player starts it: splash, then the versus main menu.</summary>
	public class VersusStartTests : World
	{
		[Fact]
		public void SplashLeadsToTheMainMenuWithPlayAndTheCoinBalance()
		{
			Player.Scene.Build("versus");
			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasScreen/SplashScreenLoader/modal_base(Clone)/Content/SplashScreenLoader(Clone)/ProgressBar"));

			Engine.Run(3f);

			Assert.Null(Player.Scene.Find("SplashScreenLoader(Clone)"));
			var menu = Player.Scene.Find("MHNavManager/CanvasScreen/MainMenu/modal_base(Clone)/Content/VersusMainMenu(Clone)");
			Assert.NotNull(menu);
			var play = menu.transform.Find("PlayButton").GetComponent<Button>();
			Assert.True(play.IsInteractable());
			// The cost and balance are fresh-start values, because the World constructor gives
			// each test an empty data folder.
			Assert.Equal("10", menu.transform.Find("PlayButton/PlayCost").GetComponent<Text>().text);
			Assert.Equal("20", menu.transform.Find("CoinsBalance/MagicBalancePrefab/NoTimer/Amount").GetComponent<Text>().text);
		}
	}
}
