/*
 * Instant-solitaire board view model that keeps the base behaviour and adds two things: it
 * disables wrong moves when the board bus announces an auto-win, and it resizes every tableau pile
 * view to the height of the attached tableau view.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.UI;

using AlraVex;
using static AlraVex.GameBoardInsertable;

namespace Jalbelio.InstantSolitaire
{
    public class SolitaireBoardVMInstantSolitaire : SolitaireBoardViewModel
    {
        protected override void AttachCustomListeners()
        {
            base.AttachCustomListeners();
            // The auto-win handler is registered on the board model's own bus, not the global bus,
            // and is added after the base listeners.
            boardModel.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
        }

        public override void AtAttachedTableau(SolitaireChannel.AttachedTableau e)
        {
            base.AtAttachedTableau(e);
            foreach (CardPileViewModel v in pileModelToViewModel.Values)
            {
                if (v.GetModel().pileType == CardPileType.Tableau)
                {
                    float height = e.view.GetComponent<RectTransform>().rect.height;
                    v.SetNewBehaviourDynamic(height, true);
                }
            }
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            DisableWrongMoves();
        }
    }
}
