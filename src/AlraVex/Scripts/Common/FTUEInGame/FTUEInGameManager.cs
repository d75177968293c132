/*
 * Shows an in-game button that opens the post-tutorial FTUE screen as a modal. It also lifts this
 * object 250 units whenever the sibling XPromo banner slot reports an attach. Init must be called
 * to subscribe for the FTUE storage and to decide, from that storage, whether to attach the
 * button. Attaching routes clicks through a ThrottleCallback and subscribes to BeforeStopGame so
 * the button is hidden when the game stops.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.FTUE;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;

public class FTUEInGameManager : MonoBehaviour
{
    private bool attachedButton = false;
    private Button ftueButton;
    protected FtueStorageDefaultMobile ftueManager;
    private ThrottleCallback buttonClick;
    
    private void Awake()
    {
        transform.parent.Find("XPromoBannerInRoundPrefab").GetComponent<XPromoSlot>().AtAttached.AddListener(() =>
        {
            MoveSlotAboveBanner();
        });
    }

    public void Init()
    {
        // The listener only stores the storage. The check below sees it only if it has been
        // delivered by the time this call returns; otherwise ftueManager is null and no button is
        // attached.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, ev =>
        {
            ftueManager = (FtueStorageDefaultMobile) ev.instance;
        });
        
        if (ShouldShowFtueButton())
        {
            AttachFtueButtonOnBoard();
        }
    }
   
    private void AttachFtueButtonOnBoard()
    {
        buttonClick = new ThrottleCallback(() =>
        {
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.MHNavigationChannel.FTUEScreenAfterFTUE(Manager.ScreenType.Modal)));
        },"FTUEInGmeManagerClick");
        
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TutorialModal", "FtueButton", "ftue_button_slot"));
        
        // Searched after the attach request so that a Button placed under this object by that
        // prefab can be found.
        ftueButton = GetComponentInChildren<Button>();

        ftueButton.onClick.AddListener(() =>
        {
            buttonClick.Trigger();
        });
        
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtStopGame);
        
        attachedButton = true;
    }

    private bool ShouldShowFtueButton()
    {
        return ftueManager != null && ftueManager.ShoudlShowFTUEButton();
    }

    private void MoveSlotAboveBanner()
    {
        Vector3 originalPosition = transform.localPosition;
        // Adds to the current offset, so each attach event moves the slot another 250 up; two
        // events leave it 500 above where it started.
        originalPosition.y += 250;
        transform.localPosition = originalPosition;
    }
    
    private void AtStopGame(GameChannel.BeforeStopGame e)
    {
        if(!attachedButton) return;
        
        if (ftueButton != null)
        {
            ftueButton.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        EventBus.Instance.RemoveAllListeners(this);
    }
}
