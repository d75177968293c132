/*
 * Keeps the tower progress of the local player in the player prefs through MHPlayerPrefs, one key
 * per value, while the running score sits in a field until something writes ScoreCurrentCache. The
 * constructor fills that field from the saved score and stores a seed before it publishes itself,
 * so listeners get an instance whose seed is already set. Two setters also raise a stored record:
 * ScoreCurrentMemory lifts ScoreAllTimeHigh and RoundCurrent lifts RoundAllTimeHigh.
 */
using System.Globalization;
using Jalbelio.Events;

/// <summary>
/// The tower progress of the local player kept in the player prefs. The running score (ScoreCurrentMemory) lives in memory
/// only; it is saved to ScoreCurrentCache at the end of each game, so a killed app resumes with the last saved score.
/// Published as the sticky PlayerStorageTowerBase.
/// </summary>
public class PlayerStorageTower : PlayerStorageTowerBase
{
    /// <summary>
    /// Saved values are found under these key strings; changing one makes its getter fall back to
    /// the default for players who already have data.
    /// </summary>
    protected const string keyScoreCurrent = "ppKeyTowerScoreCurrent";
    protected const string keyScoreAllTimeHigh = "ppKeyTowerScoreAllTimeHigh";
    protected const string keyHallOfFame = "ppKeyTowerHallOfFame";
    protected const string keyScoreLifetimeSum = "ppKeyTowerScoreLifetimeSum";
    protected const string keyRankAllTimeHigh = "ppKeyTowerRankAllTimeHigh";
    protected const string keyRoundCurrent = "ppKeyTowerRoundCurrent";
    protected const string keyScoreMultiplierAfterReset = "ppKeyTowerScoreMultiplierAfterReset";
    protected const string keyRoundStarted = "ppKeyTowerRoundStarted";
    protected const string keyTowerSeed = "ppKeyTowerSeed";
    protected const string keyRoundAllTimeHigh = "ppKeyTowerRoundAllTimeHigh";

    protected int scoreCurrentMemory;

    public PlayerStorageTower()
    {
        scoreCurrentMemory = ScoreCurrentCache;
        // Zero marks a seed that was never stored: GetInt then returns the default 0, and NewSeed
        // never yields 0.
        if (TowerSeed == 0)
        {
            TowerSeed = NewSeed();
        }
        EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>(this));
    }

    public static int NewSeed()
    {
        // The int overload excludes the upper bound, so seeds lie from 1 to int.MaxValue minus 1.
        return UnityEngine.Random.Range(1, int.MaxValue);
    }

    protected static int GetInt(string key, int def)
    {
        return (int)MHPlayerPrefs.GetPref(PrefType.INT, key, def);
    }

    protected static void SetInt(string key, int value)
    {
        MHPlayerPrefs.SetPref(PrefType.INT, key, value);
    }

    public override int ScoreCurrentMemory
    {
        get { return scoreCurrentMemory; }
        set
        {
            scoreCurrentMemory = value;
            // Only this setter raises the record; the cache setter does not. With a record of 500,
            // setting 620 stores 620, and a later 300 leaves 620.
            if (scoreCurrentMemory > ScoreAllTimeHigh)
            {
                ScoreAllTimeHigh = scoreCurrentMemory;
            }
        }
    }

    public override int ScoreCurrentCache
    {
        get { return GetInt(keyScoreCurrent, 0); }
        set { SetInt(keyScoreCurrent, value); }
    }

    public override int ScoreAllTimeHigh
    {
        get { return GetInt(keyScoreAllTimeHigh, 0); }
        set { SetInt(keyScoreAllTimeHigh, value); }
    }

    public override bool HallOfFameTournament
    {
        get { return (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, keyHallOfFame, false); }
        set { MHPlayerPrefs.SetPref(PrefType.BOOL, keyHallOfFame, value); }
    }

    public override double ScoreLifetimeSum
    {
        get
        {
            double value;
            string saved = (string)MHPlayerPrefs.GetPref(PrefType.STRING, keyScoreLifetimeSum, "0");
            // The invariant culture here and the round-trip format in the setter keep the value
            // readable whatever the device's locale; a string that does not parse reads as 0.
            return double.TryParse(saved, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
        set { MHPlayerPrefs.SetPref(PrefType.STRING, keyScoreLifetimeSum, value.ToString("R", CultureInfo.InvariantCulture)); }
    }

    public override int RankAllTimeHigh
    {
        get { return GetInt(keyRankAllTimeHigh, 0); }
        set { SetInt(keyRankAllTimeHigh, value); }
    }

    public override int RoundCurrent
    {
        // A player with nothing saved starts on round 1.
        get { return GetInt(keyRoundCurrent, 1); }
        set
        {
            SetInt(keyRoundCurrent, value);
            // Same rule as the score: the round record only grows, so going from round 7 back to
            // round 1 keeps 7.
            if (value > RoundAllTimeHigh)
            {
                RoundAllTimeHigh = value;
            }
        }
    }

    public override int ScoreMultiplierAfterReset
    {
        get { return GetInt(keyScoreMultiplierAfterReset, 0); }
        set { SetInt(keyScoreMultiplierAfterReset, value); }
    }

    public override int RoundStarted
    {
        get { return GetInt(keyRoundStarted, 1); }
        set { SetInt(keyRoundStarted, value); }
    }

    public override int TowerSeed
    {
        get { return GetInt(keyTowerSeed, 0); }
        set { SetInt(keyTowerSeed, value); }
    }

    public override int RoundAllTimeHigh
    {
        get { return GetInt(keyRoundAllTimeHigh, 0); }
        set { SetInt(keyRoundAllTimeHigh, value); }
    }
}
