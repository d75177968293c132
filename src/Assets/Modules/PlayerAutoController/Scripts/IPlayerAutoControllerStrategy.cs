namespace AlraVex
{
	/// <summary>
	/// How an auto controller picks and times its moves.
	/// </summary>
	public interface IPlayerAutoControllerStrategy
	{
		void Start();

		void Stop();

		void Pause();

		void Resume();
	}
}
