/*
 * A navigation node that opens the quests modal. It is valid only once each time openAtNextCall
 * has been set, and it requests no extra resources.
 */
using UnityEngine;
using UnityEngine.Events;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
    public class QuestsNode : Node
    {
	    protected bool openAtNextCall;
		
		public QuestsNode()
		{
		}

	    public override bool IsValid(object args)
		{
			// The flag is cleared on use, so one setting allows exactly one opening.
			if (openAtNextCall)
			{
				openAtNextCall = false;
				return true;
			}
			return false;
		}

		public override void Attach(MHScreen screen, object args)
		{			
			AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "modal", null), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{
		}
		
        public override string GetFeatureSlug()
        {
            return "Quests";
        }

	    public override NodeResources GetResourcePaths()
	    {
	        return new NodeResources();
	    }
	}
}
