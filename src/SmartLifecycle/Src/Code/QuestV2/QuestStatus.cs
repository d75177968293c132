namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Where a quest is in its life: offered (Available), taken (Accepted), being played (Open),
    /// done and rewarded (Finished), or done with its reward still to claim (NotClaimed).
    /// </summary>
    public enum QuestStatus
    {
        Available,
        Accepted,
        Open,
        Finished,
        NotClaimed
    }
}
