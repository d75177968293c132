/*
 * Bridges event-bus purchase requests to the IAP layer. Readiness queries are answered at once
 * when packages are loaded; otherwise their callbacks wait for initialization to finish. Free or
 * non-store packages either start a rewarded ad or finish after one frame without the store. Store
 * purchases go through IAPLayer with two callbacks: one consumes the package, the other updates
 * player status and publishes PurchaseEnd.
 */
using Jalbelio.Events;
using DRADAFEN;
using System;
using Jalbelio;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;

public class PurchaseManager : MHObject
{
    /// <summary>
    /// Keyed by sender, so a second query from the same object replaces its earlier callback.
    /// </summary>
    readonly Dictionary<UnityEngine.Object, IAPChannel.PackagesStatus.ReadyCallback> _delegates = new Dictionary<UnityEngine.Object, IAPChannel.PackagesStatus.ReadyCallback>();

    public PurchaseManager()
    {
        EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
        EventBus.Instance.AddListener<IAPChannel.PackagesStatus>(this, AtPackagesStatus);
        EventBus.Instance.AddListener<IAPChannel.InitReady>(this, e =>
        {
            AtPackagesReady();
        });
    }

    protected void AtPackagesReady()
    {
        foreach (IAPChannel.PackagesStatus.ReadyCallback d in _delegates.Values)
        {
            d();
        }
        // Cleared after all callbacks run, so each waiting callback fires once.
        _delegates.Clear();
    }

    protected void AtPackagesStatus(IAPChannel.PackagesStatus e)
    {
        if (IAPLayer.Instance.GetState() == IAPLayer.IAPState.packagesLoaded)
        {
            e.callback();
        }
        else
        {
            _delegates[e.sender] = e.callback;
        }
    }

    protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
    {
        if (e.package.IsStorePackage() == false || e.package.IsFree())
        {
            if (e.package is IRewardedAdPackage)
            {
                IRewardedAdPackage irv = (IRewardedAdPackage)e.package;
                irv.WatchAd();
            }
            else
            {
                mono.StartCoroutine(PurchaseEndWithDelayForFreePackages(e.package));
            }

            return;
        }

        var purchaseFinishedAndValidated = new IAPLayer.PurchaseFinishedAndValidatedCallback((PurchaseResult result, PurchaseResponse response) =>
        {
            if (result == PurchaseResult.success)
            {
                e.package.CheckAndUpdatePlayerStatus(result);
            }

            // Published for every result, while player status is updated only on success.
            EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(e.package, result, response));
        });

        var purchaseFinished = new IAPLayer.PurchaseFinishedCallback((PurchaseResult result, PurchaseResponse response) =>
        {
            // Consumes on every result except failed or canceled.
            if (result != PurchaseResult.failed && result != PurchaseResult.canceled)
                e.package.Consume(result);
        });

        IAPLayer.Instance.DoPurchase(e.package.GetSku(), purchaseFinishedAndValidated, purchaseFinished);
    }

    IEnumerator PurchaseEndWithDelayForFreePackages(CurrencyPackage package)
    {
        yield return true;
        package.Consume(PurchaseResult.skippedFlow);
        EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(package, PurchaseResult.skippedFlow, null));
    }
}
