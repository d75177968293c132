using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using static Jalbelio.Events.XPromoChannel;

namespace Jalbelio.Diamonds
{
    /// <summary>
    /// Class for decising the shop type we open, recognizing the last opened shop etc ...
    /// </summary>
    public class DiamondShopManager : MHObject, IShopManager
    {
        /// <summary>
        /// Holds last openes shop.
        /// </summary>
        private ShopModel lastOpenedShop;
        /// <summary>
        /// This flag is set once in the constructor and never changed afterwards.
        /// </summary>
        private bool hasConvertMagicDuringRound;

        /// <summary>
        /// Contructor that adds listent to event bus
        /// </summary>
        public DiamondShopManager(bool hasConvertMagicDuringRound)
        {
            this.hasConvertMagicDuringRound = hasConvertMagicDuringRound;

            //Listen for App Events
            AttachListeners();

            // The manager announces itself as the IShopManager provider only after its own
            // listeners are attached.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IShopManager>(this));
        }

        /// <summary>
        /// Returns the last opened shop model.
        /// </summary>
        /// <returns>The last opened shop.</returns>
        public ShopModel GetLastOpenedShop()
        {
            return lastOpenedShop;
        }

        /// <summary>
        /// Checks if the conditions to open the possitive convert shop are met
        /// </summary>
        /// <returns>True if conditions are met, false if conditions are not met</returns>
        public bool CanOpenConvertShopDuringRound()
        {
            //dont allow if this game dont have this option
            if (!hasConvertMagicDuringRound)
            {
                return false;
            }

            // If a callback below never runs, its value keeps this default: 0 diamonds, 0 magic,
            // and no conversion possible.
            int currentDiamonds = 0;
            int curentMagic = 0;
            bool hasEnoughDiamondsForMagic = false;

            //Get the user available diamonds
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Diamonds>(diamonds => { currentDiamonds = diamonds; }));

            //Get the user available magic
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Magic>(magics => { curentMagic = magics; }));

            //Check if the user has enough diamonds for magic
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>>>
                (this, ev => { hasEnoughDiamondsForMagic = ev.instance.CanConvertAtLeastOne(currentDiamonds); });

            // True only when magic is used up and the diamonds cover at least one conversion. For
            // example, 0 magic with enough diamonds gives true, and 1 magic gives false.
            return curentMagic <= 0 && hasEnoughDiamondsForMagic;
        }

        /// <summary>
        /// Gets the proper shop to open that the user can actually buy
        /// </summary>
        public ShopType GetValidShopToOpen()
        {
            // userManager stays null unless the provider callback runs before it is read below.
            UserManager userManager = null;

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev =>
            {
                userManager = ev.instance;
            });

            int currentDiamonds = 0;
            int curentMagic = 0;
            bool hasEnoughDiamondsForMagic = false;

            //Get the user available diamonds
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Diamonds>(diamonds => { currentDiamonds = diamonds; }));

            //Get the user available magic
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Magic>(magics => { curentMagic = magics; }));

            //Check if the user has enough diamonds for magic
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>>>
                (this, ev => { hasEnoughDiamondsForMagic = ev.instance.CanConvertAtLeastOne(currentDiamonds); });

            ShopType returnedShopToOpen;
            // This is true when the user has no magic and cannot convert diamonds into any.
            bool isShopZeroOrWelcome = curentMagic <= 0 && !hasEnoughDiamondsForMagic;
            // With &&, userManager is only read when the welcome shop can be shown. Non-payers
            // then get the welcome shop, and everyone else gets the zero shop.
            if (isShopZeroOrWelcome)
            {
                //if WelcomePackageShop can be shown -> open WelcomePackageShop instead of ZeroMagicShop
                if (WelcomePackageShop.CanShowWelcomeShop() && userManager.UserPayingStatus == PayingStatus.nonPayer)
                {
                    returnedShopToOpen = ShopType.welcomeShop;
                }
                else
                {
                    returnedShopToOpen = ShopType.zeroShop;
                }
            }
            else
            {
                // Any magic left, or enough diamonds for one conversion, leads to the default
                // shop.
                returnedShopToOpen = ShopType.defaultShop;
            }

            return returnedShopToOpen;
        }

        /// <summary>
        /// Attach magic shop listeners.
        /// </summary>
        private void AttachListeners()
        {
            // Three of these events overwrite lastOpenedShop, so whichever arrived last wins.
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopFinished);
            EventBus.Instance.AddListener<XPromoSaleOpened>(this, AtXpromoLogEvent);
            EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, AtConvertDuringRoundEvent);
        }

        /// <summary>
        /// Save the last opened shop in the model.
        /// </summary>
        /// <param name="e">Sent event from Shop Module.</param>
        private void AtShopOpened(ShopChannel.ShopModalOpened e)
        {
            // This is overwritten by every shop open, XPromo sale or convert-during-round event.
            lastOpenedShop = e.shopModel;
        }

        /// <summary>
        /// Called when the shop modal finishes.
        /// </summary>
        /// <param name="e">Sent event from Shop Module.</param>
        private void AtShopFinished(ShopChannel.ShopModalFinished e)
        {
        }

        /// <summary>
        /// Called on XPromo Sale opened.
        /// </summary>
        /// <param name="e"> The event .</param>
        private void AtXpromoLogEvent(XPromoSaleOpened e)
        {
            lastOpenedShop = e.shopModel;
        }


        /// <summary>
        /// Called on Convert During Round Opened.
        /// </summary>
        /// <param name="e"></param>
        private void AtConvertDuringRoundEvent(ShopChannel.ConvertDuringRoundOpened e)
        {
            lastOpenedShop = e.shopModel;
        }        
    }
}
