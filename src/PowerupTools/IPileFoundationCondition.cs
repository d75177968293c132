namespace HintPowerUp
{
	/// <summary>Marks a condition evaluated from a tableau or discard pile to a foundation.</summary>
	public interface IPileFoundationCondition
	{
	}
}
