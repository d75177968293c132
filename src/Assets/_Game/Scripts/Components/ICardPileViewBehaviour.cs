namespace AlraVex
{
	using UnityEngine;

	/// <summary>How a pile view lays out its card views.</summary>
	public interface ICardPileViewBehaviour
	{
		/// <summary>Forgets the card views (the pile view is released or changes behaviour).</summary>
		void Reset();

		/// <summary>Places every card view of the pile.</summary>
		void ArrangeCardViews();

		/// <summary>Where, in the pile's local space, a card added on top would sit.</summary>
		Vector3 GetNextVisibleCardLocalPosition();
	}
}
