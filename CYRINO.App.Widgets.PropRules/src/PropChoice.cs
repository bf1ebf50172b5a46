namespace CYRINO.App.Widgets.PropRules;

/// <summary>
/// Pairs a value with a human-readable label,
/// used anywhere a known set of options must be presented or identified.
/// </summary>
public sealed record PropChoice<T>(T Value, string Label)
{
    /// <summary>
    /// The <see cref="Label"/> is returned so Avalonia <see cref="Avalonia.Controls.ItemsControl"/>-derived controls
    /// can display the value without requiring a data template
    /// </summary>
    public override string ToString() => Label;
}
