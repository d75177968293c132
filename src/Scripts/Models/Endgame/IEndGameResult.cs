/// <summary>The outcome of a finished round, as the local user sees it.</summary>
public interface IEndGameResult
{
	ResultType GetResult();
	bool IsAnyWin();
	bool IsAnyLose();
	int GetLocalUserScore();
	int GetLocalUserCardsSent();
	int GetLocalUserCardsSentFirst();
}
