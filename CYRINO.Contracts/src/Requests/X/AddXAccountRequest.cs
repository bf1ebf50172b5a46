namespace CYRINO.Contracts.Requests.X;

/// <summary>Watches a handle on the active X account.</summary>
public class AddXAccountRequest
{
    /// <summary>
    /// Defaults to empty, so an omitted handle arrives as empty, never null.
    /// </summary>
    public string Handle { get; set; } = string.Empty;
}
