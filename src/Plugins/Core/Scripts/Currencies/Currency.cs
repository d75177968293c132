namespace Jalbelio.Currencies
{
	/// <summary>
	/// The base of the currency marker classes: the generic currency events and the shop events are typed by them.
	/// </summary>
	public abstract class Currency
	{
		public class Magic : Currency { }

		public class Diamonds : Currency { }

		public class Coins : Currency { }

		public class PiggyBank : Currency { }

		public class TournamentWithoutCooldown : Currency { }
	}
}
