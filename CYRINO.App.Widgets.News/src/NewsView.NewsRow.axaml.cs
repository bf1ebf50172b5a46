/*
 * Builds in code the visual tree for one row of the news list: a bordered six-column grid holding
 * an accent bar, age, provider badge, ticker strip, headline and sentiment marker. Nearly every
 * part binds to properties of the row's own data context, while font sizes come from the data
 * context of the enclosing ListBox through FromList. ToBrush turns the theme's accent colour
 * resource into a brush for the bar.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Widgets.News;

/// <summary>
/// The news list. Each row: match accent bar · age · badge · ticker strip ·
/// headline · change (recent rows get the "recent" class). Read-only.
/// </summary>
public partial class NewsView : UserControl
{
    /// <summary>
    /// Returns the outer Border with its bindings unresolved; they resolve once the row receives an
    /// item as its data context.
    /// </summary>
    private static Control BuildNewsRow()
    {
        var row = new Border();
        row.Classes.Add("row");
        row.BindClass("recent", new Binding("IsRecent"), null);

        // Columns 0–3 and 5 size to their content and column 4 takes the remaining width, so only
        // the headline shrinks and gets trimmed with an ellipsis.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,*,Auto"),
        };
        row.Child = grid;

        var accent = new Border
        {
            Width = 3,
            Margin = new Thickness(0, 1, 5, 1),
            CornerRadius = new CornerRadius(1),
        };
        // The resource observable emits again when SystemAccentColor changes, so the bar follows
        // theme switches.
        accent.Bind(Border.BackgroundProperty, accent.GetResourceObservable("SystemAccentColor", ToBrush));
        // The same IsMatch flag also gives the headline its "match" class.
        accent.Bind(Visual.IsVisibleProperty, new Binding("IsMatch"));
        grid.Children.Add(accent);

        // Tabular figures make every digit the same width, so ages line up across rows.
        var age = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFeatures = new FontFeatureCollection { FontFeature.Parse("tnum") },
        };
        Grid.SetColumn(age, 1);
        age.Classes.Add("secondary");
        age.Classes.Add("time");
        age.Bind(TextBlock.FontSizeProperty, FromList("TimeFontSize"));
        age.Bind(TextBlock.TextProperty, new Binding("TimeText"));
        grid.Children.Add(age);

        var badgeText = new TextBlock();
        badgeText.Bind(TextBlock.TextProperty, new Binding("Provider"));
        var badge = new Border { Child = badgeText };
        Grid.SetColumn(badge, 2);
        badge.Classes.Add("badge");
        badge.Bind(Border.BackgroundProperty, new Binding("SourceBrush"));
        badge.Bind(ToolTip.TipProperty, new Binding("SourceTip"));
        grid.Children.Add(badge);

        // The template applies only when Tickers holds a NewsTickerStrip, which it hands to
        // BuildTickerStrip.
        var ticker = new ContentControl
        {
            VerticalAlignment = VerticalAlignment.Center,
            ContentTemplate = new FuncDataTemplate<NewsTickerStrip>((strip, _) => BuildTickerStrip(strip)),
        };
        Grid.SetColumn(ticker, 3);
        ticker.Bind(ContentControl.ContentProperty, new Binding("Tickers"));
        grid.Children.Add(ticker);

        var headline = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(headline, 4);
        headline.Bind(TextBlock.FontSizeProperty, FromList("FontSize"));
        headline.BindClass("match", new Binding("IsMatch"), null);
        headline.Bind(TextBlock.TextProperty, new Binding("Text"));
        headline.Bind(ToolTip.TipProperty, new Binding("Text"));
        grid.Children.Add(headline);

        var change = new TextBlock
        {
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 10,
        };
        Grid.SetColumn(change, 5);
        change.Classes.Add("secondary");
        // Positive and negative are separate flags, and HasSentiment hides the marker entirely.
        change.BindClass("positive", new Binding("IsPositive"), null);
        change.BindClass("negative", new Binding("IsNegative"), null);
        change.Bind(TextBlock.TextProperty, new Binding("SentimentMarker"));
        change.Bind(ToolTip.TipProperty, new Binding("SentimentTip"));
        change.Bind(Visual.IsVisibleProperty, new Binding("HasSentiment"));
        grid.Children.Add(change);

        return row;
    }

    /// <summary>
    /// Reads the property from the nearest ListBox ancestor's data context, so one value such as
    /// FontSize serves all rows; before the row sits under a ListBox the binding has no source.
    /// </summary>
    private static Binding FromList(string property) => new Binding("DataContext." + property)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) },
    };

    /// <summary>
    /// A Color becomes a new SolidColorBrush; any other value, such as a resource that already
    /// holds a brush, passes through unchanged.
    /// </summary>
    private static object? ToBrush(object? value) => value is Color color ? new SolidColorBrush(color) : value;
}
