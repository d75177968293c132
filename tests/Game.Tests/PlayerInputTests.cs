using System.Linq;
using AlraVex;
using Jalbelio.Events;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The jobs that start from the player's drags, keys and pauses (swipe, key, pause), as a device gives them to Unity.
	/// </summary>
	public class PlayerInputTests : World
	{
		const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameModal(Clone)";

		/// <summary>
		/// Full path from the root, e.g. "A/B/C" for C under B under A, as Swipe takes it.
		/// </summary>
		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		/// <summary>The app sent to the background and back tells how long it was away.</summary>
		[Fact]
		public void APauseEndsInResumedWithTheSecondsAway()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			int resumed = -1;
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, e => resumed = e.secondsPaused);

			// The pause is reported in whole seconds, so 1.5 s may read as 1 or 2.
			Player.Scene.Pause(1.5f);

			Assert.InRange(resumed, 1, 2);
		}

		/// <summary>Tournament, once the FTUE is over: the back key on the main menu opens the quit menu.</summary>
		[Fact]
		public void TheBackKeyOnTheMainMenuAsksForTheQuitMenu()
		{
			PlayerPrefs.SetInt("ftue_4_val_main", 2); // the FTUE's saved end, as the practice game leaves it
			PlayerPrefs.SetInt("ftue_4_ver_main", 4);
			PlayerPrefs.SetInt("ftue_4_fin_main", 1);
			PlayerPrefs.SetInt("ftue_4_fin_ver_main", 4);
			// All four prefs are set before Build, so the start finds the FTUE done and opens the
			// main menu.
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasScreen/MainMenu/modal_base(Clone)/Content/MainMenuPrefab(Clone)"));

			Assert.True(Player.Scene.Key("Escape"));
			Engine.Run(1f);

			Assert.NotNull(Player.Scene.Find("MHNavManager/CanvasModal/QuitMenu/modal_base(Clone)/Content/QuitMenuModal(Clone)/YesButton"));
		}

		/// <summary>Tournament, the TV build's board: the remote's right arrow (a swipe on its touch surface) moves the
		/// cursor to the next pile, whose card is lit and picked: its shadow shows instead of the last pick's.</summary>
		[Fact]
		public void TheRightArrowLightsTheNextPile()
		{
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.True(Player.Scene.Tap("MHNavManager/CanvasModal/FTUE/modal_base(Clone)/Content/FTUEModal(Clone)/Next"));
			Engine.Run(8f);
			// After the deal the cursor rests on the first pile.
			Assert.Equal(new[] { "Pile1" }, LitPiles());

			Assert.True(Player.Scene.Key("RightArrow"));
			Engine.Run(0.1f); // the swipe on the remote's touch surface ends two frames after the press

			Assert.Equal(new[] { "Pile2" }, LitPiles());
			Assert.Single(Player.Scene.Find("SolitaireBoardCardShadows").GetComponentsInChildren<CardShadow>()); // the picked card's shadow only
		}

		/// <summary>The tableau piles (Tableau/GameboardPiles/PileN/Pile/card) whose card shows the dashboard's light.</summary>
		static string[] LitPiles()
		{
			return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Where(t => t.name == "Selected")
				.Select(t => t.parent.parent.parent.name).ToArray();
		}

		[Fact]
		public void ACardDraggedWhereNoPileTakesItGoesBackToItsPile()
		{
			Player.Scene.Build("singleplayer");
			// A fixed shuffle id, set when the manager announces itself before the deal, so the
			// same cards come every run.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, e => e.instance.forceShuffleId = 991126);
			Engine.Run(6f);
			var pile = Player.Scene.Find(Game + "/Tableau/GameboardPiles/Pile2/Pile");
			var top = pile.GetComponentsInChildren<CardViewModel>().Last();

			// A 600-unit sideways drag, to where no pile takes the card.
			Assert.True(Player.Scene.Swipe(PathOf(top.transform), 600, 0));
			Engine.Run(1f);

			// The same card is back on top and still face up.
			Assert.Same(top, pile.GetComponentsInChildren<CardViewModel>().Last());
			Assert.True(top.GetCard().IsFaceUp());
		}
	}
}
