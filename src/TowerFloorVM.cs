using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#if	PROTOTYPE
using UnityEngine.SceneManagement;
#endif

namespace Jalbelio.Tower {
	[DisallowMultipleComponent]
	public class TowerFloorVM : MHMonoBehaviour {

		[HideInInspector]
		public TowerLayout blueprintLayout;
		[HideInInspector]
		public TowerCollectionKeeper blueprintCollection;
		[HideInInspector]
		public TowerColorPalette blueprintPalette;
		[HideInInspector]
		public GameObject layoutParent;
		[HideInInspector]
		public int floorNumber;

		protected TowerLayout currentLayout;
		protected List<TowerContainerInsertable> currentItems = new List<TowerContainerInsertable>();

		public bool debugModeStandalone = false;
		public TowerFloorVM previousFloor;
		protected TowerManagerOffice debugOffice;

		protected Dictionary<Container, List<GameObject>> itemsPrefabPoolPerSlot = new Dictionary<Container, List<GameObject>>();
		protected int towerSeed;


		#region Unity Life Cycle
		void Start() {
			#if PROTOTYPE
			if(UnityEngine.Debug.isDebugBuild && debugModeStandalone) {
				Invoke("DebugStartBuilder", 2f);
			}
			#endif
		}

		//needs to be called by a manager 
		public void Init() {
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, ev => {
				debugOffice = ev.instance;
			});
		}

		#if PROTOTYPE
		//used to debug the current floor without a manager or list (used during development)
		protected void DebugStartBuilder() {
			floorNumber = Random.Range(1, 150);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, ev => {
				debugOffice = ev.instance;
				if(previousFloor == null || previousFloor.blueprintLayout == null) {
					blueprintLayout = debugOffice.GetRandomGroundLayoutPrefabBasedOnWeight(towerSeed + floorNumber);
				} else {
					blueprintLayout = debugOffice.GetRandomFloorLayoutPrefabBasedOnWeight(previousFloor.blueprintLayout.myStairPosition, towerSeed + floorNumber);
				}
				blueprintCollection = debugOffice.GetRandomCollectionBasedOnWeight(towerSeed + floorNumber);
				blueprintPalette = debugOffice.GetRandomColorPaletteBasedOnWeight(towerSeed + floorNumber);
				DebugBuild();
			});
		}

		public void DebugTotallyRandomLayout() {
			towerSeed = UnityEngine.Random.Range(1, 10000);
			if(previousFloor == null || previousFloor.blueprintLayout == null) {
				blueprintLayout = debugOffice.GetRandomGroundLayoutPrefabBasedOnWeight(towerSeed + floorNumber);
			} else {
				floorNumber = previousFloor.floorNumber + 1;
				blueprintLayout = debugOffice.GetRandomFloorLayoutPrefabBasedOnWeight(previousFloor.blueprintLayout.myStairPosition, towerSeed + floorNumber);
				FillFloorNumber();
			}
			this.Log("new random : "+ blueprintLayout.Slug);
			FillLayout();
			FillItems();
			FillColor();
			DebugUpdate();
		}


		public void DebugTotallyRandomCollection() {
			towerSeed = UnityEngine.Random.Range(1, 10000);
			blueprintCollection = debugOffice.GetRandomCollectionBasedOnWeight(towerSeed + floorNumber);
			this.Log("new random : "+ blueprintCollection.Slug);
			FillItems();
			FillColor();
			DebugUpdate();
		}
		
		public void DebugTotallyRandomColors() {
			towerSeed = UnityEngine.Random.Range(1, 10000);
			blueprintPalette = debugOffice.GetRandomColorPaletteBasedOnWeight(towerSeed + floorNumber);
			this.Log("new random : "+ blueprintPalette.Slug);
			FillColor();
			DebugUpdate();
		}
		
		#endif

		public void DebugBuild() {
			FillLayout();
			FillItems();
			FillColor();
			FillFloorNumber();
			DebugUpdate();
		}

		protected void DebugAfterSlots() {
			var sls2 = GetComponentsInChildren<TowerContainerSlot>();
			foreach(var slotND in sls2) {
				var btn = slotND.GetComponent<Button>();

				if(btn != null) {
					btn.onClick.RemoveAllListeners();
					DestroyImmediate(btn);
				}

				btn = slotND.gameObject.AddComponent<Button>();

				var buttonClick = new ThrottleCallback(delegate() {
					EventBus.Instance.Publish(new TowerChannel.FurnitureTapped());
				}, "FurnitureTapped");
				buttonClick.throttleTime = 1;
				var slotStrongReference = slotND;
				btn.onClick.AddListener(
					delegate() {
						buttonClick.Trigger();
					#if PROTOTYPE
						if(UnityEngine.Debug.isDebugBuild) {

							var alreadyHasItem = slotStrongReference.gameObject.GetComponentInChildren<TowerContainerInsertable>();
							if(alreadyHasItem != null) {
								currentItems.Remove(alreadyHasItem);
								PoolManager.ReleaseObject(alreadyHasItem.gameObject);
							}
							
							var col = blueprintCollection.GetAllItemsFor(slotStrongReference._slot, UnityEngine.Random.Range(1, 100000));
							var newItem = col[0];
							EventBus.Instance.Publish(new SlotChannel.AttachPrefab(newItem, slotStrongReference.labels[0],
								delegate(GameObject instance) {
									this.Log("Spawned item "+ blueprintCollection.Slug +" "+ newItem.name +" in "+ slotStrongReference._slot);
									currentItems.Add(instance.GetComponent<TowerContainerInsertable>());
									FillColor();
								}, slotStrongReference.gameObject));
						}
					#endif
					}
				);
			}
		}
#endregion

		public void Build(int newFloorNumber, FloorStairPosition previousStairPosition, int towerSeed) {
			this.towerSeed = towerSeed;
			floorNumber = newFloorNumber;
			if(floorNumber == 1) {
				blueprintLayout = debugOffice.GetRandomGroundLayoutPrefabBasedOnWeight(towerSeed + floorNumber);
			} else {
				blueprintLayout = debugOffice.GetRandomFloorLayoutPrefabBasedOnWeight(previousStairPosition, towerSeed + floorNumber);
			}
			blueprintCollection = debugOffice.GetRandomCollectionBasedOnWeight(towerSeed + floorNumber);
			blueprintPalette = debugOffice.GetRandomColorPaletteBasedOnWeight(towerSeed + floorNumber);
			FillLayout();
			FillItems();
			FillColor();
			FillFloorNumber();
		}


		protected void FillFloorNumber() {
			var tfnt = GetComponentInChildren<TowerFloorNumberText>();
			if(tfnt == null) {
				UnityEngine.Debug.LogError("This floor doesn't have a post sign "+ gameObject.name);
				return;
			}
			tfnt.Apply(floorNumber);
		}

		protected void FillLayout() {
			this.Log("FillLayout");
			RecycleLayout();
			//For sure we have a layout
			var nL = PoolManager.SpawnObject(blueprintLayout.gameObject);
			nL.transform.SetParent(layoutParent.transform);
			nL.ResetLocalPositionScaleRotation();
			currentLayout = nL.GetComponent<TowerLayout>();
			#if PROTOTYPE
			DebugAfterSlots();
			#endif
		}

		protected void FillItems() {

			//we have slots,
			RecycleItems();
			itemsPrefabPoolPerSlot.Clear();
			this.Log("FillItems");
			var allSlotsInScene = GetComponentsInChildren<TowerContainerSlot>();
			if(allSlotsInScene.Length == 0) {
				Debug.LogError("No Slots were found in the layout "+ blueprintLayout.Slug +" ABORT");
				return;
			}

			foreach(var slotVM in allSlotsInScene) {
				//we can have some more slots than we have for a layout
				//first : initialise the pool
				try {
					if(!itemsPrefabPoolPerSlot.ContainsKey(slotVM._slot)) {
						itemsPrefabPoolPerSlot[slotVM._slot] = blueprintCollection.GetAllItemsFor(slotVM._slot, towerSeed + floorNumber);
					}
					if(itemsPrefabPoolPerSlot[slotVM._slot].Count == 0) {
						Debug.LogError("We do not have enough items for slot in collection "+ slotVM._slot +"-"+ blueprintCollection.Slug);
						continue;
					}
				} catch (System.Exception ex) {
					Debug.LogException(ex);
					continue;
				}

				var copyOfPrefab = itemsPrefabPoolPerSlot[slotVM._slot][0];
				itemsPrefabPoolPerSlot[slotVM._slot].RemoveAt(0);
				
				try {
					EventBus.Instance.Publish(new SlotChannel.AttachPrefab(copyOfPrefab, slotVM.labels[0],
					                                                        delegate(GameObject instance) {
						this.Log("Spawned item "+ blueprintCollection.Slug +" "+ copyOfPrefab.name +" in "+ slotVM._slot);
						currentItems.Add(instance.GetComponent<TowerContainerInsertable>());
					}, slotVM.gameObject));
				} catch(System.Exception ex) {
					Debug.LogException(ex);
				}
			}

			if(currentItems.Count == 0) {
				Debug.LogError("No items were filled "+ blueprintLayout.Slug +"-"+ blueprintCollection.Slug);
				return;
			}
		}

		protected void FillColor() {
			this.Log("FillColor");
			foreach(var ci in currentItems) {
				//there are some ugly babies inside that need colorin
				var brushes = ci.gameObject.GetComponentsInChildren<TowerColorPalletBrush>();
				foreach(var brush in brushes) {
					brush.Apply(blueprintPalette);
					this.Log("Applying "+ blueprintPalette.Slug +" colors to "+ ci.gameObject.name +"/"+ brush.gameObject.name);
				}
			}
		}

		protected void RecycleItems() {
			this.Log("Recycle all items");
			foreach(var ci in currentItems) {
				if(ci == null || ci.gameObject == null) {
					continue;
				}
				PoolManager.ReleaseObject(ci.gameObject);
			}
			currentItems.Clear();
		}

		protected void RecycleLayout() {
			this.Log("Recycle the entire layout");
			//first recycle all items
			RecycleItems();

			if(currentLayout != null) {
				PoolManager.ReleaseObject(currentLayout.gameObject);
				currentLayout = null;
			}
		}

		protected void DebugUpdate() {
			#if PROTOTYPE
			if(!UnityEngine.Debug.isDebugBuild) {
				return;
			}
			var DebugMessage = blueprintLayout.Slug +" "+ blueprintCollection.Slug +" "+ blueprintPalette.Slug;
			var debugText = transform.Find("debug/Text").GetComponent<Text>();
			debugText.text = DebugMessage;
			#endif
		}

		protected void OnDestroy() {
			blueprintLayout = null;
			blueprintCollection = null;
			blueprintPalette = null;
		}
	}
}
