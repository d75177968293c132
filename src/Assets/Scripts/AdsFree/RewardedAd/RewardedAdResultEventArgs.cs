using System;

namespace Jalbelio.AdsFree
{
    /// <summary>
    /// Passed to the "closed" handler of a rewarded video: whether the video was watched to the end (reward earned).
    /// </summary>
    public class RewardedAdResultEventArgs : EventArgs
    {
        public bool result { get; private set; }

        public RewardedAdResultEventArgs(bool result)
        {
            this.result = result;
        }
    }
}
