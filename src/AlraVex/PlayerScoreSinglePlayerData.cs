namespace AlraVex
{
	/// <summary>The parts of a single player score.</summary>
	public class PlayerScoreSinglePlayerData
	{
		/// <summary>Points for cards sent to the foundations, less the penalties for cards taken back.</summary>
		public int scoreCards;
		/// <summary>Bonus for a game won without undo.</summary>
		public int scoreUndoBonus;
		/// <summary>Bonus for a game won without a wrong move.</summary>
		public int scoreWrongBonus;
		/// <summary>Bonus for every second under the bonus time.</summary>
		public int scoreTimeBonus;

		/// <summary>
		/// The bonuses stay 0 until all cards are home. For example, 520 + 500 + 300 + 300 = 1620.
		/// </summary>
		public int GetTotal()
		{
			return scoreCards + scoreUndoBonus + scoreWrongBonus + scoreTimeBonus;
		}

		/// <summary>
		/// This clears the card points too, so the total becomes 0.
		/// </summary>
		public void Clear()
		{
			scoreCards = 0;
			scoreUndoBonus = 0;
			scoreWrongBonus = 0;
			scoreTimeBonus = 0;
		}
	}
}
