namespace AlraVex
{
    /// <summary>
    /// Pile and Tableau both name the seven tableau piles (the board builds them as Pile).
    /// </summary>
    public enum CardPileType
    {
        Pile,
        Tableau = Pile,
        Foundation,
        Deck_Draw,
        Deck_Discard,
        Moving
    }
}
