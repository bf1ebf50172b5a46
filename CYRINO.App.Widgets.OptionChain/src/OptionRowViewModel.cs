/*
 * Backs one strike row of an option chain: it holds the call and put quote text, the at-the-money,
 * sigma-band and in-the-money flags, and the buy, sell and ticket commands. New quotes wait in
 * CallPending and PutPending until Flush takes them. Flush stores the quote, reformats the cells
 * and buy tooltip, and then re-queries every command. SetUnderlyingPrice recomputes the position
 * flags, and SetQuickOrderQuantity rebuilds the buy tooltips from the stored quotes. The commands
 * pass the row, the right ("C" or "P") and the quote column to the injected callbacks, and
 * canTrade gates all of them.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.OptionChain;

public partial class OptionRowViewModel(
    OptionStrikeDto strike,
    Func<OptionRowViewModel, string, OptionQuoteColumn, Task> quickTrade,
    Func<bool> canTrade,
    Action<OptionRowViewModel, string>? openTicket = null
) : ViewModelBase
{
    /// <summary>
    /// Placeholder shown in every quote cell until the first quote for that side is flushed.
    /// </summary>
    private const string Dash = "—";

    private readonly Func<
        OptionRowViewModel,
        string,
        OptionQuoteColumn,
        Task
    > _quickTrade = quickTrade;
    private readonly Func<bool> _canTrade = canTrade;
    private readonly Action<OptionRowViewModel, string>? _openTicket = openTicket;
    /// <summary>
    /// Last quote taken by Flush for each side, null until then; CanTrade, GetQuote and the buy
    /// tooltips read these rather than the pending values.
    /// </summary>
    private QuoteDto? _callQuote;
    private QuoteDto? _putQuote;
    /// <summary>
    /// Starts at 1 to match the initial buy tooltips, which are built with quantity 1 and no quote.
    /// </summary>
    private decimal? _quickOrderQuantity = 1;

    public OptionStrikeDto Strike { get; } = strike;
    public string StrikeText { get; } = FormatHelpers.FixedPrice(strike.Strike);

    [ObservableProperty]
    public partial bool IsAtm { get; set; }

    /// <summary>
    /// The four sigma flags are computed from SigmaBand, so they must be re-announced whenever it
    /// changes.
    /// </summary>
    [
        ObservableProperty,
        NotifyPropertyChangedFor(nameof(IsWithinOneSigma)),
        NotifyPropertyChangedFor(nameof(IsWithinTwoSigma)),
        NotifyPropertyChangedFor(nameof(IsWithinThreeSigma)),
        NotifyPropertyChangedFor(nameof(IsBeyondThreeSigma))
    ]
    public partial SigmaBand SigmaBand { get; set; }

    /// <summary>
    /// Both ticket tooltips append SigmaText, so they are re-announced with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CallTicketTip))]
    [NotifyPropertyChangedFor(nameof(PutTicketTip))]
    public partial string? SigmaText { get; set; }

    public string CallTicketTip => BuildTicketTip(Strike.Call, "call");

    public string PutTicketTip => BuildTicketTip(Strike.Put, "put");

    public bool IsWithinOneSigma => SigmaBand == SigmaBand.WithinOne;

    public bool IsWithinTwoSigma => SigmaBand == SigmaBand.WithinTwo;

    public bool IsWithinThreeSigma => SigmaBand == SigmaBand.WithinThree;

    public bool IsBeyondThreeSigma => SigmaBand == SigmaBand.BeyondThree;

    [ObservableProperty]
    public partial bool IsCallInTheMoney { get; set; }

    [ObservableProperty]
    public partial bool IsPutInTheMoney { get; set; }

    /// <summary>
    /// Flush calls Take on each; a null result leaves that side's cells and stored quote as they
    /// were.
    /// </summary>
    public LatestValue<QuoteDto> CallPending { get; } = new();
    public LatestValue<QuoteDto> PutPending { get; } = new();

    [ObservableProperty]
    public partial string CallBid { get; set; } = Dash;

    [ObservableProperty]
    public partial string CallAsk { get; set; } = Dash;

    [ObservableProperty]
    public partial string CallLast { get; set; } = Dash;

    [ObservableProperty]
    public partial string CallVolume { get; set; } = Dash;

    [ObservableProperty]
    public partial string PutBid { get; set; } = Dash;

    [ObservableProperty]
    public partial string PutAsk { get; set; } = Dash;

    [ObservableProperty]
    public partial string PutLast { get; set; } = Dash;

    [ObservableProperty]
    public partial string PutVolume { get; set; } = Dash;

    [ObservableProperty]
    public partial string CallBuyTip { get; set; } = BuildBuyTip(strike.Call, "call", 1, null);

    [ObservableProperty]
    public partial string PutBuyTip { get; set; } = BuildBuyTip(strike.Put, "put", 1, null);

    public void SetQuickOrderQuantity(decimal? quantity)
    {
        // Kept so later Flush calls build tooltips with this same quantity.
        _quickOrderQuantity = quantity;
        CallBuyTip = BuildBuyTip(Strike.Call, "call", quantity, _callQuote);
        PutBuyTip = BuildBuyTip(Strike.Put, "put", quantity, _putQuote);
    }

    public void SetUnderlyingPrice(double? price, double? atmStrike, double? sigma)
    {
        // A null atmStrike compares unequal, so no row is marked ATM without one.
        IsAtm = atmStrike == Strike.Strike;
        var distance = OptionChainHelpers.GetSigmaDistance(Strike.Strike, price, sigma);
        SigmaBand = OptionChainHelpers.GetSigmaBand(distance);
        // When FormatSigma yields null, SigmaText is null and the ticket tooltips drop the sigma
        // line.
        SigmaText =
            OptionChainHelpers.FormatSigma(distance) is { } text
                ? text + " from the underlying"
                : null;
        IsCallInTheMoney = OptionChainHelpers.IsInTheMoney(Strike.Strike, "C", price);
        IsPutInTheMoney = OptionChainHelpers.IsInTheMoney(Strike.Strike, "P", price);
    }

    public void Flush()
    {
        // Commands are re-queried only if at least one side received a quote.
        var anyChange = false;

        if (CallPending.Take() is { } call)
        {
            _callQuote = call;
            anyChange = true;
            CallBid = FormatHelpers.FixedPrice(call.Bid);
            CallAsk = FormatHelpers.FixedPrice(call.Ask);
            CallLast = FormatHelpers.FixedPrice(TickTypeHelpers.GetDisplayPrice(call));
            CallVolume = FormatHelpers.WholeNumber(call.Volume);
            CallBuyTip = BuildBuyTip(Strike.Call, "call", _quickOrderQuantity, call);
        }

        if (PutPending.Take() is { } put)
        {
            _putQuote = put;
            anyChange = true;
            PutBid = FormatHelpers.FixedPrice(put.Bid);
            PutAsk = FormatHelpers.FixedPrice(put.Ask);
            PutLast = FormatHelpers.FixedPrice(TickTypeHelpers.GetDisplayPrice(put));
            PutVolume = FormatHelpers.WholeNumber(put.Volume);
            PutBuyTip = BuildBuyTip(Strike.Put, "put", _quickOrderQuantity, put);
        }

        // CanTrade reads the stored quotes just replaced, so the commands' enabled state may have
        // changed.
        if (anyChange)
            RefreshTrading();
    }

    /// <summary>
    /// Each CanExecute reads _canTrade() and the stored quotes, which change without the commands
    /// noticing; this makes the view re-query all six.
    /// </summary>
    public void RefreshTrading()
    {
        BuyCallCommand.NotifyCanExecuteChanged();
        SellCallCommand.NotifyCanExecuteChanged();
        BuyPutCommand.NotifyCanExecuteChanged();
        SellPutCommand.NotifyCanExecuteChanged();
        OpenCallTicketCommand.NotifyCanExecuteChanged();
        OpenPutTicketCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Any right other than "C" returns the put quote.
    /// </summary>
    public QuoteDto? GetQuote(string right) => right == "C" ? _callQuote : _putQuote;

    [RelayCommand(CanExecute = nameof(CanOpenCallTicket))]
    private void OpenCallTicket() => _openTicket?.Invoke(this, "C");

    [RelayCommand(CanExecute = nameof(CanOpenPutTicket))]
    private void OpenPutTicket() => _openTicket?.Invoke(this, "P");

    /// <summary>
    /// Opening a ticket needs the callback, permission and the contract, but not a quote.
    /// </summary>
    private bool CanOpenCallTicket() =>
        _openTicket != null && _canTrade() && Strike.Call != null;

    private bool CanOpenPutTicket() => _openTicket != null && _canTrade() && Strike.Put != null;

    private string BuildTicketTip(ContractDto? option, string kind)
    {
        var text =
            option == null
                ? $"No {kind} at this strike"
                : $"Order the {StrikeText} {kind}: market or limit, reviewed before it is sent"
                    + "\nDrag onto a chart to show it there";

        return SigmaText == null ? text : text + "\n" + SigmaText;
    }

    /// <summary>
    /// Buying takes the ask column and selling the bid column, for both calls and puts.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanBuyCall))]
    private Task BuyCallAsync() => _quickTrade(this, "C", OptionQuoteColumn.Ask);

    [RelayCommand(CanExecute = nameof(CanSellCall))]
    private Task SellCallAsync() => _quickTrade(this, "C", OptionQuoteColumn.Bid);

    [RelayCommand(CanExecute = nameof(CanBuyPut))]
    private Task BuyPutAsync() => _quickTrade(this, "P", OptionQuoteColumn.Ask);

    [RelayCommand(CanExecute = nameof(CanSellPut))]
    private Task SellPutAsync() => _quickTrade(this, "P", OptionQuoteColumn.Bid);

    private bool CanBuyCall() => CanTrade("C", OptionQuoteColumn.Ask);

    private bool CanSellCall() => CanTrade("C", OptionQuoteColumn.Bid);

    private bool CanBuyPut() => CanTrade("P", OptionQuoteColumn.Ask);

    private bool CanSellPut() => CanTrade("P", OptionQuoteColumn.Bid);

    /// <summary>
    /// Checks run in order: missing contract, bad quantity, no ask price, unknown multiplier; each
    /// returns early with its own second line. For example, quantity 2 reads "Buy 2 calls", while
    /// quantity 1 drops the plural s.
    /// </summary>
    private static string BuildBuyTip(
        ContractDto? option,
        string kind,
        decimal? quantity,
        QuoteDto? quote
    )
    {
        if (option == null)
            return $"No {kind} at this strike";

        var quantityError = OptionChainHelpers.GetQuickOrderQuantityError(quantity);
        if (quantityError != null)
            return $"Buy {kind}s at market — sends on click" + "\n" + quantityError;

        // The ! relies on GetQuickOrderQuantityError reporting a null quantity as an error;
        // otherwise .Value would throw.
        var size = quantity!.Value;
        var quantityText = FormatHelpers.Quantity(size);
        var text =
            $"Buy {quantityText} {kind}{(size == 1 ? string.Empty : "s")} at market — sends on click";

        if (OptionChainHelpers.GetQuickOrderPrice(quote, OptionQuoteColumn.Ask) is not { } price)
            return text + "\nNo price";

        var priceText = FormatHelpers.FixedPrice(price);
        // Without a multiplier the cost cannot be estimated, so a "?" stands in the formula.
        if (ContractHelpers.GetMultiplier(option) is not { } multiplier)
            return $"{text}\n{quantityText} × {priceText} × ? — multiplier unknown";

        var cost = OptionChainHelpers.GetQuickOrderCost(size, price, multiplier);
        // A null or empty currency adds no suffix after the money amount.
        var currency = string.IsNullOrEmpty(option.Currency) ? string.Empty : " " + option.Currency;
        return $"{text}\n≈ {quantityText} × {priceText} × {FormatHelpers.Quantity((decimal)multiplier)} = {FormatHelpers.Money(cost)}{currency} at the ask";
    }

    private bool CanTrade(string right, OptionQuoteColumn column)
    {
        // The global permission is checked first, so a row with quotes stays disabled while
        // trading is not allowed.
        if (!_canTrade())
            return false;
        // Like GetQuote, this treats any right other than "C" as the put side.
        var quote = right == "C" ? _callQuote : _putQuote;
        return OptionChainHelpers.CanQuickTrade(Strike, right, column, quote);
    }
}
