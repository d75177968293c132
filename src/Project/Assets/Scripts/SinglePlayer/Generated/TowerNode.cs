/*
 * Navigation node for the tower modal. Attach shows the TowerModal resource and listens for the
 * curtain end-game animation, closing this node's screen when the result is a loss, and Deattach
 * removes every listener this node added. GetResourcePaths builds a preload list from the tower
 * manager office, adding each tower layout and every prefab of every item collection as pooled
 * resources with a count of 1. When no office is obtained, it logs an error and returns an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Exception = System.Exception;
using Jalbelio;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Tower;


namespace Jalbelio.Navigation {

public class TowerNode : Node {

	public TowerNode() : base () {
   		
	}

	public override bool IsValid(object args) {
		return true;
	}

	public override void Attach(MHScreen screen, object args) {
		this.AttachModalWithCallback(this.GetResourceSlug("TowerModal"), screen);
		EventBus.Instance.AddListener<TowerChannel.TowerCourtainEndGameAnimationFinished>(this, this.AtTheTowerAnimationFinished);
	}

	public override void Deattach(MHScreen screen, object args) {
		EventBus.Instance.RemoveAllListeners(this);
	}

	public override string GetFeatureSlug() {
		return @"TowerModal";
	}

	private void AtTournamentFinished(TournamentChannel.TournamentEnded e) {
		
	}

	private void AtTheTowerAnimationFinished(TowerChannel.TowerCourtainEndGameAnimationFinished e) {
		if (e.gameResult.IsAnyLose()) { // All Lost case, we dont get to the Winning animation
			eventBus.Publish(new NavigationChannel.Close(screen));
		}
	}

	public override NodeResources GetResourcePaths() {
		var list = new List<ResourceOptions>();

		TowerManagerOffice office = null;
		// office is set only if the handler runs inside this AddListener call; otherwise the null
		// check below logs the error and no tower assets are listed.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, delegate (StickyChannel.ProviderRequestAsync<TowerManagerOffice> ev) {
			office = ev.instance;
		});
		if (office == null) {
			Debug.LogError("Cannot preload tower background assets, the game will be slow first rounds.");
		} else {
			foreach (GameObject o in office.GetTowerDataFromBuild<GameObject>("TowerLayouts")) {
				list.Add (new ResourceOptions (new FeatureSkinElementSlugs (o), ResourceType.Pooled, 1));
			}

			foreach (TowerCollectionKeeper keeper in office.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerItemCollections")) {
				// Every prefab is listed under each slot it appears in, so a prefab cached for
				// several slots is added more than once.
				foreach (Jalbelio.Tower.Container slot in keeper.cachePrefabBySlot.Keys) {
					foreach (GameObject p in keeper.cachePrefabBySlot[slot]) {
						list.Add (new ResourceOptions (new FeatureSkinElementSlugs (p), ResourceType.Pooled, 1));
					}
				}
			}

		}

		return new NodeResources(list); 
	}
}

} // end of Jalbelio.Navigation
