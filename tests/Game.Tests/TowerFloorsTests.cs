using System.Linq;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The tower's floor decoration: TowerFloorVM.Build with the office of the tower's module.</summary>
	public class TowerFloorsTests : World
	{
		/// <summary>The same seed builds the same floor (layout, collection, palette, the furniture's colours) from the
		/// tower's layouts, collections and palettes; another seed may build another.</summary>
		[Fact]
		public void TheSameSeedBuildsTheSameFloor()
		{
			Start("tower");
			var floor = new GameObject("Floor").AddComponent<TowerFloorVM>();
			// The floor number text needs both components; the check on "5" reads this Text.
			new GameObject("FloorNumber", typeof(TowerFloorNumberText), typeof(Text)).transform.SetParent(floor.transform, false);
			// Set before Init, with the layout parent under the floor.
			floor.layoutParent = new GameObject("Layout");
			floor.layoutParent.transform.SetParent(floor.transform, false);
			floor.Init();
			string Build(int seed)
			{
				floor.Build(5, FloorStairPosition.Left, seed);
				// One step between the build and the read of its items.
				Engine.Step();
				var items = floor.GetComponentsInChildren<TowerContainerInsertable>().Select(i => i.slots[0] + " " + i.GetComponent<Image>().color);
				return floor.blueprintLayout.Slug + " " + floor.blueprintCollection.Slug + " " + floor.blueprintPalette.Slug + " " + string.Join(", ", items);
			}

			string first = Build(1234);
			Assert.Equal(first, Build(1234));
			// Seed 1234 picks a layout whose slug starts "stairs_right" though the stairs are
			// passed as Left.
			Assert.StartsWith("stairs_right ", first);
			Assert.Equal("5", floor.GetComponentInChildren<Text>().text);
			Assert.Equal(2, floor.GetComponentsInChildren<TowerContainerInsertable>().Length);
			Assert.All(floor.GetComponentsInChildren<Image>(), image => Assert.Equal(floor.blueprintPalette.C1, image.color));
			// Each Build rebuilds the same floor, so the checks on the first build must come
			// before this; one of seeds 1 to 10 has to differ from 1234.
			Assert.Contains(Enumerable.Range(1, 10), seed => Build(seed) != first);
		}
	}
}
