/*
 * Tracks the last shop that was opened and picks which shop to open from the player's magic
 * balance. The constructor registers the bus listeners and publishes this object as the
 * IShopManager provider. GetValidShopToOpen gathers the UserManager and the magic balance through
 * bus callbacks, then chooses the shop from the results.
 */
using static GameChannel;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.SplitTests;
using static Jalbelio.SplitTests.SplitTestChannel;
using DRADAFEN;

namespace AlraVex
{
    public class MagicShopManager : MHObject, IShopManager
    {
        ShopModel lastOpenedShop;

        public MagicShopManager() : base()
        {
            AttachListeners();
            EventBus.Instance.Publish(new ProviderRequestAsync<IShopManager>(this));
        }

        public bool CanOpenConvertShopDuringRound()
        {
            return false;
        }

        public ShopModel GetLastOpenedShop()
        {
            return lastOpenedShop;
        }

        public ShopType GetValidShopToOpen()
        {
            UserManager userManager = null;
            // userManager is read right after this call, so the choice below only sees it if the
            // bus invokes this listener during AddListener.
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this,(ev) => {
                userManager = ev.instance;
            });

            int currentMagic = 0;
            // currentMagic stays 0 unless the callback runs inside Publish.
            EventBus.Instance.Publish(new Jalbelio.Currencies.CurrenciesChannel.GetAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(
                new Jalbelio.Currencies.CurrenciesChannel.UserAvailableCurrency((int magic) =>
                {
                    currentMagic = magic;
                })));
            
            ShopType shop;
            // A balance of 0 gives the welcome shop to a non-payer who can still see it, and the
            // zero shop otherwise. Any other balance opens the default shop.
            if (currentMagic == 0)
            {
                if (WelcomePackageShop.CanShowWelcomeShop() && userManager.UserPayingStatus == PayingStatus.nonPayer)
                {
                    shop = ShopType.welcomeShop;
                } else
                {
                    shop = ShopType.zeroShop;
                }
                
            } else
            {
                shop = ShopType.defaultShop;
            }

            return shop;
        }

        void AttachListeners ()
        {
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopFinished);
            EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoSaleOpened>(this, AtXpromoLogEvent);
        }

        void AtShopOpened(ShopChannel.ShopModalOpened e)
        {
            // Both regular shop opens and cross-promo sale opens overwrite lastOpenedShop, and
            // nothing here clears it.
            lastOpenedShop = e.shopModel;
        }

        void AtShopFinished(ShopChannel.ShopModalFinished e)
        {
        }

        void AtXpromoLogEvent(Jalbelio.Events.XPromoChannel.XPromoSaleOpened e)
        {
            lastOpenedShop = e.shopModel;
        }
    }
}
