/*
 * Text blocks and a data-grid column that lay out their text through Sensitive.Apply while the
 * bound Text value itself stays unchanged. Each block registers with Sensitive.Track when it is
 * built, and Refresh rebuilds the layout so Apply runs again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.TextFormatting;
using CYRINO.App.Helpers;

namespace CYRINO.App.Controls;

public class SensitiveTextBlock : TextBlock
{
    public SensitiveTextBlock() => Sensitive.Track(this);
    /// <summary>
    /// Reuses TextBlock's style key, so existing TextBlock styles and themes also match this
    /// subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBlock);
    public string ShownText => Sensitive.Apply(Text);
    /// <summary>
    /// The text is transformed here, at layout time, so Text keeps the raw value.
    /// </summary>
    protected override TextLayout CreateTextLayout(string? text) =>
        base.CreateTextLayout(Sensitive.Apply(text));
    internal void Refresh() { InvalidateTextLayout(); InvalidateMeasure(); }
}

public class SensitiveTextColumn : DataGridTextColumn
{
    protected override Control GenerateElement(DataGridCell cell, object dataItem)
    {
        var text = new SensitiveTextBlock { Name = "CellTextBlock" };
        // The cell theme (margin, centring) that DataGridTextColumn gives its own text blocks.
        text.Bind(StyledElement.ThemeProperty, text.GetResourceObservable("DataGridCellTextBlockTheme"));
        // Only font properties set on the column are copied, so unset ones keep inheriting.
        if (IsSet(FontFamilyProperty))
            text.FontFamily = FontFamily;
        if (IsSet(FontSizeProperty))
            text.FontSize = FontSize;
        if (IsSet(FontStyleProperty))
            text.FontStyle = FontStyle;
        if (IsSet(FontWeightProperty))
            text.FontWeight = FontWeight;
        if (IsSet(ForegroundProperty))
            text.Foreground = Foreground;
        if (Binding != null)
            text.Bind(TextBlock.TextProperty, Binding);
        return text;
    }
}
