/*
 * Wraps a SQLite connection to the Opponents table. It inserts players, returns random rows as
 * Player objects while marking them used, and clears those marks once most rows have been used.
 * getOpponents and ResetUseCountForAll share the UseCount column, which GetUseRate reads to decide
 * when the reset happens.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using SQLite4Unity3d;
using Jalbelio.Base;
using AlraVex;



public class OpponentsDBHelper : MHObject
{
	public static int DB_VERSION = 1;
	/// <summary>
	/// A row counts as used once its UseCount reaches this value.
	/// </summary>
	static int MAX_OPPONENT_USE_COUNT = 1;
	static float OPPONENT_USE_COUNT_RESET_THRESHOLD = 0.9f;

	private SQLiteConnection _dbConnection;

	static string LOG_LOCATION  = "OpponentsDBHelper ";

	public int countInsertions = 0;

	public OpponentsDBHelper(string DatabaseName)
	{
		_dbConnection = new SQLiteConnection(DatabaseName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
	}

	public void CreateDb()
	{
		_dbConnection.CreateTable<Opponents>();
	}

	/// <summary>
	/// Both version arguments are ignored: every call drops the table with all its rows and
	/// recreates it empty.
	/// </summary>
	public void onUpgrade(int oldVersion, int newVersion)
	{
		_dbConnection.DropTable<Opponents>();
		_dbConnection.CreateTable<Opponents>();
	}

	public void AddPlayer(Player player)
	{
		Logger.Info (LOG_LOCATION + "Inserting " + player.GetFirstName () + " to db");
		// Boolean player flags become 1 or 0 for the int columns.
		_dbConnection.Insert(new Opponents{
			Name = player.GetFirstName(),
			FacebookId = player.GetFacebookId(),
			Country = player.GetCountry(),
			HasAvatar = player.HasAvatar() ? 1 : 0,
			UseCount = player.GetUseCount(),
			Bundle = player.gameData.IsBundle() ? 1 : 0,
			Gender = (int)player.GetGender()});
		this.countInsertions++;
	}

	public List<Player> getOpponents (int maxOpponents)
	{
		List<Player> opponents = new List<Player>();
		Logger.Info (LOG_LOCATION + "trying to get " + maxOpponents + "opponents");
		try {

			// SQLite returns rows in random order, at most maxOpponents of them, so a smaller
			// table returns fewer players.
			IEnumerable<Opponents> playersFromDb = GetDefaultQuery(maxOpponents);
			foreach(var p in playersFromDb)
			{

				Player player = new Player(p);

				Logger.Info (LOG_LOCATION +player.ToString()+" " +player.GetFirstName() + " " + player.GetCountry() + " " + player.GetFacebookId() + " use count = " + player.GetUseCount() + " gender = " + player.GetGender());
				opponents.Add(player);
				// Marks each row right after it is added, so a later failure still leaves the
				// earlier rows marked.
				IncrementUseCount(player);
			}

		} catch (SQLiteException e) {
			// On a SQLite failure, the players gathered so far are returned, possibly none.
			Logger.Info (LOG_LOCATION + "getOpponents failed" + e.ToString());
				
		}
		return opponents;
	}

	private IEnumerable<Opponents> GetDefaultQuery(int maxOpponents)
	{
		IEnumerable<Opponents> result = _dbConnection.Query<Opponents>("select * from Opponents order by random() limit ?", maxOpponents);
		return result;
	}

	public void Update (string tableName, string name, string newName)
	{
		// Single quotes in the table name are doubled so it stays one quoted identifier, and a
		// null name becomes empty.
		string query = "update '" + (tableName ?? string.Empty).Replace("'", "''") + "' set Name = ? where Name = ?";
		_dbConnection.Execute(query, newName, name);
		Logger.Info (LOG_LOCATION + "perform update");
	}

	void IncrementUseCount (Player player)
	{
		try
		{
			// Sets UseCount to 1 rather than adding to it, which already meets
			// MAX_OPPONENT_USE_COUNT.
			int newUseCount = 1;
			_dbConnection.Execute("UPDATE Opponents Set UseCount = ? WHERE FacebookId = ?", newUseCount, player.GetFacebookId());
		}
		catch (SQLiteException e)
		{
			Logger.Exception(e);
		}
	}

	public void ResetUseCountForAll ()
	{
		try 
		{
			Logger.Info(LOG_LOCATION + "trying to reset use count for all");
			// With 100 rows of which 90 have UseCount 1, the rate is 0.9 and every row is set back
			// to 0.
			if(GetUseRate()  >= OPPONENT_USE_COUNT_RESET_THRESHOLD ) // if we used 90% of all opponents' avatars, then we should reset
			{
				_dbConnection.Execute("UPDATE Opponents Set UseCount = ?", 0);
			}
		}
		catch(SQLiteException e)
		{
			Logger.Exception(e);
		}
	}

	private float GetUseRate ()
	{
		int under = 0;
		int over = 0;
		IEnumerable<Opponents> result = _dbConnection.Query<Opponents>("select * from Opponents");
		int entriesCount = 0;
		foreach(Opponents p in result ) // calculate how many avatar have been used >= MAX_OPPONENT_USE_COUNT
		{
			entriesCount++;
			int pUseCount = p.UseCount;
			int weight = 1;
			if(pUseCount >= MAX_OPPONENT_USE_COUNT)
			{
				over += weight;
			}
			else
			{
				under += weight;
			}
		}
		Logger.Info(LOG_LOCATION + "entries count = " + entriesCount);
		// With no rows this divides zero by zero and yields NaN, which fails the threshold test,
		// so nothing is reset.
		float currentUseRate = (float)over / (float)(over + under);
		Logger.Info(LOG_LOCATION + "Use Rate = " + currentUseRate);
	
		return currentUseRate;
	}


	static public string TryToGetFirstName (string name)
	{
						// try to figure out first name haha
		int indexOfFirstWhiteSpace = name.IndexOf (" "); // if index = -1 it means not found
		int indexOfHyphen = name.IndexOf ("-"); // but I need to be careful because it also can be inside the first name
					
		// Cuts at the first space if it lies past index 0, otherwise at the first hyphen past
		// index 0. "ab cd" and "ab-cd" both give "ab", while "ab-cd ef" gives "ab-cd".
		int cutIndex = indexOfFirstWhiteSpace > 0 ? indexOfFirstWhiteSpace : (indexOfHyphen > 0 ? indexOfHyphen : 0);	
					
		if (cutIndex > 0) {
			name = name.Substring (0, cutIndex);
		}
		
		return name;
	}

}
