namespace HintPowerUp
{
	/// <summary>What a hint suggests. MoveCard is another name of CardMove.</summary>
	public enum HintType
	{
		CardMove,
		DrawCard,
		ResetDeck,
		Magic,
		MoveCard = CardMove
	}
}
