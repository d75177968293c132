/*
 * Extends the win-transition modal with a quests panel and a currency balance display, each
 * attached as a prefab through slot events with a setup callback. Instead of auto-closing after
 * the intro, it plays the quests in-animation and announces the quest modal as open. It shows the
 * close button once that animation finishes. While a balance info bubble is open, a blocker is
 * shown and the close action becomes a shop-blocker press. The quest view model set in the first
 * setup callback is needed by both quests animation callbacks.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using Jalbelio;
using Jalbelio.QuestsV2;

namespace AlraVex
{
    public class TournamentWinTransitionModalWithQuests : TournamentWinTransitionModal
    {
        public GameObject balanceBlocker;
        public GameObject questsHolder;
        QuestsV2ViewModel questViewModel;

        private bool infoBubbleIsOpened;

        public override void AtAfterModalAttach()
        {

            // The setup callback stores the QuestsV2ViewModel found in the attached prefab and
            // initialises it; the quests animation callbacks below depend on this having run.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("QuestsV2", "MainPrefab", "slot_quests_v2_prefab",
                new SlotChannel.CustomModalSetup((go) => { 
                questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();
                    questViewModel.Init(false, false);   
                    })
            , gameObject, false));

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance",
            new SlotChannel.CustomModalSetup((go) =>
            {
                //hide the conversion text before attaching
                Transform conversion = go.transform.Find("ConversionText");
                // The conversion text is hidden only if the prefab has a child with that name.
                if (conversion != null)
                {
                    conversion.gameObject.SetActive(false);
                }
                var balanceHolderComponent = go.GetComponent<BalanceHolder>();
                // The balance prefab must carry a BalanceHolder; without it the setup callback
                // throws.
                if (balanceHolderComponent != null)
                {
                    balanceHolderComponent.AddComponentsInHolders(gameObject, null, true, this);

                    balanceHolderComponent.SetAdditionalOptions(autoScaling: false);
                }
                else
                {
                    throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                }
            })
            , gameObject, false));
            
            // The only listener registered here; AtFinishedQuestsOutAnimation removes it together
            // with any other listeners owned by this object.
            EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);
        }

        void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
        {
            // The state is tracked even when no blocker object is assigned, so the close handling
            // still works.
            infoBubbleIsOpened = e.bubbleOpened;
            if (balanceBlocker != null)
               balanceBlocker.SetActive(e.bubbleOpened);
        }

        public void OnBlockerClick()
        {
            EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
        }

        public void EnableCloseButton()
        {
            if (myModalView != null)
            {
                myModalView.ShowCloseButton();
            }
        }

        /// <summary>
        /// Does not call base, so the 2.5 s auto-finish is never scheduled; closing waits for the
        /// user, and the close button is shown once the quests in-animation finishes.
        /// </summary>
        public override void AfterInAnimationFinished()
        {
            AnimationHelper.StartAllAnimationsInChildren(questsHolder, "QUESTS_IN_ANIMATION");
            EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));
        }

        public override void AfterCupAnimationInFinished()
        {
            base.AfterCupAnimationInFinished();
        }

        public override void AfterCupOutAnimationFinished()
        {
            base.AfterCupOutAnimationFinished();

            AnimationHelper.StartAllAnimationsInChildren(questsHolder, "QUESTS_OUT_ANIMATION");
            EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
        }

        public override void AfterOutAnimationFinished()
        {
            base.AfterOutAnimationFinished();
        }

        public override void AfterFadeOutAnimationFinished()
        {
            base.AfterFadeOutAnimationFinished();
        }


        public override void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            // While the info bubble is open, a close press is turned into ShopBlockerPressed
            // instead of finishing the modal.
            if (infoBubbleIsOpened)
            {
                EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
            }
            else
            {
                base.AtModalClickClose(e);
            }
        }

        /// <summary>
        /// Public and not called within this class; it needs questViewModel, which the quests
        /// prefab setup assigns.
        /// </summary>
        public void AtFinishedQuestsInAnimation()
        {
            questViewModel.InAnimationFinished();
            this.EnableCloseButton();
        }

        public void AtFinishedQuestsOutAnimation()
        {

            // Removing listeners first stops EnableBlocker from running after the quests view is
            // released.
            EventBus.Instance.RemoveAllListeners(this);
            questViewModel.Release();
        }
    }
}
