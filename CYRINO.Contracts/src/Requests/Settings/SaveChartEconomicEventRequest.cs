namespace CYRINO.Contracts.Requests.Settings;

/// <summary>Mark a (country, name) pair as an important event or not.</summary>
public class SaveChartEconomicEventRequest
{
    /// <summary>
    /// Country and Name together identify the event.
    /// </summary>
    public string Country { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public bool Shown { get; set; }
}
