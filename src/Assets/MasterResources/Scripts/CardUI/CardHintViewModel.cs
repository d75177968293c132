/*
 * Shows a pooled hint marker for one card and takes it away again after a set time. Show binds a
 * CardHint model, moves this object onto a target transform, fades its canvas group in, and starts
 * a timed sequence whose callback asks the board hint object to remove the hint from its pile.
 * Hide stops those tweens and then either fades out before going back to the pool or goes back at
 * once. UpdateUINow picks one of three layouts (king, tableau or foundation) from the card's value
 * and its fromFoundation flag. It fills the sprites and colours for that layout through the
 * attributes component.
 */
using DG.Tweening;
using Jalbelio.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using UnityEngine.Events;

namespace AlraVex
{
    [ExecuteInEditMode]
    public class CardHintViewModel : MHMonoBehaviour, IPoolRelease
    {
        /// <summary>
        /// Model bound by AttachModel; ReleaseObject sets it to null, so an instance sitting in the
        /// pool holds no card.
        /// </summary>
        [SerializeField]
        protected CardHint card;
        /// <summary>
        /// Looked up on this GameObject by Init when it is not assigned in the inspector.
        /// </summary>
        public CardHintViewAttributes attributes;
        public GameObject hintKing;
        public GameObject hintTableau;
        public Image cardValueTableau;
        public Image suitUpTableau;
        public Image suitDownTableau;

        public GameObject hintFoundation;
        public Image cardValueFoundation;
        public UnityEngine.UI.Image suitFoundation;

        public CanvasGroup uiCanvasGroup;
        public GameObject notInteractable;
        public GameObject container;
        public RectTransform rectTransform;

        public float fadeDuration;
        /// <summary>
        /// Seconds between Show and the removal callback; the default is 4.
        /// </summary>
        public float cardHintRemoveDuration = 4f;     

        /// <summary>
        /// Besides driving the timed removal, removeSequence feeds GetViewTimeElapsed.
        /// </summary>
        Sequence removeSequence;
        Sequence fadeInSequence;
        Sequence fadeOutSequence;

        /// <summary>
        /// Stored by Show and read by the removal callback when it fires.
        /// </summary>
        CardPileModel pileCardBelongsTo;
        #region cardHint view events

        /// <summary>
        /// AttachModel runs first, so the layout is filled in right away, before the fade starts.
        /// Alpha is forced to 0 so the fade always starts from fully transparent.
        /// </summary>
        public void Show(CardPileModel pile, CardHint card, Transform target, SolitaireBoardCardHint boardCardHint)
        {
            AttachModel(card);
            pileCardBelongsTo = pile;
            uiCanvasGroup.alpha = 0;            
            transform.position = target.position;
            fadeInSequence = DOTween.Sequence().Append(uiCanvasGroup.DOFade(1f, fadeDuration));
            fadeInSequence.Play();

            removeSequence = DOTween.Sequence();
            removeSequence.AppendInterval(cardHintRemoveDuration);            
            // The lambda reads the pileCardBelongsTo field at the moment the interval ends, not
            // the pile argument passed to Show, and it passes true.
            removeSequence.AppendCallback(() => { boardCardHint.RemoveCardHintFromPile(pileCardBelongsTo, true);});
            removeSequence.Play();
        }

        /// <summary>
        /// Kill(false) stops the sequences without completing them, so the pending removal callback
        /// and the rest of the fade-in never run. With removedFromExpiredTime true the hint fades
        /// to 0 and then releases; otherwise it releases at once.
        /// </summary>
        public void Hide(bool removedFromExpiredTime = false)
        {
            if (removeSequence.IsPlaying())
                removeSequence.Kill(false);
            if (fadeInSequence.IsPlaying())
                fadeInSequence.Kill(false);

            if(removedFromExpiredTime)
            {
                fadeOutSequence = DOTween.Sequence().Append(uiCanvasGroup.DOFade(0, fadeDuration));
                fadeOutSequence.AppendCallback(() => { ReleaseObject(); });
                fadeOutSequence.Play();
            }
            else
            {
                ReleaseObject();
            }            
        }
        #endregion

        #region model views
        /// <summary>
        /// Only swaps the reference; this class registers no bus listeners, so it has nothing to
        /// detach. The redraw runs now rather than being deferred to the end of the frame.
        /// </summary>
        public void AttachModel(CardHint newCard)
        {
            if (card != null)
            {
                card = null;
            }

            card = newCard;
            Init();

            UpdateUINow();


        }

        /// <summary>
        /// Does the first time init of the attributes
        /// </summary>
        public virtual void Init()
        {
            if (attributes == null) // Only do this once
            {
                attributes = GetComponent<CardHintViewAttributes>();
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
            // Stopping by name before starting means several calls in one frame leave just one
            // pending redraw.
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

            // In the editor outside play mode the coroutine does not wait for the end of the frame
            // and redraws straight away.
            if (!Application.isEditor || Application.isPlaying)
                yield return new WaitForEndOfFrame();

            UpdateUINow();
        }

        protected virtual void UpdateUINow()
        {
            if (attributes == null) // Only do this once
            {
                Init();
            }

            // Thrown outside the try block, so it reaches the caller instead of being logged.
            if (card == null)
                throw new UnityException("Cannot update UI because no model card!");

            gameObject.name = card.ToString();

            try
            {
                // Kings are checked first, so a king always gets the king layout whatever
                // fromFoundation says.
                if (card.Value == CardValue.KING)
                {
                    hintKing.SetActive(true);
                    hintTableau.SetActive(false);
                    hintFoundation.SetActive(false);
                }
                else if(!card.fromFoundation)
                {

                    // The boolean argument chooses between the sprites for the upper and lower
                    // suit images.
                    suitUpTableau.sprite = attributes.GetSuitTableau(card, true);
                    suitDownTableau.sprite = attributes.GetSuitTableau(card, false);
                    cardValueTableau.sprite = attributes.GetValueSprite(card);
                    cardValueTableau.color = attributes.GetCardColor(card);

                    hintKing.SetActive(false);
                    hintTableau.SetActive(true);
                    hintFoundation.SetActive(false);
                }
                else
                {
                    suitFoundation.sprite = attributes.GetSuitFoundation(card);
                    cardValueFoundation.sprite = attributes.GetValueSprite(card);
                    cardValueFoundation.color = attributes.GetCardColor(card);

                    hintKing.SetActive(false);
                    hintTableau.SetActive(false);
                    hintFoundation.SetActive(true);                 

                }


            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a layout can be left half filled.
                Debug.LogException(ex);
            }
        }                

        public void SetInteractibility(bool newValue)
        {
            uiCanvasGroup.interactable = newValue;
        }

        public CardHint GetCardHint()
        {
            return card;
        }

        public void SetCardHint(CardHint card)
        {
            this.card = card;
        }

        /// <summary>
        /// Seconds elapsed on the removal sequence, or 0 if Show has never run.
        /// </summary>
        public float GetViewTimeElapsed()
        {
            if(removeSequence != null)
            {
                return removeSequence.Elapsed();
            }

            return 0f;
        }

        #endregion

        #region IPoolObject

        /// <summary>
        /// Clears every listener on the card's bus, not only those of this view, and then drops the
        /// model.
        /// </summary>
        public void ReleaseObject()
        {
            if (card != null && card.myBus != null)
                card.myBus.ClearAllEventListeners();

            card = null;
            // Alpha 0 means a reused instance stays invisible until the next Show fades it in.
            uiCanvasGroup.alpha = 0;
            PoolManager.ReleaseObject(gameObject);
        }

        #endregion
    }
}
