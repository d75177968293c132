/*
 * Serves as the shared base for the level modifiers. It tracks the current tournament through the
 * provider request and, at each game start, records the player list and its first local player.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex {

	public class PlayerRealtimeModifiersBase : MHObject {
		
		protected ITournament tournament;
		protected List<Player> currentGamePlayers;
		protected Player localPlayer;
		protected Player otherRandomPlayer;
		
		public PlayerRealtimeModifiersBase() {
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) => {tournament = ev.instance.GetCurrentTournamentModel();});
			AddListeners();
		}

		protected virtual void AddListeners(){
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
		}

		/// <summary>
		/// localPlayer is cleared first, so it stays null when no player in the list is local.
		/// </summary>
		private void AtStartGame(GameChannel.StartGame e){
			currentGamePlayers = e.players;
			localPlayer = null;

			foreach(Player player in currentGamePlayers){
				if(player.isLocalPlayer){
					localPlayer = player;
					break;
				}
			}
		}
	}
}
