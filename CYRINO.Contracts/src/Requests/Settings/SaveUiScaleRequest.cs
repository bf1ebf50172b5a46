namespace CYRINO.Contracts.Requests.Settings;

/// <summary>
/// Percent is a whole number, so 125 means 125 percent.
/// </summary>
public class SaveUiScaleRequest
{
    /// <summary>The UI size as a whole percentage.</summary>
    public int Percent { get; set; }
}
