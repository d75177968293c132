using Jalbelio.Base;

/// <summary>
/// The current session score will always be a storage also that may deviate from what is saved. this is to prevent cheaters from modifying score.
/// </summary>
public abstract class PlayerStorageTowerBase : MHObject
{
    //round
    public abstract int ScoreCurrentMemory { get; set; }
    /// <summary>
    /// Memory is the live score. Cache is written from Memory at StopGame and copied back into
    /// Memory when a board is ready.
    /// </summary>
    public abstract int ScoreCurrentCache { get; set; }

    public abstract int ScoreAllTimeHigh { get; set; }
    public abstract bool HallOfFameTournament { get; set; }
    /// <summary>
    /// A double, so the sum of int scores over many resets is not limited to int range.
    /// </summary>
    public abstract double ScoreLifetimeSum { get; set; }
    public abstract int RankAllTimeHigh { get; set; }

    public abstract int RoundCurrent { get; set; }
    public abstract int ScoreMultiplierAfterReset { get; set; }
    public abstract int RoundStarted { get; set; }

    public abstract int TowerSeed { get; set; }
    public abstract int RoundAllTimeHigh { get; set; }
}
