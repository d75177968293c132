using System.Linq;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The tower's floor decoration (P2) and the floor generator scene its debug menu opens (S9's "Floor G").</summary>
	public class TowerFloorsTests : World
	{
		const string Menu = "floor_generator/DebugMenu/Panel/Entries/";
		const string Tower1 = "floor_generator/FloorMode/Tower1/";

		static string Text(string path) { return Player.Scene.Find(path).GetComponent<Text>().text; }

		static void Tap(string path) { Assert.True(Player.Scene.Tap(path), "no active " + path); }

		/// <summary>The tower's "Floor G/Scene: Floor generator" opens the generator with its floors built from the tower's
		/// layouts, collections and palettes; "Rebuild towers" numbers each floor after the one below; the modes toggle.</summary>
		[Fact]
		public void TheFloorGeneratorOpensBuiltFloorsTheMenuRebuilds()
		{
			Start("tower");
			Player.Scene.Swipe("DebugMenu", 100, 0);
			Tap("DebugMenu/Panel/Entries/Floor G");
			Tap("DebugMenu/Panel/Entries/Scene: Floor generator");
			Engine.Run(3f);

			Assert.StartsWith("ground ", Text(Tower1 + "Floor1/debug/Text"));
			Assert.StartsWith("stairs_right ", Text(Tower1 + "Floor2/debug/Text"));
			Assert.StartsWith("stairs_left ", Text(Tower1 + "Floor3/debug/Text"));
			Assert.NotNull(Player.Scene.Find(Tower1 + "Floor3/Layout/StairsLeft/Table").GetComponentInChildren<TowerContainerInsertable>());

			Player.Scene.Swipe("DebugMenu", 100, 0);
			Tap(Menu + "Floor G");
			Tap(Menu + "Rebuild towers");
			int ground = int.Parse(Text(Tower1 + "Floor1/FloorNumber"));
			Assert.Equal((ground + 2).ToString(), Text(Tower1 + "Floor3/FloorNumber"));

			Tap(Menu + "Mode: elevator");
			Assert.Null(Player.Scene.Find("floor_generator/FloorMode"));
			Assert.NotNull(Player.Scene.Find("floor_generator/ElevatorMode"));
		}

		/// <summary>P2: TowerFloorVM.Build with the office of the tower's module: the same seed builds the same floor (layout,
		/// collection, palette, the furniture's colours); another seed may build another.</summary>
		[Fact]
		public void TheSameSeedBuildsTheSameFloor()
		{
			Start("tower");
			UnityEngine.SceneManagement.SceneManager.LoadScene("floor_generator");
			Engine.Run(3f);
			var floor = Player.Scene.Find(Tower1 + "Floor2").GetComponent<TowerFloorVM>();
			floor.Init();
			string Build(int seed)
			{
				floor.Build(5, FloorStairPosition.Left, seed);
				Engine.Step();
				var items = floor.GetComponentsInChildren<TowerContainerInsertable>().Select(i => i.slots[0] + " " + i.GetComponent<Image>().color);
				return floor.blueprintLayout.Slug + " " + floor.blueprintCollection.Slug + " " + floor.blueprintPalette.Slug + " " + string.Join(", ", items);
			}

			string first = Build(1234);
			Assert.Equal(first, Build(1234));
			Assert.StartsWith("stairs_right ", first);
			Assert.Equal(2, floor.GetComponentsInChildren<TowerContainerInsertable>().Length);
			Assert.All(floor.GetComponentsInChildren<Image>(), image => Assert.Equal(floor.blueprintPalette.C1, image.color));
			Assert.Contains(Enumerable.Range(1, 10), seed => Build(seed) != first);
		}
	}
}
