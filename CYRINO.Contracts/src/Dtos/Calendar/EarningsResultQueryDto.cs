namespace CYRINO.Contracts.Dtos.Calendar;

// What an earnings-result fetch should retrieve; an empty Symbols is the date rollup.
public class EarningsResultQueryDto
{
    /// <summary>
    /// An empty list asks for every result on Date rather than for none.
    /// </summary>
    public IReadOnlyList<string> Symbols { get; set; } = Array.Empty<string>();

    public DateOnly Date { get; set; }

    public bool Refresh { get; set; }
}
