namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// What makes a quest progress. The names are the server's event names (compared lower-case).
    /// </summary>
    public enum QuestEvent
    {
        win_4k,
        tournament_won,
        cards_sent_to_foundation,
        round_won,
        win_4k_round_3,
        use_magic_win_round,
        first_undo_in_round,
        magic_used,
        bonus_cards_sent
    }
}
