using System.Globalization;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.FearGreed;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Contracts;

namespace CYRINO.Contracts.Helpers;

public static class FearGreedHelpers
{
	/// <summary>The components of a reading from the broker, in order.</summary>
	public static IReadOnlyList<FearGreedComponent> Components { get; } =
	[
		FearGreedComponent.Momentum,
		FearGreedComponent.Volatility,
		FearGreedComponent.Breadth,
		FearGreedComponent.SafeHaven,
		FearGreedComponent.JunkBonds
	];

	/// <summary>The components of a reading from CNN, in order.</summary>
	public static IReadOnlyList<FearGreedComponent> CnnComponents { get; } =
	[
		FearGreedComponent.Momentum,
		FearGreedComponent.StockPriceStrength,
		FearGreedComponent.Breadth,
		FearGreedComponent.PutCallOptions,
		FearGreedComponent.Volatility,
		FearGreedComponent.SafeHaven,
		FearGreedComponent.JunkBonds
	];

	/// <summary>The components a source's reading is built from.</summary>
	public static IReadOnlyList<FearGreedComponent> GetComponents(FearGreedSource source) => source == FearGreedSource.Cnn
		? CnnComponents
		: Components;

	/// <summary>The source's id, as a layout saves it.</summary>
	public static string GetSourceId(FearGreedSource source) => source == FearGreedSource.Cnn
		? "cnn"
		: "ibkr";

	/// <summary>The source a chosen <see cref="GetSourceId"/> names.</summary>
	public static FearGreedSource? FromSourceId(string? id) => id switch
	{
		"ibkr" => FearGreedSource.Broker,
		"cnn" => FearGreedSource.Cnn,
		_ => null
	};

	/// <summary>The kind of broker a source needs.</summary>
	public static BrokerCapabilities GetRequiredCapabilities(FearGreedSource source) => source == FearGreedSource.Cnn
		? BrokerCapabilities.None
		: BrokerCapabilities.UsEquities;

	/// <summary>The source to use unless one is chosen: the broker's, unless it has no US stocks.</summary>
	public static FearGreedSource GetDefaultSource(BrokerCapabilities capabilities) =>
		BrokerCapabilityHelpers.Supports(capabilities, GetRequiredCapabilities(FearGreedSource.Broker))
			? FearGreedSource.Broker
			: FearGreedSource.Cnn;

	/// <summary>
	/// The source a layout's saved sources name — its first that is known, or the default
	/// where it names none.
	/// </summary>
	public static FearGreedSource LoadSource(IEnumerable<string>? saved, BrokerCapabilities capabilities)
	{
		// Unknown ids map to null and are skipped, so an unrecognised entry before a known one
		// does not hide it; an empty or null list falls to the default.
		FearGreedSource? source = saved?.Select(FromSourceId).FirstOrDefault(x => x.HasValue);
		return source ?? GetDefaultSource(capabilities);
	}

	/// <summary>
	/// A reading's sources, in the order a layout offers them: the broker's — on while it is
	/// connected and has US stocks, else off and naming why — then CNN's, which is always on.
	/// </summary>
	public static IReadOnlyList<WidgetSourceDto> GetSources(BrokerKind broker, bool brokerConnected, BrokerCapabilities capabilities)
	{
		// The broker entry is always listed, even when off, so the layout can show why; being on
		// needs both US stocks and a live connection.
		bool usStocks = BrokerCapabilityHelpers.Supports(capabilities, GetRequiredCapabilities(FearGreedSource.Broker));

		return
		[
			WidgetSourceHelpers.CreateBroker(broker, usStocks && brokerConnected, false,
				usStocks ? null : "The active broker has no US stocks"),

			new()
			{
				Id = "cnn",
				Name = "CNN",
				Kind = WidgetSourceKind.Provider
			}
		];
	}

	/// <summary>
	/// The symbols a component is read from: one of its own, or a pair it is the spread of.
	/// </summary>
	public static IReadOnlyList<string> GetSymbols(FearGreedComponent component) => component switch
	{
		FearGreedComponent.Momentum => new[] { "SPY" },
		FearGreedComponent.Volatility => new[] { "VIX" },
		FearGreedComponent.Breadth => new[] { "RSP", "SPY" },
		FearGreedComponent.SafeHaven => new[] { "SPY", "TLT" },
		FearGreedComponent.JunkBonds => new[] { "HYG", "LQD" },
		_ => throw new ArgumentOutOfRangeException(nameof(component), component, null)
	};

	/// <summary>How a symbol of a reading is named to the broker — its shares, unless it is an index.</summary>
	public static ContractSearchRequest GetSearchRequest(string symbol) => symbol == "VIX"
		? new()
		{
			Symbol = symbol,
			SecurityType = "IND",
			Exchange = "CBOE",
			Currency = "USD"
		}
		: new()
		{
			Symbol = symbol,
			SecurityType = "STK",
			Exchange = "SMART",
			Currency = "USD"
		};

	/// <summary>
	/// Bars with the day's last price in their latest close, its high and low widened to
	/// match. Without a last price, or without bars, they are left as they are.
	/// </summary>
	public static IReadOnlyList<BarDto> WithLastPrice(IReadOnlyList<BarDto> bars, double? last)
	{
		// Also covers a null, zero or negative last price; the input list is returned as is, not
		// copied.
		if (last is not > 0
			|| bars.Count == 0)
			return bars;

		BarDto latest = bars[^1];
		List<BarDto> result = [];

		// Every bar but the latest is kept; the latest is rebuilt, not changed in place.
		result.AddRange(bars.Take(bars.Count - 1));
		result.Add(new()
		{
			Time = latest.Time,

			Open = latest.Open,
			High = Math.Max(latest.High, last.Value),
			Low = latest.Low > 0 ? Math.Min(latest.Low, last.Value) : last.Value,
			Close = last.Value,

			Volume = latest.Volume
		});

		return result;
	}

	/// <summary>
	/// The closes of two bar sets, cut down to the days they both have, in order — what a
	/// value that is built from two symbols needs. Days are matched by date, since the two
	/// sets' timestamps need not agree.
	/// </summary>
	public static (IReadOnlyList<double> First, IReadOnlyList<double> Second) AlignCloses(
		IReadOnlyList<BarDto> first,
		IReadOnlyList<BarDto> second)
	{
		// Second's closes are keyed by calendar date; a later bar on the same date overwrites an
		// earlier one.
		Dictionary<DateTime, double> byDay = [];

		foreach (BarDto bar in second)
		{
			// Closes of zero or less are treated as no data and never paired.
			if (bar.Close > 0)
				byDay[bar.Time.Date] = bar.Close;
		}

		List<double> a = [];
		List<double> b = [];

		// First is sorted by time so the paired lists come out oldest first, whatever order the
		// bars arrived in.
		foreach (BarDto bar in first.OrderBy(x => x.Time))
		{
			if (bar.Close <= 0)
				continue;

			// Days that only one set has are dropped, so the two lists always have the same length
			// and index i is the same day in both.
			if (!byDay.TryGetValue(bar.Time.Date, out double o))
				continue;

			a.Add(bar.Close);
			b.Add(o);
		}

		return (a, b);
	}

	/// <summary>How far a day is above its <paramref name="days"/>-day average, one per day that has one.</summary>
	public static IReadOnlyList<double> GetAverageDistances(IReadOnlyList<double> closes, int days)
	{
		List<double> values = [];
		double sum = 0;

		// A running sum over the last days closes, so each step adds the new close and drops the
		// one that left the window.
		for (var i = 0; i < closes.Count; i++)
		{
			sum += closes[i];

			if (i >= days)
				sum -= closes[i - days];

			// The first value comes once a full window exists, so the result is days - 1 shorter
			// than the input. With days of 125 and 130 closes there are 6 values; fewer than 125
			// closes give none.
			if (i >= days - 1)
				values.Add(closes[i] / (sum / days) - 1);
		}

		return values;
	}

	/// <summary>How much one symbol has beaten another over <paramref name="days"/> days, one per shared day.</summary>
	public static IReadOnlyList<double> GetReturnSpreads(IReadOnlyList<double> a, IReadOnlyList<double> b, int days)
	{
		List<double> values = [];

		// Starts at days so i - days stays in range; the shorter list bounds the end, giving
		// Min(a, b) - days values, or none.
		for (var i = days; i < Math.Min(a.Count, b.Count); i++)
			values.Add(a[i] / a[i - days] - b[i] / b[i - days]);

		return values;
	}

	/// <summary>
	/// Where a value stands against the <paramref name="window"/> trading days to it — how
	/// unusual it is for the market, 0 to 100, counting half for every day it tied.
	/// </summary>
	public static double? PercentileRank(IReadOnlyList<double> values, int window)
	{
		var n = Math.Min(values.Count, window);

		// A single value has nothing to rank against, and n - 1 would be zero below.
		if (n < 2)
			return null;

		double last = values[^1];
		double below = 0;

		// The loop stops before the last index, so the value is never counted against itself.
		for (var i = values.Count - n; i < values.Count - 1; i++)
			below += values[i] < last
				? 1
				: values[i] == last
					? 0.5
					: 0;

		// Ties count half, so a value equal to all others scores 50, one above all scores 100 and
		// one below all scores 0.
		return below / (n - 1) * 100;
	}

	/// <summary>
	/// A component's value for every day its symbols have in common, oldest first — the
	/// series its current value is the last of, and its score ranks against the year before.
	/// Null when a symbol has no bars.
	/// </summary>
	public static IReadOnlyList<double>? GetValues(
		FearGreedComponent component,
		IReadOnlyDictionary<string, IReadOnlyList<BarDto>> bars)
	{
		IReadOnlyList<string> symbols = GetSymbols(component);

		// A component is null as soon as any of its symbols is absent or has no bars, even if the
		// others are present.
		if (symbols.Any(x => !bars.TryGetValue(x, out IReadOnlyList<BarDto>? o) || o.Count == 0))
			return null;

		switch (component)
		{
			case FearGreedComponent.Momentum:
				return GetAverageDistances(GetCloses(bars[symbols[0]]), 125);

			case FearGreedComponent.Volatility:
				return GetAverageDistances(GetCloses(bars[symbols[0]]), 50);

			// Every other broker component is a pair whose 20-day returns are compared, first
			// symbol minus second.
			default:
			{
				(IReadOnlyList < double > first, IReadOnlyList < double > second) = AlignCloses(bars[symbols[0]], bars[symbols[1]]);

				return GetReturnSpreads(first, second, 20);
			}
		}
	}

	/// <summary>A symbol's closes in order, without the days that have none.</summary>
	public static IReadOnlyList<double> GetCloses(IReadOnlyList<BarDto> bars)
	{
		List<double> values = [];
		values.AddRange(bars.OrderBy(x => x.Time)
							.Where(x => x.Close > 0)
							.Select(x => x.Close));
		return values;
	}

	/// <summary>
	/// A component's reading from its bars: its value and score, or empty ones where there
	/// isn't the data — a feed missing its symbols, or too few days yet for its score.
	/// </summary>
	public static FearGreedComponentDto ComputeComponent(
		FearGreedComponent component,
		IReadOnlyDictionary<string, IReadOnlyList<BarDto>> bars)
	{
		IReadOnlyList<string> symbols = GetSymbols(component);

		FearGreedComponentDto dto = new()
		{
			Component = component,
			MissingSymbols = [.. symbols.Where(x => !bars.TryGetValue(x, out IReadOnlyList<BarDto>? o) || o.Count == 0)]
		};

		// The shown price is the first symbol's last close even when the pair's other symbol is
		// missing and no value can be worked out.
		if (bars.TryGetValue(symbols[0], out IReadOnlyList<BarDto>? first))
		{
			IReadOnlyList<double>? closes = GetCloses(first);

			if (closes is { Count: > 0 })
				dto.Price = closes[^1];
		}

		IReadOnlyList<double>? values = GetValues(component, bars);

		if (values is not { Count: > 0 })
			return dto;

		dto.Value = values[^1];

		// Fewer than 60 values give too thin a history to rank; the value is still shown, but
		// without a score.
		if (values.Count >= 60
			&& PercentileRank(values, 252) is { } pct)
			dto.Score = component == FearGreedComponent.Volatility ? 100 - pct : pct;

		return dto;
	}

	/// <summary>
	/// Always uses the broker component list. The overall score is the plain mean of the components
	/// that have one, so a missing component shifts the weight onto the rest; with none it and its
	/// band are null.
	/// </summary>
	public static FearGreedDto Compute(IReadOnlyDictionary<string, IReadOnlyList<BarDto>> bars, DateTimeOffset at)
	{
		List<FearGreedComponentDto> components = [.. Components
			.Select(x => ComputeComponent(x, bars))];
		List<double> scores = [.. components.Where(x => x.Score.HasValue).Select(x => x.Score!.Value)];

		double? score = scores.Count > 0
			? scores.Average()
			: null;

		return new()
		{
			Score = score,
			Band = score is { } value
				? GetBand(value)
				: null,

			Components = components,
			At = at
		};
	}

	/// <summary>The reading from a history's bars, each series brought up to its symbol's last price.</summary>
	public static FearGreedDto Compute(
		FearGreedHistoryDto history,
		IReadOnlyDictionary<string, double> lastPrices,
		DateTimeOffset at) => Compute(
			history.Series.ToDictionary(
				x => x.Key,
				x =>
				{
					// A symbol with no entry in lastPrices gets null, which leaves its bars
					// unchanged.
					IReadOnlyList < BarDto > bars = x.Value.Bars;

					return WithLastPrice(bars, lastPrices.TryGetValue(x.Key, out double o)
						? o
						: null);
				}),
			at);

	/// <summary>A score rounded to a whole number from 0 to 100, as the needle points at it.</summary>
	public static int Round(double score) => (int)Math.Clamp(Math.Round(score, MidpointRounding.AwayFromZero), 0, 100);

	/// <summary>The band a score falls in, going by the rounded score.</summary>
	public static FearGreedBand GetBand(double score) => Round(score) switch
	{
		<= 24 => FearGreedBand.ExtremeFear,
		<= 44 => FearGreedBand.Fear,
		<= 55 => FearGreedBand.Neutral,
		<= 75 => FearGreedBand.Greed,
		_ => FearGreedBand.ExtremeGreed
	};

	public static string GetBandName(FearGreedBand band) => band switch
	{
		FearGreedBand.ExtremeFear => "Extreme Fear",
		FearGreedBand.Fear => "Fear",
		FearGreedBand.Neutral => "Neutral",
		FearGreedBand.Greed => "Greed",
		_ => "Extreme Greed"
	};

	public static string GetTitle(FearGreedComponent component) => component switch
	{
		FearGreedComponent.Momentum => "Market momentum",
		FearGreedComponent.Volatility => "Volatility",
		FearGreedComponent.Breadth => "Breadth",
		FearGreedComponent.SafeHaven => "Safe-haven demand",
		FearGreedComponent.StockPriceStrength => "Stock price strength",
		FearGreedComponent.PutCallOptions => "Put and call options",
		_ => "Junk bond demand"
	};

	public static string GetDescription(FearGreedComponent component, FearGreedSource source = FearGreedSource.Broker) => source == FearGreedSource.Cnn
		? component switch
		{
			FearGreedComponent.Momentum => "The S&P 500 against its 125-day average. Further above it than usual is greed.",
			FearGreedComponent.StockPriceStrength => "NYSE stocks at 52-week highs against those at 52-week lows. More highs is greed.",
			FearGreedComponent.Breadth => "The McClellan Volume Summation Index: volume in rising NYSE stocks against volume in falling ones. More in rising stocks is greed.",
			FearGreedComponent.PutCallOptions => "The 5-day average put / call ratio. More puts (bets on a fall) than usual is fear.",
			FearGreedComponent.Volatility => "VIX against its 50-day average. A VIX higher than usual is fear.",
			FearGreedComponent.SafeHaven => "Stocks against Treasury bonds, 20-day returns. Stocks ahead is greed.",
			_ => "The yield spread of junk bonds over investment-grade ones. A narrow spread (investors taking risk) is greed."
		}
		: component switch
		{
			FearGreedComponent.Momentum => "SPY against its 125-day average. Further above it than usual is greed.",
			FearGreedComponent.Volatility => "VIX against its 50-day average. A VIX higher than usual is fear.",
			FearGreedComponent.Breadth => "Equal-weight S&P 500 (RSP) against the cap-weight one (SPY), 20-day returns. The average stock keeping up with the index is greed; a rally carried by a few large names is not. Stands in for CNN's NYSE breadth and 52-week highs / lows, which IB doesn't provide.",
			FearGreedComponent.SafeHaven => "Stocks (SPY) against Treasuries (TLT), 20-day returns. Stocks ahead is greed.",
			_ => "High-yield (HYG) against investment-grade (LQD) corporate bonds, 20-day returns. Junk ahead is greed."
		};

	/// <summary>The size of a component's value, named for what it is relative to.</summary>
	public static string FormatValue(FearGreedComponentDto component, FearGreedSource source = FearGreedSource.Broker)
	{
		if (component.Value is not { } value)
			return "—";

		if (source == FearGreedSource.Cnn)
			return FormatCnnValue(component.Component, value, component.Price);

		IReadOnlyList < string > symbols = GetSymbols(component.Component);
		// The value is a fraction; 0.0123 shows as +1.2. Pair components print it as points, not a
		// percent.
		var percent = (value * 100).ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture);
		// The price prefix is only used for the single-symbol components; pair lines name both
		// symbols instead.
		string prefix = component.Price is { } price
			? $"{symbols[0]} {price.ToString("0.00", CultureInfo.InvariantCulture)} · "
			: string.Empty;

		return component.Component switch
		{
			FearGreedComponent.Momentum => $"{prefix}{percent}% vs {125}d avg",
			FearGreedComponent.Volatility => $"{prefix}{percent}% vs {50}d avg",
			_ => $"{symbols[0]} {percent} pts vs {symbols[1]} ({20}d)"
		};
	}

	/// <summary>An indicator's absolute reading, named for the units its own chart is in — the closest to CNN's component pages.</summary>
	public static string FormatCnnValue(FearGreedComponent component, double value, double? price)
	{
		IFormatProvider? provider = CultureInfo.InvariantCulture;
		var percent = (value * 100).ToString("+0.0;-0.0;0.0", provider);

		return component switch
		{
			FearGreedComponent.Momentum => price is { } momentumPrice
				? $"S&P 500 {momentumPrice.ToString("#,0.00", provider)} · {percent}% vs {125}d avg"
				: $"S&P 500 {percent}% vs {125}d avg",

			FearGreedComponent.Volatility => price is { } volatilityPrice
				? $"VIX {volatilityPrice.ToString("0.00", provider)} · {percent}% vs {50}d avg"
				: $"VIX {percent}% vs {50}d avg",

			FearGreedComponent.StockPriceStrength => $"Net 52-week highs {percent}%",
			FearGreedComponent.Breadth => $"McClellan volume summation {value.ToString("#,0", provider)}",
			FearGreedComponent.PutCallOptions => $"Put / call {value.ToString("0.00", provider)} ({5}d avg)",
			FearGreedComponent.SafeHaven => $"Stocks {percent} pts vs bonds ({20}d)",
			_ => "Junk bond spread " + (value * 100).ToString("0.00", provider) + "%"
		};
	}

	/// <summary>A reading's earlier scores, laid out in the order a reader expects — null when it has none.</summary>
	public static string? FormatPrevious(FearGreedDto reading)
	{
		var parts = new List<string>();

		// The order of these calls sets the order shown; null scores are skipped, not shown as
		// blanks.
		AppendPrevious("Previous close", reading.PreviousClose);
		AppendPrevious("1 week", reading.PreviousWeek);
		AppendPrevious("1 month", reading.PreviousMonth);
		AppendPrevious("1 year", reading.PreviousYear);

		return parts.Count > 0
			? string.Join(" · ", parts)
			: null;

		void AppendPrevious(string label, double? score)
		{
			if (score is not { } value)
				return;

			parts.Add($"{label} {Round(value)}");
		}
	}
}
