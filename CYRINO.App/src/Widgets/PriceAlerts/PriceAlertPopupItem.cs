namespace CYRINO.App.Widgets.PriceAlerts;

/// <summary>
/// Represents a single triggered price alert shown in the popup.
/// </summary>
/// <param name="Id">The price alert identifier.</param>
/// <param name="Symbol">The symbol associated with the alert.</param>
/// <param name="Description">A short description of the alert condition.</param>
/// <param name="LastText">The last triggered price formatted for display.</param>
/// <param name="Note">The alert note.</param>
/// <param name="TimeText">The timestamp of the trigger, formatted for display.</param>
public record PriceAlertPopupItem(string Id, string Symbol, string Description, string LastText, string Note, string TimeText);
