using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The versus game's jobs in a round, from its main menu's Play.</summary>
	public class VersusBoardTests : World
	{
		const string Ribbon = "MHNavManager/CanvasModal/VersusStartRibbon/modal_base(Clone)/Content/VersusStartGameModal(Clone)/";
		const string Game = "MHNavManager/CanvasScreen/GameModal/modal_base(Clone)/Content/GameVersus(Clone)/";

		/// <summary>Play, and both players ready: round 1 runs.</summary>
		static void StartTheFirstRound()
		{
			Player.Scene.Build("versus");
			// Lets the splash hand over to the main menu before Play is tapped.
			Engine.Run(3f);
			Assert.True(Player.Scene.Tap("PlayButton"));
			Engine.Run(5f);
			// Round 1 runs only when both ribbons' Ready buttons are tapped.
			Assert.True(Player.Scene.Tap(Ribbon + "TopRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton"));
			Assert.True(Player.Scene.Tap(Ribbon + "BottomRibbon/VersusStartGamePlayerRibbon/Container/Background/ReadyButton"));
		}

		/// <summary>With a half-screen floating campaign served, the top player idle through round 1's inactivity time
		/// (15 s) gets the "don't play alone" banner.</summary>
		[Fact]
		public void AnIdleTopPlayerGetsTheDontPlayAloneBanner()
		{
			// The campaign's image, at the path its version names under cdn/.
			Place("cdn/banners/online.png", "PNG");
			Place("xpromo/CrossFetch", "{\"banners\": [{\"slug\": \"online\", \"type\": \"MOBILE_FLOATING_BANNER\", \"chance\": 1, \"url\": \"https://example.com/online\"," +
				" \"placeholders\": [\"MOBILE_INTERSTITIAL_HALF_SCREEN\"], \"conditions\": {\"AND\": [{\"param\": \"is_jalbelio\", \"op\": \"=\", \"val\": \"1\"}]}," +
				" \"versions\": [{\"slug\": \"v1\", \"image\": {\"short\": \"banners/online.png\", \"size\": {\"width\": 640, \"height\": 480}}, \"packages\": {}, \"zones\": []}]}]}");
			StartTheFirstRound();
			// 12 s into the round is still 3 s short of the 15 s inactivity time, so no banner may
			// show yet.
			Engine.Run(12f);
			Assert.Null(Player.Scene.Find(Game + "DontPlayAloneArea/DontPlayAlone"));

			// Five more seconds makes 17 s idle, past the 15 s limit.
			Engine.Run(5f);

			Assert.NotNull(Player.Scene.Find(Game + "DontPlayAloneArea/DontPlayAlone/BannerSlot/XPromoBannerBackground"));
		}
	}
}
