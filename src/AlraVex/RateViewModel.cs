/*
 * Drives a two-step rate prompt inside a modal. On attach it finds any panel references left
 * unset, fills both texts with the app name, and wires the yes and no buttons. Whether the
 * rate-request text is active is the only state that tells the two steps apart. Yes on the first
 * step moves to the second step. Yes on the second step opens the store page and closes the modal,
 * and no closes it from either step. Every click publishes a RateUsTracking event with the step
 * and the answer. Showing the modal stores a persistent flag that RateUsNode checks, so the prompt
 * is not offered again.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Base;

namespace AlraVex
{
    public class RateViewModel : MHMonoBehaviour, IModalEventListener {
        private ModalViewModel myModalView;
        public Transform screen1Transform;
        public Transform screen2Transform;
        public Transform doYouLikeText;
        public Transform pleaseRateText;


        public void AtModalAttach(ModalChannel.AtModalAttach e) {
            this.Log("RateUs", "AtModalAttach");
            myModalView = e.modalViewModel;

            // Inspector-assigned references take priority; Find only fills fields left empty, and
            // a missing child leaves the field null.
            if (this.screen1Transform == null) {
                this.screen1Transform = this.gameObject.transform.Find("Panel/do_you_like_image");
            }

            if (this.screen2Transform == null) {
                this.screen2Transform = this.gameObject.transform.Find("Panel/please_rate_image");
            }

            if (this.doYouLikeText == null) {
                this.doYouLikeText = this.gameObject.transform.Find("Panel/do_you_like_text");
            }

            if (this.pleaseRateText == null) {
                this.pleaseRateText = this.gameObject.transform.Find("Panel/please_rate_text");
            }

            // Hiding this text puts the modal on the first step; both handlers below read its
            // activeSelf to tell which step is showing.
            this.pleaseRateText.gameObject.SetActive(false);
            // Both strings are built now, with the application_name placeholder replaced by the
            // configured app name, so the second step needs no text work when it appears.
            this.doYouLikeText.GetComponent<Text>().text = Language.Get("DO_YOU_LIKE", new System.Collections.Generic.Dictionary<string, string>()
            {
                {
                    "application_name",
                    ConfigManager.ConfigMain.App_name
                }
            });
            this.pleaseRateText.GetComponent<Text>().text = Language.Get("PLEASE_RATE", new System.Collections.Generic.Dictionary<string, string>()
            {
                {
                    "application_name",
                    ConfigManager.ConfigMain.App_name
                }
            });

            GameObject yesGo = this.transform.Find ("Panel/yes_button").gameObject;
            GameObject noGo = this.transform.Find ("Panel/no_button").gameObject;

            yesGo.GetComponent<Button>().onClick.AddListener(delegate() {
                // First step: yes hides the question, shows the rate request and swaps the images,
                // then reports a likeUs yes without closing.
                if (!this.pleaseRateText.gameObject.activeSelf)
                {
                    this.doYouLikeText.gameObject.SetActive(false);
                    this.pleaseRateText.gameObject.SetActive(true);
                    this.screen1Transform.gameObject.SetActive(false);
                    this.screen2Transform.gameObject.SetActive(true);
                    bool didRateFromYesButton = true;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.likeUs, didRateFromYesButton));
                }
                else
                {
                    // Second step: reports a rateUs yes, opens the configured store URL and closes
                    // the modal.
                    bool didRateFromYesButton = true;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.rateUs, didRateFromYesButton));
                    string storeUrl = ConfigManager.ConfigStore.GetFullStoreUrl();

                    Application.OpenURL(storeUrl);
                    myModalView.Finish();
                }
            });

            noGo.GetComponent<Button>().onClick.AddListener(delegate() {
                // No at either step reports that step with a false answer and closes the modal.
                if (!this.pleaseRateText.gameObject.activeSelf)
                {
                    bool didRateFromYesButton = false;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.likeUs, didRateFromYesButton));
                    myModalView.Finish();
                }
                else
                {
                    bool didRateFromYesButton = false;
                    EventBus.Instance.Publish(new NavigationChannelTournament.RateUsTracking(RateHelper.RateModalType.rateUs, didRateFromYesButton));
                    myModalView.Finish();
                }
            });
        }

        public void AtModalShow(ModalChannel.AtModalShow e) {
            bool value = true;
            // The shown flag is saved when the modal is displayed, not on a click, so any way of
            // closing it still counts as shown.
            RateHelper.SetRateModalShown(value);
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
        }

        public void AtModalHide(ModalChannel.AtModalHide e) {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e) {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
            // The close button ends the modal without publishing a tracking event.
            myModalView.Finish();
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) {
        }

        public void AtModalExit(ModalChannel.AtModalExit e) {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
        }
    }
}
