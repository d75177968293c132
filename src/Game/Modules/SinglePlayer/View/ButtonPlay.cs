/*
 * Click handler that publishes a single-player new-game request with false, sent through a
 * throttled callback.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.UI;

using UnityEngine.EventSystems;

namespace Jalbelio.SinglePlayer
{
    /// <summary>
    /// Monobehaviour for start a new SP game
    /// </summary>
    public class SinglePlayerNewGameButton : MHMonoBehaviour, IPointerClickHandler
    {
        protected ThrottleCallback eventTrigger;

        public void AttachToBoard(AlraVex.SolitaireBoardModel board)
        {
            // eventTrigger is created only here, so AttachToBoard must run before any click
            // reaches OnPointerClick.
            eventTrigger = new ThrottleCallback(() =>
            {
                EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(false));
            }, "NewGameButton");
        }

        public void OnPointerClick(PointerEventData e)
        {
            eventTrigger.Trigger();
        }

    }
}
