/*
 * A pooled "new game" button tied to a single board at a time. AttachToBoard stores the board,
 * subscribes to board and global events, wraps the click handler in a ThrottleCallback, and starts
 * hidden and non-interactable. The board's EnableNewGameButton event shows and enables it. AutoWin
 * disables it, and the global BeforeStopGame disables it and unsubscribes. A click goes through
 * the throttle to ThrottleClick, which marks the player's game data as stuck, unsubscribes, and
 * hides or disables the button. RemoveListeners clears board and eventTrigger, so clicks do
 * nothing until AttachToBoard runs again.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NewGameButton : MHMonoBehaviour, IPointerClickHandler, IPoolRelease
{
    SolitaireBoardModel board = null;
    /// <summary>
    /// Null until AttachToBoard and again after RemoveListeners; OnPointerClick skips the click
    /// while it is null.
    /// </summary>
    protected ThrottleCallback eventTrigger;

    /// <summary>
    /// True hides the whole object after a click; false only makes the button non-interactable.
    /// </summary>
    public bool setInactiveOnClick = true;

    private Button _button;
    protected Button button
    {
	    get
	    {
		    // Lazy lookup of the first Button in children, cached; Unity's null check also
		    // triggers a fresh lookup if the cached button was destroyed.
		    if (this._button == null)
		    {
			    this._button = this.GetComponentInChildren<Button>();
		    }

		    return this._button;
	    }
    }

    
    public void AttachToBoard(SolitaireBoardModel board)
    {
	    this.board = board;
	    AddListeners();
	    eventTrigger = new ThrottleCallback(ThrottleClick, "NewGameButton");
	    gameObject.SetActive(false);

	    if (button != null)
	    {
		    button.interactable = false;
	    }
    }


    protected void ThrottleClick()
    {
	    // Must run before RemoveListeners, which sets board to null.
	    board.player.gameData.SetStuck(true);

	    RemoveListeners();

	    // Unity's overloaded equality makes this false once the object has been destroyed, so the
	    // GameObject is not touched then.
	    if (this != null)
	    {
		    if (setInactiveOnClick)
		    {
			    gameObject.SetActive(false);
		    }
		    else if (button != null)
		    {
			    button.interactable = false;
		    }
	    }
    }

    
    #region Handle Input

    public void OnPointerClick(PointerEventData e)
    {
	    // Clicks on a disabled button are ignored; if no Button is found, clicks still pass.
	    if (button != null && !button.interactable)
	    {
		    return;
	    }
	    
	    if (eventTrigger != null)
		    eventTrigger.Trigger();
    }

    #endregion

    
    #region Utility

    void AddListeners()
    {
	    board.myBus.AddListener<BoardChannel.EnableNewGameButton>(
		    this,
		    (e) =>
		    {
			    gameObject.SetActive(true);

			    if (button != null)
			    {
				    button.interactable = true;
			    }
		    });
	    
	    board.myBus.AddListener<BoardChannel.AutoWin>(
		    this,
		    (e) =>
		    {
			    if (button != null)
			    {
				    button.interactable = false;
			    }
		    });
	    
	    EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(
		    this,
		    (e) =>
		    {
			    if (button != null)
			    {
				    button.interactable = false;
			    }
			    
			    RemoveListeners();
		    });
    }


    void RemoveListeners()
    {
	    // After the first call board is null, so later calls from clicks, stop events, OnDestroy
	    // or ReleaseObject skip the board bus.
	    if (this != null && board != null && board.myBus != null)
	    {
		    board.myBus.RemoveAllListeners(this);
	    }
	    
	    if (this != null)
	    {
		    EventBus.Instance.RemoveAllListeners(this);
	    }

	    board = null;
	    eventTrigger = null;
    }


    private void OnDestroy()
    {
	    RemoveListeners();
    }


    #region IPoolRelease

    public void ReleaseObject()
    {
	    // Unsubscribe before returning to the pool so a reused instance keeps no handlers bound to
	    // its previous board.
	    RemoveListeners();
	    PoolManager.ReleaseObject(gameObject);
    }

    #endregion
    #endregion
}
