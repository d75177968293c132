/*
 * Applies Button-style visual states to a graphic that is not itself a Selectable, driven by a
 * button calling DoTransition. Depending on transition, it swaps the Image sprite, fires Animator
 * triggers, stops and starts tweened child animations, or tints the Graphic. Components are looked
 * up lazily and cached. currentState remembers the last applied state, so a repeated call for the
 * same state does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jalbelio.Base;

public class SelectableStateGraphic : MHMonoBehaviour
{
    /// <summary>
    /// Order matters: DoTransition(int) casts by position, so the values 0 to 3 map to Normal,
    /// Highlighted, Pressed and Disabled.
    /// </summary>
    public enum SelectionState
    {
        Normal,
        Highlighted,
        Pressed,
        Disabled,
    }

    public Selectable.Transition transition = Selectable.Transition.None;

    public ColorBlock colorBlock = ColorBlock.defaultColorBlock;

    public SpriteState spriteState;

    public AnimationTriggers animationTriggers;

    /// <summary>
    /// With the Animation transition, true replaces Animator triggers with the child-animation
    /// path, which uses the trigger names as animation identifiers.
    /// </summary>
    public bool triggerAllAnimationTypes = false;

    protected Image image;
    protected Animator animator;
    protected Graphic baseGraphic;
    protected Shadow shadow;

    /// <summary>
    /// Starts as Normal, the enum default, so a first transition to Normal is skipped and nothing
    /// is applied for it.
    /// </summary>
    public SelectionState currentState;
    /// <summary>
    /// The sprite the Image had at Awake; it is restored on a transition back to Normal.
    /// </summary>
    protected Sprite normalSprite;

    void Awake()
    {
        InitSprite();
    }

    void InitBaseGraphic()
    {
        // Cached once found; if no Graphic exists, the lookup repeats on every call, and shadow is
        // fetched only alongside it.
        if(baseGraphic != null)
            return;

        baseGraphic = GetComponent<Graphic>();
        shadow = GetComponent<Shadow>();
    }

    void InitSprite()
    {
        if(image != null)
            return;

        image = GetComponent<Image>();
        if(image != null)
            normalSprite = image.sprite;
    }

    void InitAnimators()
    {
        if(animator != null)
            return;

        animator = GetComponent<Animator>();
        // DoTransition catches and logs this throw, so a missing Animator only logs an error on
        // each animated transition.
        if(animator == null)
            throw new UnityException("SelectableState cannot find Animator component.");
    }

    public void DoTransition(SelectionState newState)
    {
        try
        {
            // currentState is updated before the visual change, so if applying it throws, the
            // state still counts as applied and is not retried for the same state.
            if (currentState == newState)
                return;

            var oldState = currentState;
            currentState = newState;

            switch(transition)
            {
                case Selectable.Transition.None:
                    break;

                case Selectable.Transition.SpriteSwap:
                    DoSpriteTransition(newState);
                    break;

                case Selectable.Transition.Animation:
                    if (triggerAllAnimationTypes)
                        DoAnimationChildren(oldState, newState);
                    else
                        DoAnimationTransition(newState);
                    break;

                case Selectable.Transition.ColorTint:
                    DoColorTransition(oldState, newState);
                    break;

                default:
                    // Throws here and in the helpers are caught below and logged rather than
                    // passed to the calling button.
                    throw new UnityException("DoTransition transition not supported");
            }
        }
        catch(Exception e)
        {
          Debug.LogException(e);
        }
    }

    public void DoTransition(int state)
    {
        // Integer entry point for the buttons, which pass their own state enum cast to int.
        DoTransition((SelectionState)state);
    }

    void DoSpriteTransition(SelectionState newState)
    {
        InitSprite();
        if(image == null)
            return;

        // A state without an assigned sprite keeps whatever sprite is currently shown instead of
        // reverting to the normal one.
        switch(newState)
        {
            case SelectionState.Disabled:
                if(spriteState.disabledSprite != null)
                    image.sprite = spriteState.disabledSprite;
                break;

            case SelectionState.Highlighted:
                if(spriteState.highlightedSprite != null)
                    image.sprite = spriteState.highlightedSprite;
                break;

            case SelectionState.Normal:
                image.sprite = normalSprite;
                break;

            case SelectionState.Pressed:
                if(spriteState.pressedSprite != null)
                    image.sprite = spriteState.pressedSprite;
                break;

            default:
                throw new UnityException("DoSpriteTransition state not supported");
        }

        // Simple images are resized to the new sprite's native size, so state sprites of different
        // sizes show unscaled.
        if(image.type == Image.Type.Simple)
            image.SetNativeSize();
    }

    void DoAnimationTransition(SelectionState newState)
    {
        InitAnimators();
        if(animator == null)
            return;

        switch (newState)
        {
            case SelectionState.Disabled:
                animator.SetTrigger(animationTriggers.disabledTrigger);
                break;

            case SelectionState.Highlighted:
                animator.SetTrigger(animationTriggers.highlightedTrigger);
                break;

            case SelectionState.Normal:
                animator.SetTrigger(animationTriggers.normalTrigger);
                break;

            case SelectionState.Pressed:
                animator.SetTrigger(animationTriggers.pressedTrigger);
                break;

            default:
                throw new UnityException("DoAnimationTransition state not supported");
        }
    }

    /// <summary>
    /// Kills the children's DOTween animations named by the old state's trigger before starting
    /// those named by the new state's trigger, so the two states' animations are not started
    /// together.
    /// </summary>
    void DoAnimationChildren(SelectionState oldState, SelectionState newState)
    {
        switch (oldState)
        {
            case SelectionState.Disabled:
                AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.disabledTrigger);
                break;

            case SelectionState.Highlighted:
                AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.highlightedTrigger);
                break;

            case SelectionState.Normal:
                AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.normalTrigger);
                break;

            case SelectionState.Pressed:
                AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.pressedTrigger);
                break;

            default:
                throw new UnityException("DoAnimationTransition state not supported");
        }

        switch (newState)
        {
            case SelectionState.Disabled:
                AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.disabledTrigger);
                break;

            case SelectionState.Highlighted:
                AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.highlightedTrigger);
                break;

            case SelectionState.Normal:
                AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.normalTrigger);
                break;

            case SelectionState.Pressed:
                AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.pressedTrigger);
                break;

            default:
                throw new UnityException("DoAnimationTransition state not supported");
        }

    }

    void DoColorTransition(SelectionState oldState, SelectionState newState)
    {
        InitBaseGraphic();
        if(baseGraphic == null)
            return;

        switch(newState)
        {
            case SelectionState.Disabled:
                baseGraphic.color = colorBlock.disabledColor;
                // Only the Disabled state turns off the Shadow, and only when the graphic is a
                // Text.
                ToggleTextShadow(false);
                break;

            case SelectionState.Highlighted:
                baseGraphic.color = colorBlock.highlightedColor;
                ToggleTextShadow(true);
                break;

            case SelectionState.Normal:
                baseGraphic.color = colorBlock.normalColor;
                ToggleTextShadow(true);
                break;

            case SelectionState.Pressed:
                baseGraphic.color = colorBlock.pressedColor;
                ToggleTextShadow(true);
                break;

            default:
                throw new UnityException("DoColorTransition state not supported");
        }
    }

    void ToggleTextShadow(bool newState)
    {
        if (baseGraphic is Text && shadow != null)
        {
            shadow.enabled = newState;
        }
    }
}
