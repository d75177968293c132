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

		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		/// <summary>A9: the app sent to the background and back tells how long it was away.</summary>
		[Fact]
		public void APauseEndsInResumedWithTheSecondsAway()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			int resumed = -1;
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, e => resumed = e.secondsPaused);

			Player.Scene.Pause(1.5f);

			Assert.InRange(resumed, 1, 2);
		}

		/// <summary>A10: the back key on the main menu closes it as a back touch does, which asks for the quit menu.</summary>
		[Fact]
		public void TheBackKeyOnTheMainMenuAsksForTheQuitMenu()
		{
			Player.Scene.Build("versus");
			Engine.Run(3f);
			var opened = new System.Collections.Generic.List<string>();
			EventBus.Instance.AddListener<Jalbelio.Navigation.NavigationChannel.Open>(this, e => opened.Add(e.screen.GetType().Name));

			Assert.True(Player.Scene.Key("Escape"));
			Engine.Run(1f);

			Assert.Contains("QuitMenuScreen", opened);
		}

		[Fact]
		public void ACardDraggedWhereNoPileTakesItGoesBackToItsPile()
		{
			Player.Scene.Build("singleplayer");
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, e => e.instance.forceShuffleId = 991126);
			Engine.Run(6f);
			var pile = Player.Scene.Find(Game + "/Tableau/GameboardPiles/Pile2/Pile");
			var top = pile.GetComponentsInChildren<CardViewModel>().Last();

			Assert.True(Player.Scene.Swipe(PathOf(top.transform), 600, 0));
			Engine.Run(1f);

			Assert.Same(top, pile.GetComponentsInChildren<CardViewModel>().Last());
			Assert.True(top.GetCard().IsFaceUp());
		}
	}
}
