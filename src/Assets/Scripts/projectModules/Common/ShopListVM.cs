/*
 * Builds the shop list's row views from a shop model and reports where a currency pack came from
 * when one is bought or claimed. Attaching a model subscribes to purchase and daily-reward events,
 * then spawns one pooled row per package across frames and keeps a package-to-row map. Purchase
 * and claim handlers look up the row for the package and publish its world position with a flag
 * for whether the pack was a daily free one. Destroying the component releases the model's
 * listeners, its own listeners and the pooled rows.
 */
using System;
using UnityEngine;
using Jalbelio;
using System.Collections.Generic;
using AlraVex;
using DRADAFEN;
using Jalbelio.Currencies;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Base;

namespace Jalbelio.VersusSolitaire {

    public class ShopListVM : MHMonoBehaviour, IShopListVM {

        /// <summary>
        /// Used only for free rows: a free row at position maxPackages - 1 or later hides its
        /// separator line, so with 5 that means positions 4 and up.
        /// </summary>
        public int maxPackages = 5;
        /// <summary>
        /// Indexed by the count of paid packages seen before the current one, so it needs at least
        /// one entry per paid package.
        /// </summary>
        public Texture[] nonDailyShopProductImagesInOrder;
        public Texture[] separatorsImagesInOrder;

        protected ShopModel model;

        /// <summary>
        /// Maps each package to its spawned row; filled by CreateProductViews and read by
        /// AfterCurrencyReceived and OnDestroy.
        /// </summary>
        private Dictionary<CurrencyPackage, GameObject> packagesGO;

        public ShopListVM() {
        }

        /// <summary>
        /// Listeners are registered before row creation starts; the coroutine then spawns the rows
        /// one per frame.
        /// </summary>
        public void AttachModel(ShopModel model) {
            this.model = model;
            
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown>>(this, AtDailyMagicClaimed);
            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<FreeCoinsCooldown>>(this, AtDailyCoinsClaimed);
            EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown>>(this, AtDailyDiamondsClaimed);

            StartCoroutine(CreateProductViews());
        }

        private void AtPurchaseEnd(IAPChannel.PurchaseEnd e) {

            //If the event has package and is a shopPackage (free packages are childs of PackageFree
            if (e.package.IsStorePackage()) {
                // notValid is handled the same as success, so the pack-received event is still
                // published for it.
                if (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid) {
                    switch (e.package.currencyType) {

                        case Jalbelio.Currencies.CurrencyName.Magic:
                            AfterCurrencyReceived<Currency.Magic>(e.package,false);
                        break;

                        case Jalbelio.Currencies.CurrencyName.Coins:
                            AfterCurrencyReceived<Currency.Coins>(e.package,false);
                        break;

                        case Jalbelio.Currencies.CurrencyName.Diamonds:
                            AfterCurrencyReceived<Currency.Diamonds>(e.package,false);
                        break;

                        default:
                            throw new UnityException("Currency not implemented in shop list VM");
                    }
                }
            }
        }

        private void AtDailyMagicClaimed(CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown> e) {
            AfterCurrencyReceived<Currency.Magic>(e.package,true);
        }

        private void AtDailyCoinsClaimed(CurrenciesChannel.RewardWasClaimed<FreeCoinsCooldown> e) {            
            AfterCurrencyReceived<Currency.Coins>(e.package,true);
        }

        private void AtDailyDiamondsClaimed(CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown> e) {
            AfterCurrencyReceived<Currency.Diamonds>(e.package, true);
        }

        /// <summary>
        /// The package must already have a row in packagesGO; the dictionary indexer throws
        /// KeyNotFoundException otherwise. The published position is the row's world position.
        /// </summary>
        private void AfterCurrencyReceived<T>(CurrencyPackage package, bool isDailyfree) where T:Currency {
            
            Vector3 position = packagesGO[package].transform.position;

            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(position, isDailyfree));
        }

        protected System.Collections.IEnumerator CreateProductViews() {
            List<CurrencyPackage> packages = model.GetPackages();
            this.packagesGO = new Dictionary<CurrencyPackage, GameObject>(packages.Count);

            // The dictionary is created before this check, so an empty model still leaves an empty
            // map behind when the exception is thrown.
            if (packages.Count == 0) {
                throw new UnityException("ShopList but we do not have any package.");
            }

            byte topIndexNonDaily = 0;
            byte topIndexPosition = 0;

            foreach (CurrencyPackage package in packages) {
                // Paid packages advance the sprite counter and free ones do not, while the
                // position counter advances for every package. For [free, paid, paid]: the free
                // row gets sprite 0 (unused) at position 0, and the paid rows get sprites 0 and 1
                // at positions 1 and 2.
                this.packagesGO[package] = this.AddProductViewForPackage(package, package.IsFree() ? topIndexNonDaily : topIndexNonDaily++, topIndexPosition++);
                //We have to wait in order to avoid Serialized field - warning.
                yield return null;
            }
        }

        /// <summary>
        /// Spawns a pooled row from the daily-free or shop product prefab, parents it under this
        /// list, resets its local transform, and configures it through the row's view-model
        /// component.
        /// </summary>
        private GameObject AddProductViewForPackage(CurrencyPackage package, int packageSpriteIndex, byte topIndexPosition) {
            GameObject packageGo;

            if (package.IsFree()) {
                packageGo = PoolManager.SpawnObject( ResourceLoader.LoadPrefab("DailyFreeInShop", "DailyFreePrefab"));
            } else {
                packageGo = PoolManager.SpawnObject( ResourceLoader.LoadPrefab("ShopModals", "ShopProductPrefab"));
            }

            packageGo.gameObject.transform.SetParent(this.transform);
            GameObjectHelper.ResetLocalPositionScaleRotation(packageGo, false);

            if (package.IsFree()) {
                DailyFreeCoinsVM daily = packageGo.GetComponent<DailyFreeCoinsVM>();
                daily.AttachPackage((DailyFreeCoinPackage)package);
                daily.HideSeparatorLine(topIndexPosition >= maxPackages - 1);
            } else {
                CurrencyPackageVM packageVM = packageGo.GetComponent<CurrencyPackageVM>();
                packageVM.AttachPackage(package);
                packageVM.SetProductImageSprite(nonDailyShopProductImagesInOrder[packageSpriteIndex]);

                //Set custom separator if needed
                if (topIndexPosition < separatorsImagesInOrder.Length) {
                    packageVM.SetCustomSeparatorImage(separatorsImagesInOrder[topIndexPosition]);
                } else {
                    packageVM.HideSeparatorLine(true);
                }

                //Enable tag corresponding to the package
                packageVM.EnableTagOnProduct(package.GetTags());
            }
            
            return packageGo;
        }

        public void RemoveListeners() {

            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Cleanup runs in this order: model listeners, then this component's bus listeners, then
        /// rows returned through IPoolRelease where a row has one. Rows without it are only dropped
        /// from the map.
        /// </summary>
        private void OnDestroy() {

            if (model != null) {
                model.RemoveListeners();
                model = null;
            }

            RemoveListeners();
            
            IPoolRelease pool;
            foreach (GameObject go in packagesGO.Values) {
                pool = go.GetComponent<IPoolRelease>();
                if (pool != null) {
                    pool.ReleaseObject();
                }
            }
            packagesGO.Clear();
        }
    }
}
