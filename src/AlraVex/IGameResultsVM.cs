namespace AlraVex {
	/// <summary>The view of the round results that the results modal drives.</summary>
	public interface IGameResultsVM {
		/// <summary>Reads the finished round's result and starts showing it.</summary>
		void Init();

		/// <summary>Plays the remaining score animations faster (the player tapped).</summary>
		void SpeedUpAnimations();
	}
}
