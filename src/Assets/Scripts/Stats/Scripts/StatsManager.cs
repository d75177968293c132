/*
 * Keeps three player counters: games played, tournaments played and tournament wins. Start loads
 * each counter from player prefs under a key built from the session ID. It then registers the
 * manager as an async provider and begins counting tournament events. Every setter publishes a
 * PropertyUpdate on myBus, optionally saves, and publishes a debug event. The loaders pass
 * saveOnDisk false so that reading a value does not write it back. Subclasses may add listeners,
 * load more data, or supply a labelled stat list.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Framework.Modules;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.PrivateChannel;

/// <summary>
/// Stat Manager
/// handles persistent statistics about the player (wins, losses, total games played etc)
/// </summary>
[DisallowMultipleComponent]
public class StatsManager : MHMonoBehaviour
{
	/// <summary>
	/// These suffixes are appended to the session ID, so each session keeps its own stored counts.
	/// </summary>
	protected const string keyTournamentsPlayed = "_tournamentsPlayed";
	protected const string keyTournamentWins = "_tournamentWins";

    /// <summary>
    /// A label and value pair for GetDataDictionary. The three-argument constructor leaves
    /// canBeBlank false and defaultValue 0.
    /// </summary>
    public class StatValueWithLabel
    {
        public string label;
        public int value;
        public bool isTime;
        public bool canBeBlank;
        public int defaultValue;

        public StatValueWithLabel(string label, int value, bool isTime = false)
        {
            this.label = label;
            this.value = value;
            this.isTime = isTime;
        }

        public StatValueWithLabel(string label, int value, bool isTime, bool canBeBlank, int defaultValue)
        {
            this.label = label;
            this.value = value;
            this.isTime = isTime;
            this.canBeBlank = canBeBlank;
            this.defaultValue = defaultValue;
        }
    }

    protected int numPlayedGames = 0;
    protected int numPlayedTournaments = 0;
    protected int tournamentWins = 0;

	/// <summary>
	/// This manager's own bus instance. The counter PropertyUpdate events are published here rather
	/// than on EventBus.Instance, so listeners must subscribe to this bus.
	/// </summary>
	public IEventBus myBus = EventBus.BusFactory();


	private void Start()
    {
        base.Start();

		// Loading runs before the provider publish so that anyone receiving the instance sees the
		// stored counts.
		LoadData();

        EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<StatsManager>>(new StickyChannel.ProviderRequestAsync<StatsManager>(this));

        AddListeners();
    }

    protected virtual void AddListeners()
    {
        EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, (ev) =>
        {
            // Wins are counted for any tournament type, while played tournaments exclude practice.
            if (ev.userWon)
            {
                SetTournamentWins(GetTournamentWins() + 1);
            }
        });

        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, (ev) =>
        {
            // Each tournament round start counts as one played game.
            SetNumPlayedGames(numPlayedGames + 1);
        });

        EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, (ev) =>
        {
            if(ev.type != TournamentType.Practice)
                SetTournamentsPlayed(GetTournamentsPlayed() + 1);
        });
    }

    private void OnDestroy()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

    protected virtual void LoadData()
	{
		LoadNumPlayedGames();
		LoadTournamentWins();
		LoadTournamentsPlayed();
	}

	protected virtual void ResetData()
    {

    }

    /// <summary>
    /// The base class returns null, so callers get null unless a subclass overrides this.
    /// </summary>
    public virtual List<StatValueWithLabel> GetDataDictionary()
    {
        return null;
    }

    public int GetNumPlayedGames()
	{
		return numPlayedGames;
	}

	public void SetNumPlayedGames(int numPlayedGames, bool saveOnDisk = true)
	{
		// Nothing happens when the value is unchanged. For example, with 3 stored, setting 4
		// publishes old 3 and new 4, saves, and sends the debug event. This setter has no negative
		// check.
		if (this.numPlayedGames != numPlayedGames)
		{
			var update = new PropertyUpdate<int>();
			update.oldValue = this.numPlayedGames;
			this.numPlayedGames = numPlayedGames;
			update.newValue = this.numPlayedGames;
			update.name = "numPlayedGames";

			myBus.Publish(update);

            if(saveOnDisk)
                SaveNumPlayedGames();

			eventBus.Publish(new Jalbelio.Events.DebugChannel.NumPlayedGames { value = this.numPlayedGames});
		}
	}

	private void LoadNumPlayedGames()
	{
		string sessionID = MHSessionID.Get();
		var key = sessionID + "_numPlayedGames";

		// The pref defaults to 0. Because the field also starts at 0, a missing pref causes no
		// update event.
		SetNumPlayedGames((int)MHPlayerPrefs.GetPref(PrefType.INT, key, 0), false);
	}

	protected void SaveNumPlayedGames()
	{
        var sessionID = MHSessionID.Get();
        var key = sessionID + "_numPlayedGames";

        MHPlayerPrefs.SetPref(PrefType.INT, key, numPlayedGames);
	}

	/// <summary>
	/// Writes and saves directly, even if the value is unchanged, and publishes neither the
	/// PropertyUpdate nor the debug event.
	/// </summary>
	public void OverrideNumPlayedGames(int numPlayedGames)
	{
		this.numPlayedGames = numPlayedGames;
		SaveNumPlayedGames();
	}

	public int GetTournamentWins()
	{
		return tournamentWins;
	}


	public void SetTournamentWins(int tournamentWins, bool saveOnDisk = true)
	{
		// Throws before any state changes, so the counter keeps its old value.
		if(tournamentWins < 0)
		{
			throw new UnityException("Trying to set negative tournament wins");
		}

		if(this.tournamentWins != tournamentWins)
		{
            var update = new PropertyUpdate<int>();

			update.oldValue = this.tournamentWins;
			this.tournamentWins = tournamentWins;
			update.newValue = this.tournamentWins;
			update.name = "tournamentWins";

			myBus.Publish(update);

            if(saveOnDisk)
                SaveTournamentWins();

            eventBus.Publish(new Jalbelio.Events.DebugChannel.TournamentWins { value = tournamentWins });
		}
	}

	private void LoadTournamentWins()
	{
		string sessionID = MHSessionID.Get();

		SetTournamentWins((int)MHPlayerPrefs.GetPref(PrefType.INT, sessionID + keyTournamentWins, 0), false);
	}

	protected void SaveTournamentWins()
	{
        string sessionID = MHSessionID.Get();
        MHPlayerPrefs.SetPref(PrefType.INT, sessionID + keyTournamentWins, tournamentWins);
	}

	public int GetTournamentsPlayed()
	{
		return numPlayedTournaments;
	}

	public void SetTournamentsPlayed(int numPlayedTournaments, bool saveOnDisk = true)
	{
		if(numPlayedTournaments < 0)
		{
			throw new UnityException("Trying to set negative tournaments played");
		}

		if(this.numPlayedTournaments != numPlayedTournaments)
		{
			var update = new PropertyUpdate<int>();
			update.oldValue = this.numPlayedTournaments;
			this.numPlayedTournaments = numPlayedTournaments;
			update.newValue = this.numPlayedTournaments;
			update.name = "tournamentsPlayed";

			myBus.Publish(update);

            if(saveOnDisk)
                SaveTournamentsPlayed();

            eventBus.Publish(new Jalbelio.Events.DebugChannel.TournamentsPlayed { value = numPlayedTournaments });
		}
	}

	private void LoadTournamentsPlayed()
	{
		string sessionID = MHSessionID.Get();

		SetTournamentsPlayed((int)MHPlayerPrefs.GetPref(PrefType.INT, sessionID + keyTournamentsPlayed, 0), false);
	}

	protected void SaveTournamentsPlayed()
	{
        string sessionID = MHSessionID.Get();
		MHPlayerPrefs.SetPref(PrefType.INT, sessionID + keyTournamentsPlayed, numPlayedTournaments);
	}

    /// <summary>
    /// Derived, not stored. For example, 5 played and 2 wins gives 3 losses.
    /// </summary>
    public int GetTournamentLosses()
    {
        return GetTournamentsPlayed() - GetTournamentWins();
    }

}
