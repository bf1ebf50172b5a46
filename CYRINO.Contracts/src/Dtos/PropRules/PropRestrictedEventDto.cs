/*
 * One restricted event at Time, named by country and name, with the currency it affects.
 */
namespace CYRINO.Contracts.Dtos.PropRules;

public class PropRestrictedEventDto
{
    public DateTimeOffset Time { get; set; }
    public string Country { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
}
