/*
 * Runs IndicatorEngine on generated bars. The tests cover built-in EMA values, RSI levels, user
 * scripts that declare inputs and plots, compile errors with line numbers, refusal of file access,
 * and a time budget that stops an endless loop. Run builds bars from closes, sends one indicator
 * run and returns its single result.
 */
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Indicators.Scripting;

namespace CYRINO.Tests.Indicators;

public class IndicatorEngineTests
{
    private readonly IndicatorEngine _engine = new();

    private static List<BarDto> Bars(params double[] closes) =>
        [.. closes.Select((c, i) => new BarDto { Time = new DateTimeOffset(2026, 3, 2, 15, i, 0, TimeSpan.Zero), Open = c, High = c + 1, Low = c - 1, Close = c, Volume = 100 })];

    private IndicatorResultDto Run(string id, Dictionary<string, double> inputs, TimeSpan budget, params double[] closes) =>
        _engine.Compute(Bars(closes), true, [new IndicatorRunDto { DefinitionId = id, Inputs = inputs }], budget)[0];

    [Fact]
    public void Built_in_ema_is_seeded_by_the_sma_then_smoothed()
    {
        // Length 3 on closes 2, 4, 6, 9, 3: the seed is the SMA (2+4+6)/3 = 4, then alpha 2/(3+1)
        // = 0.5 gives 4 + 0.5×(9−4) = 6.5 and 6.5 + 0.5×(3−6.5) = 4.75.
        var result = Run("builtin:ema", new() { ["Length"] = 3 }, TimeSpan.FromSeconds(2), 2, 4, 6, 9, 3);

        Assert.Null(result.Error);
        var ema = Assert.Single(result.Plots).Values;
        Assert.True(double.IsNaN(ema[1]));
        Assert.Equal([4d, 6.5, 4.75], ema[2..]);
    }

    [Fact]
    public void Built_in_rsi_levels_reach_the_chart_as_levels()
    {
        // Even with only three bars and default inputs, the level plots must be 70, 50 and 30, in
        // that order.
        var result = Run("builtin:rsi", [], TimeSpan.FromSeconds(2), 1, 2, 3);

        Assert.Equal([70d, 50d, 30d], result.Plots.Where(x => x.Kind == IndicatorPlotKind.Level).Select(x => x.Level));
    }

    [Fact]
    public void User_script_compiles_declares_its_inputs_and_plots()
    {
        var definition = _engine.CompileScript("script:mid.cs", "mid.cs", "/x/mid.cs", """
            var shift = Input("Shift", 1.0, 0, 10);
            Plot("Mid", (High + Low) / 2 + shift);
            """);

        Assert.Null(definition.Error);
        Assert.Equal("Shift", Assert.Single(definition.Inputs).Name);
        // High plus low is twice the close here, so the plot is close + Shift: 10 + 2 = 12 and 20
        // + 2 = 22.
        var result = Run("script:mid.cs", new() { ["Shift"] = 2 }, TimeSpan.FromSeconds(2), 10, 20);
        Assert.Equal([12d, 22d], Assert.Single(result.Plots).Values);
    }

    [Fact]
    public void Compile_error_is_reported_on_its_line()
    {
        var definition = _engine.CompileScript("script:bad.cs", "bad.cs", "/x/bad.cs", "var a = Close;\nPlot(\"A\", a, Nope);");

        Assert.StartsWith("line 2:", definition.Error);
        Assert.Contains(definition.Diagnostics, x => x.IsError && x.Line == 2);
    }

    [Fact]
    public void Script_using_files_is_refused()
    {
        var definition = _engine.CompileScript("script:io.cs", "io.cs", "/x/io.cs", "var t = System.IO.File.ReadAllText(\"/etc/hostname\");\nPlot(\"A\", Close);");

        Assert.Contains("System.IO.File", definition.Error);
        Assert.Contains("files", definition.Error);
    }

    [Fact]
    public void Endless_loop_is_stopped_at_a_checkpoint()
    {
        // The loop sits behind a bar count check, so the script compiles and loops only once Run
        // supplies bars.
        Assert.Null(_engine.CompileScript("script:loop.cs", "loop.cs", "/x/loop.cs", "var n = 0;\nif (BarCount > 0) while (true) { n++; }\nPlot(\"A\", Close);").Error);

        var started = DateTime.UtcNow;
        var result = Run("script:loop.cs", [], TimeSpan.FromMilliseconds(200), 1, 2, 3);

        Assert.Contains("ran longer than", result.Error);
        Assert.Empty(result.Plots);
        // The five-second bound shows the 200 ms budget cut the loop off instead of the test
        // waiting on it.
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));
    }
}
