/*
 * Time helpers for leaderboard notifications that work in seconds since midnight. One picks a time
 * from a list relative to a desired time, and the other computes the delay until the next
 * occurrence of a time of day.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Notifications
{
    public class LeaderboardNotificationsHelper
    {
        //Return the closest time to desiredTime, if any times are within 1 hour of desired time, returns desired time
        public static int GetClosestHour(int[] hours, int desiredTime)
        {
            var l = new List<int>(hours);
            l.Sort();

            // With two or fewer candidate times, the desired time is returned unchanged.
            if (l.Count <= 2)
            {
                return desiredTime;
            }

            for (int i = 0; i < l.Count; i++)
            {
                if (IsWithinOneHour(l[i], desiredTime))
                {
                    return desiredTime;
                }
            }

            // Otherwise the first sorted time after desiredTime is returned, wrapping to the
            // earliest one. Example: for [3600,36000,72000], a desired 50000 gives 72000, and a
            // desired 80000 gives 3600.
            for (int i = 1; i < l.Count; i++)
            {
                if (l[i - 1] <= desiredTime && desiredTime < l[i])
                {
                    return l[i];
                }
            }

            return l[0];
        }

        public static bool IsWithinOneHour(int timeA, int timeB)
        {
            // Inclusive window of 3600 either way, so a gap of exactly 3600 counts as within.
            return Mathf.Abs(timeA - timeB) <= 3600;
        }

        public static int SecondsToDesiredTime(DateTime currentTime, int desiredTime)
        {
            // Measures from today's midnight plus desiredTime. If that moment has passed,
            // tomorrow's is used instead. Example: at 10:00 (36000), a desired 32400 gives -3600,
            // so the result becomes 82800.
            var seconds = (int) currentTime.Date.AddSeconds(desiredTime).Subtract(currentTime).TotalSeconds;
            if (seconds < 0)
            {
                seconds = (int) currentTime.Date.AddDays(1).AddSeconds(desiredTime).Subtract(currentTime).TotalSeconds;
            }

            return seconds;
        }
    }
}
