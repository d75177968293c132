using AlraVex;

namespace HintPowerUp
{
	/// <summary>A rule that looks for a hint moving a card from the first pile to the second; null when it finds none.</summary>
	public interface ICondition
	{
		Hint Evaluate(CardPileModel firstPile, CardPileModel secondPile);
	}
}
