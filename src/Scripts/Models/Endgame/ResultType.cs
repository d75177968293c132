/// <summary>How a round ended for the local user.</summary>
public enum ResultType
{
	Won,
	Won4K,
	Draw,
	Lost,
	Lost4K,
	Abandon,
	Forfeit,
	DisconectedLose,
	Won1K
}
