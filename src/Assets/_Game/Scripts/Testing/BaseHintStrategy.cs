/*
 * Base for hint strategies. It holds shared protected state: the next hint, the strategy, the
 * start time, magic counts and chances, and operation and deck-reset counters with a cap of 4. It
 * also offers an inclusive range check.
 */
namespace AlraVex
{	
	using System.Collections.Generic;
	using Jalbelio.Base;

	public class BaseHintStrategy : MHObject
	{
#pragma warning disable
		protected IPlayerAutoController playerAutoController;
#pragma warning restore
		protected HintPowerUp.Hint nextHintMove;
		protected HintPowerUp.HintStrategy hintStrategy;
		protected float timeStarted;
		protected int nrOfOperationsToUseMagic;
		protected int localMagic;
		protected Dictionary<int[], int> magicChances;
		protected int deckResetTriggeredCount;
		protected int operationCount;
		protected int deckResetMaxCount = 4;
		public static bool testOverrideChangeRandomUseMagic = false;

		public BaseHintStrategy()
		{
		}

		/// <summary>
		/// Both ends are inclusive: IntIsInRange(5, 1, 5) is true and IntIsInRange(0, 1, 5) is
		/// false.
		/// </summary>
		protected bool IntIsInRange( int toCheck, int bottom, int top )
		{
			return (toCheck >= bottom && toCheck <= top);
		}
	}
}
