namespace CYRINO.Contracts.Dtos.Calendar;

// The average %-moves over the releases of one (country, name) stored in the stats cache, by direction.
public class CalendarStatsAveragesDto
{
    /// <summary>
    /// The number of cached releases the averages are taken over.
    /// </summary>
    public int ReleaseCount { get; set; }
    public PriceMoveSideAveragesDto Up { get; set; } = new();
    public PriceMoveSideAveragesDto Down { get; set; } = new();
}

/// <summary>
/// Each move is averaged separately for up and down releases.
/// </summary>
public class PriceMoveSideAveragesDto
{
    public PriceMoveAverageDto PriorDay { get; set; } = new();
    public PriceMoveAverageDto Day { get; set; } = new();
    public PriceMoveAverageDto Change15 { get; set; } = new();
    public PriceMoveAverageDto Range15 { get; set; } = new();
    public PriceMoveAverageDto Change30 { get; set; } = new();
    public PriceMoveAverageDto Range30 { get; set; } = new();
}

// Mean is null when no release in `Of` had a value for that percent.
public class PriceMoveAverageDto
{
    /// <summary>
    /// Of is the number of releases considered and Count how many had a value, so Count can be
    /// smaller than Of.
    /// </summary>
    public int Count { get; set; }
    public int Of { get; set; }
    public double? Mean { get; set; }
}
