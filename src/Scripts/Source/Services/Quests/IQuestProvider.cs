using System;
using System.Collections.Generic;
using Jalbelio.CIL;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Where the quests come from and where their progress goes: the quests server (QuestApi) or the device (LocalQuestProvider).
    /// Published as a sticky provider. Every call answers through its callback, or its fail callback.
    /// </summary>
    public interface IQuestProvider
    {
        void GetQuestsFromServer(CILManager cil, QuestMHModule module, Action<List<QuestModel>> callback, Action failCallback, bool logQuests = false);

        void UpdateQuestsOnServer(CILManager cil, QuestMHModule module, Dictionary<QuestEvent, int> questEvents, Action<List<QuestModel>, int> callback, Action failCallback);

        void AcceptQuestOnServer(CILManager cil, QuestMHModule module, string questId, Action<string, int> callback, Action failCallback);

        void ClaimRewardsFromServer(CILManager cil, QuestMHModule module, Action<List<string>, int> callback, Action failCallback);

        void ResetQuestOnServer(CILManager cil, QuestMHModule module, string questId, Action<string, int> callback, Action failCallback);

        int GetNumberOfResetIntervalsForTimestamps(int lastTime, int newTime, int resetHour);
    }
}
