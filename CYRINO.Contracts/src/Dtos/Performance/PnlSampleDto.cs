namespace CYRINO.Contracts.Dtos.Performance;

/// <summary>
/// One intraday P&amp;L sample.
/// </summary>
public class PnlSampleDto
{
    /// <summary>
    /// When the sample was taken.
    /// </summary>
    public DateTimeOffset Time { get; set; }

    /// <summary>The P&amp;L value at <see cref="Time"/>.</summary>
    public double Value { get; set; }
}
