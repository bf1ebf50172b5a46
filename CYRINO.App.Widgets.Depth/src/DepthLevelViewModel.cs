/*
 * Holds display state for one row of a depth ladder. The CommunityToolkit generator turns each
 * `[ObservableProperty]` partial into a property that raises change notifications. `Set` fills
 * every field at once, and `Clear` returns the row to its blank state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.ViewModels;

namespace CYRINO.App.Widgets.Depth;

/// <summary>Backing state for one depth row.</summary>
public partial class DepthLevelViewModel(bool isBid) : ViewModelBase
{
    [ObservableProperty]
    public partial string? PriceText { get; set; }

    [ObservableProperty]
    public partial string? SizeText { get; set; }

    [ObservableProperty]
    public partial string? TotalText { get; set; }

    [ObservableProperty]
    public partial string? ExchangeText { get; set; }

    [ObservableProperty]
    public partial double SizeFraction { get; set; }

    /// <summary>
    /// A blank row starts with shade 1, and `Clear` restores that value.
    /// </summary>
    [ObservableProperty]
    public partial double Shade { get; set; } = 1;

    [ObservableProperty]
    public partial bool IsBest { get; set; }

    /// <summary>
    /// Fixed at construction; neither `Set` nor `Clear` changes which side the row belongs to.
    /// </summary>
    public bool IsBid { get; } = isBid;

    public void Set(string? price, string? size, string? total, string? exchange, double sizeFraction, double shade, bool isBest)
    {
        PriceText = price;

        SizeText = size;

        TotalText = total;

        ExchangeText = exchange;

        SizeFraction = sizeFraction;

        Shade = shade;

        IsBest = isBest;
    }

    public void Clear()
    {
        PriceText = null;

        SizeText = null;

        TotalText = null;

        ExchangeText = null;

        SizeFraction = 0;

        Shade = 1;

        IsBest = false;
    }
}
