namespace CYRINO.App.Widgets.OrderTicket;

/// <summary>
/// Represents a selectable choice item for dropdowns.
/// </summary>
/// <typeparam name="T">The type of the underlying value.</typeparam>
/// <param name="Value">The underlying value.</param>
/// <param name="Label">The display label shown in the dropdown.</param>
public sealed record Choice<T>(T Value, string Label)
{
    /// <inheritdoc />
    public override string ToString() => Label;
}
