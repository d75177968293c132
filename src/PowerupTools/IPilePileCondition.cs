namespace HintPowerUp
{
	/// <summary>Marks a condition evaluated from a tableau pile to another tableau pile.</summary>
	public interface IPilePileCondition
	{
	}
}
