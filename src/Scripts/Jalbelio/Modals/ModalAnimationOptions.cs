/*
 * Holds the serializable settings a modal is built from: overlay type and colour, background,
 * close-button behaviour, an optional parent for the close button, and separate in and out
 * animation settings. Each AnimationOptions pairs an animation type with a duration and easing. It
 * also maps the type to a shared ID string, so both directions of one motion share an ID and
 * callers add a direction suffix.
 */
using DG.Tweening;
using System;
using UnityEngine;
using Jalbelio.Modals;

namespace Jalbelio.Modals
{
    [Serializable]
    public class AnimationOptions
    {
        public AnimationType type;
        public float duration = 0.5f;
        public Ease ease = Ease.Linear;

        public string ID
        {
            get
            {
                return GetAnimationTypeID(this.type);
            }
        }

        /// <summary>
        /// Paired directions share one ID; for example, FadeIn and FadeOut both give
        /// "ModalFadeInOrOut". Any type without a case, including None, throws, so callers must
        /// check for None before reading ID.
        /// </summary>
        public static string GetAnimationTypeID(AnimationType type)
        {
            switch (type)
            {
                case AnimationType.FadeIn:
                case AnimationType.FadeOut:
                    return AnimationTypeID.FadeInOrOut;

                case AnimationType.LeftToRight:
                case AnimationType.RightToLeft:
                    return AnimationTypeID.LeftOrRight;

                case AnimationType.BottomToTop:
                case AnimationType.TopToBottom:
                    return AnimationTypeID.TopOrBottom;

                case AnimationType.Grow:
                case AnimationType.Shrink:
                    return AnimationTypeID.GrowOrShrink;
            }

            throw new UnityException("No ID for animation type " + type + "! Implement in ModalAnimationOptions!");
        }

        public sealed class AnimationTypeID
        {
            public const string FadeInOrOut = "ModalFadeInOrOut";
            public const string LeftOrRight = "ModalLeftOrRight";
            public const string TopOrBottom = "ModalTopOrBottom";
            public const string GrowOrShrink = "ModalGrowOrShrink";
        }
    }

    [Serializable]
    public class Options
    {
        public OverlayType overlayType;
        public Color overlayColor;
        public BackgroundType backgroundType;
        public Sprite backgroundImage;
        public bool closeButtonAtShow;
        public AnimationOptions inAnimation;
        public AnimationOptions outAnimation;
        public Transform customCloseButtonPosition;
    }
}
