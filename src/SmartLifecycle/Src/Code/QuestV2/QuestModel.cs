using System;
using UnityEngine;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Model to be used when handling quests
    /// </summary>
    [Serializable]
    public class QuestModel : ICloneable
    {
        // =========================================================================
        #region Public Properties
        // =========================================================================

        /// <summary>
        /// Project slug of the quest
        /// </summary>
        public string project;

        /// <summary>
        /// Name of the currency reward
        /// </summary>
        public Currencies.CurrencyName rewardName;

        /// <summary>
        /// Reward currency amount
        /// </summary>
        public int rewardValue;

        /// <summary>
        /// Quest Event that does the progression
        /// </summary>
        public QuestEvent questEvent;

        /// <summary>
        /// Multiplier value used to incrmenent progress
        /// 1 = Default
        /// -1 = Remove progress
        /// </summary>
        public int multiplier;

        /// <summary>
        /// The required value of the progress until is completed
        /// </summary>
        public int requiredValue;

        /// <summary>
        /// Quest's difficulty
        /// </summary>
        public QuestDifficulty difficulty;

        /// <summary>
        /// Quest reset type
        /// </summary>
        public string questResetType;

        /// <summary>
        /// Quest title
        /// </summary>
        public string title;

        /// <summary>
        /// Quest objective
        /// </summary>
        public string objective;
        /// <summary>
        /// Quest ID
        /// </summary>
        public string id;

        /// <summary>
        /// Timestamp that the quest was accepted, used to reset the quets
        /// </summary>
        public int acceptedAtTimestamp;

        /// <summary>
        /// Progress the quest is checking against the required value
        /// </summary>
        public int progress;
        /// <summary>
        /// If the quest is completed or not
        /// </summary>
        public bool finished;

        /// <summary>
        /// Used to give a timestamp where the quest is completed
        /// </summary>
        public int finishedAtTimestamp;
        /// <summary>
        /// If the quests is claimed or not
        /// </summary>
        public bool claimed;

        public int secondsSinceLastUpdate;
        public int serverTime;

        /// <summary>
        /// Current status of the quest based on enum QuestStatus
        /// </summary>
        public QuestStatus status;

        // =========================================================================
        #endregion
        #region Constructor 
        // =========================================================================
        
        // =========================================================================
        #endregion
        #region Public Functions
        // =========================================================================
        public override string ToString()
        {
            // Placeholders 0 to 17 follow the argument order below, so a new field needs its
            // placeholder and its argument at the same position.
            return string.Format("[QuestModel: Title:{0}, Objective={1}, Project:{2}, CurrencyRewardName:{3}, RewardValue:{4}, Event:{5}, Multiplier:{6}, RequiredValue:{7}, Difficulty:{8}, QuestResetType:{9}, ID:{10}, AcceptedAtTimestamp:{11}, Progress:{12}, Finished:{13}, FinishedAtTimestamp:{14}, Claimed:{15}, ServerTime:{16}], Status:{17}]",
                title, objective, project, rewardName, rewardValue, questEvent, multiplier, requiredValue, difficulty, questResetType, id, acceptedAtTimestamp, progress, finished, finishedAtTimestamp, claimed, serverTime, status);
        }

        /// <summary>
        /// Copies field by field, so a field added to the model must also be added here or clones
        /// get its default value.
        /// </summary>
        public object Clone()
        {
            // Strings are immutable, so sharing them between the original and the clone is
            // harmless.
            QuestModel q = new QuestModel
            {
                title = title,
                objective = objective,
                project = project,
                rewardName = rewardName,
                rewardValue = rewardValue,
                questEvent = questEvent,
                multiplier = multiplier,
                requiredValue = requiredValue,
                difficulty = difficulty,
                questResetType = questResetType,
                id = id,
                acceptedAtTimestamp = acceptedAtTimestamp,
                progress = progress,
                finished = finished,
                finishedAtTimestamp = finishedAtTimestamp,
                claimed = claimed,
                serverTime = serverTime,
                status = status
            };

            // Returned as object to satisfy ICloneable; callers cast back to QuestModel.
            return q;
            
        }
        // =========================================================================
        #endregion
        #region Private Functions
        // =========================================================================
        // =========================================================================
        #endregion
    }
}
