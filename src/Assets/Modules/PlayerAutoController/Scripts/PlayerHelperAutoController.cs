/*
 * Builds a helper that plays a given player's board through a PlayerAutoHintStrategy fed with that
 * player's hint strategy. Both constructors first bind the player, its board and a zeroed
 * foundation count, then create the strategy. The long constructor also forwards the magic counts,
 * AI level chances, extra magic settings and random seed, while the short one passes only the
 * operation limit and the deck reset flag.
 */
using System.Collections.Generic;

namespace AlraVex
{
	/// <summary>
	/// The single player helper: plays the local player's board at once, by hints, up to maxOperationCount operations
	/// (with magic at the chances of the AI level when built with them).
	/// </summary>
	public class PlayerHelperAutoController : PlayerAutoController
	{
		public PlayerHelperAutoController(Player player,
		                                  int maxOperationCount,
		                                  int magicCount,
		                                  int magicOperationsCount,
		                                  Dictionary<int, int> aiLevelMagicChances,
		                                  int fixedAiLevel,
		                                  int extraMagicOperationCount,
		                                  List<int> extraMagicAiLevelChances,
		                                  bool resetDeckAtEnd,
		                                  int randomSeed) : base()
		{
			Attach(player);
			// The argument order differs from this constructor's: aiLevelMagicChances comes before
			// magicOperationsCount, then maxOperationCount.
			controller = new PlayerAutoHintStrategy(this,
			                                        player.managers.hintStrategy,
			                                        magicCount,
			                                        aiLevelMagicChances,
			                                        magicOperationsCount,
			                                        maxOperationCount,
			                                        fixedAiLevel,
			                                        extraMagicOperationCount,
			                                        extraMagicAiLevelChances,
			                                        resetDeckAtEnd,
			                                        randomSeed);
		}

		public PlayerHelperAutoController(Player player, int maxOperationCount, bool resetDeckAtEnd) : base()
		{
			Attach(player);
			controller = new PlayerAutoHintStrategy(this, player.managers.hintStrategy, maxOperationCount, resetDeckAtEnd);
		}

		/// <summary>
		/// Resets cardsSentToFoundation to 0, so each new helper counts from zero.
		/// </summary>
		private void Attach(Player player)
		{
			this.player = player;
			this.board = player.gameData.board;
			this.cardsSentToFoundation = 0;
		}
	}
}
