/*
 * Extends the base leaderboard parse with tower-only data from the response's "data" object: the
 * top_rank number, a top_player entry, and a second animation list of four rows built from the
 * base serverRanks. The constructor fills these after the base constructor has parsed serverRanks,
 * which the four-row list needs. GetRanksRowsFromAll joins first place, the three-row list and the
 * four-row list. UserIsInTopFour compares the user's rank with 4 and is used by the view to pick
 * between the two lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Jalbelio;
using Jalbelio.Utils;

namespace Jalbelio.Leaderboard
{
	public class TowerLeaderboardRanksServerData : LeaderboardRanksServerData
	{
        /// <summary>
        /// Built by the base ProcessRanksForAnimations with a count of 4; the view uses it instead
        /// of modalRanks3 when the user ranks 4th or better.
        /// </summary>
        public List<LeaderboardRanksRow> modalRanks4 { get; private set; }

        /// <summary>
        /// Null when the response has no top_player object or that entry has zero points.
        /// </summary>
        public LeaderboardRanksRow leaderboardFirstPlace;
        public int topRank = 0;

		public TowerLeaderboardRanksServerData(LeaderboardTypes.Types type, JSONNode serverResponse) : base(type, serverResponse)
		{
            topRank = ProcessTopRank(serverResponse);
            leaderboardFirstPlace = ProcessLeaderboardFirstPlace(serverResponse);
            modalRanks4 = ProcessRanksForAnimations(4, serverRanks);
        }

        
        LeaderboardRanksRow ProcessLeaderboardFirstPlace(JSONNode serverResponse)
        {
            var firstPlaceData = serverResponse["data"]["top_player"].AsObject;

            if (firstPlaceData != null)
            {
                // A top player with 0 points is treated as no first place at all.
                if (firstPlaceData["points"].AsInt == 0)
                {
                    return null;
                }
                return new LeaderboardRanksRow(firstPlaceData["fbid"], firstPlaceData["rank"].AsInt, firstPlaceData["oldRank"].AsInt, firstPlaceData["points"].AsInt, firstPlaceData["oldPoints"].AsInt, firstPlaceData["country"].AsInt, firstPlaceData["name"], firstPlaceData["isMe"].AsBool, 0);
            }
            else
            {
                return null;
            }
           
        }

        /// <summary>
        /// Lists are concatenated as they are, so a row held by both modalRanks3 and modalRanks4
        /// appears twice.
        /// </summary>
        public List<LeaderboardRanksRow> GetRanksRowsFromAll()
        {
            List<LeaderboardRanksRow> allRanks = new List<LeaderboardRanksRow>();
            if (leaderboardFirstPlace != null)
            {
                allRanks.Add(leaderboardFirstPlace);
            }
            allRanks.AddRange(modalRanks3);
            allRanks.AddRange(modalRanks4);
            return allRanks;
        }

        /// <summary>
        /// Any exception while reading top_rank is logged as a warning and gives 0, the same as the
        /// field's default.
        /// </summary>
        int ProcessTopRank(JSONNode serverResponse)
        {
            try
            {
                var topRankLocal = serverResponse["data"]["top_rank"];
                return topRankLocal.AsInt;
            } catch (Exception ex)
            {
                Logger.Warn("No top rank player! " + ex.Message);
            }
            return 0;
        }

        public bool UserIsInTopFour()
        {
            // Example: rank 4 gives true, rank 5 gives false.
            LeaderboardRanksRow user = GetUserRow(serverRanks);
            if (user.rank <= 4)
            {
                return true;
            }
            return false;
        }
	}
}
