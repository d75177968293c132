/*
 * Manages the opponents table through the shared DBHelper. On a version update it fills the table
 * from the "opponents_gender" JSON asset, and on request it returns random opponents that have an
 * avatar. The table name comes from the nested OpponentsSchema type, while reads map rows onto the
 * Opponents class through raw SQL. ResetUseCountForAll clears UseCount on every row once the share
 * of rows with UseCount of at least 1 reaches 0.9.
 */
using System;
using System.Collections.Generic;
using SQLite4Unity3d;
using Jalbelio.Base;
using UnityEngine;
using AlraVex;

public class OpponentsTable : DBTableBase {

	/// <summary>
	/// Static, so it is shared by every instance and set whenever a constructor runs; its value is
	/// "OpponentsSchema".
	/// </summary>
	static string TableName;


	public OpponentsTable(DBHelper dbHelper):base(dbHelper)
	{

		TableName = typeof(OpponentsSchema).Name;
	}


	static string LOG_LOCATION  = "OpponentsDBHelper ";
	static float OPPONENT_USE_COUNT_RESET_THRESHOLD = 0.9f;
	static int MAX_OPPONENT_USE_COUNT = 1;

	public override string GetTableName()
	{
		return TableName;
	}

	public override int GetVersion(){
		return 1;
	}

	public override void AtUpdate( int oldversion){

		Logger.Info ( "OpponentsTable AtUpdate " + oldversion);
		// Any version change reloads the JSON and inserts all of its entries.
		LoadOpponentsJson ();
	}

	void LoadOpponentsJson ()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("opponents_gender", typeof(TextAsset));

		if (textAsset == null)
		{
			Debug.LogError (  "OpponentsTable" +LOG_LOCATION + "file not loaded");
			return;
		}

		ProcessJson(textAsset.text);

	}





	void ProcessJson(string data)
	{
		List<OpponentsSchema> opponents =  new List<OpponentsSchema>();
		JSONObject jsonObjects = new JSONObject(data);
		this.Log("OpponentsTable",LOG_LOCATION + "json objects in file "+ jsonObjects.list.Count.ToString());
		for (int i = 0; i < jsonObjects.list.Count; i++)
		{
			JSONObject jsonObject = jsonObjects.list[i];

			// Here country_id is read as a string and parsed, so a non-numeric value throws
			// FormatException; bundle fills both HasAvatar and Bundle.
			opponents.Add(new OpponentsSchema{
					Name = jsonObject["name"].str,
					FacebookId = jsonObject["facebook_id"].str,
					Country = int.Parse(jsonObject["country_id"].str),
					HasAvatar = jsonObject["bundle"].b ? 1 : 0,
					UseCount =  0,
					Bundle = jsonObject["bundle"].b ? 1 : 0,
					Gender = (int)jsonObject["gender"].n
				});


		}
		// All rows go in through a single InsertAll call, and its return value is logged.
		Logger.Warn("OpponentsTable Insert all : " + dbHelper.InsertAll(opponents));
	}

	public void ClearDataBase()
	{
		dbHelper.Drop<OpponentsSchema>();
		this.Log ("Opp", LOG_LOCATION + "table was cleared");
	}


	public List<Player> getOpponents (int maxOpponents)
	{
		List<Player> opponents = new List<Player>();

		try {

			// Rows are only read here, and UseCount stays unchanged.
			IEnumerable<Opponents> playersFromDb = GetDefaultQuery(maxOpponents);
			foreach(var p in playersFromDb)
			{

				Player player = new Player(p);

				opponents.Add(player);
			}

		} catch (SQLiteException e) {
			Logger.Error (LOG_LOCATION + "getOpponents failed " + e.ToString());

		}
		return opponents;
	}

	void IncrementUseCount (Player player)
	{
		try
		{
			// This single-player form sets UseCount to 1 instead of adding 1.
			int newUseCount = 1;
			string qry = "UPDATE " + TableName + " Set UseCount = ? WHERE FacebookId = ?";
			dbHelper.Execute(qry, newUseCount, player.GetFacebookId());
		}
		catch (SQLiteException e)
		{
			Logger.Exception(e);
		}
	}

	/// <summary>
	/// Builds one "?" placeholder per player, so three players give "IN (?,?,?)" with their
	/// Facebook ids bound in order. Each matched row's UseCount then goes up by 1.
	/// </summary>
	void IncrementUseCount (List<Player> players)
	{
		try
		{
			List<string> strings = new List<string>(players.Count);
			List<object> ids = new List<object>(players.Count);
			foreach(var p  in players){
				strings.Add("?");
				ids.Add(p.GetFacebookId());
			}
			string qry = "UPDATE " + TableName + " Set UseCount = UseCount + 1 WHERE FacebookId IN (" + string.Join(",",strings.ToArray()) + ")";
			dbHelper.Execute(qry, ids.ToArray());
		}
		catch (SQLiteException e)
		{
			Logger.Exception(e);
		}
	}
	IEnumerable<Opponents> GetDefaultQuery(int maxOpponents)
	{
		// Only rows with HasAvatar = 1 are drawn, in random order, capped at maxOpponents.
		IEnumerable<Opponents> result = dbHelper.Query<Opponents>("select * from "+TableName+" where HasAvatar = 1 order by random() limit "+maxOpponents);
		return result;
	}


	public void ResetUseCountForAll ()
	{
		try 
		{
			this.Log ("Opp",LOG_LOCATION + "trying to reset use count for all");
			// GetUseRate below counts a row as used once its UseCount is at least 1. With no rows
			// it returns NaN and the reset is skipped.
			if(GetUseRate()  >= OPPONENT_USE_COUNT_RESET_THRESHOLD ) // if we used 90% of all opponents' avatars, then we should reset
			{
				string qry = "UPDATE " + TableName + " Set UseCount = "+0;
				dbHelper.Execute(qry);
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
		IEnumerable<Opponents> result = dbHelper.Query<Opponents>("select * from "+TableName);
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
		this.Log ("Opp",LOG_LOCATION + "entries count = " + entriesCount);
		float currentUseRate = (float)over / (float)(over + under);
		this.Log ("Opp",LOG_LOCATION + "Use Rate = " + currentUseRate);

		return currentUseRate;
	}

	/// <summary>
	/// Column layout of the table created under this type's name, with each flag stored as an int 0
	/// or 1.
	/// </summary>
	public class OpponentsSchema:DBSchemaBase
	{

		public OpponentsSchema ()
		{
		}



		public string Name { get; set; }

		public string FacebookId { get; set; }

		public int Country { get; set; }

		public int HasAvatar { get; set; }

		public int UseCount { get; set; }

		public int Bundle { get; set; }

		public int Gender { get; set; }



	}
}
