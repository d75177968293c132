/*
 * Runs one interstitial ad or cross-promo banner set inside a modal view and reports its life
 * cycle. AtModalAttach stores the modal view model, which AtModalShow, Close and the ad callbacks
 * all dereference. AtModalShow picks the ad provider from the runtime type of banners[0], hides
 * the close button and starts the ad. Provider callbacks are queued to the main thread through
 * Loom, then feed the callbacks object, the event bus and the modal view. AtModalDetach kills
 * pending delay tweens and removes every event bus listener this component registered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Frankfort.Threading;

namespace CrossPromo
{
    public class XPromoInterstitialModal : Jalbelio.Base.MHMonoBehaviour, Jalbelio.Modals.IModalEventListener
    {

        //VARS
        //######
        public MHxPromoCallback callbacks;
        /// <summary>
        /// Only banners[0] chooses the provider and is passed to the ad callbacks. View and close
        /// callbacks pair banners[i] with versions[i] by index.
        /// </summary>
        public List<Banner> banners;
        /// <summary>
        /// Matched to banners by index. Any version with a zone whose closeModal is set gets
        /// isMissOut and causes the close button to be hidden in AtModalShow.
        /// </summary>
        public List<MHBannerVersion> versions;
        /// <summary>
        /// Seconds ShowCloseButtonWithDelay waits before showing the modal's close button again.
        /// </summary>
        float nativeInterstitialAdShowCloseButtonDelay = 2f;
        /// <summary>
        /// Seconds ShowErrorMessageWithDelay waits before activating the ErrorMessage child.
        /// </summary>
        float nativeInterstitialAdShowErrorMessageDelay = 2f;

        /// <summary>
        /// Set in AtModalAttach. Calling Finish on it is how every ad close or failure path ends
        /// the modal.
        /// </summary>
        protected Jalbelio.Modals.ModalViewModel myModalView;
        /// <summary>
        /// True from AtModalAttach until AtModalDetach. OnAdFailedToLoad calls Close only while
        /// this is true.
        /// </summary>
        protected bool isAttached = false;

        #region tweens
        /// <summary>
        /// Kept so a repeated call or AtModalDetach can Kill the pending sequence before its
        /// callback fires.
        /// </summary>
        Sequence showCloseButtonWithDelay;
        Sequence showErrorMessageWithDelay;
        #endregion

        #region ModalEvents
        /// <summary>
        /// The close button starts visible; AtModalShow may hide it again once banners and versions
        /// are known.
        /// </summary>
        public void AtModalAttach(Jalbelio.Events.ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
            myModalView.ShowCloseButton();

            isAttached = true;
        }

        public void AtModalShow(Jalbelio.Events.ModalChannel.AtModalShow e)
        {
            // Registered with this as owner, so RemoveAllListeners in RemoveListeners drops it on
            // detach along with the provider request listeners.
            Jalbelio.Events.EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);
            bool hasVendorBanner = false;

            if (versions != null && versions.Count > 0)
            {
                // The break below leaves only the zone loop, so every version is still scanned.
                // With two versions whose zones are [false, true] and [true], both get isMissOut.
                foreach (var version in versions)
                {
                    foreach (var zone in version.zones)
                    {
                        if (zone.closeModal)
                        {
                            version.isMissOut = true;
                            hasVendorBanner = true;
                            break;
                        }
                    }
                }
                if (hasVendorBanner)
                {
                    myModalView.HideCloseButton();
                }
            }
            
            // Only the type of banners[0] is checked. A banner of any other type still publishes
            // XPromoOpened but starts no provider.
            if (banners != null && banners.Count > 0)
            {
                Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.XPromoChannel.XPromoOpened>(new Jalbelio.Events.XPromoChannel.XPromoOpened());

                // Each provider branch hides the close button and arms the delayed error message.
                // From then on the modal ends through the provider's close or failure callbacks,
                // an overlay click, or ApplicationResumed.
                if (banners[0] is AppLovinBanner)
                {
                    myModalView.HideCloseButton();
                    ShowErrorMessageWithDelay();
                    AppLovin.SetUnityAdListener(gameObject.name);
                    AppLovin.ShowInterstitial();
                }
                else if (banners[0] is AdMobInterstitial)
                {
                    //hides the close button at the beginning because Admob does not have a close event yet.
                    myModalView.HideCloseButton();
                    ShowErrorMessageWithDelay();
                    AddAdMobCallbacksAndShow();
                }
                else if (banners[0] is AdMobRewarded)
                {
                    //hides the close button at the beginning because Admob does not have a close event yet.
                    myModalView.HideCloseButton();
                    ShowErrorMessageWithDelay();
                    AddAdMobRewardedCallbacksAndShow();
                }
                else if (banners[0] is Jalbelio.FAN.AdFANInterstitial)
                {
                    myModalView.HideCloseButton();
                    ShowErrorMessageWithDelay();
                    AddAdFANCallbacksAndShow();
                }
            }
            else
            {
                Log("No interstitials to display in modal!");
            }

            // Started for every show; RunViewCallbacks checks its own preconditions.
            StartCoroutine(RunViewCallbacks());
        }

        public void AtModalClickOverlay(Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
        {
            Close();
        }
        #endregion

        public void AtModalClickClose(Jalbelio.Events.ModalChannel.AtModalTouchClose e)
        {
            Close();
        }

        /// <summary>
        /// Three separate try blocks: publishing XPromoClosed, finishing the modal, and running
        /// close callbacks. An exception in one is logged and the later steps still run.
        /// XPromoClosed carries banners[0] and versions[0], or a null version when there are none,
        /// and XpromoModalPooledResource objects bound to that banner release themselves on it.
        /// </summary>
        public void Close()
        {
            try
            {
                if (banners != null && banners.Count > 0)
                {
                    if (versions != null && versions.Count > 0)
                    {
                        Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.XPromoChannel.XPromoClosed>(
                            new Jalbelio.Events.XPromoChannel.XPromoClosed(banners[0], versions[0])
                        );
                    }
                    else
                    {
                        Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.XPromoChannel.XPromoClosed>(
                            new Jalbelio.Events.XPromoChannel.XPromoClosed(banners[0], null)
                        );
                    }
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            try
            {
                // Finishes the view and tells the node its exit animation is done, so the node is
                // closed without waiting for an exit animation event.
                myModalView.Finish();
                myModalView.node.AfterExitAnimationFinished();

            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
            try
            {
                RunCloseCallbacks();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public void AtModalHide(Jalbelio.Events.ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(Jalbelio.Events.ModalChannel.AtModalDetach e)
        {
            // Both delay sequences are killed so their callbacks cannot run on a detached modal.
            isAttached = false;

            if (showCloseButtonWithDelay != null)
            {
                showCloseButtonWithDelay.Kill();
            }
            if (showErrorMessageWithDelay != null)
            {
                showErrorMessageWithDelay.Kill();
            }

            RemoveListeners();
        }

        public void AtModalEnter(Jalbelio.Events.ModalChannel.AtModalEnter e)
        {
            // Forwards the enter event to the node as finished straight away.
            myModalView.node.AfterEnterAnimationFinished();
        }

        public void AtModalExit(Jalbelio.Events.ModalChannel.AtModalExit e)
        {
            myModalView.node.AfterExitAnimationFinished();
        }

        public void AtModalInAnimationFinished(Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
        {
        }
        /// <summary>
        /// Waits 0.1 s, then calls onView once for each index present in both lists. With 3 banners
        /// and 2 versions, onView runs for indices 0 and 1 only. Nothing runs if either list is
        /// empty or onView is null.
        /// </summary>
        IEnumerator RunViewCallbacks()
        {
            if (banners != null && banners.Count > 0 && versions != null && versions.Count > 0 && callbacks != null && callbacks.onView != null)
            {
                yield return new WaitForSeconds(0.1f);
                for (int i = 0; i < banners.Count; i++)
                {
                    if (i < versions.Count)
                    {
                        callbacks.onView(banners[i], versions[i], null);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same index pairing as RunViewCallbacks but runs synchronously, and is called
        /// from Close.
        /// </summary>
        void RunCloseCallbacks()
        {
            if (banners != null && banners.Count > 0 && versions != null && versions.Count > 0 && callbacks != null && callbacks.onClose != null)
            {
                for (int i = 0; i < banners.Count; i++)
                {
                    if (i < versions.Count)
                    {
                        callbacks.onClose(banners[i], versions[i], null);
                    }
                }
            }
        }

        //#### AppLovin events
        private void onAppLovinEventReceived(string ev)
        {
            // Maps the event strings for banners[0] onto the callbacks; nothing happens when there
            // are no banners.
            if (banners != null && banners.Count > 0)
            {
                switch (ev)
                {
                    case "DISPLAYED":
                    case "DISPLAYEDINTER":
                        callbacks.onAdView(banners[0]);
                        break;

                    // On hide the modal is finished and XPromoClosed is published with a null
                    // version, except for MOBILE_SALE banners. Then the next interstitial is
                    // preloaded.
                    case "HIDDEN":
                    case "HIDDENINTER":
                        callbacks.onAdClose(banners[0]);
                        myModalView.Finish();
                        if (banners[0].type != MHxPromo.Type.MOBILE_SALE) {
                            Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.XPromoChannel.XPromoClosed>(
                                new Jalbelio.Events.XPromoChannel.XPromoClosed(banners[0], null)
                            );
                        }
                        AppLovin.PreloadInterstitial();
                        break;

                    case "CLICKED":
                        callbacks.onAdClick(banners[0]);
                        break;

                    // A load failure finishes the modal before reporting onAdFail.
                    case "LOADFAILED":
                    case "LOADINTERFAILED":
                        myModalView.Finish();
                        callbacks.onAdFail(banners[0]);
                        break;

                    //cases below this will not be implemented because are not Interstitial related
                    case "LOADED":
                    case "LOADEDINTER":
                    case "VIDEOBEGAN":
                    case "VIDEOSTOPPED":
                    case "REWARDAPPROVED":
                    case "REWARDOVERQUOTA":
                    case "REWARDREJECTED":
                    case "REWARDTIMEOUT":
                    case "DISPLAYEDBANNER":
                        break;

                    // Any string not listed above is logged as an error and otherwise ignored.
                    default:
                        Debug.LogError("onAppLovinEventReceived ev" + ev);
                        break;
                }
            }
        }

        //#### Admob events
        void AddAdMobCallbacksAndShow()
        {
            // The show happens inside the handler, once the bus delivers the manager instance
            // through ProviderRequestAsync. The listener is owned by this, so RemoveListeners
            // drops it. If the callbacks cannot be added, the modal is finished and no ad is
            // shown.
            Jalbelio.Events.EventBus.Instance.AddListener<
                Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.AdMobManager>
            >(this, delegate (Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.AdMobManager> e)
            {
                if (e.instance.AddInterstitialCallbacks(
                    null,                                  //called when successfully loaded
                    OnAdFailedToLoad,                      //called when failed to load
                    OnAdOpening,                           //called when successfully shown
                    OnAdClosed,                            //called when closed
                    OnAdLeavingApp                         //called when click on ad is being detected
                ))
                {
                    e.instance.ShowInterstitial();
                }
                else
                {
                    myModalView.Finish();
                    Debug.LogError("Could not add callbacks to interstitial ad (admob), hiding modal!");
                }
            });

        }

        void AddAdMobRewardedCallbacksAndShow()
        {
            // The rewarded variant of AddAdMobCallbacksAndShow; closing goes through
            // OnRewardedAdClosed instead of OnAdClosed.
            Jalbelio.Events.EventBus.Instance.AddListener<
                Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.Rewarded.AdMobRewardedManager>
            >(this, delegate (Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.Rewarded.AdMobRewardedManager> e)
            {
                if (e.instance.AddRewardedVideoCallbacks(
                        null, //called when successfully loaded
                        OnAdFailedToLoad, //called when failed to load
                        OnAdOpening, //called when successfully shown
                        OnRewardedAdClosed, //called when closed
                        OnAdLeavingApp //called when click on ad is being detected
                    ))
                    {
                        e.instance.ShowRewardedVideo();
                    }
                    else
                    {
                        // RewardedAdFinished(false) is published before finishing, so listeners
                        // awaiting a reward result still get a negative outcome when the ad never
                        // starts.
                        Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.AdsFree.RewardedAdChannel.RewardedAdFinished(false));
                        myModalView.Finish();
                        Debug.LogError("Could not add callbacks to rewarded ad (admob), hiding modal!");
                    }
                });
        }

        void AddAdFANCallbacksAndShow()
        {
            Log("AddAdFANCallbacksAndShow");
            // Same pattern as the interstitial path above, except ShowInterstitial is passed this
            // GameObject.
            Jalbelio.Events.EventBus.Instance.AddListener<
                Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.FAN.FANManager>
            >(this, delegate (Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.FAN.FANManager> e)
            {
                if (e.instance.AddInterstitialCallbacks(
                    null,                                  //called when successfully loaded
                    OnAdFailedToLoad,                      //called when failed to load
                    OnAdOpening,                           //called when successfully shown
                    OnAdClosed,                            //called when closed
                    OnAdLeavingApp                         //called when click on ad is being detected
                ))
                {
                    Log("AddAdFANCallbacksAndShow ShowInterstitial");
                    e.instance.ShowInterstitial(gameObject);
                }
                else
                {
                    myModalView.Finish();
                    Debug.LogError("Could not add callbacks to interstitial ad (fan), hiding modal!");
                }
            });

        }

        /// <summary>
        /// Each provider callback queues its work with Loom.DispatchToMainThread before touching
        /// callbacks or the modal. Here onAdFail is reported for banners[0]. Close runs only while
        /// the modal is still attached, so a late failure after detach does not close it again.
        /// </summary>
        void OnAdFailedToLoad(object sender, System.EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                if (callbacks != null && callbacks.onAdFail != null && banners != null && banners.Count > 0)
                {
                    callbacks.onAdFail(banners[0]);
                }
                if (isAttached)
                {
                    Log("Closing Ad because it failed to load after it was shown!");
                    Close();
                }
			});
        }

        /// <summary>
        /// Opening the ad counts as a view of banners[0].
        /// </summary>
        void OnAdOpening(object sender, System.EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                if (callbacks != null && callbacks.onAdView != null && banners != null && banners.Count > 0)
                {
                    callbacks.onAdView(banners[0]);
                }
			});
        }

        /// <summary>
        /// Reports onAdClose, finishes the modal, then publishes XPromoClosed with a null version
        /// unless banners[0] is MOBILE_SALE.
        /// </summary>
        void OnAdClosed(object sender, System.EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                if (callbacks != null && callbacks.onAdClose != null && banners != null && banners.Count > 0)
                {
                    callbacks.onAdClose(banners[0]);
                }
                myModalView.Finish();
                if (banners[0].type != MHxPromo.Type.MOBILE_SALE) {
                    Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.XPromoChannel.XPromoClosed>(
                        new Jalbelio.Events.XPromoChannel.XPromoClosed(banners[0], null)
                    );
                }
			});
        }

        /// <summary>
        /// Leaving the app is reported as a click on banners[0].
        /// </summary>
        void OnAdLeavingApp(object sender, System.EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                if (callbacks != null && callbacks.onAdClick != null && banners != null && banners.Count > 0)
                {
                    callbacks.onAdClick(banners[0]);
                }
			});
        }

        /// <summary>
        /// The reward result defaults to false and is read only when args is
        /// RewardedAdResultEventArgs. RewardedAdFinished is published before the close callback and
        /// before the modal finishes.
        /// </summary>
        void OnRewardedAdClosed(object sender, System.EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                bool result = false;
                try
                {
                    if(args is Jalbelio.AdsFree.RewardedAdResultEventArgs)
                    {
                        result = ((Jalbelio.AdsFree.RewardedAdResultEventArgs) args).result;
                    }
                }
                catch(System.Exception e)
                {
                    Log("Failed to parse args as RewardedAdResult. " + e.Message);
                }
                Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.AdsFree.RewardedAdChannel.RewardedAdFinished(result));
                if (callbacks != null && callbacks.onAdClose != null && banners != null && banners.Count > 0)
                {
                    callbacks.onAdClose(banners[0]);
                }
                myModalView.Finish();
                if (banners[0].type != MHxPromo.Type.MOBILE_SALE) {
                    Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.XPromoChannel.XPromoClosed>(
                        new Jalbelio.Events.XPromoChannel.XPromoClosed(banners[0], null)
                    );
                }
			});
        }

        /// <summary>
        /// Replaces any pending sequence. With the default 2 s delay, the close button appears 2 s
        /// after this call unless the sequence is killed first.
        /// </summary>
        void ShowCloseButtonWithDelay()
        {
            if (showCloseButtonWithDelay != null)
            {
                showCloseButtonWithDelay.Kill();
            }
            showCloseButtonWithDelay = DOTween.Sequence();
            showCloseButtonWithDelay.AppendInterval(nativeInterstitialAdShowCloseButtonDelay);
            showCloseButtonWithDelay.AppendCallback(delegate
            {
                myModalView.ShowCloseButton();
            });

            showCloseButtonWithDelay.Play();
        }

        void ShowErrorMessageWithDelay()
        {
            // Looks for a child named ErrorMessage. Without one, no tween is created and nothing
            // is shown.
            Transform errorMessageContainer = transform.FindChild("ErrorMessage");
            if (errorMessageContainer == null)
            {
                return;
            }

            if (showErrorMessageWithDelay != null)
            {
                showErrorMessageWithDelay.Kill();
            }
            showErrorMessageWithDelay = DOTween.Sequence();
            showErrorMessageWithDelay.AppendInterval(nativeInterstitialAdShowErrorMessageDelay);
            showErrorMessageWithDelay.AppendCallback(delegate
            {
                errorMessageContainer.gameObject.SetActive(true);
            });

            showErrorMessageWithDelay.Play();
        }

        /// <summary>
        /// Returning to the app closes the modal only when banners[0] is INTERSTITIAL or
        /// MOBILE_SALE; other types stay open.
        /// </summary>
        void AtApplicationResumed(ApplicationChannel.ApplicationResumed e)
        {
            if (banners != null && banners.Count > 0)
            {
                if (banners[0].type == MHxPromo.Type.INTERSTITIAL || banners[0].type == MHxPromo.Type.MOBILE_SALE)
                {
                    Close();
                }
            }
        }

        private void RemoveListeners()
        {
            // Removes every bus listener owned by this, including ApplicationResumed and the
            // provider request handlers.
            Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
