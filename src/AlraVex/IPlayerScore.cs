namespace AlraVex
{
	/// <summary>The score keeper of a player (Player.managers.scoreManager).</summary>
	public interface IPlayerScore
	{
		/// <summary>Starts the score over from zero.</summary>
		void Reset();
	}
}
