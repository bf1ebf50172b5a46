/*
 * Turns option chain quotes into a gamma exposure snapshot for one expiration. ReadOptionAsync
 * gathers gamma, implied volatility and open interest per contract, and Build combines them. Build
 * sums per-strike call and put exposure, finds a gamma flip by repricing gamma across the strike
 * range, and fits a weighted normal-CDF "magnet" curve to the strike exposures. Calls are counted
 * positive and puts negative throughout. The file also holds formatting and refresh-interval
 * helpers for the results.
 */
using System.Buffers;
using System.Globalization;
using System.Text.RegularExpressions;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.GammaExposure;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Contracts.Helpers;

public static partial class GammaExposureHelpers
{
    /// <summary>
    /// Matches exactly eight digits and nothing else.
    /// </summary>
    [GeneratedRegex("^\\d{8}$")]
    public static partial Regex ExpirationRegex();

    /// <summary>
    /// Reserves ten lines of headroom below maxLines and caps the result at 20; for example, 50
    /// active of 100 gives 40, which clamps to 20, and 95 active gives a negative value, which
    /// clamps to 0.
    /// </summary>
    public static int GetLineBudget(int activeLines, int maxLines)
    {
        var budget = maxLines - activeLines - 10;
        return Math.Clamp(budget, 0, 20);
    }

    /// <summary>
    /// Flattens each strike into its call then its put, and OfType drops any side that is null.
    /// </summary>
    public static IReadOnlyList<ContractDto> GetOptionContracts(IReadOnlyList<OptionStrikeDto> strikes)
    {
        var contracts = new List<ContractDto>();
        contracts.AddRange(strikes.SelectMany(x => new[]
                                                   {
                                                       x.Call,
                                                       x.Put
                                                   })
                                  .OfType<ContractDto>());
        return contracts;
    }

    /// <summary>
    /// Any right other than "C" reads the put open interest.
    /// </summary>
    public static decimal? GetOpenInterest(QuoteDto quote, string right)
    {
        return right == "C"
            ? quote.CallOpenInterest
            : quote.PutOpenInterest;
    }

    /// <summary>
    /// A quote is complete only when it carries both a model gamma and open interest for the given
    /// side; ReadOptionAsync stops streaming at the first such quote.
    /// </summary>
    public static bool IsComplete(QuoteDto quote, string right)
    {
        return quote.ModelGreeks?.Gamma.HasValue == true && GetOpenInterest(quote, right).HasValue;
    }

    /// <summary>
    /// With no quote, only Strike and Right are set, and the market fields stay null so Counts
    /// rejects the option.
    /// </summary>
    public static GammaExposureOptionDto ToOption(ContractDto option, QuoteDto? quote = null)
    {
        return new GammaExposureOptionDto
               {
                   Strike = option.Strike,
                   Right = option.Right,
                   Gamma = quote?.ModelGreeks?.Gamma,
                   ImpliedVolatility = quote?.ModelGreeks?.ImpliedVolatility,
                   OpenInterest = quote is null
                                      ? null
                                      : GetOpenInterest(quote, option.Right)
               };
    }

    /// <summary>
    /// Streams quotes until one is complete or the timeout expires, and keeps the last quote seen
    /// so a partial result can still be returned.
    /// </summary>
    public static async Task<GammaExposureOptionDto> ReadOptionAsync(IMarketDataManager marketDataManager,
                                                                     ContractDto option,
                                                                     TimeSpan timeout,
                                                                     TimeProvider timeProvider,
                                                                     CancellationToken cancellationToken)
    {
        QuoteDto? latest = null;
        // The deadline is measured by the supplied TimeProvider, and the linked token ends the
        // subscription on either the deadline or caller cancellation.
        using (var deadline = new CancellationTokenSource(timeout, timeProvider))
        using (var read = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, deadline.Token))
        {
            try
            {
                await foreach (var quote in marketDataManager.SubscribeQuotesAsync(option,
                                                                                   read.Token,
                                                                                   QuoteExtras.OpenInterest,
                                                                                   "Gamma exposure"))
                {
                    latest = quote;
                    if (IsComplete(quote, option.Right))
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            when (!cancellationToken.IsCancellationRequested)
            {
            }

            // latest may be null or incomplete here, which yields an option with null gamma or
            // open interest.
            return ToOption(option, latest);
        }
    }

    /// <summary>
    /// Falls back to 100 when the multiplier is missing, unparseable, zero, negative or NaN;
    /// parsing uses invariant culture so "100" reads the same under any locale.
    /// </summary>
    public static double GetMultiplier(ContractDto? option)
    {
        return double.TryParse(option?.Multiplier,
                               NumberStyles.Float,
                               CultureInfo.InvariantCulture,
                               out var multiplier) &&
               multiplier > 0
                   ? multiplier
                   : 100.0;
    }

    /// <summary>
    /// Equals gamma × S × (0.01 × S) × contracts × multiplier, the exposure for a 1% move in spot.
    /// For example, gamma 0.05, open interest 1000, multiplier 100 and spot 100 give
    /// 0.05·1000·100·100·100·0.01 = 500,000.
    /// </summary>
    public static double GetExposure(double gamma, decimal openInterest, double multiplier, double spot)
    {
        return gamma * (double)openInterest * multiplier * spot * spot * 0.01;
    }

    public static bool Counts(GammaExposureOptionDto option)
    {
        return option.Gamma.HasValue && option.OpenInterest.HasValue;
    }

    /// <summary>
    /// Output is sorted ascending by strike, which GetMedianStrikeSpacing relies on.
    /// </summary>
    public static IReadOnlyList<GammaExposureStrikeDto> GetStrikeExposures(IEnumerable<GammaExposureOptionDto> options,
                                                                           double spot,
                                                                           double multiplier)
    {
        var strikes = new List<GammaExposureStrikeDto>();
        strikes.AddRange(options.Where(Counts)
                                .GroupBy(x => x.Strike)
                                .OrderBy(x => x.Key)
                                .Select(strike =>
                                        {
                                            var aggregate = new GammaExposureStrikeDto { Strike = strike.Key };

                                            foreach (var option in strike)
                                            {
                                                var exposure = GetExposure(option.Gamma!.Value,
                                                                           option.OpenInterest!.Value,
                                                                           multiplier,
                                                                           spot);
                                                // Any right other than "C" is treated as a put.
                                                if (option.Right == "C")
                                                {
                                                    aggregate.CallOpenInterest += option.OpenInterest.Value;
                                                    aggregate.CallExposure     += exposure;
                                                }
                                                else
                                                {
                                                    aggregate.PutOpenInterest += option.OpenInterest.Value;
                                                    // Put exposure accumulates as a negative number, so
                                                    // adding CallExposure and PutExposure gives the net
                                                    // at that strike.
                                                    aggregate.PutExposure     -= exposure;
                                                }
                                            }

                                            return aggregate;
                                        }));
        return strikes;
    }

    /// <summary>
    /// Computes Black-Scholes gamma N'(d1) / (S·σ·√T), with d1 holding no rate or dividend term;
    /// any non-positive input returns 0 instead of dividing by zero or taking the log of a
    /// non-positive ratio.
    /// </summary>
    public static double BlackScholesGamma(double spot, double strike, double volatility, double years)
    {
        if (spot <= 0 ||
            strike <= 0 ||
            volatility <= 0 ||
            years <= 0)
        {
            return 0;
        }

        var stdDev = volatility * Math.Sqrt(years);
        var d1     = (Math.Log(spot / strike) + 0.5 * volatility * volatility * years) / stdDev;
        return Math.Exp(-0.5 * d1 * d1) / Math.Sqrt(2 * Math.PI) / (spot * stdDev);
    }

    /// <summary>
    /// Recomputes each option's gamma as if spot were at the given price, using the option's own
    /// implied volatility, and returns the signed total; options lacking open interest or
    /// volatility add nothing.
    /// </summary>
    public static double GetNetExposureAt(IEnumerable<GammaExposureOptionDto?> options,
                                          double spot,
                                          double multiplier,
                                          double years)
    {
        var net = 0.0;
        foreach (var option in options)
        {
            if (option is null ||
                !option.OpenInterest.HasValue ||
                !option.ImpliedVolatility.HasValue)
            {
                continue;
            }

            var openInterest = option.OpenInterest.Value;
            var volatility   = option.ImpliedVolatility.Value;
            var exposure = GetExposure(BlackScholesGamma(spot, option.Strike, volatility, years),
                                       openInterest,
                                       multiplier,
                                       spot);
            net += option.Right == "C" ? exposure : -exposure;
        }

        return net;
    }

    public static double? FindGammaFlip(IReadOnlyList<GammaExposureOptionDto> options,
                                        double spot,
                                        double multiplier,
                                        double years)
    {
        // Options need positive open interest and volatility, because any other option contributes
        // nothing to GetNetExposureAt.
        var usable = options.Where(x => x is { OpenInterest: > 0, ImpliedVolatility: > 0 })
                            .ToList();

        if (usable.Count == 0)
        {
            return null;
        }

        // Floors time to expiry at 30 minutes expressed in years, so an expired or unparsed
        // expiration still gives nonzero gamma.
        years = Math.Max(years, 30.0 / (24 * 60 * 365));
        var low  = usable.Min(x => x.Strike);
        var high = usable.Max(x => x.Strike);

        // A single distinct strike leaves no range to scan.
        if (high <= low)
        {
            return null;
        }

        const int steps = 400;
        var       step  = (high - low) / steps;
        double?   best  = null;

        // Walk from low strike to high and watch the sign of NetExposureAt.
        // Each sign crossing is a gamma flip candidate; linearly interpolate to
        // find the price it lands on and keep the one nearest to spot.
        var prevPrice     = low;
        var prevNet       = GetNetExposureAt(usable, low, multiplier, years);
        for (var i = 1; i <= steps; i++)
        {
            var price = low + i * step;
            var net   = GetNetExposureAt(usable, price, multiplier, years);
            // A zero prevNet never starts a crossing, but a step that lands exactly on zero does
            // count, and its crossing is that price. Interpolation example: prices 100 to 101 with
            // net going from 3 to -1 give 100 + 1·3/4 = 100.75.
            if (prevNet != 0 &&
                Math.Sign(net) != Math.Sign(prevNet))
            {
                var crossing = prevPrice + (price - prevPrice) * prevNet / (prevNet - net);
                if (best is null ||
                    Math.Abs(crossing - spot) < Math.Abs(best.Value - spot))
                {
                    best = crossing;
                }
            }

            prevNet   = net;
            prevPrice = price;
        }

        return best;
    }

    /// <summary>
    /// Expects strikes sorted ascending, and non-positive gaps are ignored. For example, gaps [5,
    /// 5, 10] give 5, and gaps [5, 10] give 7.5; fewer than two distinct strikes give null.
    /// </summary>
    public static double? GetMedianStrikeSpacing(IReadOnlyList<GammaExposureStrikeDto> strikes)
    {
        var spacings = new List<double>();
        for (var i = 1; i < strikes.Count; i++)
        {
            var spacing = strikes[i].Strike - strikes[i - 1].Strike;
            if (spacing > 0)
            {
                spacings.Add(spacing);
            }
        }

        if (spacings.Count == 0)
        {
            return null;
        }

        spacings.Sort();
        var mid = spacings.Count / 2;
        return spacings.Count % 2 == 1
                   ? spacings[mid]
                   : (spacings[mid - 1] + spacings[mid]) / 2.0;
    }

    /// <summary>
    /// Approximates the standard normal CDF through a polynomial approximation of erf on |z|, and
    /// then uses symmetry for negative z.
    /// </summary>
    public static double NormalCdf(double z)
    {
        var x    = Math.Abs(z) / Math.Sqrt(2);
        var t    = 1.0 / (1.0 + 0.3275911 * x);
        var poly = ((((1.061405429 * t - 1.453152027) * t + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t;
        var erf  = 1.0 - poly * Math.Exp(-x * x);
        return z >= 0 ? 0.5 * (1.0 + erf) : 0.5 * (1.0 - erf);
    }

    public static double GetMagnetWeight(GammaExposureStrikeDto strike)
    {
        return Math.Abs(strike.NetExposure);
    }

    /// <summary>
    /// Returns the exposure-weighted standard deviation of strikes. When every weight sits on one
    /// strike, it falls back to the median strike spacing, or 1 if that is also unavailable. It
    /// returns null only when all weights are zero.
    /// </summary>
    public static double? GetMagnetSpread(IReadOnlyList<GammaExposureStrikeDto> strikes)
    {
        var totalWeight = strikes.Sum(GetMagnetWeight);

        if (totalWeight <= 0)
        {
            return null;
        }

        var mean = strikes.Sum(x => GetMagnetWeight(x) * x.Strike) / totalWeight;
        var variance = strikes.Sum(x => GetMagnetWeight(x) * (x.Strike - mean) * (x.Strike - mean)) / totalWeight;
        var spread   = Math.Sqrt(variance);
        return spread > 0
                   ? spread
                   : GetMedianStrikeSpacing(strikes) ?? 1;
    }

    /// <summary>
    /// Mixes one normal CDF per strike, each centred on the strike with width spread and weighted
    /// by absolute net exposure. The result rises from near 0 below the strikes to near 1 above
    /// them.
    /// </summary>
    public static double GetMagnetCurveValue(IReadOnlyList<GammaExposureStrikeDto> strikes,
                                             double price,
                                             double spread)
    {
        var probability = 0.0;
        var weightSum   = 0.0;
        foreach (var strike in strikes)
        {
            var weight = GetMagnetWeight(strike);
            probability += weight * NormalCdf((price - strike.Strike) / spread);
            weightSum   += weight;
        }

        return weightSum > 0 ? probability / weightSum : 0;
    }

    public static IReadOnlyList<GammaExposureCurvePointDto> GetMagnetCurve(IReadOnlyList<GammaExposureStrikeDto> strikes)
    {
        if (GetMagnetSpread(strikes) is not { } spread)
        {
            return [];
        }

        var low  = strikes.Min(x => x.Strike);
        var high = strikes.Max(x => x.Strike);
        // 200 evenly spaced prices from the lowest to the highest strike; the last one is set to
        // high exactly so rounding cannot leave it short.
        const int last = 199;
        var prices = Enumerable.Range(0, last + 1)
                               .Select(i => i == last
                                                ? high
                                                : low + (high - low) * i / last);
        var curve = new List<GammaExposureCurvePointDto>();
        curve.AddRange(prices.Select(price => new GammaExposureCurvePointDto
                                              {
                                                  Price = price,
                                                  Value = GetMagnetCurveValue(strikes,
                                                                              price,
                                                                              spread)
                                              }));
        return curve;
    }

    /// <summary>
    /// Bisects for the price where the magnet curve reaches 0.5, searching only between the lowest
    /// and highest strike. It stops after 100 halvings or once the interval is narrower than 1e-9.
    /// </summary>
    public static double? FindMagnet(IReadOnlyList<GammaExposureStrikeDto> strikes)
    {
        if (GetMagnetSpread(strikes) is not { } spread)
        {
            return null;
        }

        var low  = strikes.Min(x => x.Strike);
        var high = strikes.Max(x => x.Strike);

        for (var i = 0; i < 100 && high - low > 0.000000001; i++)
        {
            var middle = (low + high) / 2;
            if (GetMagnetCurveValue(strikes, middle, spread) < 0.5)
            {
                low = middle;
            }
            else
            {
                high = middle;
            }
        }

        return (low + high) / 2;
    }

    public static GammaExposureDto Build(ContractDto underlying,
                                         string expiration,
                                         double spot,
                                         IReadOnlyList<GammaExposureOptionDto> options,
                                         double multiplier,
                                         DateTimeOffset now)
    {
        var strikes = GetStrikeExposures(options, spot, multiplier);
        // An expiration that cannot be parsed gives 0 years, which FindGammaFlip raises to its
        // 30-minute floor.
        var years = OptionChainHelpers.GetExpirationTime(expiration) is { } expirationTime
                        ? OptionChainHelpers.GetYearsToExpiration(expirationTime, now)
                        : 0;
        var exposure = new GammaExposureDto
                       {
                           Underlying = underlying,
                           Expiration = expiration,
                           SpotPrice = spot,
                           Strikes = strikes,
                           CallExposure = strikes.Sum(x => x.CallExposure),
                           PutExposure = strikes.Sum(x => x.PutExposure),
                           GammaFlip = FindGammaFlip(new List<GammaExposureOptionDto>(options.Where(Counts)),
                                                     spot,
                                                     multiplier,
                                                     years),
                           MagnetCurve = GetMagnetCurve(strikes),
                           Magnet = FindMagnet(strikes),
                           OptionsRequested = options.Count,
                           OptionsReceived = options.Count(Counts),
                           ReadAt = now
                       };
        return exposure;
    }

    /// <summary>
    /// Scales to B, M or K with the current culture's number format and puts the sign before the
    /// dollar sign; for example, -1,234,567 gives "-$1.23M" and 1,500 gives "$1.5K".
    /// </summary>
    public static string FormatExposure(double value)
    {
        var absolute = Math.Abs(value);
        var sign     = value < 0 ? "-" : string.Empty;
        var scaled = absolute switch
                     {
                         >= 1_000_000_000 => (absolute / 1_000_000_000).ToString("0.##",
                                                                               CultureInfo.CurrentCulture) +
                                             "B",
                         >= 1_000_000 => (absolute / 1_000_000).ToString("0.##", CultureInfo.CurrentCulture) + "M",
                         >= 1_000 => (absolute / 1_000).ToString("0.#", CultureInfo.CurrentCulture) + "K",
                         _ => absolute.ToString("0", CultureInfo.CurrentCulture)
                     };
        return $"{sign}${scaled}";
    }

    /// <summary>
    /// A missing value, or one not defined in the enum (for example, an out-of-range saved
    /// integer), falls back to TwoMinutes.
    /// </summary>
    public static GammaExposureRefreshInterval ResolveRefreshInterval(GammaExposureRefreshInterval? saved)
    {
        return saved is { } interval &&
               Enum.IsDefined(interval)
                   ? interval
                   : GammaExposureRefreshInterval.TwoMinutes;
    }

    /// <summary>
    /// Off and any undefined value both return null, meaning no automatic refresh.
    /// </summary>
    public static TimeSpan? GetRefreshInterval(GammaExposureRefreshInterval interval)
    {
        return interval switch
               {
                   GammaExposureRefreshInterval.Off => null,
                   GammaExposureRefreshInterval.OneMinute => TimeSpan.FromMinutes(1),
                   GammaExposureRefreshInterval.TwoMinutes => TimeSpan.FromMinutes(2),
                   GammaExposureRefreshInterval.FiveMinutes => TimeSpan.FromMinutes(5),
                   GammaExposureRefreshInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
                   _ => null
               };
    }

    /// <summary>
    /// Renders whole minutes such as "2m", or "Off" whenever GetRefreshInterval returns null.
    /// </summary>
    public static string FormatRefreshInterval(GammaExposureRefreshInterval interval)
    {
        return GetRefreshInterval(interval) is { } span
                   ? span.TotalMinutes.ToString("0", CultureInfo.InvariantCulture) + "m"
                   : "Off";
    }

    /// <summary>
    /// Lists every enum value, Off included.
    /// </summary>
    public static IReadOnlyList<GammaExposureRefreshInterval> RefreshIntervals { get; } =
        Enum.GetValues<GammaExposureRefreshInterval>();
}
