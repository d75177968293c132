namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// The difficulty of a quest; the names are the server's (compared lower-case).
    /// </summary>
    public enum QuestDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
