/*
 * Adjusts the local player's AI level around tournament games. When a board is ready, it gives the
 * local player a temporary level modifier for the current round, or copies the user's level onto
 * any other player. When a game ends, a loss clears that modifier and a round-3 win clears it too,
 * and the stored level is raised or lowered.
 */
using System.Collections.Generic;
using UnityEngine;

using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex {
	public class PlayerRealtimeModifiers : PlayerRealtimeModifiersBase {

		private UserManager userManager;

		/// <summary>
		/// Holds the modifier for each configured name and round. AddListeners runs from the base
		/// constructor, which works because C# runs this field initializer before the base
		/// constructor.
		/// </summary>
		Dictionary<string, Dictionary<string, int>> levelModifiersDict = new Dictionary<string, Dictionary<string, int>>
		{
			{
				"default_mobile",
				new Dictionary<string, int>()
				{
					{"round1", -3 }, {"round2", 3 }, {"round3", 12 }
				}
			}
		};
		public PlayerRealtimeModifiers() {
		}
		
		protected override void AddListeners(){
			base.AddListeners();
			
			Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
			Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
			Jalbelio.Events.EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (StickyChannel.ProviderRequestAsync<UserManager> ev) => {userManager = ev.instance;});
		}

		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e){
			if ( localPlayer != null) {
				ResultType result = e.gameResult.GetResult();
				// Only Won1K, Won4K and Lost change anything; any other result leaves both levels
				// as they are.
				if (result == ResultType.Won1K || result == ResultType.Won4K) {

					if (tournament != null && tournament.GetRoundNumber () == 3) {
						localPlayer.gameData.SetLevelTemporaryModifier (0);
					}
					
					this.Log ("PRM", "Increasing AI level for player");
					PlayerAILevelHelper.UpdatePlayerRealLevelAtWon (localPlayer);

				} else if (result == ResultType.Lost) {
					localPlayer.gameData.SetLevelTemporaryModifier (0);
					
					this.Log ("PRM", "Lowering AI level for player");
					PlayerAILevelHelper.UpdatePlayerRealLevelAtLose (localPlayer);
				}
			}else{
				this.Log ("PRM", "no localPlayer" );

			}
		}

		private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e){
			if( e.board.player.isLocalPlayer ){
				if (tournament != null) {
					// An unknown configured name logs an error and falls back to default_mobile,
					// so the lookups below find their key; round numbers other than 1 to 3 set
					// nothing.
					string roundModifier = MHObject.GetMHModule<AutoOpponentMHModule>().round_level_modifier.AsString;
					if (!levelModifiersDict.ContainsKey (roundModifier))
					{
						Debug.LogError("hint_strategy_chance_score in build is not implemented " + roundModifier);
						roundModifier = "default_mobile";
					}

					switch (tournament.GetRoundNumber ()) {
					case 1:
						e.board.player.gameData.SetLevelTemporaryModifier (levelModifiersDict [roundModifier]["round1"]); 
						break;
					case 2:
						e.board.player.gameData.SetLevelTemporaryModifier (levelModifiersDict [roundModifier]["round2"]); 
						break;
					case 3:
						e.board.player.gameData.SetLevelTemporaryModifier (levelModifiersDict [roundModifier]["round3"]); 
						break;
					}
				}
		  }else{//!islocalplayer
				// Copies the user's level including any temporary modifier at that moment: a user
				// at 10 with modifier 12 gives 22 before sanitizing. This needs userManager to
				// have arrived through the provider listener first.
				e.board.player.SetLevel(userManager.userPlayer.GetLevel());
			}
		}
	}
}
