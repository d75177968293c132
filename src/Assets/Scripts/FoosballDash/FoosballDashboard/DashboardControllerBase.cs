using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>
	/// Base of the dashboard controllers, one per kind of input device (TV remote, gamepad, keys). A
	/// controller reads its device in Process and turns what it reads into MainPlayerInputChannel events on
	/// its own DashboardBus, which the EventSystemDashboard on the same object listens to.
	/// </summary>
	public abstract class DashboardControllerBase : MonoBehaviour
	{
		private IEventBus dashboardBus;

		public IEventBus DashboardBus
		{
			get
			{
				if (dashboardBus == null)
				{
					dashboardBus = EventBus.BusFactory();
					dashboardBus.SetNameForDebug("DashboardBus " + GetType().Name);
				}
				return dashboardBus;
			}
		}

		/// <summary>Whether this controller's device is the one in use.</summary>
		protected abstract bool ShouldActivate();

		/// <summary>Reads the device and publishes the input.</summary>
		protected abstract void Process();

		protected void Submit(ButtonState buttonState, string actionName)
		{
			DashboardBus.Publish(new MainPlayerInputChannel.Submit(buttonState, actionName));
		}

		protected void Cancel()
		{
			DashboardBus.Publish(new MainPlayerInputChannel.Cancel());
		}

		protected void Move(MoveDirection direction)
		{
			DashboardBus.Publish(new MainPlayerInputChannel.Move(direction));
		}

		protected void Swipe(MoveDirection direction)
		{
			DashboardBus.Publish(new MainPlayerInputChannel.Swipe(direction));
		}

		protected void Drag(Vector2 delta, Vector2 normalizedDelta)
		{
			DashboardBus.Publish(new MainPlayerInputChannel.Drag(delta, normalizedDelta));
		}

		/// <summary>A named button's event (the ButtonPressTimer callback of the buttons that are not Submit).</summary>
		protected void ButtonEvent(ButtonState buttonState, string actionName)
		{
			DashboardBus.Publish(new MainPlayerInputChannel.Button(buttonState, actionName));
		}
	}
}
