/*
 * Tracks single-player statistics: games played and won, plus a best score and best time kept per
 * session in player prefs. Start publishes this object as the sticky StatsManager provider, loads
 * saved values, then registers listeners. Each StartGame increments numPlayedTournaments, attaches
 * to that game's board bus and snapshots the current bests. TheGameHasFinished counts a win,
 * raises the bests on a winning game, then detaches from the board bus. Best values are stored
 * under the session id plus a key suffix, and GetDataDictionary hands all four stats to the
 * statistics menu as labelled values.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.InstantSolitaire;
using UnityEngine;


namespace Jalbelio.SinglePlayer {
	public class SinglePlayerStatsManager : StatsManager {

		// suffix used to save data into player prefs memory or PlayerPrefObject
		protected const string bestScoreKeySuffix = "_ppKeyBestScore";
		protected const string bestTimeKeySuffix = "_ppKeyBestTime";

		// stats
		protected IEventBus boardBus;

		private int _bestScore = 0;
		/// <summary>
		/// Int32.MaxValue marks that no winning time exists yet, so the first win with a nonzero
		/// time below it replaces it.
		/// </summary>
		private int _bestTime;

		public int bestScore {
			get {
				return this._bestScore;
			} protected set {
				this._bestScore = value;
				this.SaveValue(this._bestScore, SinglePlayerStatsManager.bestScoreKeySuffix);
			}
		}

		public int bestTime {
			get {
				// The no-time sentinel is reported as 0, which matches the default 0 given for
				// BestTime in GetDataDictionary, so the modal can show it as blank.
				if (this._bestTime == Int32.MaxValue) {
					return 0;
				}
				return this._bestTime;
			} protected set {
				// The raw value, sentinel included, is stored and immediately persisted under the
				// session-scoped key.
				this._bestTime = value;
				this.SaveValue(this._bestTime, SinglePlayerStatsManager.bestTimeKeySuffix);
			}
		}

		/// <summary>
		/// These snapshots are taken at each StartGame, before that game's result can raise the
		/// bests, so the previous record can be compared with a new one.
		/// </summary>
		public int bestScoreBeforeLastGame { get; private set; }
		public int bestTimeBeforeLastGame { get; private set; }

		void Start() {
			base.Start();
            // Publishing before loading lets consumers such as the statistics modal receive this
            // instance through the sticky provider request.
            EventBus.Instance.Publish( new StickyChannel.ProviderRequestAsync<StatsManager>(this) );
            this.LoadData();
			this.AddListeners ();

		}

		// Best time & best score are saved when game stops so that We just take the last saved value and associate it to the game and not to a session
		protected override void LoadData() {
			base.LoadData ();
			string sessionId = MHSessionID.Get();

			try {
				// Missing keys give 0 for score and Int32.MaxValue for time; if reading throws,
				// the exception is logged and the fields keep their previous values.
				this._bestScore = (int) MHPlayerPrefs.GetPref(PrefType.INT, sessionId + bestScoreKeySuffix, 0);
				this._bestTime = (int)MHPlayerPrefs.GetPref(PrefType.INT, sessionId + bestTimeKeySuffix, Int32.MaxValue);


			} catch (Exception e) {
				Debug.LogException(e);
			} 

		}

		protected override void ResetData() {
			this.bestScore = 0;
			// Assigning through the properties restores the no-time sentinel and writes both
			// values back to prefs.
			this.bestTime = Int32.MaxValue;
			this.tournamentWins = 0;
			this.numPlayedTournaments = 0;
		}
			
				
		protected override void AddListeners () {
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, delegate(GameChannel.StartGame ev) {
				this.numPlayedTournaments ++;
				this.SaveTournamentsPlayed();

				this.boardBus = ev.boardBus;
				this.AddGameListeners ();
				// bestTime returns 0 while no time exists, so this snapshot holds 0 rather than
				// the sentinel.
				this.bestScoreBeforeLastGame = this.bestScore;
				this.bestTimeBeforeLastGame = this.bestTime;
			});

			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, this.AtTheGameHasFinished);
		}

		// Tournament Stats
		//------------------

		protected void AtTheGameHasFinished(GameChannel.TheGameHasFinished ev) {
			int score = ev.gameResult.GetLocalUserScore ();
			EndGameResultSinglePlayer gameResult = (EndGameResultSinglePlayer) ev.gameResult;
			int secondsPlayed = gameResult.GetSecondsPlayed();

			if (ev.gameResult.IsAnyWin ()) {

				this.tournamentWins++;
				this.SaveTournamentWins ();

				// The comparison uses the raw field, so the sentinel loses to any time, and a
				// zero-second game never sets a record. Example: stored 95, played 80, so bestTime
				// becomes 80 and NewHighscoreTime is published.
				if (secondsPlayed != 0 && secondsPlayed < this._bestTime) {
					this.bestTime = secondsPlayed;
					EventBus.Instance.Publish( new GameChannel.NewHighscoreTime() );
				}

				// The comparison is strict, so tying the best score neither saves nor publishes.
				if (score > this.bestScore) {
					this.bestScore = score;
					EventBus.Instance.Publish( new GameChannel.NewHighscoreScore() );
				}
			}

			// This runs after wins and losses alike and drops every listener this object added to
			// the board bus stored at StartGame.
			this.RemoveGameListeners ();
		}

		// Event Listeners
		//------------------
		private void AddGameListeners () {
			this.boardBus.AddListener<BoardChannel.UndoActionEvent>(this, this.AtUndo);
		}

		private void RemoveGameListeners () {
			this.boardBus.RemoveAllListeners (this);
		}

		private void AtUndo(BoardChannel.UndoActionEvent e) {

		}

		// DATA HANDLING
		//---------------

		/* For player pref data (best time & best score) */
		private void SaveValue(int value, string keySuffix) {
			string sessionId = MHSessionID.Get();
			MHPlayerPrefs.SetPref(PrefType.INT, sessionId + keySuffix, value);
		}

		// we apply this encapsulation because we need to retrieve objecs & their labels,
		// for a convenient use with the Stat Menu modal
		public override List<StatValueWithLabel> GetDataDictionary() {
			var statsWithLabels = new List<StatValueWithLabel>();
			statsWithLabels.Add(new StatValueWithLabel ("GamesWon", this.tournamentWins, false));
			statsWithLabels.Add(new StatValueWithLabel ("GamesPlayed", this.numPlayedTournaments, false));
			// BestTime is flagged as a time and as blankable with default 0, matching what the
			// getter returns when no time is recorded.
			statsWithLabels.Add(new StatValueWithLabel ("BestTime", this.bestTime, true, true, 0));
			statsWithLabels.Add(new StatValueWithLabel ("BestScore", this.bestScore, false, true, 0));

			return statsWithLabels;
		}

		public string GetBestTimeAsClockFormat() {
			return SecondsToNiceTime(this.bestTime);
		}

		public static string SecondsToNiceTime(int seconds) {
			if (seconds == 0) {
				return "00:00";
			}
			string niceTime = string.Empty;
			// TimeSpan carries excess seconds into minutes and hours. Example: 3725 gives
			// 01:02:05, while 125 gives 02:05 because the hours part is left out when it is zero.
			TimeSpan timeSpan = new TimeSpan (0, 0, seconds);
			if (timeSpan.Hours != 0) {
				niceTime += timeSpan.Hours.ToString ("D2") + ":";
			}
			niceTime += timeSpan.Minutes.ToString ("D2") + ":";
			niceTime += timeSpan.Seconds.ToString ("D2");

			return niceTime;
		}

	}

} // end of Jalbelio.*
