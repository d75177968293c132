/*
 * Toggles a shop help bubble on click and closes it when the object loses selection. Clicks pass
 * through a throttle before AtTouch flips the state, publishes tournament and shop events and
 * restarts every tween tagged INFO_BUBBLE_IN or INFO_BUBBLE_OUT. While the bubble is open, the
 * modal close button found by name is disabled. It is enabled again when an out tween completes.
 */
using DG.Tweening;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class InfoBubbleClickHandler : MonoBehaviour,  IPointerClickHandler, IDeselectHandler
{
    private bool bubbleIsOpened;
    protected ThrottleCallback eventTrigger;
    private GameObject closeButton;
    
    private ShopModel shopModel;

    void Start()
    {
        // Looked up by name once; if no such object exists, the enable and disable calls below do
        // nothing.
        closeButton = GameObject.Find("CloseModalButton");
        eventTrigger = new ThrottleCallback(AtTouch, "InfoBubbleClickHandler");
        // Clicks inside the 0.5 throttle window collapse into one, so a double tap does not open
        // and immediately close the bubble.
        eventTrigger.throttleTime = 0.5f;
    }

    private void StartInAnimations()
    {
        var list = DOTween.TweensById("INFO_BUBBLE_IN");
        foreach (var tween in list)
        {
            // Restart(true) replays each tween from its beginning, including its delay.
            tween.Restart(true);
        }
        
        bubbleIsOpened = true; 
        SetCloseButtonUninteractable();
    }
    
    private void StartOutAnimations()
    {        
        var list = DOTween.TweensById("INFO_BUBBLE_OUT");
        foreach (var tween in list)
        {
            tween.Restart(true);
            // The close button comes back only when an out tween finishes, so with no tween tagged
            // INFO_BUBBLE_OUT it stays disabled.
            tween.OnComplete(SetCloseButtonInteractable);
        }
        
        bubbleIsOpened = false;
    }

    private void SetCloseButtonInteractable()
    {
        if (closeButton != null)
            closeButton.GetComponent<ModalCloseButton>().enabled = true;
    }

    private void SetCloseButtonUninteractable()
    {
        if(closeButton != null)
            closeButton.GetComponent<ModalCloseButton>().enabled = false;
    }

    #region IPointerClickHandler, IDeselectHandler
    public void OnPointerClick(PointerEventData eventData)
    {
        eventTrigger.Trigger();
    }

    protected void AtTouch()
    {
        if (bubbleIsOpened)
        {
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(false, true));
            StartOutAnimations();
        }
        else
        {
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(true, true));
            // shopModel is null unless SetParentShop was called beforehand.
            EventBus.Instance.Publish(new ShopChannel.ShopHelpBubbleOpened(shopModel));
            StartInAnimations();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (bubbleIsOpened)
        {
            // The second argument is false here but true on clicks, which marks this close as
            // coming from a deselect rather than a tap.
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(false, false));
            StartOutAnimations();
        }
    }
    #endregion
    
    
    public void SetParentShop(ShopModel shop)
    {
        shopModel = shop;
    }
}
