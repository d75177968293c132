using UnityEngine;
using UnityEngine.UI;

using Jalbelio.Base;
using Jalbelio.Events;

using DG.Tweening;

namespace AlraVex
{
    /// <summary>
    /// view model monobeh called piles that represent a game board. all pile holder monobeh should handle logic of placement etc while this class shows them on the screen.
    /// </summary>
    public class SolitaireBoardVMWebGL : SolitaireBoardViewModel
    {
        //override the default behaviour to match it to the webgl ui
        public override void AtAttachedTableau(SolitaireChannel.AttachedTableau e)
        {
            base.AtAttachedTableau(e);

            foreach (CardPileViewModel v in pileModelToViewModel.Values)
            {
                if (v.GetModel().pileType == CardPileType.Tableau)
                {
                    // sizeDelta.y equals the real height only when the vertical anchors coincide.
                    // With stretched anchors it is the offset from the parent's size.
                    float height = e.view.GetComponent<RectTransform>().sizeDelta.y;
                    v.SetNewBehaviourDynamic(height, true);
                }
            }
        }

    }
}
