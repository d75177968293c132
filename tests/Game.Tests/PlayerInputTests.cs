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
