/*
 * Runs the splash modal. On attach it finds the slider and the "Funny" text, subscribes to the
 * resource loader and the splash wait and finish events, announces the start, and cycles random
 * tips. On show it loads each non-optional node resource, warming pools for pooled ones and
 * advancing the bar. It then hands optional ones to the loader's coroutine runner. Finishing waits
 * for modules that announced SplashWaitForLoad, either until they report done or for one second.
 * FinishModal ends the modal once and publishes the load duration.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using UnityEngine.UI;
using Jalbelio.ResourceLoading;

public class SplashScreenLoaderModal : MHMonoBehaviour, IModalEventListener
{
    /// <summary>
    /// When false, the modal finishes before optional loading starts.
    /// </summary>
    bool triggerFinishedEventAfterOptionalLoading = false;
    /// <summary>
    /// timeEnded stays 0 until FinishedLoading runs, and AtSplashFinishedLoading uses that to tell
    /// whether loading is over.
    /// </summary>
    float timeStarted = 0, timeEnded = 0;
    bool finished = false;
    /// <summary>
    /// Counts SplashWaitForLoad events minus SplashFinishedLoading events.
    /// </summary>
    protected int waitForModulesLeft = 0;
    private ModalViewModel myModalView;
    private Slider progressBar = null;
    private ResourceLoader resourceLoader;

    private float minSliderValue = 0.2f;

    protected static string funnyKeyPrefix = "FUNNY_SPLASH_";
    protected Text funnyText;
    /// <summary>
    /// Static, so the no-repeat check also applies across splash instances.
    /// </summary>
    protected static byte lastFunny;
    // time to read each sentence in seconds
    protected static float funnyTTRead = 3;
    /// <summary>
    /// Tip keys run from FUNNY_SPLASH_1 to FUNNY_SPLASH_&lt;funnyCount&gt;, and 0 turns the tips
    /// off.
    /// </summary>
    public byte funnyCount = 8;

    /// <summary>
    /// Honoured only in debug builds, where FinishModal then returns early.
    /// </summary>
    public bool forceLoadForever = false;

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        progressBar = GetComponentInChildren<Slider>();
        myModalView = e.modalViewModel;
        // Requires a child named "Funny" that has a Text component.
        funnyText = transform.Find("Funny").GetComponent<Text>();

        // StartLoading reads resourceLoader, so this subscription has to exist before the show
        // event.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ResourceLoader>>(this, AtResourceLoader);
        EventBus.Instance.AddListener<StickyChannel.SplashWaitForLoad>(this, AtSplashWaitForLoad);
        EventBus.Instance.AddListener<StickyChannel.SplashFinishedLoading>(this, AtSplashFinishedLoading);
        EventBus.Instance.Publish<SplashScreenLoaderChannel.SplashScreenLoaderStarted>(new SplashScreenLoaderChannel.SplashScreenLoaderStarted());
        if (funnyCount > 0)
            InvokeRepeating("PutRandomFunnyText", 0, funnyTTRead);
    }

    void AtResourceLoader(StickyChannel.ProviderRequestAsync<ResourceLoader> ev)
    {
        resourceLoader = ev.instance;
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        StartLoading();
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        FinishedLoading();
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
        EventBus.Instance.RemoveAllListeners(this);
        // Clears the stored SplashWaitForLoad events when the modal is detached.
        EventBus.Instance.RemoveStickyEvents(typeof(StickyChannel.SplashWaitForLoad));
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }

    private void StartLoading()
    {
        if (resourceLoader == null)
        {
            FinishedLoading();
            return;
        }

        StartCoroutine(LoadingCoroutine());
    }

    private IEnumerator LoadingCoroutine()
    {
        timeStarted = Time.realtimeSinceStartup;
        // Waits one frame before reading the paths.
        yield return true;

        NodeResources paths = resourceLoader.GetNodePaths();

        if (paths == null)
        {
            FinishedLoading();
            yield break;
        }

        int count = paths.Count;

        if (count == 0)
        {
            FinishedLoading();
            yield break;
        }

        // Load the required resources
        List<ResourceOptions> pathsToLoad = paths.GetResources();
        List<FeatureSkinElementSlugs> optionalPathsToLoad = new List<FeatureSkinElementSlugs>();

        int i = 0;

        // The step is based on paths.Count. For example, with 4 paths the step is 0.25 and the bar
        // shows 0.5 after the second item. Optional entries do not advance it.
        float step = 1.0f / (float)count;

        i = 0;


        for (; i < pathsToLoad.Count; ++i)
        {
            if (pathsToLoad[i].type != ResourceType.Optional)
            {
                if (!resourceLoader.IsCached(pathsToLoad[i].path))
                {
                    // Each uncached required resource finishes loading before the next one starts.
                    yield return StartCoroutine(resourceLoader.LoadAsync(pathsToLoad[i].path));
                }

                if (pathsToLoad[i].type == ResourceType.Pooled)
                {
                    GameObject GOToLoad = ResourceLoader.LoadPrefab(pathsToLoad[i].path);

                    if (GOToLoad == null)
                    {
                        Debug.LogError("Try to preload-pool a null prefab" + pathsToLoad[i].ToString());
                    }
                    else
                    {
                        PoolManager.WarmPool(GOToLoad, pathsToLoad[i].poolWarmupCount);
                    }
                    // Waits a frame after each pool warmup.
                    yield return true;
                }

                UpdateProgressBar((i + 1) * step);
            }
            else
            {
                // Optional paths are de-duplicated and loaded only after all required ones.
                if (!optionalPathsToLoad.Contains(pathsToLoad[i].path))
                {
                    optionalPathsToLoad.Add(pathsToLoad[i].path);
                }
            }
        }

        if (enabledLogging)
        {
            Logger.Info("Finished loading requried resources. Took " + (Time.realtimeSinceStartup - timeStarted));
        }

        if (!triggerFinishedEventAfterOptionalLoading)
        {
            FinishedLoading();
        }

        // Runs on resourceLoader so that StopAllCoroutines in FinishModal, which stops only this
        // component's coroutines, does not cancel it.
        resourceLoader.StartCoroutine(LoadOptionalResources(optionalPathsToLoad));

        if (triggerFinishedEventAfterOptionalLoading)
        {
            FinishedLoading();
        }
        yield break;
    }

    private IEnumerator LoadOptionalResources(List<FeatureSkinElementSlugs> pathsToLoad)
    {
        int i = 0;

        for (i = 0; i < pathsToLoad.Count; ++i)
        {
            if (!resourceLoader.IsCached(pathsToLoad[i]))
            {
                yield return resourceLoader.StartCoroutine(resourceLoader.LoadAsync(pathsToLoad[i]));
            }
        }

        yield break;
    }

    private void UpdateProgressBar(float value)
    {
        if (progressBar == null)
        {
            return;
        }

        // For example, 0.1 is raised to 0.2.
        if (value < minSliderValue)
        {
            value = minSliderValue;
        }

        progressBar.value = value;
    }

    private void FinishedLoading()
    {
        timeEnded = Time.realtimeSinceStartup;

        // Pending modules get at most one second, unless AtSplashFinishedLoading finishes the
        // modal first.
        if (waitForModulesLeft > 0)
        {
            StartCoroutine(AdLoadTimeOut());
        }
        else
        {
            FinishModal();
        }
    }

    protected void AtSplashWaitForLoad(StickyChannel.SplashWaitForLoad ev)
    {
        waitForModulesLeft++;
    }

    protected void AtSplashFinishedLoading(StickyChannel.SplashFinishedLoading ev)
    {
        waitForModulesLeft--;

        if (waitForModulesLeft <= 0)
        {
            // If loading is still running, FinishedLoading will later see the counter at zero and
            // finish.
            if (timeEnded == 0)
            {
                Log("Modules loaded too early, let splash do its thing!");
            }
            else
            {
                Log("All modules finished loading SplashFinishedLoading");
                FinishModal();
            }
        }
    }

    IEnumerator AdLoadTimeOut(float timeOutDurationSeconds = 1)
    {
        yield return new WaitForSeconds(timeOutDurationSeconds);
        FinishModal();
        Log("SplashScreenLoader", "preload interstitial timeout.");
    }

    protected void PutRandomFunnyText()
    {
        // Random.Range with integers excludes the maximum, so a funnyCount of 8 gives 1 to 8.
        byte funnyIndex = (byte)UnityEngine.Random.Range(1, funnyCount + 1);
        // Draws again until the tip differs from the last one, unless only one tip exists.
        while (funnyCount > 1 && lastFunny == funnyIndex)
        {
            funnyIndex = (byte)UnityEngine.Random.Range(1, funnyCount + 1);
        }
        lastFunny = funnyIndex;
        funnyText.text = Language.Get(funnyKeyPrefix + funnyIndex, ConfigManager.ConfigMain.projectCode.ToString());
    }

    protected void FinishModal()
    {
        if (Debug.isDebugBuild && forceLoadForever)
        {
            return;
        }

        // The timeout, the module events and the close tap all pass through here, and only the
        // first call takes effect.
        if (finished)
        {
            return;
        }

        finished = true;
        StopAllCoroutines();
        myModalView.Finish();
        // If no loader was found, timeStarted is still 0, so the published value is the time since
        // startup.
        EventBus.Instance.Publish(new SplashScreenLoaderChannel.SplashScreenLoaderFinished(timeEnded - timeStarted));
    }
}
