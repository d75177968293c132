using Jalbelio.AdsFree;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using DRADAFEN;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    //This class binds the product item with its information.
    // This class cannot have a pool, because ProductItem has a pool and every time they want to create one, they use 2 objects.
    public class CurrencyPackageVM : BasePackageVM, IPoolRelease
    {
        private Image packImage;
        private RawImage packImageTexture;
        public GameObject buttonLoading;
        public GameObject buttonBuyText;
        private Text priceText;
        private Text quantityText;
        private GameObject bestValueTagGO;
        private RawImage tagRawImage;
        private Text bestValueTagText;

        private bool stillLoading = true;

        // init UI components
        protected override void MySpecialInit()
        {
            // packImage
            packImage = transform.Find("PackImage").GetComponent<Image>();
            // The same PackImage child is searched for both an Image and a RawImage. Each
            // SetProductImageSprite overload writes to only one of them.
            packImageTexture = transform.Find("PackImage").GetComponent<RawImage>();

            if (buttonLoading == null) buttonLoading = transform.Find("Button/Loading").gameObject;
            if (buttonBuyText == null) buttonBuyText = transform.Find("Button/BuyText").gameObject;
            // price
            priceText = transform.Find("Price").GetComponent<Text>();

            // quantity
            quantityText = transform.Find("TextQuantity").GetComponent<Text>();

            // BestValueTag on product
            Transform bestValTrans = transform.Find("TagBestValue");
            // TagBestValue is optional. Without it the tag fields stay null, and ReleaseObject
            // checks for that.
            if (bestValTrans != null)
            {
                bestValueTagGO = bestValTrans.gameObject;
                tagRawImage = bestValueTagGO.GetComponent<RawImage>();
                bestValueTagText = bestValueTagGO.transform.Find("TagText").GetComponent<Text>();
            }
        }

        public void AttachPackage(CurrencyPackage product)
        {
            // Init fills the lookups that Update_UI_ProductInfo and ShouldBeLoading use.
            Init(); // sometimes this invokes before Awake, so we call Init() manually
            package = product; //pass the reference of the base class (CurrencyPackage) to this
            Update_UI_ProductInfo();
            // The loading state holds until the PackagesStatus callback calls
            // ShouldBeLoading(false), which refreshes the info again.
            ShouldBeLoading(true);

            // When PackageManager is ready, and this package is set, we can remove loading
            EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () => ShouldBeLoading(false)));
        }

        /// <summary>
        /// Set quantity based on product.
        /// </summary>
        public void SetProductBasedOnQuantity(int quantity)
        {
            packageQunatity = quantity;
            quantityText.text = packageQunatity.ToString();

            // A quantity of 0 or less locks both buttons. A positive quantity clears any lock,
            // including one set by PurchaseStart.
            clickLock = packageQunatity > 0 ? string.Empty : "Clicklock - quantity 0";
        }

        /// <summary>
        /// Set sprite for product.
        /// <param name="img">package UI component.</param>
        /// </summary>
        public void SetProductImageSprite(Sprite img)
        {
            packImage.sprite = img;
            packImage.SetNativeSize();
        }

        /// <summary>
        /// Set sprite for product.
        /// <param name="img">sprite image.</param>
        /// </summary>
        public void SetProductImageSprite(Texture img)
        {
            packImageTexture.texture = img;
            packImageTexture.SetNativeSize();
        }

        /// <summary>
        /// Changes color pf button and text of button, depending on loading game
        /// <param name="isLoading">true if loading game</param>
        /// </summary>
        public void ShouldBeLoading(bool isLoading)
        {
            // Unity's == null is true for a destroyed object, even when the reference is still
            // held.
            if (this == null) return;
            stillLoading = isLoading;
            buttonLoading.SetActive(isLoading);
            // This disables the Button component apart from interactable, which clickLock
            // controls. Taps on the clickable area during loading are dropped by BuyProduct.
            buyButton.enabled = !isLoading;
            buttonBuyText.SetActive(!isLoading);

            if (!isLoading)
                Update_UI_ProductInfo();
        }

        /// <summary>
        /// Activate a tags on the product
        /// </summary>
        public void EnableTagOnProduct(ICollection<CurrencyPackage.TagType> types)
        {
            // A null or empty collection leaves every tag as it is.
            if (types == null || types.Count == 0) return;
            foreach (var type in types)
                EnableTagOnProduct(type);
        }

        public void EnableTagOnProduct(CurrencyPackage.TagType type)
        {
            switch (type)
            {
                case CurrencyPackage.TagType.BestValue:
                    {
                        tagRawImage.texture = ResourceLoader.GetSkinAsset<Texture>(new FeatureSkinElementSlugs("ShopModals", "TagBestValue", null));
                        bestValueTagText.text = Language.Get("BEST_VALUE");
                    }
                    break;

                case CurrencyPackage.TagType.MostPopular:
                    {
                        tagRawImage.texture = ResourceLoader.GetSkinAsset<Texture>(new FeatureSkinElementSlugs("ShopModals", "TagMostPopular", null));
                        bestValueTagText.text = Language.Get("MOST_POPULAR");
                    }
                    break;

                default:
                    {
                        Debug.LogError("EnableTagOnProduct doesn't know how to handle " + type);
                    }
                    break;
            }

            bestValueTagGO.SetActive(true);
        }

        /// <summary>
        /// Update product info on UI.
        /// </summary>
        private void Update_UI_ProductInfo()
        {
            try
            {
                if (this == null || gameObject == null)
                {
                    Debug.LogWarning("Ignore UpdateUI because this GO is deleted");
                    return;
                }

                if (!initialized)
                {
                    Debug.LogError("Update_UI_ProductInfo before initialized");
                    return;
                }

                // The price is set before the product lookup, so a package without a product still
                // shows its price.
                priceText.text = package.displayPrice;

                IAPProduct iapProduct = package.GetFirstProduct();
                if (iapProduct == null)
                {
                    throw new UnityException("Package " + package.ToString() + " does not have a product.");
                }

                // For PiggyBank products the quantity, and with it the click lock, is left
                // unchanged.
                if (iapProduct.GetCurrencyName() != CurrencyName.PiggyBank)
                {
                    SetProductBasedOnQuantity(iapProduct.GetQuantity());
                }
            }
            catch (Exception err)
            {
                // Every error is logged and not rethrown, so callers such as AttachPackage carry
                // on.
                Debug.LogException(err);
            }
        }

        protected override void BuyProduct()
        {
            this.Log("CurrencyPackageVM", "buy product -> stillLoading : " + stillLoading);
            // Taps while loading are ignored entirely; they are not queued.
            if (stillLoading) return;

            if (clickLock.Length > 0)
            {
                this.Log("Ignore click on buy - because we have lock " + clickLock);
                return;
            }

            if (callback == null)
            {
                // The throttle is built once and reused, so repeated taps share its throttleTime.
                // ReleaseObject drops it. The lambda reads package when it fires, not when it is
                // built.
                callback = new ThrottleCallback(() =>
                {
                    EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package));
                }, "BuyProduct");
                callback.throttleTime = 1f;
            }

            callback.Trigger();
        }

        /// <summary>
        /// releases the item
        /// </summary>
        public void ReleaseObject()
        {
            stillLoading = false;
            package = null;
            callback = null;

            //remove all action on button
            buyButton.onClick.RemoveAllListeners();
            clickableArea.onClick.RemoveAllListeners();

            // reset BestValueTag
            if (bestValueTagGO != null)
                bestValueTagGO.SetActive(false);
            buttonLoading.SetActive(false);
            buttonBuyText.SetActive(true);
            // reset clicklock first
            clickLock = string.Empty;

            // reset state to not initialized
            initialized = false;

            EventBus.Instance.RemoveAllListeners(this);

            // The object goes back to the pool only after all of its state has been reset.
            PoolManager.ReleaseObject(gameObject);
        }
    }
}
