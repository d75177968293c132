/*
 * Screen used for cross-promo interstitials. Every constructor passes false to the base, and the
 * args overload also stores its args.
 */
using UnityEngine;
using Jalbelio.Navigation;

namespace CrossPromo
{
    public class XPromoInterstitialScreen : MHScreen
    {
        public XPromoInterstitialScreen() : base(false)
        {

        }

        public XPromoInterstitialScreen(Jalbelio.Navigation.Manager.ScreenType screenType) : base(false, screenType)
        {

        }

        public XPromoInterstitialScreen(Jalbelio.Navigation.Manager.ScreenType screenType, object args) : base(false, screenType)
        {
            this.args = args;
        }
    }
}
