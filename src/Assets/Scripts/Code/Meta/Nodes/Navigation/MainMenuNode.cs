/*
 * Describes the main menu navigation node, which checks the FTUE "main" flow through an event-bus
 * listener, attaches the menu prefab as a modal on the screen and tells the resource loader which
 * assets to prepare.
 */
using Jalbelio.Events;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Navigation;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using Jalbelio.ResourceLoading;

public class MainMenuNode : Node
{
	public MainMenuNode(){}

	public override bool IsValid (object args)
	{
		// Starts as true and changes only if the listener's callback runs with an FTUE storage
		// instance.
		bool valid = true;
		EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ProviderRequestAsync<IFtueStorage> ev)=>{
			valid = ev.instance.HasFinished("main");
		});
		return valid;
	}

	public override void Attach (MHScreen screen, object args)
	{
		// Uses the same "MainMenuPrefab" element name that GetResourcePaths lists as required.
		AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "MainMenuPrefab"),screen);
	}

	public override void Deattach (MHScreen screen, object args)
	{
	}
	    
	    /* use this to tell ResourceManager which assets are needed */
	public override NodeResources GetResourcePaths()
	{
    	List<ResourceOptions> list = new List<ResourceOptions>();
    		list.Add(new ResourceOptions(GetResourceSlug("MainMenuPrefab"), ResourceType.Required));
    		
    		list.Add(new ResourceOptions(new FeatureSkinElementSlugs("MainMenuExtras", "ExtrasBtn"), ResourceType.Required));

    		// The login and logout elements are pooled, not required.
    		list.Add(new ResourceOptions(new FeatureSkinElementSlugs("MainMenuExtras", "FacebookLogin"), ResourceType.Pooled));
    		list.Add(new ResourceOptions(new FeatureSkinElementSlugs("MainMenuExtras", "FacebookLogout"), ResourceType.Pooled));
        return new NodeResources(list);
	}

	public override string GetFeatureSlug ()
	{
		return "MainMenuModal";
	}
}
