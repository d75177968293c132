/*
 * Drives one tower background piece that covers floorsHeight floors starting at a bottom floor.
 * Init creates a throttled callback with a 1.0 throttle time that publishes BackgroundTapped, and
 * pointer clicks go through it. Build renames the piece and shows either the ground or one of
 * three sky variants. CanBeRecycled reports when the piece has dropped out of view below the
 * current floor.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.EventSystems;


namespace Jalbelio.Tower {
[DisallowMultipleComponent]
public class TowerBackgroundPieceVM : MHMonoBehaviour, IPointerClickHandler {

	[HideInInspector] public int floorsHeight = 3;
	public int floosVisibleBelowCurrent = 0;

	public GameObject groundObjects;
	public GameObject[] skyObjectsInOrder;

	protected int myBottomFloor;
	protected ThrottleCallback backgroundTap;

	void Start () {
		base.Start();
	}

	public void Init() {
		this.backgroundTap = new ThrottleCallback(delegate () {
			EventBus.Instance.Publish( new TowerChannel.BackgroundTapped() );
		}, "BackgroundTapped");
		this.backgroundTap.throttleTime = 1.0f;
	}

	public void Build(int myBottomFloor) {
		this.Log("Build background in " + gameObject.transform.parent.gameObject.name + " for floor " + myBottomFloor);

 		this.myBottomFloor = myBottomFloor;
		name = "BackPiece_" + myBottomFloor + "-" + (myBottomFloor + this.floorsHeight - 1) + "_";

		// Ground shows while the bottom floor is within the first floorsHeight floors, such as
		// floors 1 to 3 with the default height of 3.
		bool displayGround = myBottomFloor <= this.floorsHeight;
		groundObjects.SetActive(displayGround);

		// Integer division by 3 picks a sky band, and band modulo 3 values of 1, 2 and 0 choose
		// the first, second and third sky object. Example: bottom floor 7 gives band 2, so only
		// skyObjectsInOrder[1] shows.
		int sky = Mathf.FloorToInt(myBottomFloor/3);

		bool displaySky1 = !displayGround && (sky % 3 == 1);
		skyObjectsInOrder[0].SetActive(displaySky1);

		bool displaySky2 = !displayGround && (sky % 3 == 2);
		skyObjectsInOrder[1].SetActive(displaySky2);

		bool displaySky3 = !displayGround && (sky % 3 == 0);
		skyObjectsInOrder[2].SetActive(displaySky3);
	}

	public bool CanBeRecycled (int currentFloor) {
		// A piece is recyclable when its top floor is below currentFloor minus
		// floosVisibleBelowCurrent. Example: bottom 1, height 3 and 0 visible below, so it becomes
		// recyclable from floor 4.
		return(this.myBottomFloor + this.floorsHeight - 1 < currentFloor - this.floosVisibleBelowCurrent);
	}

	public void OnPointerClick(PointerEventData e) {
		// Clicks before Init are ignored because no callback exists yet.
		if (this.backgroundTap != null) {
			this.backgroundTap.Trigger();
		}
	}
}
} // end of Jalbelio.Tower
