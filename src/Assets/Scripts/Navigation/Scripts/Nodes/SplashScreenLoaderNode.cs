/*
 * A navigation node that can be entered only once. Attach stores the screen and opens the "modal"
 * resource as a modal. Deattach sets shown, after which IsValid returns false.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Navigation;

namespace Jalbelio.Navigation
{
	public class SplashScreenLoaderNode : Node
	{
        private bool shown = false;

		public override bool IsValid(System.Object args)
		{
			return !shown;
		}

        public override void Attach(MHScreen screen, System.Object args)
        {
            this.screen = screen;
            AttachModalWithCallback(GetResourceSlug("modal"), screen);
        }

        public override void Deattach(MHScreen screen, System.Object args)
        {
            shown = true;
        }

        public override string GetFeatureSlug()
		{
            return "SplashScreenLoader";
		}
	}
}
