/*
 * Drives the visual effects of the magic power-up button, layered on the base button's click and
 * state handling. Init schedules a spin-and-glow replay every 15 seconds. Sparkle particles repeat
 * only while the last AnimateBeingBehind event asks for animation and the button can be pressed,
 * and both UpdateCanPress and AtAnimateBeingBehindMagic re-check that condition. When the board
 * names the card that magic will move, a star is tweened from the button to that card, and the
 * base handler runs only after the star lands. Stopping the game cancels the sparkles and
 * completes any star tween that is still in flight.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio.Events;
using AlraVex;
using DG.Tweening;




public class MagicButton : MagicButtonWithQuantity
{
    public ParticleSystem animatedStars = null;
    public ParticleSystem[] animatedBeingBehindSparkles = null;
    public GameObject movingStar = null;
    /// <summary>
    /// Seconds before the first spin-and-glow replay and between later replays.
    /// </summary>
    private static float WAIT_TIME_BETWEEN_MAGIC_BTN_FLIP_ANIMATION = 15;
	private Animator flipStarsAnimator;
	public Image magicQuantityBackgroundImage;
	public Sprite magicQuantityNormalImage = null;
	public Sprite magicQuantityDisabledImage = null;
	private bool disabledMagicBtn = false;
	/// <summary>
	/// Most recent being-behind event; it stays null until the first one arrives, which keeps the
	/// sparkles off.
	/// </summary>
	protected BoardChannel.AnimateBeingBehind lastBeingEvent = null;
	private Tween starTranslationAnimation;

	protected override void Init()
	{
		base.Init();
		// Goes through the property, so the base class may also set the Button's interactable
		// flag.
		this.canPressButton = true;
        InvokeRepeating("MagicButtonSpinAndGlow", WAIT_TIME_BETWEEN_MAGIC_BTN_FLIP_ANIMATION, WAIT_TIME_BETWEEN_MAGIC_BTN_FLIP_ANIMATION);
    }
	protected override void AddListeners()
	{
		base.AddListeners();

		EventBus.Instance.AddListener<BoardChannel.AnimateMagicButton>(this, AtAnimateMagicButton);
		EventBus.Instance.AddListener<BoardChannel.AnimateBeingBehind>(this, AtAnimateBeingBehindMagic);

	}

	/// <summary>
	/// Defers the base publish of MoveCardWithMagic until the star reaches the card, so the card
	/// moves after the effect plays.
	/// </summary>
	protected override void AtWhichCardWillMoveWithMagic(BoardChannel.WhichCardWillMoveWithMagic e)
	{
		CardViewModel targetCard = this.boardViewModel.cardModelToViewModel[e.cardToMoveWithMagic];
		
		TranslateStarFromButtonToMagicCard(targetCard, () => {
			base.AtWhichCardWillMoveWithMagic(e);
		});
	}

    protected override void UpdateCanPress(bool canPress)
    {
        this.canPressButton = canPress;
		this.UpdateMagicSparkleAnimationState();
    }

	private void TranslateStarFromButtonToMagicCard (CardViewModel cardVM, UnityAction callback)
	{
		movingStar.gameObject.transform.SetParent(movingStar.transform.parent);
		movingStar.gameObject.ResetLocalPositionScaleRotation();

		movingStar.gameObject.SetActive(true);

		// Reparented to the animation layer while it travels across the board.
		movingStar.gameObject.transform.SetParent(this.boardViewModel.animationLayer.transform);

		// DOMove targets the card's world position and takes 0.4 seconds to reach it.
		starTranslationAnimation = movingStar.gameObject.transform.DOMove(cardVM.transform.position, 0.4f);

		// The callback runs first; then the star is hidden and returned under the button so it can
		// be used again.
		starTranslationAnimation.OnComplete(() =>
		{			
			callback();


			movingStar.gameObject.SetActive(false);
			movingStar.gameObject.transform.SetParent(this.transform);
		});

	}

	public void AtAnimateMagicButton(BoardChannel.AnimateMagicButton e)
	{
		if (this.animatedStars == null)
		{
			Logger.Error ("AtAnimateMagicButton animatedStars is null");
			return;
		}

		this.animatedStars.Play ();
	}

	public void AtAnimateBeingBehindMagic(BoardChannel.AnimateBeingBehind e)
	{
		lastBeingEvent = e;

		this.UpdateMagicSparkleAnimationState();
	}

	/// <summary>
	/// Sparkles need both an event with shouldAnimate and a pressable button: the first burst comes
	/// after 2 seconds, then one every 3. Any other combination cancels them.
	/// </summary>
	private void UpdateMagicSparkleAnimationState()
	{
		if (lastBeingEvent != null && lastBeingEvent.shouldAnimate && this.canPressButton)
		{
			InvokeRepeating("MagicButtonSparkle", 2f, 3);
		}
		else
		{
			CancelInvoke("MagicButtonSparkle");
		}
	}

	/// <summary>
	/// Replaces the base handler: it toggles press permission, also sets the Button's interactable
	/// flag directly, and swaps the quantity background sprite, skipping the swap if either
	/// reference is missing. disabledMagicBtn also silences the timed spin and sparkle routines.
	/// </summary>
	protected override void AtMagicStateEvent (BoardChannel.MagicStateEvent stateEvent)
	{
		this.disabledMagicBtn = stateEvent.state == MagicPowerUp.MagicState.Disabled;
		if (stateEvent.state == MagicPowerUp.MagicState.Disabled)
		{
			this.myButton.interactable = false;
			this.canPressButton = false;
			if (this.magicQuantityBackgroundImage != null && this.magicQuantityDisabledImage != null)
				this.magicQuantityBackgroundImage.sprite = this.magicQuantityDisabledImage;
		}
		else
		{
			this.myButton.interactable = true;
			this.canPressButton = true;
			if (this.magicQuantityBackgroundImage != null && this.magicQuantityNormalImage != null)
				this.magicQuantityBackgroundImage.sprite = this.magicQuantityNormalImage;
		}
	}

	protected override void AtBeforeStopGame(GameChannel.BeforeStopGame e)
	{
		base.AtBeforeStopGame(e);
		
		StopMagicSparkleAnim();

		// Kill(true) completes the tween before killing it, so the OnComplete callback still runs
		// and hides the star.
		if (starTranslationAnimation != null)
			starTranslationAnimation.Kill(true);
	}
	
	/**
	 * This a Magic button spin and glow to attract attention of player.  
	 * We will be calling this method @ every 15 seconds. 
	 */

	private void MagicButtonSpinAndGlow()
	{
		// Checked on every tick rather than cancelling the repeat, so re-enabling the button
		// resumes the effect without rescheduling it.
		if (this.disabledMagicBtn)
			return;

		GameObject magicButtonParent =
			this.gameObject;
			
		// Restarts every DOTween animation and path under the button, then starts the named
		// animation set in its children.
		DOTweenAnimation[] tweenAnims = magicButtonParent.GetComponentsInChildren<DOTweenAnimation>();
		foreach (DOTweenAnimation tweenAnim in tweenAnims)
		{
			tweenAnim.DORestart(true);
		}

		DOTweenPath[] tweenPaths = magicButtonParent.GetComponentsInChildren<DOTweenPath>();
		foreach (DOTweenPath tweenPath in tweenPaths)
		{
			tweenPath.GetTween().Restart(true);
		}

		AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "MAGIC_SPIN_GLOW");
	}



	void MagicButtonSparkle()
	{
		if (this.disabledMagicBtn)
			return;

		if (this.animatedBeingBehindSparkles == null)
		{
			Logger.Error ("animatedBeingBehindSparkles are null!");
			return;
		}
		// Null entries are skipped, so a partly filled array still plays.
		foreach (ParticleSystem sparkle in this.animatedBeingBehindSparkles)
		{
			if (sparkle != null)
				sparkle.Play();
		}
	}
	void StopMagicSparkleAnim()
	{
		CancelInvoke("MagicButtonSparkle");

		if (this.animatedBeingBehindSparkles == null)
		{
			Logger.Error ("animatedBeingBehindSparkles are null!");
			return;
		}

        foreach (ParticleSystem sparkle in this.animatedBeingBehindSparkles)
        {
            if (sparkle != null)
            {
				// Emission stays disabled after this, and nothing in this class turns it back on.
				var particleEmission = sparkle.emission;
				particleEmission.enabled = false;
				sparkle.Stop();
            }
        }
    }
    
}
