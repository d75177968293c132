using System.Collections;
using System.Collections.Generic;
using System.Text;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.Timers
{
	/// <summary>
	/// Counts whole seconds from startValueSeconds to endValueSeconds (or down from countToSeconds to 0),
	/// telling StepChanged at every step and StatusChanged when it starts, stops and finishes.
	/// It ticks on the scene's AnimationManager.
	/// </summary>
	public class SmarterCountdown
	{
		public enum Status
		{
			NotStarted,
			Running,
			Stopped,
			Finished
		}

		public class StringUnityEvent : UnityEvent<SmarterCountdown>
		{
		}

		public class StatusUnityEvent : UnityEvent<Status>
		{
		}

		public int countToSeconds;
		public int periodsDisplayCount = 2;
		public bool runInBackground;
		public int startValueSeconds;
		public int endValueSeconds;

		public StringUnityEvent StepChanged = new StringUnityEvent();
		public StatusUnityEvent StatusChanged = new StatusUnityEvent();

		protected int step = 1;
		protected int currentValue;
		protected Coroutine ticking;

		public Status CurrentStatus { get; protected set; }

		public SmarterCountdown(string name, object owner = null)
		{
			CurrentStatus = Status.NotStarted;
		}

		public void StartCount()
		{
			if (countToSeconds > 0)
			{
				startValueSeconds = countToSeconds;
				endValueSeconds = 0;
			}
			currentValue = startValueSeconds;
			Run();
		}

		public void StopCount()
		{
			StopTicking();
			SetStatus(Status.Stopped);
		}

		public int GetCurrentTime()
		{
			return currentValue;
		}

		protected void Run()
		{
			StopTicking();
			SetStatus(Status.Running);
			StepChanged.Invoke(this);
			if (currentValue == endValueSeconds)
			{
				SetStatus(Status.Finished);
				return;
			}
			ticking = MHObject.mono.StartCoroutine(Tick());
		}

		private IEnumerator Tick()
		{
			while (CurrentStatus == Status.Running)
			{
				yield return new WaitForSeconds(step);
				int direction = endValueSeconds > currentValue ? 1 : -1;
				currentValue += direction * step;
				if ((direction > 0 && currentValue >= endValueSeconds) || (direction < 0 && currentValue <= endValueSeconds))
				{
					currentValue = endValueSeconds;
					ticking = null;
					StepChanged.Invoke(this);
					SetStatus(Status.Finished);
					yield break;
				}
				StepChanged.Invoke(this);
			}
		}

		private void StopTicking()
		{
			if (ticking != null)
			{
				MHObject.mono.StopCoroutine(ticking);
				ticking = null;
			}
		}

		private void SetStatus(Status status)
		{
			if (CurrentStatus == status)
			{
				return;
			}
			CurrentStatus = status;
			StatusChanged.Invoke(status);
		}

		/// <summary>
		/// The current value as a clock: h/m/s are unpadded hours, minutes and seconds, H/M/S padded to two digits.
		/// Without an hour in the format the minutes count the whole hours too.
		/// </summary>
		public string GetCurrentStepAsClock(string format = "h:M:S")
		{
			int total = Mathf.Max(0, currentValue);
			bool hasHours = format.Contains("h") || format.Contains("H");
			int hours = total / 3600;
			int minutes = hasHours ? (total % 3600) / 60 : total / 60;
			int seconds = total % 60;
			var builder = new StringBuilder();
			foreach (char c in format)
			{
				switch (c)
				{
					case 'h': builder.Append(hours); break;
					case 'H': builder.Append(hours.ToString("00")); break;
					case 'm': builder.Append(minutes); break;
					case 'M': builder.Append(minutes.ToString("00")); break;
					case 's': builder.Append(seconds); break;
					case 'S': builder.Append(seconds.ToString("00")); break;
					default: builder.Append(c); break;
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// The current value in words, largest period first, at most periodsDisplayCount periods: "1d 4h" or "1 days 4 hours".
		/// </summary>
		public string GetCurrentStepAsText(bool compact = false)
		{
			int total = Mathf.Max(0, currentValue);
			int[] values = { total / 86400, (total % 86400) / 3600, (total % 3600) / 60, total % 60 };
			string[] shortNames = { "d", "h", "m", "s" };
			string[] longNames = { " days", " hours", " minutes", " seconds" };
			var parts = new List<string>();
			for (int i = 0; i < values.Length && parts.Count < periodsDisplayCount; i++)
			{
				if (values[i] > 0 || parts.Count > 0 || i == values.Length - 1)
				{
					parts.Add(values[i] + (compact ? shortNames[i] : longNames[i]));
				}
			}
			return string.Join(" ", parts.ToArray());
		}
	}
}
