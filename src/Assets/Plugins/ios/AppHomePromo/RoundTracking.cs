/*
 * Holds one round's magic and undo flags and its end-game result, and answers score checks on that
 * result.
 */
using UnityEngine;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.Base;

namespace AlraVex
{
	public class RoundTracking
	{
		protected EndGameResult result;

		public RoundTracking ()
		{
		}

		public bool usedMagic { get; set; }
		public bool usedUndo { get; set; }

		public void SetEndGameResult(EndGameResult result)
		{
			this.result = result;
		}

		/// <summary>
		/// SetEndGameResult must run before this and the score checks, since they all dereference
		/// result.
		/// </summary>
		public ResultType GetResult()
		{
			return result.GetResult();
		}

		public bool IsMaxScore()
		{
			return result.GetLocalUserScore() == 154;
		}

		public bool IsHighScore()
		{
			int score = result.GetLocalUserScore();
			// A score of 152 passes and 155 fails.
			return 150 <= score && score <= 154;
		}
	}
}
