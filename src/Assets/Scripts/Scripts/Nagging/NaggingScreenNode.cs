/*
 * Navigation node that decides whether the nagging modal opens, using the NaggingManager instance
 * it receives through the event bus.
 */
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using System;
using UnityEngine;
namespace Jalbelio.Navigation
{
	public class NaggingScreenNode : Node {

		AlraVex.NaggingManager naggingManager;
		bool isStartApp = true;

		public NaggingScreenNode(){
			EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.NaggingManager> >(this,(ProviderRequestAsync<AlraVex.NaggingManager> ev) => {
				naggingManager = ev.instance;
			});
		}
		public override bool IsValid (object args)
		{
			try{
				// A true argument forces the screen. A false or null argument falls through, and a
				// non-bool argument throws here, is logged, and also falls through.
				if(args != null && (bool)args){
					return true;
				}
			}catch(InvalidCastException e){
				Logger.Warn("Nagging screen args not null but could not cast to bool! "+e.Message);
			}
			// Without forcing, only the first check after construction consults the manager and
			// later checks return false. A check made before the manager arrives also returns
			// false and uses up that chance.
			if(!isStartApp){return false;}
			isStartApp = false;

			bool shouldShowNagginScreen = false;
			if(naggingManager != null){
				shouldShowNagginScreen = naggingManager.shouldShowNaggingScreen;
			}
			return shouldShowNagginScreen;
        }

        public override void Attach(MHScreen screen, object args)
        {
			AttachModalWithCallback(GetResourceSlug("NaggingScreen"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "NaggingModal";
        }

	}
}
