/*
 * Drives the after-practice modal. On attach it announces the after-practice origin and wires the
 * start button. Once the in-animation ends, it shows the FTUE finish reward if FTUE v2 is enabled.
 * The reward path fills the text, attaches a currency balance prefab and mirrors the balance info
 * bubble onto a blocker, and a coroutine animates the magic balance from its pre-reward value.
 * Closing publishes the after-practice-closed event and resets the navigation stack, while
 * detaching drops the bus listeners this view registered.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Modals;
using Jalbelio.Navigation;

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace AlraVex
{
    public class AfterPracticeViewModel : MHMonoBehaviour, IModalEventListener
    {
        /// <summary>
        /// Shown or hidden to match the balance info bubble's open state; left untouched when not
        /// assigned.
        /// </summary>
        public GameObject infoBubbleBlocker;  
        public Text mainText;
        /// <summary>
        /// Its world position is where the currency pack animation starts; without it the animation
        /// starts at the world origin.
        /// </summary>
        public Image magicIcon;
        
        /// <summary>
        /// Kept from the attach event so the start button can finish this same modal.
        /// </summary>
        private ModalViewModel myModalView;
        
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            Log("AfterPracticeViewModel","AtModalAttach");
            
            myModalView = e.modalViewModel;
            EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.AfterPractice));
            EventBus.Instance.Publish(new TournamentChannel.AfterPracticeOpen());
            
            var startButton = this.gameObject.transform.Find("Panel/StartButton").GetComponent<Button>();
            // Listeners receive the tournament start event before Finish is called on the modal.
            startButton.onClick.AddListener(() =>
            {
                EventBus.Instance.Publish(new TournamentChannel.AfterPracticeStartTournament());
                myModalView.Finish();
            });
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {

        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {

        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {

        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Removes the bubble listener added in InitUI along with any other bus listener
            // registered under this view.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            EventBus.Instance.Publish<FtueChannel.AfterPracticeClosed>(new FtueChannel.AfterPracticeClosed());
            EventBus.Instance.Publish<NavigationChannel.ResetStack>(new NavigationChannel.ResetStack());
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {

        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {

        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            InitUI();
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {

        }
        
        private void InitUI()
        {
            // Nothing below runs unless the module exists and its FTUE v2 flag is on; the text,
            // the balance slot and the animation all depend on it.
            FtueMHModule ftueModule = GetMHModule<FtueMHModule>();
            
            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool)
            {
                mainText.text = Language.Get("FTUE_END_REWARD_MAGIC", 
                                            new Dictionary<string, string> { {"number",ftueModule.ftue_finished_reward.AsInt.ToString()} });
                
                // The callback hands this view to the BalanceHolder on the created prefab and
                // throws if the prefab lacks that component.
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", (GameObject go) =>
                {
                    BalanceHolder bh = go.GetComponent<BalanceHolder>();
                    if (bh != null)
                        bh.AddComponentsInHolders(gameObject, null, true, this);
                    else
                        throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                },
                gameObject));
                EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);
                
                StartCoroutine(TriggerCurrencyAnimationWithDelay());
            }
        }
        
        private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
        {
            if (infoBubbleBlocker != null)
            {
                infoBubbleBlocker.SetActive(e.bubbleOpened);
            }
        }

        IEnumerator TriggerCurrencyAnimationWithDelay()
        {
            FtueMHModule ftueModule = GetMHModule<FtueMHModule>();
            
            // Yielding a value that is not a Unity wait instruction resumes the coroutine on the
            // next frame, so the events below go out one frame after InitUI.
            yield return true;
            
            int currentMagic = 0;
            // currentMagic stays 0 unless the callback runs before Publish returns.
            EventBus.Instance.Publish<CurrenciesChannel.GetAvailableCurrency<Currency.Magic>>(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>((magic) =>
            {
                currentMagic = magic;
            }));

            var startPosition = Vector3.zero;
            if (magicIcon != null)
            {
                startPosition = magicIcon.transform.position;
            }
            
            EventBus.Instance.Publish<ShopChannel.CurrencyPackReceived<Currency.Magic>>(new ShopChannel.CurrencyPackReceived<Currency.Magic>(startPosition));
            
            // The old value is the current balance minus the reward, clamped at zero. With 150
            // magic and a reward of 100 the display runs from 50 to 150; with 30 magic it runs
            // from 0 to 30.
            int oldValue = Mathf.Max(currentMagic - ftueModule.ftue_finished_reward.AsInt, 0);
            EventBus.Instance.Publish<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>>(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>(oldValue, currentMagic, CurrencyUpdateSource.FTUEReward));
        }
    }
}
