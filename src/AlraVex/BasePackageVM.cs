/*
 * Base view-model for one purchasable currency pack row in a shop screen. Init runs once: it
 * resolves the buy button, clickable area and separator, points both buttons at the subclass's
 * BuyProduct, subscribes to purchase and rewarded-ad events on the event bus, and then calls
 * MySpecialInit. clickLock holds a reason string that is set while a purchase or ad watch is
 * running and cleared when a purchase ends. Every write to it recomputes whether the buttons can
 * be clicked.
 */
using Jalbelio.AdsFree;
using Jalbelio.Base;
using Jalbelio.Events;
using DRADAFEN;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public abstract class BasePackageVM : MHMonoBehaviour
    {
        protected CurrencyPackage package;
        protected ThrottleCallback callback;

        public Text quantity;
        public Button clickableArea;
        public Button buyButton; // set public so I can change it in XPromoCurrencyShopPageVM
        protected GameObject packSeperator;
        protected int packageQunatity = 0;
        protected bool initialized;

        protected string _clickLock = string.Empty;

        protected string clickLock
        {
            get { return _clickLock; }
            set
            {
                _clickLock = value;
                Button button = buyButton;
                // Both buttons are enabled only when the lock string is empty and the quantity is
                // positive. For example, an empty lock with quantity 0 still disables them. The
                // setter uses both button fields, so it needs Init to have run first.
                bool newEnable = (_clickLock.Length == 0 && packageQunatity > 0);
                clickableArea.interactable = newEnable;
                button.interactable = newEnable;
            }
        }

        protected void Init()
        { 
            // Guards against double setup when HideSeparatorLine or a subclass calls Init before
            // Awake does.
            if (initialized) return;
            initialized = true;

            // References assigned in the inspector win; otherwise children named "Button" and
            // "ClickableArea" are used.
            if (buyButton == null) buyButton = transform.Find("Button").GetComponent<Button>();
            if (clickableArea == null) clickableArea = transform.Find("ClickableArea").GetComponent<Button>();
            packSeperator = transform.Find("PackSeparator").gameObject;

            clickableArea.onClick.AddListener(BuyProduct);
            buyButton.onClick.AddListener(BuyProduct);

            EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
            EventBus.Instance.AddListener<RewardedAdChannel.WatchStart>(this, AtWatchStart);
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
            // Runs last so the subclass setup can rely on the buttons and listeners already being
            // in place.
            MySpecialInit();
        }

        protected void AtWatchStart(RewardedAdChannel.WatchStart ev)
        {
            clickLock = "AdsFreeStartWatch ";
        }

        protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
        {
            // The text only has to be non-empty to lock; the package name is included for logging.
            clickLock = "PurchaseStart " + e.package.ToString();
        }

        protected virtual void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            // Any purchase end clears the lock, whichever package was bought.
            clickLock = string.Empty;
        }

        public CurrencyPackage GetModel()
        {
            return package;
        }

        public void HideSeparatorLine(bool isLastPack)
        {
            Init(); // sometimes this invokes before Awake, so we call Init() manually
            if (packSeperator != null)
                packSeperator.SetActive(!isLastPack);
        }

        public void SetCustomSeparatorImage(Texture image)
        {
            packSeperator.GetComponent<RawImage>().texture = image;
        }

        protected abstract void MySpecialInit();
        protected abstract void BuyProduct();
    }
}
