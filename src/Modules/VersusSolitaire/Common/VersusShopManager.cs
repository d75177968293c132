/*
 * Shop manager for the versus game: it offers itself as the IShopManager provider on creation,
 * records the model of each shop modal that opens, always picks the default shop, and never allows
 * the convert shop during a round.
 */
using DRADAFEN;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.VersusSolitaire {
    public class VersusShopManager : MHObject, AlraVex.IShopManager {

        ShopModel lastOpenedShop;

        public VersusShopManager() {
            AttachListeners();

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<AlraVex.IShopManager>(this));
        }

        public ShopModel GetLastOpenedShop() {
            return lastOpenedShop;
        }

        public DRADAFEN.ShopType GetValidShopToOpen() {
            return DRADAFEN.ShopType.defaultShop;
        }

        private void AttachListeners() {
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
        }

        private void AtShopOpened(ShopChannel.ShopModalOpened e) {
            lastOpenedShop = e.shopModel;
        }

        public bool CanOpenConvertShopDuringRound() {
            return false;
        }
    }
}
