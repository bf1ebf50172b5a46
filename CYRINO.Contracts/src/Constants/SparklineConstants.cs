namespace CYRINO.Contracts.Constants;

public static class SparklineConstants
{
    /// <summary>A longer gap between two bars starts a new session.</summary>
    public static readonly TimeSpan SessionGap = TimeSpan.FromMinutes(45);
    public static readonly TimeSpan MaxSessionSpan = TimeSpan.FromDays(1);
}
