/*
 * The view model forwards Close to the XPromoInterstitialModal on the same object.
 * XpromoModalPooledResource snapshots its Image and Button state when a banner uses it. When an
 * XPromoClosed event names that same banner, it restores the state, strips the extra components
 * and returns the object to PoolManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CrossPromo
{
    public class XPromoInterstitialViewModel : Jalbelio.Base.MHMonoBehaviour
    {
        XPromoInterstitialModal xPromoModal;

        void Start()
        {
            // Looked up once in Start; if no modal component is present then, Close does nothing.
            xPromoModal = GetComponent<XPromoInterstitialModal>();
        }

        public void Close()
        {
            if(xPromoModal != null)
            {
                xPromoModal.Close();
            }
        }
    }
}

#region XpromoModalPooledResource
public class XpromoModalPooledResource : Jalbelio.Base.MHMonoBehaviour, IPoolRelease
{
    Banner banner;
    Image imageComponent;
    Sprite originalSprite;
    Image.Type originalSpriteType;
    Color imageOriginalColor;
    Button buttonComponent;
    Sprite originalButtonPressedSprite;

    /// <summary>
    /// Call when the pooled object is taken for a banner. It saves the sprite, image type, colour
    /// and pressed sprite that ReleaseObject restores later.
    /// </summary>
    public void SetUsed(Banner banner)
    {
        this.banner = banner;
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoClosed>(this, XPromoClosed);

        imageComponent = GetComponent<Image>();
        if (imageComponent != null)
        {
            originalSprite = imageComponent.sprite;
            originalSpriteType = imageComponent.type;
            imageOriginalColor = imageComponent.color;

        }
        buttonComponent = GetComponent<Button>();
        if (buttonComponent != null)
        {
            originalButtonPressedSprite = buttonComponent.spriteState.pressedSprite;
        }
    }

    private void XPromoClosed(Jalbelio.Events.XPromoChannel.XPromoClosed e)
    {
        // Compares by reference, so only elements bound to the closed banner object are released.
        if(e.banner == banner)
        {
            ReleaseObject();
        }
    }

    public void ReleaseObject()
    {
        // Listeners are removed first, so a second XPromoClosed for the same banner does not
        // release the object twice.
        Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);

        if (imageComponent != null)
        {
            imageComponent.sprite = originalSprite;
            imageComponent.type = originalSpriteType;
            imageComponent.color = imageOriginalColor;
        }
        if (buttonComponent != null)
        {
            SpriteState spriteState = buttonComponent.spriteState;
            spriteState.pressedSprite = originalButtonPressedSprite;
            buttonComponent.spriteState = spriteState;
        }
        
        if (this == null)
        {
            Debug.LogError("XpromoModalPooledResource comp was destroyed before XpromoClosed");
            return;
        }
        if(gameObject == null)
        {
            Debug.LogError("XpromoModalPooledResource GO was destroyed before XpromoClosed");
            return;
        }
        // XPromoClickHandler components and any RibbonViewModel child are destroyed, so the pooled
        // object is reused without them.
        XPromoClickHandler[] xpch = GetComponents<XPromoClickHandler>();

        if (xpch != null && xpch.Length > 0)
        {
            for (int i = 0; i < xpch.Length; i++)
            {
                Destroy(xpch[i]);
            }
        }

        var ribbonViewModel = GetComponentInChildren<RibbonViewModel>();
        if(ribbonViewModel)
        {
            Destroy(ribbonViewModel.gameObject);
        }

        // After returning to the pool, the scale, banner reference and Text content are reset for
        // the next user.
        PoolManager.ReleaseObject(gameObject);
        transform.localScale = Vector3.one;
        banner = null;

        Text text = GetComponent<Text>();
        if (text != null)
        {
            text.text = string.Empty;
        }
    }

    private void OnDestroy()
    {
        Debug.LogWarning("TODO banners should put the objects back to pool");
        // Drops the bus subscriptions and the banner reference when the component is destroyed
        // outside ReleaseObject.
        Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        banner = null;
    }
}
#endregion
