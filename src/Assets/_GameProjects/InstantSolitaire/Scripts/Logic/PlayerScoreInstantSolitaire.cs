namespace AlraVex
{
	/// <summary>
	/// Instant solitaire scores like a tournament round (cards sent, sent first, four kings bonus), and a card taken back
	/// from a foundation (the instant rules allow it) gives back its points.
	/// </summary>
	public class PlayerScoreInstantSolitaire : PlayerScore
	{
		public PlayerScoreInstantSolitaire(Player player, BonusManager bonusManager) : base(player, bonusManager)
		{
		}
	}
}
