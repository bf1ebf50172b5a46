using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Helpers;

public static class FillAlertHelpers
{
	/// <summary>
	/// Records every execution's id in <paramref name="seen"/>, and returns how many of them
	/// weren't there before — the executions the user has not yet been told filled.
	/// </summary>
	public static int AddNewExecutions(ISet<string> seen, IEnumerable<ExecutionDto> executions)
	{
		var added = 0;

		foreach (ExecutionDto execution in executions)
		{
			// Executions without an id cannot be told apart, so they are neither recorded nor
			// counted.
			if (string.IsNullOrEmpty(execution.ExecId))
				continue;

			// A duplicate id, whether seen before or repeated in this batch, counts only once.
			if (seen.Add(execution.ExecId))
				added++;
		}

		return added;
	}
}
