/*
 * Presents one headline as a list row. Time, provider, source brush and tip, text, tickers, match
 * flag and a sentiment marker are all read from the headline record. TimeText goes through the
 * shared DisplayTimeStore and is computed on each read, so callers use RefreshTime to make
 * bindings re-read it. IsRecent is the only state the row can change after construction.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Stores;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.News;

public partial class NewsRowViewModel : ObservableObject {
    /// <summary>
    /// Sentiments within ±0.05 inclusive count as neutral. For example, 0.05 shows "●" and 0.06
    /// shows "▲".
    /// </summary>
    private const double NeutralSentiment = 0.05;

    DisplayTimeStore displayTime;

    public NewsRowViewModel(NewsHeadlineDto headline, DisplayTimeStore displayTime, bool isMatch, NewsTickerStrip? tickers = null) {
        this.displayTime = displayTime;
        Headline = headline;
        Key = NewsHelpers.GetKey(headline);
        Tickers = tickers;
        IsMatch = isMatch;
    }

    public NewsHeadlineDto Headline { get; }
    public string Key { get; }
    public DateTimeOffset Time => Headline.Time;

    public string TimeText => displayTime.FormatDayTime(Headline.Time, "HH:mm", "MMM dd HH:mm", "MMM dd yyyy HH:mm");

    /// <summary>
    /// TimeText has no backing field, so this only raises its change notification and the binding
    /// reads the newly formatted value.
    /// </summary>
    public void RefreshTime() => OnPropertyChanged(nameof(TimeText));
    public string Provider => Headline.ProviderCode;
    public WidgetCategory SourceCategory => NewsHelpers.GetSourceCategory(Headline.SourceId);
    public IBrush? SourceBrush => WidgetCategoryBrushes.Get(SourceCategory);
    public string SourceTip => NewsHelpers.GetSourceTip(Headline.SourceId, Headline.ProviderCode);
    public string Text => Headline.Headline;
    public NewsTickerStrip? Tickers { get; }
    public bool IsMatch { get; }
    [ObservableProperty] public partial bool IsRecent { get; set; }

    public bool HasSentiment => Headline.Sentiment.HasValue;
    /// <summary>
    /// A null Sentiment makes both lifted comparisons false, so IsPositive and IsNegative are false
    /// and the marker is "●".
    /// </summary>
    public bool IsPositive => Headline.Sentiment > NeutralSentiment;
    public bool IsNegative => Headline.Sentiment < -NeutralSentiment;
    public string SentimentMarker => IsPositive ? "▲" : IsNegative ? "▼" : "●";
    /// <summary>
    /// The sentiment is shown with an explicit sign and two decimals, so 0.3 becomes "+0.30".
    /// Confidence is added only when present, and a missing sentiment yields no tip at all.
    /// </summary>
    public string? SentimentTip => Headline.Sentiment is { } sentiment
        ? Headline.Confidence is { } confidence
            ? "Sentiment " + sentiment.ToString("+0.00;-0.00;0.00") + ", confidence " + confidence.ToString("0.00")
            : "Sentiment " + sentiment.ToString("+0.00;-0.00;0.00")
        : null;
}
