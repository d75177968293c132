namespace HintPowerUp
{
	/// <summary>Marks a condition evaluated from the discard pile to a tableau pile.</summary>
	public interface IDiscardPileCondition
	{
	}
}
