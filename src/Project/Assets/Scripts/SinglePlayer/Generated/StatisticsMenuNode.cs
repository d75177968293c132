/*
 * Navigation node for the statistics menu. It is valid for any arguments and attaches the
 * StatisticsModal resource as a modal on the given screen. It does nothing on detach, and it
 * declares that same modal as its one required resource with a count of 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Exception = System.Exception;
using Jalbelio;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.SinglePlayer;


namespace Jalbelio.Navigation {
public class StatisticsMenuNode : Node {

	public StatisticsMenuNode() : base () {
   		
	}

	public override bool IsValid(object args) {
		return true;
	}

	public override void Attach(MHScreen screen, object args) {
		this.AttachModalWithCallback(this.GetResourceSlug("StatisticsModal"), screen);
	}

	public override void Deattach(MHScreen screen, object args) {
		// NOTHING
	}

	public override string GetFeatureSlug() {
		return @"StatisticsMenu";
	}

	public override NodeResources GetResourcePaths() {
		var list = new List<ResourceOptions>();

		list.Add(new ResourceOptions(this.GetResourceSlug("StatisticsModal"), ResourceType.Required, 1));
		return new NodeResources(list); 
	}
}

} // end of Jalbelio.Navigation
