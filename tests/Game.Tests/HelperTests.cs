/*
 * Tests for the timing helpers: a countdown, a stepped timer, throttled and debounced callbacks,
 * and daily reset arithmetic. Each time-based test calls AddAnimationManager, then advances
 * simulated time with Engine.Run and checks the recorded events or values.
 */
using System.Collections.Generic;
using Jalbelio.Timers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HelperTests : World
	{
		[Fact]
		public void ACountdownStepsEachSecondAndFinishesAtZero()
		{
			AddAnimationManager();
			var countdown = new SmarterCountdown("test");
			var steps = new List<string>();
			var statuses = new List<SmarterCountdown.Status>();
			countdown.StepChanged.AddListener(c => steps.Add(c.GetCurrentStepAsClock("m:S")));
			countdown.StatusChanged.AddListener(s => statuses.Add(s));
			countdown.countToSeconds = 3;

			countdown.StartCount();
			// At 2.5 s of a 3 s countdown it is still Running; the next second passes 3 s, so it
			// finishes.
			Engine.Run(2.5f);
			Assert.Equal(SmarterCountdown.Status.Running, countdown.CurrentStatus);
			Engine.Run(1f);

			// Four steps, so the starting value 0:03 is reported as well as each later second.
			Assert.Equal(new[] { "0:03", "0:02", "0:01", "0:00" }, steps);
			Assert.Equal(new[] { SmarterCountdown.Status.Running, SmarterCountdown.Status.Finished }, statuses);
		}

		[Fact]
		public void ATimerCountsUpByItsStepAndRestartsFromAValue()
		{
			AddAnimationManager();
			var timer = new SmarterTimer("idle", 60);
			timer.startValueSeconds = 0;
			timer.endValueSeconds = 120;
			timer.StartCount();
			Engine.Run(61f);
			// At 61 s the value reads 60, not 61, because it moves in 60 s steps.
			Assert.Equal(60, timer.GetCurrentTime());

			timer.RestartFromValue(0);
			// 121 s passes endValueSeconds (120), so the timer finishes and shows 0:02:00.
			Engine.Run(121f);

			Assert.Equal(SmarterCountdown.Status.Finished, timer.CurrentStatus);
			Assert.Equal("0:02:00", timer.GetCurrentStepAsClock("h:M:S"));
		}

		[Fact]
		public void ThrottlingDropsTapsWithinItsTimeAndDebouncingRunsOnceAfterTheBurst()
		{
			AddAnimationManager();
			int throttled = 0, debounced = 0;
			var throttle = new ThrottleCallback(() => throttled++, "tap") { throttleTime = 1f };
			var debounce = new DebounceCallback(() => debounced++, "sync") { throttleTime = 1f };

			throttle.Trigger();
			debounce.Trigger();
			Engine.Run(0.5f);
			throttle.Trigger();
			debounce.Trigger();
			// The throttle runs at 0 s, drops the tap at 0.5 s and runs again at 1.25 s. The
			// debounce has been quiet only 0.75 s since its 0.5 s trigger, so it has not run yet.
			Engine.Run(0.75f);
			Assert.Equal(0, debounced);
			throttle.Trigger();
			// At 1.75 s the debounce has been quiet for 1.25 s, so it runs once.
			Engine.Run(0.5f);

			Assert.Equal(2, throttled);
			Assert.Equal(1, debounced);
		}

		[Fact]
		public void ResetIntervalsCountTheResetHoursPassed()
		{
			int day = 86400, resetAt10 = 10 * 3600;
			Assert.Equal(0, DateTimeUtil.GetNumberOfResetIntervalsForTimestamps(day + resetAt10 - 60, day + resetAt10 - 1, 10));
			Assert.Equal(1, DateTimeUtil.GetNumberOfResetIntervalsForTimestamps(day + resetAt10 - 60, day + resetAt10, 10));
			// From day to 4 * day the 10:00 reset is crossed on days 1, 2 and 3.
			Assert.Equal(3, DateTimeUtil.GetNumberOfResetIntervalsForTimestamps(day, 4 * day, 10));
			Assert.Equal(60, DateTimeUtil.GetTimeUntilNextReset(day + resetAt10 - 60, 10));
		}
	}
}
