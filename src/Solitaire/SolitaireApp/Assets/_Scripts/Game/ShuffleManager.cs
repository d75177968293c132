using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Hands out the deals (shuffle ids) of the games, announced as a sticky provider.
	/// A shuffle id seeds the board's Shuffler; the manager knows the kind of a deal by playing it: a plain greedy player
	/// (cards home first, then tableau moves that turn a card or free a pile for a King, then the discard, then drawing
	/// one card at a time) either sends all 52 cards home (FourK, four kings), or gets at least half of them home
	/// (EasyNo4K), or less (HardNo4K).
	/// forceShuffleId (debug) &gt; 0 makes every game use that deal.
	/// </summary>
	public class ShuffleManager : MHObject
	{
		/// <summary>
		/// Exclusive upper bound for UnityEngine.Random.Range(int, int), so drawn ids run from 1 to
		/// 999999.
		/// </summary>
		public const int MAX_SHUFFLE_ID = 1000000;
		/// <summary>
		/// A rare kind may not turn up in this many random draws; the picker then falls back to a
		/// deal of any kind.
		/// </summary>
		protected const int MAX_TRIES = 400;

		/// <summary>
		/// Only values above zero take effect, so the default -1, or zero, leaves deals random.
		/// </summary>
		public int forceShuffleId = -1;

		/// <summary>
		/// Each id is played greedily once; its kind then stays cached for the life of the manager.
		/// </summary>
		protected Dictionary<int, ShuffleModel.ShuffleType> knownTypes = new Dictionary<int, ShuffleModel.ShuffleType>();

		public ShuffleManager()
		{
			// The manager announces itself as soon as it is built, so sticky listeners can get it
			// even if they register later.
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<ShuffleManager>(this));
		}

		#region Picking deals
		/// <summary>The deal of a game: practice games are always winnable, later rounds are harder.</summary>
		public ShuffleModel GetRandomShuffleModelForGame(int round, TournamentType tournamentType)
		{
			if (forceShuffleId > 0)
			{
				return new ShuffleModel(forceShuffleId, GetShuffleType(forceShuffleId));
			}

			ShuffleModel.ShuffleType type;
			if (tournamentType == TournamentType.Practice)
			{
				type = ShuffleModel.ShuffleType.FourK;
			}
			else
			{
				// The integer overload draws 0 to 99, which matches the intervals that span [0,
				// 100).
				type = GetShuffleTypeForRandomWithChance(GetChancesForRound(round), UnityEngine.Random.Range(0, 100));
			}
			return new ShuffleModel(GetRandomShuffleIdOfType(type, 0), type);
		}

		/// <summary>Each round after the first moves 10 percent from the four kings deals to the hard ones (at least 30 percent four kings).</summary>
		protected Dictionary<int[], ShuffleModel.ShuffleType> GetChancesForRound(int round)
		{
			// Round 1 gives 70/20/10 percent (four kings/easy/hard), round 2 gives 60/20/20, and
			// round 5 or later gives 30/20/50. Round 0 or below counts as round 1.
			int shift = System.Math.Min(40, 10 * System.Math.Max(0, round - 1));
			int fourK = 70 - shift;
			int easy = fourK + 20;
			return new Dictionary<int[], ShuffleModel.ShuffleType>
			{
				{ new int[] { 0, fourK }, ShuffleModel.ShuffleType.FourK },
				{ new int[] { fourK, easy }, ShuffleModel.ShuffleType.EasyNo4K },
				{ new int[] { easy, 100 }, ShuffleModel.ShuffleType.HardNo4K },
			};
		}

		/// <summary>The kind whose percent interval [from, to) holds randomPercent (four kings when none does).</summary>
		public ShuffleModel.ShuffleType GetShuffleTypeForRandomWithChance(Dictionary<int[], ShuffleModel.ShuffleType> intervals, int randomPercent)
		{
			foreach (KeyValuePair<int[], ShuffleModel.ShuffleType> kv in intervals)
			{
				// Keys with fewer than two bounds are skipped, and a percent that no interval
				// holds gives FourK.
				if (kv.Key.Length >= 2 && randomPercent >= kv.Key[0] && randomPercent < kv.Key[1])
				{
					return kv.Value;
				}
			}
			return ShuffleModel.ShuffleType.FourK;
		}

		/// <summary>A random deal of the given kind, other than avoidShuffleId (0: any).</summary>
		public int GetRandomShuffleIdOfType(ShuffleModel.ShuffleType type, int avoidShuffleId)
		{
			if (forceShuffleId > 0)
			{
				return forceShuffleId;
			}
			int fallback = -1;
			for (int i = 0; i < MAX_TRIES; i++)
			{
				// The lower bound of 1 means an id is never 0, so passing 0 as avoidShuffleId
				// avoids nothing.
				int id = UnityEngine.Random.Range(1, MAX_SHUFFLE_ID);
				if (id == avoidShuffleId)
				{
					continue;
				}
				// The fallback is the first drawn id that is not avoidShuffleId, whatever its
				// kind. It stays -1 only if every draw hit avoidShuffleId.
				if (fallback < 0)
				{
					fallback = id;
				}
				if (GetShuffleType(id) == type)
				{
					return id;
				}
			}
			Logger.Warn("ShuffleManager found no deal of type " + type + " in " + MAX_TRIES + " tries");
			return fallback;
		}

		public ShuffleModel.ShuffleType GetShuffleType(int shuffleId)
		{
			ShuffleModel.ShuffleType type;
			if (!knownTypes.TryGetValue(shuffleId, out type))
			{
				int cardsHome = PlayGreedy(shuffleId);
				// A deal that sends 52 cards home is FourK, 26 to 51 is EasyNo4K, and fewer than
				// 26 is HardNo4K.
				type = cardsHome == 52 ? ShuffleModel.ShuffleType.FourK
					: cardsHome >= 26 ? ShuffleModel.ShuffleType.EasyNo4K
					: ShuffleModel.ShuffleType.HardNo4K;
				knownTypes[shuffleId] = type;
			}
			return type;
		}
		#endregion

		#region Greedy player
		// A card is value * 4 + suit, as the Deck lays them out (value major, suit minor); the deal mirrors
		// SolitaireBoardModel (same Shuffler, same seed) and DeckDealer (pile i gets i + 1 cards, the rest is the draw pile).
		protected static int Value(int card) { return card / 4; }
		protected static int Suit(int card) { return card % 4; }
		protected static bool IsRed(int card) { return Suit(card) == (int)CardSuit.DIAMOND || Suit(card) == (int)CardSuit.HEART; }

		/// <summary>Plays the deal greedily and tells how many cards reached the foundations.</summary>
		public static int PlayGreedy(int shuffleId)
		{
			var deck = new List<int>(52);
			for (int i = 0; i < 52; i++)
			{
				deck.Add(i);
			}
			// The same Shuffler and seed as the board, so the cards are laid out as in the real
			// game.
			new Shuffler<int>().ShuffleList(deck, shuffleId);

			var tableau = new List<int>[7];
			var faceDown = new int[7];
			int index = 0;
			for (int p = 0; p < 7; p++)
			{
				// Pile p gets p + 1 cards with the last one face up. After the loop index is 28,
				// so the draw pile holds 24 cards.
				tableau[p] = deck.GetRange(index, p + 1);
				faceDown[p] = p;
				index += p + 1;
			}
			var draw = deck.GetRange(index, deck.Count - index);
			var discard = new List<int>();
			var foundation = new int[4]; // cards home per suit

			int passesWithoutProgress = 0;
			int guard = 0;
			// The guard bounds the play at 5000 steps whatever the deal.
			while (guard++ < 5000)
			{
				// The || short-circuits, so each step makes at most one move, tried in this order.
				if (MoveToFoundation(tableau, faceDown, discard, foundation) || MoveInTableau(tableau, faceDown) || MoveDiscardToTableau(tableau, discard))
				{
					passesWithoutProgress = 0;
					continue;
				}
				if (draw.Count > 0)
				{
					discard.Add(draw[draw.Count - 1]);
					draw.RemoveAt(draw.Count - 1);
					continue;
				}
				// Any move resets the count. Running out of draw cards a second time with no move
				// since the last reset ends the play.
				if (discard.Count == 0 || ++passesWithoutProgress > 1)
				{
					break;
				}
				// deck reset: the discard pile turns over into the draw pile
				for (int i = discard.Count - 1; i >= 0; i--)
				{
					draw.Add(discard[i]);
				}
				discard.Clear();
			}
			return foundation[0] + foundation[1] + foundation[2] + foundation[3];
		}

		protected static bool Fits(int card, int[] foundation)
		{
			// foundation[suit] counts the cards already home, so the next card of a suit is the
			// one whose value equals that count.
			return Value(card) == foundation[Suit(card)];
		}

		protected static bool MoveToFoundation(List<int>[] tableau, int[] faceDown, List<int> discard, int[] foundation)
		{
			for (int p = 0; p < 7; p++)
			{
				var pile = tableau[p];
				if (pile.Count > 0 && Fits(pile[pile.Count - 1], foundation))
				{
					foundation[Suit(pile[pile.Count - 1])]++;
					pile.RemoveAt(pile.Count - 1);
					// The face down count cannot pass the new top index. For example, 3 cards with
					// 2 face down become 2 cards with 1 face down, which turns the uncovered card
					// up.
					faceDown[p] = System.Math.Min(faceDown[p], System.Math.Max(0, pile.Count - 1));
					return true;
				}
			}
			if (discard.Count > 0 && Fits(discard[discard.Count - 1], foundation))
			{
				foundation[Suit(discard[discard.Count - 1])]++;
				discard.RemoveAt(discard.Count - 1);
				return true;
			}
			return false;
		}

		protected static bool CanStack(int card, List<int> pile)
		{
			if (pile.Count == 0)
			{
				return Value(card) == (int)CardValue.KING;
			}
			int top = pile[pile.Count - 1];
			return IsRed(top) != IsRed(card) && Value(card) == Value(top) - 1;
		}

		/// <summary>Moves a face up run when it turns a face down card, or takes a King out of a pile with cards under it.</summary>
		protected static bool MoveInTableau(List<int>[] tableau, int[] faceDown)
		{
			for (int from = 0; from < 7; from++)
			{
				var pile = tableau[from];
				if (pile.Count == 0)
				{
					continue;
				}
				int baseIndex = faceDown[from];
				// A run at index 0 headed by a King has nothing under it, so moving it would gain
				// nothing.
				bool revealsOrFrees = baseIndex > 0 || Value(pile[baseIndex]) != (int)CardValue.KING;
				if (!revealsOrFrees)
				{
					continue;
				}
				for (int to = 0; to < 7; to++)
				{
					if (to == from || !CanStack(pile[baseIndex], tableau[to]))
					{
						continue;
					}
					if (tableau[to].Count == 0 && baseIndex == 0)
					{
						continue; // moving a whole pile to an empty pile gains nothing
					}
					tableau[to].AddRange(pile.GetRange(baseIndex, pile.Count - baseIndex));
					pile.RemoveRange(baseIndex, pile.Count - baseIndex);
					// The whole face up run moves in order, and the new top of the source pile is
					// turned face up.
					faceDown[from] = System.Math.Max(0, pile.Count - 1);
					return true;
				}
			}
			return false;
		}

		protected static bool MoveDiscardToTableau(List<int>[] tableau, List<int> discard)
		{
			if (discard.Count == 0)
			{
				return false;
			}
			int card = discard[discard.Count - 1];
			// The card goes to the first pile that takes it. A King goes to the first empty pile.
			for (int to = 0; to < 7; to++)
			{
				if (CanStack(card, tableau[to]))
				{
					tableau[to].Add(card);
					discard.RemoveAt(discard.Count - 1);
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
