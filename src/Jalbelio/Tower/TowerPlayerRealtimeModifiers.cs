/*
 * Updates the local player's stored AI level in the tower mode. A win raises it, a loss lowers it
 * only once the tournament has finished with its finale played, and spending magic in game adjusts
 * it.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.SinglePlayer;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Tower{
	public class TowerPlayerRealtimeModifiers : PlayerRealtimeModifiersBase{
		public TowerPlayerRealtimeModifiers(){
		}

		protected override void AddListeners(){
			base.AddListeners();

			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
			EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currencies.Currency.Magic>>(this, AtUseMagic);
		}

		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e){
			// The result is cast directly, so a result of any other type throws.
			EndGameResultTower result = (EndGameResultTower)e.gameResult;
			if(result.IsAnyWin()) {
				PlayerAILevelHelper.UpdatePlayerRealLevelAtWon(localPlayer);
			} else if ( tournament.IsFinishedWithFinalePlayed() ) {
				PlayerAILevelHelper.UpdatePlayerRealLevelAtLose_Divide(localPlayer);
			}
		}

		private void AtUseMagic(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currencies.Currency.Magic> e){
			// A negative difference means magic was spent; spending from other sources does not
			// count.
			if(e.GetDifference() < 0 && e.source == Currencies.CurrencyUpdateSource.InGame){
				PlayerAILevelHelper.UpdatePlayerRealLevelAtUseMagic(localPlayer);
			}
		}
	}
}
