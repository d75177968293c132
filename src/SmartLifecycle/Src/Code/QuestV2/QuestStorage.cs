using UnityEngine;
using System.Collections.Generic;
using System;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Helper list which Json can serialize and deserialize
    /// </summary>
    [System.Serializable]
    public class QuestList
    {
        /// <summary>
        /// JsonUtility cannot serialize a top-level list, so quests are wrapped in this class
        /// before saving and loading.
        /// </summary>
        public List<QuestModel> list;
    }

    /// <summary>
    /// Utility to store and retrieve quest from the local player storage 
    /// </summary>
    public static class QuestStorage
    {
        /// <summary>
        /// Key to be used on the player storage to save the last time the server gave us the value
        /// </summary>
        public const string questLastServerTimeKey = "questLastServerTimeKey";

        // =========================================================================
        #region Storage Related
        // =========================================================================
        /// <summary>
        /// Key to store quests on player prefabs
        /// @obsolete
        /// </summary>
        public const string questStorageKey = "questsLocalStorageKey";

        /// <summary>
        /// Store the quest watch state (when timestamps used) to restore once update happens
        /// </summary>
        public const string useLocalTimeStampKey = "useLocalTimeStampKey";


        /// <summary>
        /// Holds a separate quest list; the storageKey argument of the save and load methods
        /// selects which list is used.
        /// </summary>
        public const string notClaimedQuestStorageKey = "notClaimedQuestsLocalStorageKey";


        /// <summary>
        /// Store quest on player prefabs locally
        /// </summary>
        /// <param name="quests">Quests to be stored</param>
        public static void SaveQuestsOnStorage(List<QuestModel> quests, string storageKey)
        {
            // Wrapping the list lets JsonUtility produce an object with a "list" field.
            QuestList questsList = new QuestList();
            questsList.list = quests;

            // A serialization or storage failure is only logged, so the previously stored value
            // stays in place.
            try
            {
                string jsonQuests = JsonUtility.ToJson(questsList);
                MHPlayerPrefs.SetPref(PrefType.STRING, storageKey, jsonQuests);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Get all quests from the player storage
        /// </summary>
        /// <returns>List of quest objects</returns>
        public static List<QuestModel> GetQuestsFromStorage(string storageKey)
        {
            // If the key is missing, holds an empty value, or fails to parse, the caller gets this
            // empty list.
            List<QuestModel> quests = new List<QuestModel>();
            try
            {
                string questsDataStorage = MHPlayerPrefs.GetPref(PrefType.STRING, storageKey, string.Empty).ToString();

                if (string.IsNullOrEmpty(questsDataStorage))
                {
                    return quests;
                }
                // Invalid JSON throws here and ends in the catch, which still returns the empty
                // list.
                QuestList questsList = JsonUtility.FromJson<QuestList>(questsDataStorage);
                quests = questsList.list;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return quests;
        }

        /// <summary>
        /// Default quests timestamp used for localStampKey
        /// </summary>
        public static int LastQuestServerTimestamp
        {
            get
            {
                try
                {
                    // The default of -1 tells a missing key apart from a stored 0; any negative
                    // value is reset and persisted as 0.
                    int value = (int)MHPlayerPrefs.GetPref(PrefType.INT, questLastServerTimeKey, -1);
                    if (value < 0)
                    {
                        MHPlayerPrefs.SetPref(PrefType.INT, questLastServerTimeKey, 0);
                        return 0;
                    }

                    return value;
                }
                catch (Exception e)
                {
                    // A read failure is reported as 0, the same as a fresh install.
                    Debug.LogException(e);
                    return 0;
                }
            }

            set
            {
                // This setter has no try/catch, so storage exceptions reach the caller, unlike the
                // getter.
                int currentValue = (int)MHPlayerPrefs.GetPref(PrefType.INT, questLastServerTimeKey, 0);
                // The stored time only moves forward: with 1000 stored, setting 900 keeps 1000 and
                // setting 1200 stores 1200.
                int valueToStore = Mathf.Max(currentValue, value);
                MHPlayerPrefs.SetPref(PrefType.INT, questLastServerTimeKey, valueToStore);
            }
        }

        /// <summary>
        /// Check if use local timestamp is enabled 
        /// </summary>
        public static bool UseLocalTimestamp
        {
            get
            {
                try
                {
                    // A missing key reads as false.
                    bool value = (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, useLocalTimeStampKey, false);
                    return value;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
            }

            set
            {
                MHPlayerPrefs.SetPref(PrefType.BOOL, useLocalTimeStampKey, value);
            }
        }
        // =========================================================================
        #endregion
    }
}
