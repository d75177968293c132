/*
 * Adjusts the local player's real AI level when a game finishes, on top of the base class's
 * realtime listeners.
 */
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.InstantSolitaire
{
    public class InstantSolitaireRealtimeModifiers : PlayerRealtimeModifiersBase
    {
        protected override void AddListeners()
        {
            base.AddListeners();
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            // Checked in order: any loss first, then Won4K, then any other win; a result matching
            // none of them leaves the level unchanged.
            if (e.gameResult.IsAnyLose())
            {
                PlayerAILevelHelper.UpdatePlayerRealLevelAtLose(localPlayer);
            }
            else if (e.gameResult.GetResult() == ResultType.Won4K)
            {
                PlayerAILevelHelper.UpdatePlayerRealLevelAtWon4K(localPlayer);
            }
            else if (e.gameResult.IsAnyWin())
            {
                PlayerAILevelHelper.UpdatePlayerRealLevelAtWon(localPlayer);
            }
        }
    }
}
