/*
 * Navigation node for the rate prompt, attached without enter or exit transitions.
 */
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
    public class RateUsNode : Node
    {
        public override bool IsValid(object args) {
            // A bool argument decides on its own, bypassing the module and the shown flag.
            // Otherwise the module must exist and be enabled, and RateHelper must report that the
            // prompt was never shown.
            if (args is bool) {
                return (bool) args;
            }

            RateUsScreenMHModule rateModule = Jalbelio.Base.MHObject.GetMHModule<RateUsScreenMHModule>();

            if (rateModule == null || !rateModule.enabled.AsBool) {
                return false;
            }

            return !(RateHelper.WasRateModalShown());
        }

        public override void Attach(MHScreen screen, object args) {
            this.ignoreEnterTransition = true;
            this.ignoreExitTransition = true;
            this.AttachModalWithCallback(GetResourceSlug("RateUs"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "RateUsModal";
        }
    }
}
