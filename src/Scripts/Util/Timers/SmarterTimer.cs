namespace Jalbelio.Timers
{
	/// <summary>
	/// A SmarterCountdown that moves by a given number of seconds per step and can restart from any value.
	/// </summary>
	public class SmarterTimer : SmarterCountdown
	{
		public SmarterTimer(string name, int step) : base(name)
		{
			this.step = step;
		}

		public void RestartFromValue(int value)
		{
			currentValue = value;
			Run();
		}
	}
}
