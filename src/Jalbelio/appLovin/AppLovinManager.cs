/*
 * Creates the listener object and registers it by name with the SDK. It then initializes the SDK,
 * preloads an interstitial, and publishes SplashWaitForLoad. Any exception is logged, and
 * construction still completes.
 */
using System;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;

public class AppLovinManager : MHObject
{

    private string dummyListener = null;

    public AppLovinManager()
    {
        
        try
        {
            dummyListener = AppLovinDummyListener.CreateDummyListener();
            AppLovin.SetUnityAdListener(dummyListener);
            AppLovin.InitializeSdk();
			AppLovin.PreloadInterstitial ();
            EventBus.Instance.Publish(new SplashWaitForLoad());
        }
        catch (Exception e) {
			Debug.LogException (e);
        }
	}
}
