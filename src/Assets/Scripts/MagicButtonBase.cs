/*
 * Base class for the magic power-up button. A pointer click goes through a ThrottleCallback to
 * AtTouch, which publishes MagicActionEvent on the board's bus only when a board is attached, no
 * powerup blockers are active and the button is pressable. canPressButton is the shared gate: shop
 * and mid-round convert dialogs clear and restore it through UpdateCanPress, and board
 * MagicStateEvents set it. Global listeners are registered in Init at Start when
 * addListenersAtStart is set, while board listeners wait for AttachToBoardBus. RemoveListeners
 * detaches from both buses and needs a board to still be attached.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using System;




public class MagicButtonBase : MHMonoBehaviour, IPointerClickHandler
{
	protected SolitaireBoardKlondikeVM boardViewModel;
	public Button myButton = null;
	public bool shouldSetButtonInteractable = false;
	
	private bool _canPressButton = false;
	private ThrottleCallback clickTrigger;
	/// <summary>
	/// Setting this mirrors the value onto the Button's interactable flag, but only when
	/// shouldSetButtonInteractable is on and the button exists and is active.
	/// </summary>
	public bool canPressButton
	{ 
		get{ return this._canPressButton; }
		set
		{
			if(this.shouldSetButtonInteractable && this.myButton != null && this.myButton.IsActive())
			{
				Debug.LogError ("myButton.interactable: " + value);
				myButton.interactable = value;
			}

			this._canPressButton = value; 

		}
	}
	public bool addListenersAtStart = true;

	private void Start()
	{
		base.Start();
		Init();
	}

	protected virtual void Init()
	{
		// Clicks reach AtTouch only through this callback, configured with a throttleTime of 1.
		this.clickTrigger = new ThrottleCallback(AtTouch, "MagicButtonClickThrottle");
		clickTrigger.throttleTime = 1f; //1 sec

		// Falls back to a Button on the same object when none is assigned.
		if (this.myButton == null)	
			this.myButton = GetComponent<Button>();

		if (this.addListenersAtStart)
		{
			AddListeners();
		}
	}

	//When you link this class to a button, this fires instead of the standard board touch.  
	public void OnPointerClick(PointerEventData eventData)
	{
		this.clickTrigger.Trigger();
	}
	
	protected virtual void AtTouch()
	{
		
		// Guards against presses that come before AttachToBoardBus or after the model is gone.
		if (this.boardViewModel == null || boardViewModel.getModel() == null)
		{
			Logger.Warn("Game is not running but Magic is pressed.");
			return;
		}
		if (this.boardViewModel.getModel().powerupBlockers > 0)
		{
			Logger.Info("Ignored magic touch because powerupBlockers");
			return;
		}

		if (this.canPressButton)
		{
			try
			{
				this.boardViewModel.getModel().myBus.Publish(new BoardChannel.MagicActionEvent());
				// Pressing is blocked right after publishing and reopens only when a
				// MagicStateEvent or a shop or convert finish event sets the flag again. If
				// Publish throws, the flag is left unchanged and the exception is only logged.
				this.canPressButton = false;
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
			}
		}
	}

	public virtual void AttachToBoardBus (SolitaireBoardKlondikeVM myBoardView)
	{
		this.boardViewModel = myBoardView;
		AddBoardListeners();
	}

	protected virtual void AddListeners()
	{
		EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, (ShopChannel.ShopModalOpened ev) => { UpdateCanPress(false); } );
		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, (ShopChannel.ShopModalFinished ev) => { UpdateCanPress(true); } );
		EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, (ShopChannel.ConvertDuringRoundOpened ev) => { UpdateCanPress(false); } );
		EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(this, (ShopChannel.ConvertDuringRoundFinished ev) => { UpdateCanPress(true); } );

		// Using magic from the shop goes through the same checks in AtTouch as a click, but skips
		// the throttle.
		EventBus.Instance.AddListener<ShopChannel.UseMagincInShop>(this, (ShopChannel.UseMagincInShop e) => { AtTouch(); } );
	}

	protected virtual void AddBoardListeners ()
	{
		boardViewModel.getModel().myBus.AddListener<BoardChannel.MagicStateEvent>(this, AtMagicStateEvent);
		boardViewModel.getModel().myBus.AddListener<BoardChannel.WhichCardWillMoveWithMagic> (this, AtWhichCardWillMoveWithMagic);
	}

	protected virtual void AtMagicStateEvent (BoardChannel.MagicStateEvent ev)
	{
		if (ev.state == MagicPowerUp.MagicState.Enabled)
			canPressButton = true;
		else
			canPressButton = false;
	}

	protected virtual void AtWhichCardWillMoveWithMagic(BoardChannel.WhichCardWillMoveWithMagic e)
	{
		boardViewModel.getModel().myBus.Publish(new BoardChannel.MoveCardWithMagic(e.cardToMoveWithMagic, e.fromPile, e.cardsuit, null));
	}

	protected virtual void UpdateCanPress(bool canPress)
	{
		this.canPressButton = canPress;
	}

	/// <summary>
	/// The board bus is reached through boardViewModel, so it must be detached before the field is
	/// cleared.
	/// </summary>
	protected void RemoveListeners ()
	{
		boardViewModel.getModel().myBus.RemoveAllListeners(this);
		EventBus.Instance.RemoveAllListeners(this);
		boardViewModel = null;
		canPressButton = false;
	}

	/// <summary>
	/// Rebinds only the global bus; listeners on the board bus are left as they are.
	/// </summary>
	public void ResetGlobalListeners()
	{
		Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
		AddListeners ();
	}
	

}
