using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRADAFEN
{
	/// <summary>
	/// The layer between the game and the device store: it loads the packages (prices) and runs purchases.
	/// Without a store (Store is null) nothing can be paid: every purchase ends canceled.
	/// </summary>
	public class IAPLayer
	{
		/// <summary>
		/// Init moves from notInitialized through initializing to packagesLoaded, and no code shown
		/// here goes back.
		/// </summary>
		public enum IAPState
		{
			notInitialized,
			initializing,
			packagesLoaded
		}

		public delegate void PurchaseFinishedCallback(PurchaseResult result, PurchaseResponse response);

		public delegate void PurchaseFinishedAndValidatedCallback(PurchaseResult result, PurchaseResponse response);

		private static IAPLayer instance;

		public static IAPLayer Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new IAPLayer();
				}
				return instance;
			}
		}

		/// <summary>
		/// The store purchases go to; null answers every purchase as canceled.
		/// </summary>
		public static IBillingStore Store { get; set; }

		public const string DEFAULT_CURRENCY_CODE = "USD";

		private IAPState state = IAPState.notInitialized;

		private readonly List<Action> readyCallbacks = new List<Action>();

		public IAPState GetState()
		{
			return state;
		}

		/// <summary>
		/// Loads the packages; onReady runs once they are loaded (at once if they already are).
		/// </summary>
		public void Init(Action onReady)
		{
			// When the packages are already loaded, onReady runs at once and is not queued.
			if (state == IAPState.packagesLoaded)
			{
				if (onReady != null) onReady();
				return;
			}

			if (onReady != null) readyCallbacks.Add(onReady);
			// A call made while another Init is loading only queues its callback. The running Init
			// calls it.
			if (state == IAPState.initializing)
			{
				return;
			}

			state = IAPState.initializing;
			foreach (CurrencyPackage package in DefaultMagicPackages.Instance.GetAllPackages())
			{
				SetPrice(package);
			}
			// The state is set before the callbacks run, so an Init called from inside a callback
			// runs its onReady at once.
			state = IAPState.packagesLoaded;

			// The queue is copied and cleared before running, so each queued callback runs only
			// once.
			List<Action> callbacks = new List<Action>(readyCallbacks);
			readyCallbacks.Clear();
			foreach (Action callback in callbacks)
			{
				callback();
			}
		}

		/// <summary>
		/// The price of a package is the one its sku names, in dollars.
		/// </summary>
		public static void SetPrice(CurrencyPackage package)
		{
			package.price = package.GetPriceSku();
			package.currencyCode = DEFAULT_CURRENCY_CODE;
			package.displayPrice = package.IsFree() ? "FREE" : "$" + package.GetPriceSku().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
			// The invariant culture above keeps the dot, so a sku price of 4.99 shows "$4.99" in
			// every locale, and free packages show FREE. A package without a name takes its sku.
			if (string.IsNullOrEmpty(package.name))
			{
				package.name = package.GetSku();
			}
		}

		/// <summary>
		/// Buys sku: finished runs when the store answered (the package is consumed there), validated once the receipt was checked.
		/// </summary>
		public void DoPurchase(string sku, PurchaseFinishedAndValidatedCallback validated, PurchaseFinishedCallback finished)
		{
			if (Store == null)
			{
				Logger.Info("IAPLayer: no store, purchase of " + sku + " canceled");
				// as a store does, the answer comes after the call, once its callers have seen the purchase start
				Jalbelio.Base.MHObject.mono.StartCoroutine(AnswerNextFrame(PurchaseResult.canceled, new PurchaseResponse(sku, false, null), validated, finished));
				return;
			}

			Store.Purchase(sku, (bool paid, string receipt) =>
			{
				PurchaseResult result;
				// Unpaid is canceled even with a receipt. Paid with a null or empty receipt is
				// notValid. Only paid with a receipt is success.
				if (!paid)
				{
					result = PurchaseResult.canceled;
				}
				else if (string.IsNullOrEmpty(receipt))
				{
					result = PurchaseResult.notValid;
				}
				else
				{
					result = PurchaseResult.success;
				}
				Logger.Info("IAPLayer: purchase of " + sku + " ended " + result);
				Answer(result, new PurchaseResponse(sku, paid, receipt), validated, finished);
			});
		}

		private static System.Collections.IEnumerator AnswerNextFrame(PurchaseResult result, PurchaseResponse response, PurchaseFinishedAndValidatedCallback validated, PurchaseFinishedCallback finished)
		{
			yield return null;
			Answer(result, response, validated, finished);
		}

		/// <summary>
		/// Both callbacks get the same result and response, finished first. Either callback may be
		/// null.
		/// </summary>
		private static void Answer(PurchaseResult result, PurchaseResponse response, PurchaseFinishedAndValidatedCallback validated, PurchaseFinishedCallback finished)
		{
			if (finished != null)
			{
				finished(result, response);
			}
			if (validated != null)
			{
				validated(result, response);
			}
		}
	}
}
