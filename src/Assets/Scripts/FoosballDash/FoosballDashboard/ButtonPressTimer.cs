using UnityEngine;

namespace Jalbelio.MHInput
{
	/// <summary>
	/// Times one button's presses and tells, at release, what the press was: OnClick for a tap (held at
	/// most the tap time), OnLongClick for a hold of at least the long-click time, then OnRelease. A release
	/// coming sooner than the throttle time after the previous one is a bounce and is ignored.
	/// </summary>
	public class ButtonPressTimer
	{
		public delegate void OnButtonEvent(ButtonState buttonState, string actionName);

		private readonly string buttonName;
		private readonly OnButtonEvent callback;
		private float pressTime = -1f;
		private float lastReleaseTime = float.NegativeInfinity;

		public ButtonPressTimer(string buttonName, OnButtonEvent callback)
		{
			this.buttonName = buttonName;
			this.callback = callback;
		}

		public bool IsPressed
		{
			get { return pressTime >= 0f; }
		}

		public void Pressed()
		{
			pressTime = Time.realtimeSinceStartup;
		}

		public void Released(float maxTapTime, float minLongClickTime, float throttleTime)
		{
			if (!IsPressed)
			{
				return;
			}

			float now = Time.realtimeSinceStartup;
			float heldFor = now - pressTime;
			pressTime = -1f;

			if (now - lastReleaseTime < throttleTime)
			{
				return;
			}
			lastReleaseTime = now;

			if (heldFor <= maxTapTime)
			{
				callback(ButtonState.OnClick, buttonName);
			}
			else if (heldFor >= minLongClickTime)
			{
				callback(ButtonState.OnLongClick, buttonName);
			}
			callback(ButtonState.OnRelease, buttonName);
		}
	}
}
