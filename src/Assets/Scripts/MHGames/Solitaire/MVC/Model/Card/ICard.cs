namespace AlraVex {
	/// <summary>What a playing card (or a card hint) tells about itself.</summary>
	public interface ICard {
	}
}
