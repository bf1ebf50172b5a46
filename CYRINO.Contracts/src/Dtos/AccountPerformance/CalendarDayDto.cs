namespace CYRINO.Contracts.Dtos.AccountPerformance;

// One cell of the Pnl calendar; Pnl is null with no observation, zero is a flat day.
public class CalendarDayDto
{
    public DateOnly Date { get; set; }
    /// <summary>
    /// False for padding days from the neighbouring months that fill out the calendar grid.
    /// </summary>
    public bool IsInMonth { get; set; }
    public bool IsToday { get; set; }
    /// <summary>
    /// Null and zero mean different things here: no data for the day versus a flat day.
    /// </summary>
    public double? Pnl { get; set; }
    public IReadOnlyList<CashMovementDto> CashMovements { get; set; } = [];
}
