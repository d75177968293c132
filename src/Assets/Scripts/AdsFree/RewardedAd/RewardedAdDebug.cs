/*
 * Adds developer-menu entries for rewarded ads, but only in debug builds, by publishing
 * AddDebugFunction events keyed by slash-separated names. Two entries create a provider. The dummy
 * entry also swaps itself for three controls that preset the dummy's next outcome, and the
 * cross-promo entry removes those controls again. Two more entries reset the session or daily
 * watch counts of the cooldown held by RewardedAdMHModule and log the cooldown afterwards.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using UnityEngine;

namespace Jalbelio.AdsFree
{
    public class RewardedAdDebug : MHMonoBehaviour
    {
        protected RewardedAdProviderMockup fakeProvider;
        protected XPromoRewardedAdProvider xpromoProvider;

        void Start()
        {
            // The base Start runs in every build, before the debug-build check returns early.
            base.Start();

            // In release builds no entry is published, so none of these menu items exist.
            if (Debug.isDebugBuild == false)
            {
                return;
            }

            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/CreateDummyProvider",
                function = delegate
                {
                    // Each press builds a new provider, and its constructor announces it on the
                    // event bus as the rewarded-ad provider.
                    fakeProvider = new RewardedAdProviderMockup();
                    AddFakeControllers();
                }
            });

            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/CreateXpromoProvider",
                function = delegate
                {
                    xpromoProvider = new XPromoRewardedAdProvider();
                    // Removes only the dummy controls; nothing here re-adds the
                    // CreateDummyProvider entry that AddFakeControllers took away.
                    RemoveFakeControllers();
                }
            });

            // Cooldown debug
            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/CD reset session watched",
                function = delegate
                {
                    // The cooldown is created in the module's AtStartApp, so this entry relies on
                    // the app having started.
                    MHMonoBehaviour.GetMHModule<RewardedAdMHModule>().cooldown.ResetSessionLimit();
                    Debug.Log("AdsFreeReseted : " + MHMonoBehaviour.GetMHModule<RewardedAdMHModule>().cooldown);
                }
            });

            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/CD reset daily watched",
                function = delegate
                {
                    MHMonoBehaviour.GetMHModule<RewardedAdMHModule>().cooldown.ResetDailyLimit();
                    Debug.Log("AdsFreeReseted : " + MHMonoBehaviour.GetMHModule<RewardedAdMHModule>().cooldown);
                }
            });
        }

        protected void AddFakeControllers()
        {
            // Removes its own trigger entry, so after one press the dummy cannot be created again
            // from this menu.
            eventBus.Publish<RemoveDebugFunction>(new RemoveDebugFunction
            {
                name = "Rewarded ads/CreateDummyProvider"
            });
            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/Dummy-NO ad",
                function = delegate { fakeProvider.SetNoFutureAd(); }
            });
            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/Dummy-Has Ad",
                function = delegate { fakeProvider.SetNextAdSuccess(1); }
            });
            eventBus.Publish<AddDebugFunction>(new AddDebugFunction
            {
                name = "Rewarded ads/Dummy-Ad failed",
                function = delegate { fakeProvider.SetNextAdFail(0); }
            });
        }

        /// <summary>
        /// These names must match the ones published in AddFakeControllers exactly, or the entries
        /// stay in the menu.
        /// </summary>
        protected void RemoveFakeControllers()
        {
            eventBus.Publish<RemoveDebugFunction>(new RemoveDebugFunction
            {
                name = "Rewarded ads/Dummy-NO ad"
            });
            eventBus.Publish<RemoveDebugFunction>(new RemoveDebugFunction
            {
                name = "Rewarded ads/Dummy-Has Ad"
            });
            eventBus.Publish<RemoveDebugFunction>(new RemoveDebugFunction
            {
                name = "Rewarded ads/Dummy-Ad failed"
            });
        }
    }
}
