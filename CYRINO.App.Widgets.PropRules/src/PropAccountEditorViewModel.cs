/*
 * Holds a prop account's settings as editable text for a form and converts them in both
 * directions. Load fills every field from a config, or from defaults when none exists, formatting
 * numbers and dates with invariant culture and showing fractions as percentages. ToRequest
 * reverses that, trimming and parsing each field and dividing percentages by 100. The private
 * formatting helpers are shared by the property initializers, Load and ToRequest, so both
 * directions use the same text formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.PropRules;

namespace CYRINO.App.Widgets.PropRules;

/// <summary>
/// Editable fields for a prop account configuration. Every input stays a string and is parsed only when
/// the request is built; values that cannot be parsed become sentinels, and validation belongs to the host.
/// </summary>
public partial class PropAccountEditorViewModel : ObservableObject
{
	/// <summary>
	/// One choice per defined PropProgramme value, so any defined programme in a loaded config
	/// finds a match in Load.
	/// </summary>
	public static IReadOnlyList<PropChoice<PropProgramme>> Programmes { get; } =
	[
		.. Enum.GetValues<PropProgramme>()
			.Select(x => new PropChoice<PropProgramme>(x, PropAccountRowViewModel.GetProgrammeName(x))),
	];
	/// <summary>
	/// Only two account types are offered; Load throws from First if a config carries any other
	/// PropAccountType.
	/// </summary>
	public static IReadOnlyList<PropChoice<PropAccountType>> AccountTypes { get; } =
	[
		new PropChoice<PropAccountType>(PropAccountType.Standard, "Standard"),
		new PropChoice<PropAccountType>(PropAccountType.Swing, "Swing"),
	];

	[ObservableProperty]
	public partial string Account { get; set; } = string.Empty;
	[ObservableProperty]
	public partial bool IsNew { get; set; } = true;
	[ObservableProperty]
	public partial bool Enabled { get; set; } = true;
	[ObservableProperty]
	public partial PropChoice<PropProgramme> Programme { get; set; } = Programmes[0];
	[ObservableProperty]
	public partial PropChoice<PropAccountType> AccountType { get; set; } = AccountTypes[0];
	[ObservableProperty]
	public partial string Capital { get; set; } = "100000";
	[ObservableProperty]
	public partial string Currency { get; set; } = "USD";
	/// <summary>
	/// Initial text is "0.25", the percentage form of a 0.0025 fraction.
	/// </summary>
	[ObservableProperty]
	public partial string SafetyMargin { get; set; } = Percent(0.0025m);
	[ObservableProperty]
	public partial string WarnLevels { get; set; } = string.Join(", ", PropRuleConstants.DefaultWarnLevels);
	[ObservableProperty]
	public partial string StaleSeconds { get; set; } = 60.ToString(CultureInfo.InvariantCulture);
	[ObservableProperty]
	public partial string AssumedLoss { get; set; } = string.Empty;
	[ObservableProperty]
	public partial string HighestKnownBalance { get; set; } = string.Empty;
	[ObservableProperty]
	public partial string CommissionPerLot { get; set; } = Number(2.5m);
	[ObservableProperty]
	public partial string Slippage { get; set; } = Percent(0.10m);
	[ObservableProperty]
	public partial string PurchaseDate { get; set; } = string.Empty;
	[ObservableProperty]
	public partial string PhaseStart { get; set; } = string.Empty;
	[ObservableProperty]
	public partial string? ErrorMessage { get; set; }

	/// <summary>
	/// Replaces every field, so values typed before the call are lost; a null config puts the form
	/// into new-account mode with default values.
	/// </summary>
	public void Load(PropAccountConfigDto? config, string account)
	{
		ErrorMessage = null;
		// Taken before the null config is replaced on the next line, since afterwards it is never
		// null.
		IsNew = config is null;
		config ??= new PropAccountConfigDto { Account = account ?? string.Empty, Enabled = true, InitialCapital = 100_000m };
		Account = config.Account;
		Enabled = config.Enabled;
		Programme = Programmes.First(x => x.Value == config.Programme);
		AccountType = AccountTypes.First(x => x.Value == config.AccountType);
		Capital = Number(config.InitialCapital);
		Currency = config.Currency;
		SafetyMargin = Percent(config.SafetyMarginFraction);
		WarnLevels = string.Join(", ", config.WarnLevels);
		StaleSeconds = config.StaleSeconds.ToString(CultureInfo.InvariantCulture);
		// An absent optional value shows as empty text, which ToRequest turns back into null.
		AssumedLoss = config.AssumedLossWithoutStop is { } assumedLoss ? Number(assumedLoss) : string.Empty;
		HighestKnownBalance = config.HighestKnownBalance is { } highest ? Number(highest) : string.Empty;
		CommissionPerLot = Number(config.CommissionPerLot);
		Slippage = Percent(config.SlippageFraction);
		PurchaseDate = Day(config.PurchaseDate);
		PhaseStart = Day(config.PhaseStart);
	}

	/// <summary>
	/// Builds the save request from the current text without changing any field.
	/// </summary>
	public SavePropAccountConfigRequest ToRequest()
	{
		var request = new SavePropAccountConfigRequest
		{
			Account = Account.Trim(),
			Enabled = Enabled,
			Firm = default,
			Programme = Programme.Value,
			AccountType = AccountType.Value,
			InitialCapital = OrderHelpers.ParseNumber(Capital) ?? -1,
			Currency = Currency.Trim(),
			SafetyMarginFraction = (OrderHelpers.ParseNumber(SafetyMargin) ?? -100m) / 100m,
			WarnLevels =
			[
				.. WarnLevels
					.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
					.Select(x => int.TryParse(x, CultureInfo.InvariantCulture, out var value) ? value : -1),
			],
			StaleSeconds = int.TryParse(StaleSeconds.Trim(), CultureInfo.InvariantCulture, out var seconds) ? seconds : -1,
			AssumedLossWithoutStop = string.IsNullOrWhiteSpace(AssumedLoss) ? null : OrderHelpers.ParseNumber(AssumedLoss) ?? -1,
			HighestKnownBalance = string.IsNullOrWhiteSpace(HighestKnownBalance) ? null : OrderHelpers.ParseNumber(HighestKnownBalance) ?? -1,
			CommissionPerLot = OrderHelpers.ParseNumber(CommissionPerLot) ?? -1,
			SlippageFraction = (OrderHelpers.ParseNumber(Slippage) ?? -100m) / 100m,
			PurchaseDate = ParseDay(PurchaseDate),
			PhaseStart = ParseDay(PhaseStart),
		};
		return request;
	}

	/// <summary>
	/// Up to eight decimals with trailing zeros dropped and a dot separator, so 2.5m gives "2.5"
	/// and 100000m gives "100000".
	/// </summary>
	private static string Number(decimal value) => value.ToString("0.########", CultureInfo.InvariantCulture);
	private static string Percent(decimal fraction) => Number(fraction * 100m);
	private static string Day(DateOnly? day) => day?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
	/// <summary>
	/// Accepts only the exact yyyy-MM-dd form written by Day; empty or otherwise formatted text
	/// becomes null, the same as no date.
	/// </summary>
	private static DateOnly? ParseDay(string text)
		=> DateOnly.TryParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : null;
}
