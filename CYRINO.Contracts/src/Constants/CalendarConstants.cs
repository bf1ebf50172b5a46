namespace CYRINO.Contracts.Constants;

public static class CalendarConstants
{
    public static readonly TimeSpan EventsTtl = TimeSpan.FromMinutes(15);

    // New York times after which an event of that session counts as passed.
    public static readonly TimeOnly BeforeOpenPassedAt = new(9, 30);
    public static readonly TimeOnly DuringMarketPassedAt = new(16, 0);
    public static readonly TimeOnly AfterClosePassedAt = new(17, 0);
}
