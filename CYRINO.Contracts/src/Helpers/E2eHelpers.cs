using System;
using System.Globalization;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.E2e;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.E2e;

namespace CYRINO.Contracts.Helpers;

public static class E2eHelpers
{
	public static bool IsEnabled(Func<string, string?> getVariable)
		=> getVariable("LT_E2E") == "1";

	/// <summary>
	/// Returns null when E2E is off; an absent, signed, zero or out-of-range port falls back to
	/// 47800.
	/// </summary>
	public static int? GetAutomationPort(Func<string, string?> getVariable)
	{
		if (!IsEnabled(getVariable)) return null;
		return int.TryParse(getVariable("LT_E2E_PORT"), NumberStyles.None,
				CultureInfo.InvariantCulture, out var port) && port is > 0 and <= 65_535
			? port
			: 47800;
	}

	public static bool SkipsLicenseGate(Func<string, string?> getVariable)
		=> IsEnabled(getVariable) && getVariable("LT_E2E_SKIP_LICENSE") == "1";

	/// <summary>
	/// Returns null when no locator (id, text or contains) is given, or when until names no defined
	/// wait condition.
	/// </summary>
	public static E2eControlRequest? ParseControlRequest(Func<string, string?> getQuery)
	{
		var request = new E2eControlRequest
		{
			Id = NullIfEmpty(getQuery("id")), Text = NullIfEmpty(getQuery("text")),
			Contains = NullIfEmpty(getQuery("contains")), Scope = NullIfEmpty(getQuery("scope")),
		};
		if (request.Id is null && request.Text is null && request.Contains is null) return null;
		var until = getQuery("until");
		if (!string.IsNullOrEmpty(until))
		{
			// IsDefined is needed because Enum.TryParse also accepts numeric strings outside the
			// declared members.
			if (!Enum.TryParse<E2eWaitCondition>(until, ignoreCase: true, out var condition) || !Enum.IsDefined(condition))
			{
				return null;
			}
			request.Until = condition;
		}
		if (int.TryParse(getQuery("index"), NumberStyles.None, CultureInfo.InvariantCulture, out var index)) request.Index = index;
		// NumberStyles.None rejects signs, so timeouts are non-negative; larger values are clamped
		// to MaxWaitTimeout.
		if (int.TryParse(getQuery("timeout"), NumberStyles.None, CultureInfo.InvariantCulture, out var ms))
			request.Timeout = TimeSpan.FromMilliseconds(Math.Min((double)ms, E2eConstants.MaxWaitTimeout.TotalMilliseconds));
		return request;
	}

	public static bool IsMet(E2eControlDto control, E2eWaitCondition condition) => condition switch
	{
		E2eWaitCondition.Exists => control.Found,
		E2eWaitCondition.Visible => control.Found && control.Visible,
		E2eWaitCondition.Enabled => control.Found && control.Visible && control.Enabled,
		E2eWaitCondition.Gone => !control.Found || !control.Visible,
		_ => true,
	};

	/// <summary>
	/// Always polls at least once, and returns the last result when the deadline passes even if the
	/// condition is unmet.
	/// </summary>
	public static async System.Threading.Tasks.Task<E2eControlDto> WaitAsync(E2eControlRequest request,
		Func<E2eControlRequest, System.Threading.Tasks.Task<E2eControlDto>> find, TimeProvider timeProvider,
		System.Threading.CancellationToken cancellationToken = default)
	{
		var deadline = timeProvider.GetUtcNow() + request.Timeout;
		while (true)
		{
			var control = await find(request);
			if (IsMet(control, request.Until) || timeProvider.GetUtcNow() >= deadline) return control;
			await System.Threading.Tasks.Task.Delay(E2eConstants.WaitPollInterval, timeProvider, cancellationToken);
		}
	}

	/// <summary>
	/// Both filters must match when set; a null control text fails any Contains filter.
	/// </summary>
	public static bool MatchesText(string? text, E2eControlRequest request)
		=> (request.Text is null || string.Equals(text, request.Text, StringComparison.Ordinal))
			&& (request.Contains is null || text?.Contains(request.Contains, StringComparison.Ordinal) == true);

	private static string? NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;
}
