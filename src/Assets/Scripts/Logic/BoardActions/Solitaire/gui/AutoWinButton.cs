using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.EventSystems;

namespace AlraVex
{
	/// <summary>
	/// Offers the auto win: it shows once the tableau has no face down card left (BoardChannel.CheckFaceDownCards) and
	/// the player's auto win setting is off (with it on, the AutoWinRunner starts by itself). A tap publishes
	/// BoardChannel.AutoWin on the board bus.
	/// </summary>
	public class AutoWinButton : MHMonoBehaviour, IPointerClickHandler
	{
		protected IEventBus boardBus;
		protected ThrottleCallback eventTrigger;
		protected bool used;

		public void AttachToBoard(IEventBus boardBus)
		{
			// Attaching again drops the previous board's listeners first, so a reused button never
			// answers two boards.
			if (this.boardBus != null) {
				this.boardBus.RemoveAllListeners(this);
			}
			this.boardBus = boardBus;
			// A new board starts unused, so the button may show again.
			used = false;
			boardBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
			boardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			// The tap reads boardBus and used when it fires, so a tap after the auto win or after
			// Detach publishes nothing.
			eventTrigger = new ThrottleCallback(() => {
				if (this.boardBus != null && !used) {
					this.boardBus.Publish(new BoardChannel.AutoWin(true));
				}
			}, "AutoWinButton");
		}

		protected void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
		{
			// Once an auto win has started, later face-down checks must not show the button again.
			if (used) {
				return;
			}
			gameObject.SetActive(!e.hasFaceDownCards && !UserProfileSettings.AutoWinSetting);
		}

		protected void AtAutoWin(BoardChannel.AutoWin e)
		{
			// Any AutoWin, including one the AutoWinRunner started, hides the button for the rest
			// of this board.
			used = true;
			gameObject.SetActive(false);
		}

		protected void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			Detach();
		}

		protected void Detach()
		{
			if (boardBus != null) {
				boardBus.RemoveAllListeners(this);
				boardBus = null;
			}
			// This also drops BeforeStopGame; it comes back only with the next AttachToBoard.
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void OnPointerClick(PointerEventData e)
		{
			if (eventTrigger != null) {
				eventTrigger.Trigger();
			}
		}

		void OnDestroy()
		{
			Detach();
		}
	}
}
