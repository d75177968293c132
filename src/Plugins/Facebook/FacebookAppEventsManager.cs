/*
 * Subscribes to session start, app resume and purchase events when constructed, passing itself as
 * sender so RemoveListeners can drop them all at once. Session start and resume call
 * FB.ActivateApp only once the Facebook SDK is initialized; otherwise nothing is sent. Successful
 * store purchases are logged to Facebook with the price, currency and SKU.
 */
using UnityEngine;
using Jalbelio.Base;
using Facebook.Unity;
using Jalbelio.Events;
using System.Collections.Generic;

public class FacebookAppEventsManager : MHObject
{
    public FacebookAppEventsManager()
    {
        AddListeners();
        LogAdvertisingID();
	}

	private void AddListeners()
	{
		EventBus.Instance.AddListener<FacebookChannel.SessionStart>(this, AtSessionStart);
		EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtAppResume);
		EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseEnd>(this, AtPurchase);
	}

	private void RemoveListeners()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	private void LogActivateApp()
	{
		if (FB.IsInitialized) 
        {
            FB.ActivateApp();
            Log("Activate app!");
        } 
	}

	void AtSessionStart(FacebookChannel.SessionStart e)
	{
		this.LogActivateApp();
	}

	void AtAppResume (ApplicationChannel.ApplicationResumed e)
	{
		this.LogActivateApp();
	}


	void AtPurchase (DRADAFEN.IAPChannel.PurchaseEnd e)
	{
		// Both conditions must hold; purchases of non-store packages and unsuccessful purchases
		// are not logged.
		bool purchaseWasSuccessful = e.package.IsStorePackage() && e.result == DRADAFEN.PurchaseResult.success;
		if(purchaseWasSuccessful)
		{
			var parameters = new Dictionary<string, object>();
			parameters["package_sku"] = e.package.GetSku();

			Log("Purchase finished " + e.package.price + " " + e.package.currencyCode);

			FB.LogPurchase(
				e.package.price,
				e.package.currencyCode,
				parameters
			);
		}
	}

	private void LogAdvertisingID()
	{
	}
}
