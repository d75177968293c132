using Jalbelio.Base;

namespace AlraVex
{
	/// <summary>The board component that card animations (flip, grow, magic) look up their board view through.</summary>
	public class SolitaireBoardCardAnimator : MHMonoBehaviour
	{
		/// <summary>
		/// Set by the board view in AtStartDeal.
		/// </summary>
		public SolitaireBoardKlondikeVM boardViewModel;
	}
}
