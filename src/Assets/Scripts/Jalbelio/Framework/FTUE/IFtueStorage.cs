using System.Collections.Generic;

namespace Jalbelio.Framework.FTUE
{
	/// <summary>
	/// The player's progress through the first-time experience, per progress key ("main" by default):
	/// the step reached, whether it is finished, and in which version.
	/// </summary>
	public interface IFtueStorage
	{
		int GetStepFor(string progressKey = "main");
		void SetStepFor(int newValue, string progressKey = "main");
		bool HasFinished(string progressKey = "main");
		void SetFinished(bool newValue, string progressKey = "main");
		void Reset(string progressKey = "main");
		Dictionary<string, int> GetMaxSteps();
		bool IsFTUEGame();
	}
}
