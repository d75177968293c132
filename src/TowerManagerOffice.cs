/*
 * Picks tower collections, color palettes and layout prefabs at random by weight from assets
 * loaded out of build features. The constructor subscribes to split-test updates and then
 * publishes the instance as a sticky provider. TowerFloorVM obtains that provider in Init before
 * it calls Build. Each picker loads candidates through GetTowerDataFromBuild and filters them
 * where needed. It then replaces a candidate's weight with a split-test value when the last
 * received data holds that candidate's key. Finally it passes the list and the seed to
 * WeightUtils.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.SplitTests;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using UnityEngine;

namespace Jalbelio.Tower {
	public class TowerManagerOffice : MHObject {
		/// <summary>
		/// Null until the first SplitTestDataUpdate arrives. While it is null, the weights stored
		/// on the assets are used unchanged.
		/// </summary>
		protected SplitTestServerData lastSplitTestsData;

		public TowerManagerOffice() {
			EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, delegate(SplitTestChannel.SplitTestDataUpdate ev) {
				this.lastSplitTestsData = ev.data;
			});
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<TowerManagerOffice>(this));
		}

		public TowerCollectionKeeper GetRandomCollectionBasedOnWeight(int seed = 0) {
			var data = new List<IWeight>();
			var originalData = GetTowerDataFromBuild<TowerCollectionKeeper>("TowerItemCollections");
			
			foreach(var collection in originalData) {
				//check if we have a split test here to modify the weights at runtime
				IWeight iw = collection;
				if(lastSplitTestsData != null) {
					if(lastSplitTestsData.HasResource(collection.GetSplitTestResourceNameWeight())) {
						iw.SetWeight(lastSplitTestsData.GetValueFor(collection.GetSplitTestResourceNameWeight(), collection.GetWeight().ToString()).AsInt);
						this.Log("Override WEIGHT from split test"+collection.Slug );
					}
				}
				data.Add(iw);
			}
			// The as cast yields null when WeightUtils returns null or an object of another type.
			return WeightUtils.GetRandomBasedOnWeight(data, seed) as TowerCollectionKeeper;
		}

		public TowerColorPalette GetRandomColorPaletteBasedOnWeight(int seed = 0) {
			var data = new List<IWeight>();
			var originalData = GetTowerDataFromBuild<TowerColorPalette>("TowerColorPalettes");
			
			foreach(var palette in originalData) {
				//check if we have a split test here to modify the weights at runtime
				IWeight iw = palette;
				if(lastSplitTestsData != null) {
					if(lastSplitTestsData.HasResource(palette.GetSplitTestResourceNameWeight())) {
						iw.SetWeight(lastSplitTestsData.GetValueFor(palette.GetSplitTestResourceNameWeight(), palette.GetWeight().ToString()).AsInt);
						this.Log("Override WEIGHT from split test"+palette.Slug );
					}
				}
				data.Add(iw);
			}
			return WeightUtils.GetRandomBasedOnWeight(data, seed) as TowerColorPalette;
		}

		public TowerLayout GetRandomGroundLayoutPrefabBasedOnWeight(int seed = 0) {
			var data = new List<IWeight>();
			var originalData = GetTowerDataFromBuild<GameObject>("TowerLayouts");
			
			foreach(var gamObj in originalData) {
				var layout = gamObj.GetComponent<TowerLayout>();
				// Build calls this for floor 1, so only layouts flagged as possible ground floors
				// qualify.
				if(!layout.mayBeGroundFloor) {
					continue;
				}
				IWeight iw = layout;
				if(lastSplitTestsData != null) {
					if(lastSplitTestsData.HasResource(layout.GetSplitTestResourceNameWeight())) {
						iw.SetWeight(lastSplitTestsData.GetValueFor(layout.GetSplitTestResourceNameWeight(), layout.GetWeight().ToString()).AsInt);
						this.Log("Override WEIGHT from split test"+layout.Slug );
					}
				}
				data.Add(iw);
			}

			return WeightUtils.GetRandomBasedOnWeight(data, seed) as TowerLayout;
		}

		public TowerLayout GetRandomFloorLayoutPrefabBasedOnWeight(FloorStairPosition previousStairPosition, int seed = 0) {
			var data = new List<IWeight>();
			var originalData = GetTowerDataFromBuild<GameObject>("TowerLayouts");

			foreach(var gamObj in originalData) {
				var layout = gamObj.GetComponent<TowerLayout>();
				//ground floor doesn't count as we can't have already a ground floor
				if(layout.mayBeGroundFloor) {
					continue;
				}
				//compare the previous stairs and current stair position to avoid continuous stair mirrors
				if(layout.previousStairPosition != previousStairPosition) {
					continue;
				}

				// Example: if the floor below ends with stairs at P, a candidate needs P as its
				// previousStairPosition and a myStairPosition other than P.
				if(layout.myStairPosition == previousStairPosition) {
					continue;
				}
				IWeight iw = layout;
				
				if(lastSplitTestsData != null) {
					if(lastSplitTestsData.HasResource(layout.GetSplitTestResourceNameWeight())) {
						iw.SetWeight(lastSplitTestsData.GetValueFor(layout.GetSplitTestResourceNameWeight(), layout.GetWeight().ToString()).AsInt);
						this.Log("Override WEIGHT from split test"+layout.Slug );
					}
				}

				data.Add(iw);
			}

			return WeightUtils.GetRandomBasedOnWeight(data, seed) as TowerLayout;
		}

		/// <summary>
		/// Collects the distinct resources of type T from every skin of the named build feature, in
		/// first-seen order. Null resources are logged and skipped.
		/// </summary>
		public List<T> GetTowerDataFromBuild<T>(string magicSkinFeatureName) where T:UnityEngine.Object {
			var data = new List<T>();

			var mainInventory = ResourceLoader.GetFeatureInBuild(new FeatureSkinElementSlugs(magicSkinFeatureName));
			foreach(var skin in mainInventory.Skins) {
				foreach(var carpetResource in skin.Resources) {
					if(carpetResource.resource == null) {
						Debug.LogError("null resource "+ carpetResource.slug);
						continue;
					}
					// A resource that is not a T throws InvalidCastException here instead of being
					// skipped.
					var t = (T)carpetResource.resource;
					if(data.Contains(t)) {
						continue;
					}
					data.Add(t);
				}
			}
			return data;
		}
	}
}
