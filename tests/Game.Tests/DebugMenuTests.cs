using AlraVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The debug menu of a debug build (S1-S11) and the animation test scene (T1).</summary>
	public class DebugMenuTests : World
	{
		const string Entries = "DebugMenu/Panel/Entries/";

		/// <summary>S1, S4: a swipe opens the menu, a group lists its tool's entries, a tap runs one.</summary>
		[Fact]
		public void ASwipeOpensTheMenuAndAnEntryRunsByTap()
		{
			Player.Scene.Build("tournament");
			Engine.Run(8f);
			Assert.Null(Player.Scene.Find("DebugMenu/Panel"));

			Assert.True(Player.Scene.Swipe("DebugMenu", 100, 0));
			Assert.True(Player.Scene.Tap(Entries + "UserManager"));
			Assert.NotNull(Player.Scene.Find(Entries + "Reset ai level (max)"));
			Assert.True(Player.Scene.Tap(Entries + "Set paying status dolphin"));

			Assert.Equal((int)DRADAFEN.PayingStatus.dolphin, (int)MHPlayerPrefs.GetPref(PrefType.INT, "ppKeyUserPayingStatus", -1));
			Assert.True(Player.Scene.Tap("DebugMenu/Panel/Back"));
			Assert.NotNull(Player.Scene.Find(Entries + "TWNCD"));
		}

		/// <summary>T1: the animation test scene deals the cards home and its menu button N plays animation N.</summary>
		[Fact]
		public void AMenuButtonPlaysItsFourKingsAnimation()
		{
			Player.Scene.Build("animationtest");
			Engine.Run(1f);
			var menu = Player.Scene.Find("animationtest/PlayMenu").transform;
			Assert.Equal("Arc", menu.GetChild(2).GetComponentInChildren<Text>().text);

			UnityEngine.EventSystems.Tap.Send(menu.GetChild(2).gameObject);
			Engine.Run(1f);

			Assert.NotNull(Player.Scene.Find("Arc(Clone)"));
			Assert.Equal(52, Player.Scene.Find("animationtest/AnimationLayer").GetComponentsInChildren<CardViewModel>().Length);
			Engine.Run(10f);
			Assert.Null(Player.Scene.Find("Arc(Clone)"));
			Assert.Equal(13, Player.Scene.Find("animationtest/SolitaireBoardUser/PlayerFoundationArea/Pile_club").GetComponentsInChildren<CardViewModel>().Length);
		}
	}
}
