using Jalbelio.Base;
using UnityEngine;

#if	PROTOTYPE
namespace Jalbelio.Tower {
	public class TowerDebugTowerBig : MonoBehaviour {

		public TowerFloorVM[] tower1;
		public TowerFloorVM[] tower2;

		public void LayoutsAll() {

			foreach(var floor in tower1) {
				floor.DebugTotallyRandomLayout();
			}

			foreach(var floor in tower2) {
				floor.DebugTotallyRandomLayout();
			}

		}

		public void CollectionAll() {
			foreach(var floor in tower1) {
				floor.DebugTotallyRandomCollection();
			}
			
			foreach(var floor in tower2) {
				floor.DebugTotallyRandomCollection();
			}
		}

		public void ColorsAll() {
			foreach(var floor in tower1) {
				floor.DebugTotallyRandomColors();
			}
			
			foreach(var floor in tower2) {
				floor.DebugTotallyRandomColors();
			}
		}

		public static void ScreenIt() {
			var baseUrl = string.Empty;
			if(Application.isMobilePlatform) {
				baseUrl = StoragePath.persistentDataPath+"/tower_screens/"+ConfigManager.ConfigVersion.GetFullVersion()+"/";
			} else {
				baseUrl = StoragePath.dataPath+"/tower_screens/"+ConfigManager.ConfigVersion.GetFullVersion()+"/";
			}
			System.IO.Directory.CreateDirectory(baseUrl);
			var url= "tower_debug_"+Time.time+".png";
			
			Application.CaptureScreenshot(baseUrl + url);

			Debug.Log("Saved in "+baseUrl+"/"+ url );
		}
		
	}

}
#endif
