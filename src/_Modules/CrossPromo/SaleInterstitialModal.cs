using AlraVex;
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace CrossPromo
{
    /// <summary>
    /// The cross-promo interstitial of a sale (type MOBILE_SALE): tapping the banner buys the sale, that is,
    /// opens the shop of the sale packages (BannerManager registered them as ShopType.sale offers).
    /// </summary>
    public class SaleInterstitialModal : XPromoInterstitialModal
    {
        protected bool packageRequested;

        public void BuyPackage()
        {
            if (packageRequested)
            {
                return;
            }
            packageRequested = true;

            DRADAFEN.PayingStatus payingStatus = DRADAFEN.PayingStatus.any;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => payingStatus = e.instance.UserPayingStatus);
            EventBus.Instance.RemoveAllListeners<StickyChannel.ProviderRequestAsync<UserManager>>(this);

            var shopModel = new ShopModel(DRADAFEN.ShopType.sale, DRADAFEN.OfferType.sale, payingStatus);
            EventBus.Instance.Publish(new XPromoChannel.XPromoSaleOpened(shopModel));

            Close();
            EventBus.Instance.Publish(new NavigationChannel.Open(new AlraVex.MHNavigationChannel.MagicShopScreen(Manager.ScreenType.Modal), DRADAFEN.ShopType.sale));
        }
    }
}
