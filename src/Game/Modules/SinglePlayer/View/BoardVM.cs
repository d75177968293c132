/*
 * Single-player board view model. After the base class attaches a board model, it listens on that
 * board's bus for auto-win and then disables wrong moves.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.UI;

using AlraVex;
using static AlraVex.GameBoardInsertable;

namespace Jalbelio.SinglePlayer
{
    public class SolitaireBoardVMSinglePlayer : SolitaireBoardViewModel
    {
        public override void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal)
        {
            base.AttachModel(newBoardModel, gameModal);
            boardModel.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            DisableWrongMoves();
        }
    }
}
