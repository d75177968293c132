/*
 * After the base tableau setup, gives each tableau pile view a dynamic behaviour sized by the
 * height of the attached tableau view's RectTransform.
 */
using UnityEngine;

namespace AlraVex
{
	public class SolitaireBoardVMtvOS : SolitaireBoardViewModel
	{
		public SolitaireBoardVMtvOS()
			: base()
		{
		}

		override public void AtAttachedTableau(SolitaireChannel.AttachedTableau e)
		{
            base.AtAttachedTableau(e);

            foreach (CardPileViewModel pileView in pileModelToViewModel.Values)
            {
                if (pileView.GetModel().pileType == CardPileType.Tableau)
                {
                    float cardSizeY = e.view.GetComponent<RectTransform>().sizeDelta.y;
                    pileView.SetNewBehaviourDynamic(cardSizeY, false);
                }
            }
		}
	}
}
