namespace AlraVex
{
	/// <summary>A game controller that the game modal starts once it is shown.</summary>
	public interface IGameStarter
	{
		void StartGame();
	}
}
