/*
 * Builds opponent Player objects from the bundled "opponents_gender" JSON text asset. It can store
 * them in SQLite through OpponentsDBHelper, or sample them straight from the parsed JSON. The
 * static sampler parses the asset once and caches the result in a static field shared by every
 * caller, so later calls skip Resources loading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;

public class OpponentsLoadFromJson : MHMonoBehaviour
{
    static string LOG_LOCATION = "LoadOpponentsFromJson ";
    public static string DB_NAME = "opponents.db";

    public OpponentsDBHelper dbHelper;

    static JSONObject bigJsonAllOpponents = null; 

    public OpponentsLoadFromJson()
    {

    }

    public void Awake()
    {


		dbHelper = new OpponentsDBHelper(DB_NAME);
        // The returned list is discarded, but the call still runs the helper's random query and
        // sets UseCount to 1 on each returned row.
        List<Player> pls = dbHelper.getOpponents(5); // just check of Opponents Are in the Table
	}

    void LoadOpponentsJson ()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("opponents_gender", typeof(TextAsset));

        if (textAsset == null)
        {
            Logger.Info(LOG_LOCATION + "file not loaded");
            return;
        }
		Logger.Info(LOG_LOCATION + "File Exists");
		Logger.Info(textAsset.text);
		ProcessJson(textAsset.text);
		Logger.Info(LOG_LOCATION + "insertions made " + dbHelper.countInsertions);
 
    }


    void ProcessJson(string data)
    {

        JSONObject jsonObjects = new JSONObject(data);
        Logger.Info(LOG_LOCATION + "json objects in file "+ jsonObjects.list.Count);
        for (int i = 0; i < jsonObjects.list.Count; i++)
        {
            JSONObject jsonObject = jsonObjects.list[i];
            Player player = new Player();
            player.SetFirstName(jsonObject["name"].str);
            player.SetFacebookId(jsonObject["facebook_id"].str);
            player.SetCountry((int)jsonObject["country_id"].n);
            // The bundle flag feeds both HasAvatar and the game-data bundle flag, and gender is a
            // JSON number cast to Player.Gender.
            player.SetHasAvatar(jsonObject["bundle"].b);
            player.SetUseCount(0);
            player.gameData.SetBundle(jsonObject["bundle"].b);
            player.SetGender((Player.Gender)((int)jsonObject["gender"].n));
            Logger.Info(jsonObject["name"].str + " Loaded from json ");
            dbHelper.AddPlayer(player);
        }
    }


	public static List<Player> getOpponents (int maxOpponents)
	{
		List<Player> result = new List<Player>();

		if (bigJsonAllOpponents == null)
		{
			TextAsset textAsset = (TextAsset)Resources.Load("opponents_gender", typeof(TextAsset));

			// Parsed only once, and the asset is unloaded right after, so only the cached JSON
			// tree stays in memory.
			bigJsonAllOpponents = new JSONObject(textAsset.text);
			Resources.UnloadAsset(textAsset);
		}
        while (result.Count < maxOpponents)
        {
            // Indices are drawn with replacement from 0 to Count-1, so the same entry can be
            // picked more than once, and entries without an avatar are dropped. With a
            // maxOpponents of zero or less the loop never runs and the list comes back empty.
            int i = UnityEngine.Random.Range(0, bigJsonAllOpponents.Count);
            JSONObject jsonObject = bigJsonAllOpponents.list[i];
            Player player = new Player();
            player.SetFirstName(jsonObject["name"].str);
            player.SetFacebookId(jsonObject["facebook_id"].str);
            player.SetCountry((int)jsonObject["country_id"].n);
            player.SetHasAvatar(jsonObject["bundle"].b);
            player.SetUseCount(0);
            player.gameData.SetBundle(jsonObject["bundle"].b);
            player.SetGender((Player.Gender)((int)jsonObject["gender"].n));
            if(player.HasAvatar())
                result.Add(player);
        }
        
		
		return result;
	}
}
