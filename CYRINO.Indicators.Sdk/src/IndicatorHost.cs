namespace CYRINO.Indicators.Sdk;

/// <summary>Runs an <see cref="Indicator"/> against bars and reads back what it plotted.</summary>
/// <remarks>
/// Creates the script's instance for each run and runs it inside an <see cref="IndicatorRuntime"/> budget.
/// </remarks>
public static class IndicatorHost
{
    /// <summary>Computes the script with <paramref name="inputs"/> and returns its declarations.</summary>
    public static IndicatorOutput Run(
        Func<Indicator> create,
        BarData bars,
        IReadOnlyDictionary<string, double> inputs,
        TimeSpan budget)
    {
        ArgumentNullException.ThrowIfNull(create);

        // The budget scope is disposed even when creating or computing the script throws.
        using (IndicatorRuntime.Start(budget))
        {
            // A fresh instance per call means no state carries over between runs.
            return create().Run(bars, inputs);
        }
    }

    /// <summary>Runs the script over empty bars, to read its declared inputs and panes.</summary>
    public static IndicatorOutput Describe(Func<Indicator> create, TimeSpan budget) =>
        Run(create, BarData.Empty, new Dictionary<string, double>(), budget);
}
