/*
 * Grants extra in-game time during a running tournament. On any result other than failed, canceled
 * or notValid, it fetches the BaseTournamentManager from the event bus and publishes
 * StartNarrowLossTimer with its quantity on the local player's board bus. The quantity comes from
 * the fifth sku token, so only skus with at least five underscore-separated parts yield this
 * product.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace DRADAFEN
{
	public class InGameTimeProduct : IAPProduct
	{
		public const int SKU_INDEX_EXTRA_TIME = 3;

		public const int SKU_INDEX_EXTRA_TIME_AMOUNT = 4;

		/// <summary>
		/// Set by the listener and never reset afterwards.
		/// </summary>
		protected bool AtTournamentManagerCalled = false;

		public InGameTimeProduct (string name = "") : base(name)
		{
			currencyName = CurrencyName.InGameTime;
		}

		public override void Consume (PurchaseResult purchaseResult)
		{
			if (purchaseResult == PurchaseResult.failed || purchaseResult == PurchaseResult.canceled || purchaseResult == PurchaseResult.notValid) {
				return;
			}

			// Subscribing and then unsubscribing works only if the bus invokes AtTournamentManager
			// synchronously during AddListener, which is why the flag is checked right after. If
			// no manager was delivered, Consume throws.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>> (this, AtTournamentManager);
			EventBus.Instance.RemoveListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>> (this, AtTournamentManager);

			if (AtTournamentManagerCalled == false) {
				throw new UnityException ("InGameTimeProduct did not received a TournamentManager");
			}
		}

		public void AtTournamentManager (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev)
		{
			AtTournamentManagerCalled = true;
			Player localPlayer = ((TournamentManager)ev.instance).GetLocalPlayer ();
			// Throws when there is no local player or board, and the exception surfaces out of
			// Consume.
			if (localPlayer != null && localPlayer.gameData.board != null) {
				localPlayer.gameData.board.myBus.Publish (new BoardChannel.StartNarrowLossTimer (quantity));
			} else {
				throw new UnityException ("InGameTimeProduct cannot consume, no tournament started?");
			}
		}
			
		public int GetExtraTimeAmount ()
		{
			return this.quantity;
		}

		public static bool TryParseValues (string[] skuTokens, out int quantity)
		{
			if (skuTokens == null || skuTokens.Length == 0) {
				quantity = -1;
				return false;
			}

			try {
				quantity = -1;

				int skuTokenIndex = 0;
				foreach (string skuToken in skuTokens) {
					switch (skuTokenIndex) {

						// Token 3 is skipped and only token 4 carries the amount; for example,
						// ["50","magic","1.99","time","30"] gives 30.
						case SKU_INDEX_EXTRA_TIME:
							break;

						case SKU_INDEX_EXTRA_TIME_AMOUNT:
							quantity = int.Parse(skuToken);
							break;

					}
					skuTokenIndex++;
				}

				// Fewer than five tokens leave quantity at -1, so parsing returns false.
				if (quantity == -1) {
					return false;
				}
					
				return true;
			} catch (Exception exception) {
				Logger.Warn ("Could not parse as InGameTimeProduct! " + exception.Message);
				quantity = -1;
				return false;
			}
		}

		public static bool TryParse (string sku, string[] skuTokens, out InGameTimeProduct product)
		{
			if (skuTokens == null || skuTokens.Length == 0) {
				product = null;
				return false;
			}

			product = new InGameTimeProduct (sku);

			if (TryParseValues (skuTokens, out product.quantity)) {
				return true;
			} else {
				product = null;
				return false;
			}
		}
	}
}
