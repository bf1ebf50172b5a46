using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Positions;

/// <summary>
/// Observable row state for the positions list: the latest snapshot,
/// per-position P&amp;L subscription, and P&amp;L sign flags.
/// </summary>
public partial class PositionRowViewModel : ViewModelBase
{
	private const string NotApplicable = "—";

	/// <param name="position">The freshly loaded position snapshot.</param>
	public PositionRowViewModel(PositionDto position)
	{
		// Identity fields are set once here and never change; Update assumes the later snapshot
		// belongs to the same position.
		Account = position.Account;
		Key = PositionHelpers.GetKey(position);
		PositionId = position.PositionId;
		PositionText = PositionHelpers.DescribeId(position);
		Contract = position.Contract;
		Symbol = position.Symbol;
		SecurityType = position.SecurityType;
		Exchange = position.Exchange;
		Currency = position.Currency;
		Position = position;
		Quantity = FormatHelpers.Quantity(position.Quantity);
		AverageCost = FormatAverageCost(position);
		StopLoss = FormatHelpers.ExactPrice(position.StopLoss);
		TakeProfit = FormatHelpers.ExactPrice(position.TakeProfit);
		// P&L columns show the placeholder until the first ApplyPnl call; Update never touches
		// them, so they keep their last values across snapshots.
		MarketValue = NotApplicable;
		UnrealizedPnl = NotApplicable;
		DailyPnl = NotApplicable;
		RealizedPnl = NotApplicable;
	}

	/// <summary>
	/// The owning account.
	/// </summary>
	public string Account { get; }

	/// <summary>
	/// The identity key of the position.
	/// </summary>
	public string Key { get; }

	/// <summary>
	/// The position identifier.
	/// </summary>
	public string? PositionId { get; }

	/// <summary>
	/// The id portion of the identity, for display and accessibility.
	/// </summary>
	public string? PositionText { get; }

	/// <summary>
	/// The contract of the position.
	/// </summary>
	public ContractDto Contract { get; }

	/// <summary>
	/// The display symbol.
	/// </summary>
	public string Symbol { get; }

	/// <summary>
	/// The security type of the position.
	/// </summary>
	public string SecurityType { get; }

	public string Exchange { get; }

	public string Currency { get; }

	/// <summary>
	/// The underlying snapshot; replaced on every update.
	/// </summary>
	public PositionDto Position { get; private set; }

	/// <summary>
	/// The per-position P&amp;L subscription.
	/// </summary>
	public CancellationTokenSource? PnlSubscription { get; set; }

	/// <summary>
	/// The unrealized P&amp;L as last reported.
	/// </summary>
	public double? UnrealizedValue { get; private set; }

	/// <summary>
	/// The daily P&amp;L as last reported.
	/// </summary>
	public double? DailyValue { get; private set; }

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanQuickExit))]
	public partial bool IsExiting { get; set; }

	/// <summary>
	/// Derived rather than stored, so it is only refreshed by the NotifyPropertyChangedFor on
	/// IsExiting.
	/// </summary>
	public bool CanQuickExit => !IsExiting;

	[ObservableProperty]
	public partial string Quantity { get; set; }

	[ObservableProperty]
	public partial string AverageCost { get; set; }

	[ObservableProperty]
	public partial string StopLoss { get; set; }

	[ObservableProperty]
	public partial string TakeProfit { get; set; }

	[ObservableProperty]
	public partial string MarketValue { get; set; }

	[ObservableProperty]
	public partial string UnrealizedPnl { get; set; }

	[ObservableProperty]
	public partial string DailyPnl { get; set; }

	[ObservableProperty]
	public partial string RealizedPnl { get; set; }

	// Sign flags for the unrealized and daily P&L.
	[ObservableProperty]
	public partial bool UnrealizedUp { get; set; }

	[ObservableProperty]
	public partial bool UnrealizedDown { get; set; }

	[ObservableProperty]
	public partial bool DailyUp { get; set; }

	[ObservableProperty]
	public partial bool DailyDown { get; set; }

	/// <summary>
	/// Updates the row from a later snapshot; the P&amp;L columns are left
	/// unchanged.
	/// </summary>
	/// <param name="update">The new position.</param>
	public void Update(PositionDto update)
	{
		// Position is replaced before the text columns are reformatted, so any handler reacting to
		// those changes sees the new snapshot.
		Position = update;
		// A new snapshot ends any pending quick exit, which re-enables CanQuickExit through the
		// generated change notification.
		IsExiting = false;
		Quantity = FormatHelpers.Quantity(update.Quantity);
		AverageCost = FormatAverageCost(update);
		StopLoss = FormatHelpers.ExactPrice(update.StopLoss);
		TakeProfit = FormatHelpers.ExactPrice(update.TakeProfit);
	}

	/// <summary>
	/// Shared by the constructor and Update so both choose the same format for a given security
	/// type.
	/// </summary>
	private static string FormatAverageCost(PositionDto position)
	{
		// Cash FX averages get exact price formatting; everything else uses
		// the ordinary price format.
		return position.SecurityType == "CASH"
			? FormatHelpers.ExactPrice(position.AverageCost)
			: FormatHelpers.Price(position.AverageCost);
	}

	/// <summary>
	/// Refreshes the P&amp;L display columns and sign flags from a payload.
	/// </summary>
	/// <param name="pnl">The P&amp;L payload.</param>
	public void ApplyPnl(PositionPnlDto pnl)
	{
		// The raw values are kept alongside the formatted text so callers can compare or sort
		// without parsing display strings.
		UnrealizedValue = pnl.UnrealizedPnl;
		DailyValue = pnl.DailyPnl;

		MarketValue = FormatHelpers.Money(pnl.MarketValue);
		UnrealizedPnl = FormatHelpers.SignedMoney(pnl.UnrealizedPnl);
		DailyPnl = FormatHelpers.SignedMoney(pnl.DailyPnl);
		RealizedPnl = FormatHelpers.SignedMoney(pnl.RealizedPnl);

		// When the value is null both comparisons are false, so a missing figure clears both
		// flags, and exactly zero also sets neither.
		UnrealizedUp = pnl.UnrealizedPnl > 0;
		UnrealizedDown = pnl.UnrealizedPnl < 0;
		DailyUp = pnl.DailyPnl > 0;
		DailyDown = pnl.DailyPnl < 0;
	}
}
