/*
 * Holds one reported SEC fact: its concept, optional start date, end and filing dates, form, value
 * and optional share class.
 */
namespace CYRINO.Contracts.Dtos.Fundamentals;

public class SecFactDto
{
    public string Concept { get; set; } = string.Empty;
    public DateOnly? Start { get; set; }
    public DateOnly End { get; set; }
    public DateOnly Filed { get; set; }
    public string Form { get; set; } = string.Empty;
    public decimal Value { get; set; }
    public string? ShareClass { get; set; }
}
