/*
 * Backs an order-ticket defaults form. Load copies a settings DTO into selected choices and
 * editable text. ToRequest turns those fields back into a save request. Side, order type and time
 * in force come from fixed choice lists, and numbers are edited as text that is formatted with
 * OrderHelpers.FormatInput and parsed back with ParseNumber.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.App.Widgets.OrderTicket;

public partial class OrderTicketSettingsViewModel : ObservableObject
{
    /// <summary>
    /// Sent in place of any number whose text fails to parse, so the request keeps a value apart
    /// from the null that means an unset quantity.
    /// </summary>
    private const decimal Invalid = -1m;

    [ObservableProperty]
    public partial Choice<OrderAction>? SelectedSide { get; set; }

    [ObservableProperty]
    public partial Choice<OrderType>? SelectedOrderType { get; set; }

    [ObservableProperty]
    public partial string QuantityText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial Choice<TimeInForce?>? SelectedTimeInForce { get; set; }

    [ObservableProperty]
    public partial bool DefaultInAmount { get; set; }

    [ObservableProperty]
    public partial bool InstantConfirm { get; set; }

    [ObservableProperty]
    public partial string PercentStepSmallText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PercentStepLargeText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PointStepSmallText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PointStepLargeText { get; set; } = string.Empty;

    public IReadOnlyList<Choice<OrderAction>> Sides { get; } = [new(OrderAction.Buy, "Buy"), new(OrderAction.Sell, "Sell")];

    public IReadOnlyList<Choice<OrderType>> OrderTypes { get; } = [new(OrderType.Market, "Market"), new(OrderType.Limit, "Limit")];

    /// <summary>
    /// The null entry comes first, so "Broker default" stands for an unset time in force and is
    /// also Load's fallback.
    /// </summary>
    public IReadOnlyList<Choice<TimeInForce?>> TimeInForces { get; } = [new(null, "Broker default"), new(TimeInForce.Day, "DAY"), new(TimeInForce.Gtc, "GTC"), new(TimeInForce.Ioc, "IOC")];

    public void Load(OrderTicketSettingsDto settings)
    {
        // When no choice matches the stored value, the first entry is selected, e.g. an unknown
        // side shows as Buy.
        SelectedSide = Sides.FirstOrDefault(x => x.Value == settings.DefaultSide) ?? Sides[0];
        SelectedOrderType = OrderTypes.FirstOrDefault(x => x.Value == settings.DefaultOrderType) ?? OrderTypes[0];
        // A null quantity is shown as empty text, which ToRequest turns back into null.
        QuantityText = settings.DefaultQuantity is { } quantity ? OrderHelpers.FormatInput(quantity) : string.Empty;
        SelectedTimeInForce = TimeInForces.FirstOrDefault(x => x.Value == settings.DefaultTimeInForce) ?? TimeInForces[0];
        DefaultInAmount = settings.DefaultInAmount;
        InstantConfirm = settings.InstantConfirm;
        PercentStepSmallText = OrderHelpers.FormatInput(settings.PercentStepSmall);
        PercentStepLargeText = OrderHelpers.FormatInput(settings.PercentStepLarge);
        PointStepSmallText = OrderHelpers.FormatInput(settings.PointStepSmall);
        PointStepLargeText = OrderHelpers.FormatInput(settings.PointStepLarge);
    }

    public SaveOrderTicketSettingsRequest ToRequest() => new()
    {
        DefaultSide = SelectedSide?.Value ?? 0,
        DefaultOrderType = SelectedOrderType?.Value ?? 0,
        DefaultQuantity = string.IsNullOrWhiteSpace(QuantityText) ? null : OrderHelpers.ParseNumber(QuantityText) ?? Invalid,
        DefaultTimeInForce = SelectedTimeInForce?.Value,
        DefaultInAmount = DefaultInAmount,
        InstantConfirm = InstantConfirm,
        PercentStepSmall = OrderHelpers.ParseNumber(PercentStepSmallText) ?? Invalid,
        PercentStepLarge = OrderHelpers.ParseNumber(PercentStepLargeText) ?? Invalid,
        PointStepSmall = OrderHelpers.ParseNumber(PointStepSmallText) ?? Invalid,
        PointStepLarge = OrderHelpers.ParseNumber(PointStepLargeText) ?? Invalid
    };
}
