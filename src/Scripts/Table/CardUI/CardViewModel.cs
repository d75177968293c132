/*
 * Keeps a pooled card view in step with its Card model. AttachModel swaps the model, and the view
 * listens on the card's bus only while it is enabled. Init finds the Image, Text, Highlight and
 * CardTrailStars children. Property events mostly call UpdateUI, which defers UpdateUINow to the
 * end of the frame; that redraw sets the sprite, text, colour, highlight and the not-interactable
 * overlay. Move events start flip or grow tweens, which are tracked in runningAnimations so
 * ReleaseObject can finish them before the object goes back to the pool.
 */
using Jalbelio.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using static Jalbelio.Events.PrivateChannel;

using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;


namespace AlraVex
{
    [ExecuteInEditMode]
    public class CardViewModel : MHMonoBehaviour, IPoolRelease
    {
        /// <summary>
        /// Null while the view sits in the pool; ReleaseObject clears it.
        /// </summary>
        [SerializeField]
        protected Card card;
        protected CardViewAttributes attributes;


        protected UnityEngine.UI.Image ui_img;
        protected UnityEngine.UI.Text ui_txt;
        protected GameObject ui_highlight;
        protected GameObject ui_card_stars_trail;
        protected CanvasGroup ui_canvas_group;
        public GameObject container;
        public GameObject notInteractable;
        /// <summary>
        /// Set for the first half of a flip; while it is true, UpdateUINow leaves the sprite and
        /// text as they are.
        /// </summary>
        protected bool flipAnimationInprogress = false;

        /// <summary>
        /// Used as the flip length when a face change asks for an animation.
        /// </summary>
        public float flipDuration = .3f;
        public float growAnimationMaxSize = 1.5f;

        /// <summary>
        /// Tweens are added when they start and removed in their own OnComplete.
        /// </summary>
        protected List<Tweener> runningAnimations = new List<Tweener>(2);

        void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Listeners follow the enabled state, so a disabled pooled object gets no card events.
        /// </summary>
        void OnEnable()
        {
            AttachListeners();
        }

        void OnDisable()
        {
            DetachListeners();
        }

        private void AttachListeners()
        {
            if (card != null)
            {
                card.myBus.AddListener<PropertyUpdateForView<CardFace>>(this, AtCardFaceChanged);
                card.myBus.AddListener<PropertyUpdate<CardValue>>(this, AtCardValueChanged);
                card.myBus.AddListener<PropertyUpdate<CardHighlight>>(this, AtCardHighlightChanged);
                card.myBus.AddListener<PropertyUpdate<CardStarsTrail>>(this, AtCardStarsTrailUpdated);
                card.myBus.AddListener<PropertyUpdate<bool>>(this, AtCardUpdateBool);
            }
        }

        private void DetachListeners()
        {
            if (card != null)
            {
                card.myBus.RemoveAllListeners(this);
            }
        }

        #region model views

        /// <summary>
        /// Detaches from the old card's bus before swapping, so the old model's events stop
        /// reaching this view.
        /// </summary>
        public void AttachModel(Card newCard)
        {
            if (card != null)
            {
                DetachListeners();
                card = null;
            }

            card = newCard;
            AttachListeners();
            Init();

            UpdateUINow();
        }

        /// <summary>
        /// Does the first time init of ui_img and ui_txt 
        /// </summary>
        public virtual void Init()
        {
            // Runs the lookup whenever any of the three references is missing; container falls
            // back to this GameObject.
            if (ui_img == null || ui_txt == null || ui_highlight == null) // Only do this once
            {
                if (container == null)
                {
                    container = gameObject;
                }
					
				Transform ui_img_transform = container.transform.FindChild("Image");
				if (ui_img_transform == null)
				{
					// A missing child is treated as a broken prefab and throws.
					throw new UnityException("CardViewModel malformed prefab, no Image child");
				}
				Transform ui_txt_transform = container.transform.FindChild("Text");
				if (ui_txt_transform == null)
				{
					throw new UnityException("CardViewModel malformed prefab, no Text child");
				}
				Transform ui_highlight_transform = container.transform.FindChild("Highlight");
				if (ui_highlight_transform == null)
				{
					throw new UnityException("CardViewModel malformed prefab, no Highlight child");
				}
                Transform ui_card_stars_trail_transform = container.transform.FindChild("CardTrailStars");
				if (ui_card_stars_trail_transform == null)
				{
					throw new UnityException("CardViewModel malformed prefab, no CardTrailStars child");
				}

				// Attributes and the canvas group come from this GameObject, not from the
				// container.
				attributes = GetComponent<CardViewAttributes>();
                ui_img = ui_img_transform.gameObject.GetComponent<UnityEngine.UI.Image>();
                ui_txt = ui_txt_transform.gameObject.GetComponent<UnityEngine.UI.Text>();
                ui_highlight = ui_highlight_transform.gameObject;
                ui_card_stars_trail = ui_card_stars_trail_transform.gameObject;
                ui_canvas_group = gameObject.GetComponent<CanvasGroup>();

            }
        }


        // React to Card events
        virtual public void AtCardFaceChanged(PropertyUpdateForView<CardFace> e)
        {

            // With animation, this builds a move event with null piles only to carry flipDuration
            // into DoFlipAnimation. The redraw then runs at the flip's halfway point instead of
            // right away.
            if (e.withAnimation)
            {
                DoFlipAnimation(new BoardChannel.MoveCardsFromPileToPileStart(null, null, null, BoardChannel.MoveCardSource.CONTROLLER, false, flipDuration), () =>
                {
                    UpdateUI();
                });
            }
            else
            {
                UpdateUI();
            }
        }

        public void AtCardValueChanged(PropertyUpdate<CardValue> e)
        {
            UpdateUI();
        }

        public void AtCardHighlightChanged(PropertyUpdate<CardHighlight> e)
        {
            UpdateUI();
        }

        public void AtCardStarsTrailUpdated(PropertyUpdate<CardStarsTrail> e)
        {
            // Toggled directly rather than through the deferred UpdateUI.
            ui_card_stars_trail.SetActive(card.HasStarsTrail());
        }

        protected void AtCardUpdateBool(PropertyUpdate<bool> e)
        {
            // Only the bool property named "interactable" triggers a redraw; other bool updates
            // are ignored.
            if (e.name == "interactable")
            {
                UpdateUI();
            }
        }

        #endregion

        #region UI handling

        /// <summary>
        /// Update the UI at next end of frame, to prevent UI drawing issues
        /// </summary>
        public void UpdateUI()
        {
            this.Log("UpdateUI for " + card.ToString());
            // Restarting by name collapses repeated calls in one frame into one redraw.
            StopCoroutine("UpdateUIAtEndFrame");
            StartCoroutine("UpdateUIAtEndFrame");
        }

        /// <summary>
        /// Coroutine that runs at the end of the frame.
        /// Allow multiple calls to updateUI to happen on a lazy per-frame basis
        /// </summary>
        /// <returns>IEnumerator necessary for Coroutine</returns>
        protected IEnumerator UpdateUIAtEndFrame()
        {

            // In the editor outside play mode the redraw happens right away.
            if (!Application.isEditor || Application.isPlaying)
                yield return new WaitForEndOfFrame();

            UpdateUINow();
        }

        protected virtual void UpdateUINow()
        {
            if (ui_img == null) // Only do this once
            {
                Init();
            }

            if (card == null)
                throw new UnityException("Cannot update UI because no model card");

            gameObject.name = card.ToString();

            try
            {
                // During a flip the old face stays in place. The flip's first step clears the flag
                // before it calls UpdateUI, so the deferred redraw shows the new face.
                if (flipAnimationInprogress == false)
                {
                    ui_img.sprite = attributes.GetResourceSprite(card);


                    if (card.IsFaceUp())
                    {
                        this.Log("VM turn face up" + card.ToString());
                        ui_txt.enabled = true;
                        // The face-up text comes from the CardDebug.CardValueText lookup keyed by
                        // card value.
                        ui_txt.text = CardDebug.CardValueText[card.Value];
                    }
                    else
                    {
                        ui_txt.enabled = false;
                        ui_txt.text = String.Empty;
                    }

                    ui_txt.color = attributes.GetCardColor(card);
                }
                else
                {
                    this.Log("Ignoring updateUI for " + card.ToString());
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            // A separate try block means the highlight and alpha are still applied if the sprite
            // section fails.
            try
            {
                ui_highlight.SetActive(card.IsHighlighted());
                ui_canvas_group.alpha = 1;

                if (notInteractable == null)
                {
                    Debug.LogWarning("Card prefab does not have notInteractable GO");
                    // Returns early, so the overlay is left as it was.
                    return;
                }

                // True when the parent pile view's model type is Pile. The overlay shows only for
                // a face-up, non-interactable card in such a pile.
                bool isInFoundationPile = GetCardPileParentView() != null && GetCardPileParentView().GetModel().pileType == CardPileType.Pile;
                notInteractable.SetActive(card.IsFaceUp() && (!card.IsInteractable) && isInFoundationPile);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        public Card GetCard()
        {
            return card;
        }


        public CardPileViewModel GetCardPileParentView()
        {
            // Searches this object and then its ancestors, returning null when no pile view is
            // found.
            return gameObject.GetComponentInParent<CardPileViewModel>();
        }

        #endregion

        #region IPoolObject

        public void ReleaseObject()
        {
            // Iterates over a copy because Kill(true) completes each tween, and its OnComplete
            // removes it from runningAnimations during the loop.
            foreach (Tweener t in new List<Tweener>(runningAnimations))
            {
                if (t != null)
                    t.Kill(true);
            }

            // Clears every listener on the card's bus, not only this view's, before dropping the
            // model.
            card.myBus.ClearAllEventListeners();
            card = null;
            ui_canvas_group.alpha = 1;
            PoolManager.ReleaseObject(gameObject);
        }

        #endregion


        public void SetInteractibility(bool newValue)
        {
            // Looks up the CanvasGroup on each call rather than using ui_canvas_group.
            GetComponent<CanvasGroup>().interactable = newValue;
        }


        /// <summary>
        /// Listens for the state change of the card from face down to face up
        /// Animations for moving deck -> discard pile
        /// Animations for moving discard -> deck
        /// Animations for moving any -> foundation pile
        /// </summary>
        /// <param name="e"></param>
        public virtual void AtMoveCardsFromPileToPileStart(BoardChannel.MoveCardsFromPileToPileStart e)
        {
            // The flip starts before the face changes, so flipAnimationInprogress is already set.
            // Any redraw that runs before the halfway point keeps the old face.
            if(e.fromPile.pileType == CardPileType.Deck_Draw && e.toPile.pileType == CardPileType.Deck_Discard)
            {
                DoFlipAnimation(e, () => { UpdateUI(); });
                GetCard().TurnFaceUp(false);
            }
            else if (e.fromPile.pileType == CardPileType.Deck_Discard && e.toPile.pileType == CardPileType.Deck_Draw)
            {
                DoFlipAnimation(e, () => { UpdateUI(); });
                GetCard().TurnFaceDown();
            }
            else if(e.toPile.pileType == CardPileType.Foundation)
            {
                DoGrowAnimation(e);
            }

        }

        /// <summary>
        /// stepTime is 45% of the duration. For example, with 0.3 s the card turns edge-on (Y -90)
        /// in 0.135 s and the callback fires. It then turns back to zero over 0.165 s, with a 0.135
        /// s delay so the two tweens run one after the other.
        /// </summary>
        public void DoFlipAnimation(BoardChannel.MoveCardsFromPileToPileStart e, UnityAction step1Callback)
        {

            flipAnimationInprogress = true;
            float stepTime = e.animationDuration * 0.45f;

            Tweener rotateStep1 = gameObject.transform.
                DOLocalRotate(new Vector3(transform.localEulerAngles.x, -90, transform.localEulerAngles.z), stepTime).
                SetEase(Ease.Linear);
            rotateStep1.OnComplete(() =>
                {
                    flipAnimationInprogress = false;
                    step1Callback.Invoke();
                    runningAnimations.Remove(rotateStep1);
                });
            rotateStep1.Play();
            runningAnimations.Add(rotateStep1);

            Tweener rotateStep2 = gameObject.transform.
                DOLocalRotate(Vector3.zero, (e.animationDuration) - stepTime).
                SetEase(Ease.Linear).SetDelay(stepTime);
            rotateStep2.OnComplete(() =>
                {
                    runningAnimations.Remove(rotateStep2);
                });
            rotateStep2.Play();
            runningAnimations.Add(rotateStep2);
        }


        /// <summary>
        /// Uses the same 45% split as the flip. For example, with 0.5 s the card scales up to
        /// growAnimationMaxSize in 0.225 s and turns face up at the peak. It then shrinks back to 1
        /// over 0.275 s, delayed by 0.225 s.
        /// </summary>
        public void DoGrowAnimation(BoardChannel.MoveCardsFromPileToPileStart e)
        {

            float stepTime = e.animationDuration * 0.45f;

            Tweener scaleStep1 = gameObject.transform.
                DOScale(growAnimationMaxSize, stepTime).
                SetEase(Ease.Linear);
            scaleStep1.OnComplete(() =>
                {
                    GetCard().TurnFaceUp(false);
                    runningAnimations.Remove(scaleStep1);
                });
            scaleStep1.Play();
            runningAnimations.Add(scaleStep1);

            Tweener scaleStep2 = gameObject.transform.
                DOScale(1, (e.animationDuration) - stepTime).
                SetEase(Ease.Linear).SetDelay(stepTime);
            scaleStep2.OnComplete(() =>
                {
                    runningAnimations.Remove(scaleStep2);
                });
            scaleStep2.Play();
            runningAnimations.Add(scaleStep2);
        }
    }    


}
