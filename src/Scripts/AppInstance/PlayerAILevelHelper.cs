/*
 * Supplies tuning values for an AI opponent's hint strategy: it clamps levels, turns a level into
 * move-timing bounds, and returns magic-use chance tables and counts. Each getter reads a setting
 * name from AutoOpponentMHModule or SinglePlayerHelperMHModule and looks it up in a static table
 * keyed by that name. An unknown name logs an error and falls back to "default_mobile". The static
 * Update methods change a player's stored level after a win, a loss or a use of magic, and publish
 * an AiLevelPropertyUpdate event only when the stored level actually changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	public class PlayerAILevelHelper :  MHObject
	{

		/// <summary>
		/// Both bounds stay at -1 until the constructor reads min_level and max_level from the
		/// module.
		/// </summary>
		protected int maxLevel = -1;
		protected int minLevel = -1;
		/// <summary>
		/// When set to zero or more, this one delay replaces all four move and start timings
		/// returned by GetMinMaxTimingsHintStrategy. Null or a negative value keeps the per-level
		/// timings.
		/// </summary>
		public  float? fixedDelayHintStrategy = null;

		public PlayerAILevelHelper () : base()
		{
			minLevel = GetMHModule<AutoOpponentMHModule> ().min_level.AsInt;
			maxLevel = GetMHModule<AutoOpponentMHModule> ().max_level.AsInt;
		}

		/* Parameters for tweaking */
		protected static Dictionary<string, Dictionary<string, float>> default_params = new Dictionary<string, Dictionary<string, float>> {
			{ 
				"default_mobile", new Dictionary<string, float> {
					{ "min_move", 0.37f},
					{ "max_move", 0.37f},
					{ "min_start", 1f },
					{ "max_start", 1f},
					{ "extra_fake_operations", 75f },
					{ "min_stuck_seconds", 90f }
				}
			}
		};

		/// <summary>
		/// Each level from 1 to 50 maps to a min and max move timing, and both shrink as the level
		/// rises. A level outside that range makes GetMinMaxMoveByLevel throw.
		/// </summary>
		protected static Dictionary<string, Dictionary<int, float[]>> level_timings = new Dictionary<string, Dictionary<int, float[]>> {
			{
				"default_mobile", new Dictionary<int, float[]> {
					{ 1, new float[]{ 2.59f, 2.92f } },
					{ 2, new float[]{ 2.47f, 2.79f } },
					{ 3, new float[]{ 2.36f, 2.66f } },
					{ 4, new float[]{ 2.26f, 2.54f } },
					{ 5, new float[]{ 2.15f, 2.43f } },
					{ 6, new float[]{ 2.06f, 2.32f } },
					{ 7, new float[]{ 1.96f, 2.22f } },
					{ 8, new float[]{ 1.88f, 2.12f } },
					{ 9, new float[]{ 1.8f, 2.02f } },
					{ 10, new float[]{ 1.71f, 1.93f } },
					{ 11, new float[]{ 1.64f, 1.84f } },
					{ 12, new float[]{ 1.56f, 1.76f } },
					{ 13, new float[]{ 1.49f, 1.69f } },
					{ 14, new float[]{ 1.43f, 1.61f } },
					{ 15, new float[]{ 1.36f , 1.54f} },
					{ 16, new float[]{ 1.3f , 1.46f} },
					{ 17, new float[]{ 1.24f , 1.4f} },
					{ 18, new float[]{ 1.18f , 1.34f} },
					{ 19,new float[] { 1.13f , 1.27f} },
					{ 20, new float[]{ 1.08f , 1.22f} },
					{ 21, new float[]{ 1.03f , 1.17f} },
					{ 22,new float[] { 0.99f , 1.11f} },
					{ 23,new float[] { 0.94f , 1.06f} },
					{ 24, new float[]{ 0.9f , 1.02f} },
					{ 25,new float[] { 0.86f , 0.98f} },
					{ 26, new float[]{ 0.83f , 0.93f} },
					{ 27, new float[]{ 0.79f , 0.89f} },
					{ 28,new float[] { 0.75f , 0.85f} },
					{ 29, new float[]{ 0.71f , 0.81f} },
					{ 30, new float[]{ 0.69f , 0.77f} },
					{ 31, new float[]{ 0.66f , 0.74f} },
					{ 32,new float[] { 0.63f , 0.71f} },
					{ 33, new float[]{ 0.6f , 0.68f} },
					{ 34, new float[]{ 0.57f , 0.65f} },
					{ 35, new float[]{ 0.55f , 0.61f} },
					{ 36, new float[]{ 0.52f , 0.58f} },
					{ 37, new float[]{ 0.5f , 0.56f} },
					{ 38,new float[] { 0.48f , 0.54f} },
					{ 39, new float[]{ 0.46f , 0.52f} },
					{ 40, new float[]{ 0.44f , 0.5f} },
					{ 41, new float[]{ 0.42f , 0.48f} },
					{ 42, new float[]{ 0.4f , 0.46f} },
					{ 43, new float[]{ 0.39f , 0.43f} },
					{ 44, new float[]{ 0.37f , 0.41f} },
					{ 45, new float[]{ 0.35f , 0.39f} },
					{ 46, new float[]{ 0.33f , 0.37f} },
					{ 47,new float[] { 0.31f , 0.35f} },
					{ 48,new float[] { 0.3f , 0.34f} },
					{ 49, new float[]{ 0.29f , 0.33f} },
					{ 50, new float[]{ 0.28f , 0.32f} }
				}
			}
		};
		/// <summary>
		/// Each key is a two-element array read as a score-difference band, with Int32.MaxValue as
		/// an open top. Array keys compare by reference, so the bands can only be read by iterating
		/// the entries, not by looking up a newly built array.
		/// </summary>
		protected static Dictionary<string, Dictionary<int[], int>> chance_scores = new Dictionary<string, Dictionary<int[], int>> {
			{
				"default_mobile", new Dictionary<int[], int> {
					{ new int[]{ 5, 14 }, 15 },
					{ new int[]{ 15, 24 }, 25 },
					{ new int[]{ 25, Int32.MaxValue }, 35 }
				}
			}
		};
		/// <summary>
		/// Maps the level keys 1, 50 and 100 to chance values; how levels between keys are handled
		/// is left to the caller.
		/// </summary>
		protected static Dictionary <string, Dictionary<int, int>> chance_level = new Dictionary<string, Dictionary<int, int>> {
			{
				"default_mobile", new Dictionary<int, int> {
					{ 1, 0 },
					{ 50, 100 },
					{ 100, 140 }
				}
			}
		};



		/// <summary>
		/// Sanitize values to always fit in, otherwise uses min values.
		/// </summary>

		public int SanitizeLevel ( int newLevel)
		{
			// Clamps into minLevel..maxLevel: with 1 and 50, an input of 60 gives 50 and an input
			// of 0 gives 1. If minLevel exceeded maxLevel, the outer Min would return maxLevel.
			return Mathf.Min( maxLevel, Mathf.Max(minLevel, newLevel));
		}

		public int GetDefaultLevel(){
			return GetMHModule<AutoOpponentMHModule> ().default_level.AsInt;
		}

		public Dictionary<string, float> GetMinMaxTimingsHintStrategy (int level)
		{
			string defaultgame = GetMHModule<AutoOpponentMHModule> ().hint_strategy_default_params.AsString;
			if (!default_params.ContainsKey (defaultgame)) {
				Debug.LogError("hint_strategy_default_params in build is not implemented " + defaultgame);
				defaultgame = "default_mobile";
			}
			// Copied so that writing the level timings below never alters the shared static table.
			Dictionary<string, float> defaults = new Dictionary<string, float> (default_params[defaultgame]);

			// For level 10 this sets min_move to 1.71 and max_move to 1.93, while min_start,
			// max_start and the other keys keep their table values.
			float[] minMax = GetMinMaxMoveByLevel (level);
			defaults ["min_move"] = minMax [0];
			defaults ["max_move"] = minMax [1];

			if (fixedDelayHintStrategy != null && fixedDelayHintStrategy >= 0) {
				Logger.Info ("overwrite timings" + fixedDelayHintStrategy);
				defaults ["max_move"] = defaults ["min_move"] = defaults ["min_start"] = defaults ["max_start"] = fixedDelayHintStrategy.Value;
			} 
			return defaults;
		}


		/// <summary>
		/// Returns the array stored in the static table itself, so writing into the result would
		/// change the table for every later caller.
		/// </summary>
		float[] GetMinMaxMoveByLevel (int level)
		{
			string minmax = GetMHModule<AutoOpponentMHModule> ().hint_strategy_level_timings.AsString;
			if (!level_timings.ContainsKey (minmax)) {
				Debug.LogError("hint_strategy_level_timings in build is not implemented " + minmax);
				minmax = "default_mobile" ;
			}
			// An unknown setting falls back to default_mobile, but a missing level has no fallback
			// and throws UnityException.
			if (!level_timings[minmax].ContainsKey (level))
				throw new UnityException ("Missing level move values for level " + level);

			return level_timings[minmax][level];
		}

		public int GetPlayerMagicCount ()
		{
			return GetMHModule<AutoOpponentMHModule>().hint_strategy_magic_quantity.AsInt;
		}

		public int GetOperationsCountToUseMagic ()
		{
			return GetMHModule<AutoOpponentMHModule>().hint_strategy_magic_operations.AsInt;
		}

		public Dictionary<int[], int> GetChancesForScoreDifferenceToUseMagic ()
		{
			string minmax = GetMHModule<AutoOpponentMHModule> ().hint_strategy_chance_score.AsString;
			if (!chance_scores.ContainsKey (minmax)) {
				Debug.LogError("hint_strategy_chance_score in build is not implemented " + minmax);
				minmax = "default_mobile";
			}
			return chance_scores[minmax];
		}

		public Dictionary<int, int> GetChancesForLevelToUseMagic ()
		{
			// Unlike the other chance tables, this one takes its setting name from
			// SinglePlayerHelperMHModule.
			string minmax = GetMHModule<SinglePlayerHelperMHModule> ().level_chance.AsString;
			if (!chance_level.ContainsKey (minmax)) {
				Debug.LogError("level_chance in build is not implemented " + minmax);
				minmax = "default_mobile";
			}
			return chance_level[minmax];
		}

		/// <summary>
		/// Parses a comma-separated setting into numbers. "3,,7" gives [3, 7] because empty entries
		/// are dropped, and an empty string gives an empty list. Any entry that int.Parse rejects
		/// logs an error and returns null instead of a partial list.
		/// </summary>
		public List<int>  GetChancesForLevelToUseExtraMagic () {
			string stringarray = GetMHModule<SinglePlayerHelperMHModule> ().extra_magic_level_chance.AsString;

			int[] numbers;
			try{
				string[] stringtoint = stringarray.Split (new char[]{','},StringSplitOptions.RemoveEmptyEntries);

				numbers = new int[stringtoint.Length];
				for (int i = 0; i < stringtoint.Length; i++) {
					numbers [i] = int.Parse (stringtoint [i]);
				}
			} catch( Exception e){
				Logger.Error("Could not parse {"+stringarray+"} as int array! "+e.Message);
				return null;
			}
			return new List<int> (numbers);
		}

		public static void UpdatePlayerRealLevelAtWon(Player player){
			// GetLevel(false) is read before and after SetLevel, so the comparison uses the level
			// the player actually stores, not the computed sum.
			int oldlvl = player.GetLevel(false);
			int newlvl = oldlvl + GetMHModule<AutoOpponentMHModule> ().win_modifier.AsInt;
			player.SetLevel( newlvl,true);

			newlvl = player.GetLevel(false);

			if (oldlvl == newlvl) {
				// no need to change because win/lose modifiers are 0
				return;
			}

			EventBus.Instance.Publish<PlayerPropertiesChannel.AiLevelPropertyUpdate> (new PlayerPropertiesChannel.AiLevelPropertyUpdate (newlvl));
			Logger.Info ("PlayerPropertiesChannel: AiLevelPropertyUpdate = " + newlvl);

		}

		public static void UpdatePlayerRealLevelAtWon4K(Player player){
			// Same flow as UpdatePlayerRealLevelAtWon, using win_4k_modifier as the step.
			int oldlvl = player.GetLevel(false);
			int newlvl = oldlvl + GetMHModule<AutoOpponentMHModule> ().win_4k_modifier.AsInt;
			player.SetLevel(newlvl,true);

			newlvl = player.GetLevel(false);

			if (oldlvl == newlvl) {
				// no need to change because win/lose modifiers are 0
				return;
			}

			EventBus.Instance.Publish<PlayerPropertiesChannel.AiLevelPropertyUpdate> (new PlayerPropertiesChannel.AiLevelPropertyUpdate (newlvl));
			Logger.Info ("PlayerPropertiesChannel: AiLevelPropertyUpdate = " + newlvl);

		}

		public static void UpdatePlayerRealLevelAtLose(Player player){
			// Same flow as the win case with lose_modifier added, so a negative setting lowers the
			// level.
			int oldlvl = player.GetLevel(false);
			int newlvl = oldlvl + GetMHModule<AutoOpponentMHModule> ().lose_modifier.AsInt;
			player.SetLevel(newlvl,true);

			newlvl = player.GetLevel(false);

			if (oldlvl == newlvl) {
				// no need to change because win/lose modifiers are 0
				return;
			}

			EventBus.Instance.Publish<PlayerPropertiesChannel.AiLevelPropertyUpdate> (new PlayerPropertiesChannel.AiLevelPropertyUpdate (newlvl));
			Logger.Info ("PlayerPropertiesChannel: AiLevelPropertyUpdate = " + newlvl);

		}

		public static void UpdatePlayerRealLevelAtLose_Divide(Player player){
			int oldlvl = player.GetLevel(false);
			// Divides instead of adding: level 7 with lose_modifier_divide_by set to 2 becomes
			// FloorToInt(3.5), which is 3.
			int newlvl = Mathf.FloorToInt(oldlvl / GetMHModule<AutoOpponentMHModule> ().lose_modifier_divide_by.AsFloat);
			player.SetLevel(newlvl,true);

			newlvl = player.GetLevel(false);

			if (oldlvl == newlvl) {
				// no need to change because win/lose modifiers are 0
				return;
			}

			EventBus.Instance.Publish<PlayerPropertiesChannel.AiLevelPropertyUpdate> (new PlayerPropertiesChannel.AiLevelPropertyUpdate (newlvl));
			Logger.Info ("PlayerPropertiesChannel: AiLevelPropertyUpdate = " + newlvl);

		}

		public static void UpdatePlayerRealLevelAtUseMagic(Player player){
			int oldlvl = player.GetLevel(false);
			// Same flow as the win case, stepping by use_magic_modifier.
			int newlvl = oldlvl + GetMHModule<AutoOpponentMHModule> ().use_magic_modifier.AsInt;
			player.SetLevel(newlvl,true);

			newlvl = player.GetLevel(false);

			if (oldlvl == newlvl) {
				// no need to change because win/lose modifiers are 0
				return;
			}

			EventBus.Instance.Publish<PlayerPropertiesChannel.AiLevelPropertyUpdate> (new PlayerPropertiesChannel.AiLevelPropertyUpdate (newlvl));
			Logger.Info ("PlayerPropertiesChannel: AiLevelPropertyUpdate = " + newlvl);

		}

	}

}
