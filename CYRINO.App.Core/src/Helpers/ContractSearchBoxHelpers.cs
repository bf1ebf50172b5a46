namespace CYRINO.App.Helpers;

/// <summary>
/// Decides whether <b>Escape</b> still belongs to a contract search box, or is free for a handler further up the chain.
/// </summary>
public static class ContractSearchBoxHelpers
{
    /// <summary>
    /// Whether the box handles Escape itself instead of passing it through.
    /// </summary>
    /// <param name="text">The text currently in the box.</param>
    /// <param name="isDropDownOpen">Whether the suggestion list is showing.</param>
    /// <param name="passesIdleEscape">Whether the box is set to pass Escape through when there is nothing to do.</param>
    /// <remarks>
    /// With <paramref name="passesIdleEscape"/> set, an empty box with a closed list lets the key bubble,
    /// so a host further up (a dialog, for instance) can react to it.
    /// </remarks>
    public static bool ConsumesEscape(string? text, bool isDropDownOpen, bool passesIdleEscape) =>
        !passesIdleEscape || isDropDownOpen || !string.IsNullOrEmpty(text);
}
