/*
 * An undo button that, when clicked, publishes UndoActionEvent on the board bus passed to
 * AttachToBoardBus, through a ThrottleCallback with a throttleTime of 0.15. Init creates the
 * Button reference and the callback only when they are missing, and it runs again from the click
 * and state-change handlers. The board's UndoButtonChangeState sets interactability unless
 * SetInteractable(false) has locked it. Auto-win or game stop disables the button, drops every
 * listener and clears the bus.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace UndoPowerUp
{
	[RequireComponent(typeof(Button))]
	public class UndoButton : MHMonoBehaviour, IUndoButton
	{
		protected Button button;

		protected ThrottleCallback clickAction;
		protected IEventBus boardBus;

		/// <summary>
		/// Lock set by SetInteractable; while it is false, board state changes are ignored and
		/// clicks do nothing.
		/// </summary>
		private bool backButtonEnabledDuringTutorial = true;


		// Use this for initialization
		void Start () {
			base.Start();
			Init();
		}

		void Init()
		{
			if (button == null)
			{
				button = GetComponent<Button>();
			}

			if (clickAction == null)
			{
				clickAction = new ThrottleCallback(() =>
					{
						this.Log( "UndoTouch", "UndoActionEvent");
						boardBus.Publish(new BoardChannel.UndoActionEvent(true));
					}, "UndoTouchInput");

				clickAction.throttleTime = 0.15f;
			
			}
		}

		public void AttachToBoardBus(IEventBus bus)
		{
			boardBus = bus;
			// The button starts disabled until the board sends a state change.
			AtChangedState(new BoardChannel.UndoButtonChangeState(false));
			AddListeners();
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public void SetInteractable(bool isInteractable)
		{
			backButtonEnabledDuringTutorial = isInteractable;
			if (button != null)
			{
				button.interactable = isInteractable;
			}
		}

		void AddListeners()
		{
			boardBus.AddListener<BoardChannel.UndoButtonChangeState>(this, AtChangedState);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			boardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
		}

		void AtAutoWin(BoardChannel.AutoWin e)
		{
			DisableForRestOfGame();
		}

		void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			DisableForRestOfGame();
		}

		void DisableForRestOfGame()
		{
			try
			{
				button.interactable = false;

				if (boardBus == null)
				{
					Debug.LogError("boardBus is null ");
				}
				else
				{
					boardBus.RemoveAllListeners(this);
				}
				EventBus.Instance.RemoveAllListeners(this);

				boardBus = null;

				clickAction = null;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		void AtChangedState(BoardChannel.UndoButtonChangeState e)
		{
			// Init runs first because AttachToBoardBus can send a state change before Start has
			// fetched the Button.
			Init();
			if (backButtonEnabledDuringTutorial)
			{
				button.interactable = e.shouldBeActive;
			}
		}

		public void OnClick()
		{
			Init();
			if (clickAction != null && backButtonEnabledDuringTutorial)
			{
				clickAction.Trigger();
			}
		}

		/// <summary>
		/// Pointer clicks take the same path as OnClick, including the lock check.
		/// </summary>
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData data)
		{
			OnClick();
		}
	}
}
