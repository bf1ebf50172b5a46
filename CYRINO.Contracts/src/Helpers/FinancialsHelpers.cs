/*
 * Turns a flat list of SEC facts into annual and quarterly financial periods, with
 * trailing-twelve-month sums and ratio helpers on top. Build keeps facts whose form is in
 * SecConstants.SharesOutstandingForms and groups them by concept into ConceptValues. ConceptValues
 * sorts each concept's latest-filed values into instants, annual spans and quarter spans, and
 * derives missing quarters from cumulative totals. Period end dates come only from the concepts of
 * PeriodItems. BuildPeriod fills each item through Find, which tries an item's concepts in listed
 * order, and then AddComputed fills gaps, with Derived marking values that rest on subtraction.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Normalizes pooled SEC company-facts rows into tag-free quarter and annual
/// financial values.
/// </summary>
public static class FinancialsHelpers
{
  /// <summary>
  /// Days of slack allowed when matching dates: period starts, quarter adjacency, year-end lookup
  /// and the early-January fiscal year rollover.
  /// </summary>
  private const int DateTolerance = 7;
  /// <summary>
  /// Roughly a quarter of a year in days, used to turn the distance to a fiscal year end into a
  /// quarter count.
  /// </summary>
  private const double DaysPerQuarter = 91.31;

  /// <summary>
  /// Builds normalized periods from flattened SEC facts.
  /// </summary>
  public static FinancialsDto Build(IEnumerable<SecFactDto> facts, string? entityName = null)
  {
    var concepts = facts.Where(x => SecConstants.SharesOutstandingForms.Contains(x.Form)).GroupBy(x => x.Concept, StringComparer.Ordinal)
      .ToDictionary(x => x.Key, x => new ConceptValues(x), StringComparer.Ordinal);

    // These annual end dates also act as the fiscal year ends that number the quarters.
    var annualEnds = GetPeriodEnds(concepts, x => x.Annual);
    // Ends arrive newest first, so every list below is newest first; OfType drops the ends for
    // which BuildPeriod found no period item.
    var quarters =
      GetPeriodEnds(concepts, x => x.Quarters)
        .Select(end => BuildPeriod(concepts, end, annual: false, annualEnds))
        .OfType<FinancialPeriodDto>()
        .ToList();
    var annual = annualEnds
      .Select(end => BuildPeriod(concepts, end, annual: true, annualEnds))
      .OfType<FinancialPeriodDto>()
      .ToList();

    if (annual.Count == 0 && quarters.Count == 0)
    {
      return new FinancialsDto
      {
        Status = FinancialsStatus.NotFiled,
        EntityName = entityName
      };
    }

    // Take keeps the newest six years and eight quarters, while trailing twelve months reads the
    // full quarter list.
    return new FinancialsDto
    {
      Status = FinancialsStatus.Available,
      EntityName = entityName,
      Annual = annual.Take(6).ToList(),
      Quarterly = quarters.Take(8).ToList(),
      TrailingTwelveMonths = GetTrailingTwelveMonths(quarters)
    };
  }

  /// <summary>
  /// Sums the four most recent contiguous quarterly periods for supported flow
  /// values.
  /// </summary>
  public static Dictionary<FinancialItem, decimal> GetTrailingTwelveMonths(
    IReadOnlyList<FinancialPeriodDto> quarters
  )
  {
    // Every failed check returns this empty dictionary, never null.
    var values = new Dictionary<FinancialItem, decimal>();
    if (quarters.Count < 4)
    {
      return values;
    }

    var recent = quarters.Take(4).ToList();
    // Each quarter's start minus one day must land within 7 days of the next older quarter's end;
    // for example, a start of Apr 1 against an end of Mar 31 gives 0.
    for (var index = 0; index < 3; index++)
    {
      if (Math.Abs(recent[index].Start.DayNumber - 1 - recent[index + 1].End.DayNumber) > DateTolerance)
      {
        return values;
      }
    }

    // An inclusive span of Jan 1 to Dec 31 gives 365 and passes; a gap-ridden span over 380 days
    // is rejected.
    if (recent[0].End.DayNumber - recent[3].Start.DayNumber + 1 > 380)
    {
      return values;
    }

    // Only Flow items are summed, and an item missing from any of the four quarters is left out
    // rather than partly summed.
    foreach (var definition in FinancialsConstants.Items
               .Where(x => x.Kind == FinancialValueKind.Flow))
    {
      var amounts = recent.Select(x => x.Get(definition.Item)).ToList();
      if (amounts.All(x => x.HasValue))
      {
        values[definition.Item] = amounts.Sum(x => x!.Value);
      }
    }

    return values;
  }

  /// <summary>
  /// Divide needs a positive denominator, so zero or negative revenue or equity yields null. Return
  /// on equity is given only for annual periods, and debt-to-equity falls through to null when
  /// GetDebt finds no debt figures.
  /// </summary>
  public static double? GetRatio(FinancialRatio ratio, FinancialPeriodDto period)
  {
    var revenue = period.Get(FinancialItem.Revenue);
    var equity = period.Get(FinancialItem.Equity);

    return ratio switch
    {
      FinancialRatio.GrossMargin =>
        Divide(period.Get(FinancialItem.GrossProfit), revenue),
      FinancialRatio.OperatingMargin =>
        Divide(period.Get(FinancialItem.OperatingIncome), revenue),
      FinancialRatio.NetMargin =>
        Divide(period.Get(FinancialItem.NetIncome), revenue),
      FinancialRatio.FreeCashFlowMargin =>
        Divide(period.Get(FinancialItem.FreeCashFlow), revenue),
      FinancialRatio.ReturnOnEquity =>
        period.FiscalQuarter == null
          ? Divide(period.Get(FinancialItem.NetIncome), equity)
          : null,
      FinancialRatio.CurrentRatio =>
        Divide(period.Get(FinancialItem.CurrentAssets), period.Get(FinancialItem.CurrentLiabilities)),
      FinancialRatio.DebtToEquity when GetDebt(period) is { } debt =>
        Divide(debt, equity),
      _ => null
    };
  }

  /// <summary>
  /// Null only when both debt items are missing; a single missing side counts as zero, so current
  /// 10 with no long-term gives 10.
  /// </summary>
  public static decimal? GetDebt(FinancialPeriodDto period)
  {
    if (period.Get(FinancialItem.CurrentDebt) == null &&
        period.Get(FinancialItem.LongTermDebt) == null)
    {
      return null;
    }

    return (period.Get(FinancialItem.CurrentDebt) ?? 0m) +
           (period.Get(FinancialItem.LongTermDebt) ?? 0m);
  }

  /// <summary>
  /// Null unless both inputs are positive.
  /// </summary>
  public static double? GetMultiple(double? marketCap, decimal? amount)
  {
    return marketCap is > 0 && amount is > 0
      ? marketCap.Value / (double)amount.Value
      : null;
  }

  /// <summary>
  /// Periods ending Jan 1–7 belong to the prior year: an end of Jan 3 2021 gives 2020.
  /// </summary>
  public static int GetFiscalYear(DateOnly end)
  {
    return end.Month == 1 && end.Day <= DateTolerance ? end.Year - 1 : end.Year;
  }

  /// <summary>
  /// Takes the earliest year end on or after end minus 7 days. Otherwise it takes the latest known
  /// year end, or Dec 31 of the prior year, and rolls it forward. For an end of Jun 30 against Dec
  /// 31, 184/91.31 rounds to 2, giving quarter 2.
  /// </summary>
  public static (int Year, int Quarter) GetFiscalQuarter(
    DateOnly end,
    IReadOnlyCollection<DateOnly> yearEnds
  )
  {
    var earliest = end.AddDays(-DateTolerance);
    var closing = yearEnds.Where(x => x >= earliest).ToList();

    var yearEnd = closing.Count > 0
      ? closing.Min()
      : yearEnds.Count > 0
        ? yearEnds.Max()
        : new DateOnly(end.Year - 1, 12, 31);

    while (yearEnd < earliest)
    {
      yearEnd = yearEnd.AddYears(1);
    }

    var quarter = (int)Math.Round((yearEnd.DayNumber - end.DayNumber) / DaysPerQuarter);

    // Clamp keeps the quarter in 1–4 when the distance exceeds about three and a half quarters.
    return (GetFiscalYear(yearEnd), Math.Clamp(4 - quarter, 1, 4));
  }

  /// <summary>
  /// Collects the distinct end dates, newest first, of the PeriodItems concepts present; other
  /// items never create a period.
  /// </summary>
  private static List<DateOnly> GetPeriodEnds(
    Dictionary<string, ConceptValues> concepts,
    Func<ConceptValues, Dictionary<DateOnly, PeriodValue>> pick
  )
  {
    return FinancialsConstants.PeriodItems
      .SelectMany(item => GetDefinition(item).Concepts)
      .Where(concepts.ContainsKey)
      .SelectMany(x => pick(concepts[x]).Keys)
      .Distinct()
      .OrderByDescending(x => x)
      .ToList();
  }

  private static FinancialPeriodDto? BuildPeriod(
    Dictionary<string, ConceptValues> concepts,
    DateOnly end,
    bool annual,
    IReadOnlyCollection<DateOnly> yearEnds
  )
  {
    // The start comes from the first PeriodItem found with no start filter; every item is then
    // checked against it.
    DateOnly? start = null;
    foreach (var item in FinancialsConstants.PeriodItems)
    {
      var found = Find(concepts, GetDefinition(item), end, annual);
      if (found is { Start: var itemStart })
      {
        start = itemStart;
        break;
      }
    }

    if (start is not { } periodStart)
    {
      return null;
    }

    var period = new FinancialPeriodDto
    {
      Start = periodStart,
      End = end
    };

    if (annual)
    {
      period.FiscalYear = GetFiscalYear(end);
    }
    else
    {
      var fiscal = GetFiscalQuarter(end, yearEnds);
      period.FiscalYear = fiscal.Year;
      period.FiscalQuarter = fiscal.Quarter;
    }

    // Passing periodStart makes Find skip values whose start differs by more than 7 days.
    foreach (var definition in FinancialsConstants.Items)
    {
      var value = Find(concepts, definition, end, annual, periodStart);
      if (value is { } found)
      {
        period.Values[definition.Item] = found.Value;
        if (found.Derived)
        {
          period.Derived.Add(definition.Item);
        }
      }
    }

    // Runs last because it reads the values just filled.
    AddComputed(period);
    return period;
  }

  /// <summary>
  /// The first concept that matches wins. Instants match on end alone and are never derived, and
  /// only Flow items accept quarters derived by subtraction.
  /// </summary>
  private static PeriodValue? Find(
    Dictionary<string, ConceptValues> concepts,
    FinancialItemDefinitionDto definition,
    DateOnly end,
    bool annual,
    DateOnly? start = null
  )
  {
    foreach (var concept in definition.Concepts)
    {
      if (!concepts.TryGetValue(concept, out var values))
      {
        continue;
      }

      if (definition.Kind == FinancialValueKind.Instant)
      {
        if (values.Instants.TryGetValue(end, out var instant))
        {
          return new PeriodValue(end, instant, false);
        }
        continue;
      }

      var map = annual ? values.Annual : values.Quarters;
      if (!map.TryGetValue(end, out var period))
      {
        continue;
      }

      if (definition.Kind != FinancialValueKind.Flow && period.Derived)
      {
        continue;
      }

      if (start is { } periodStart &&
          Math.Abs(period.Start.DayNumber - periodStart.DayNumber) > DateTolerance)
      {
        continue;
      }

      return period;
    }

    return null;
  }

  /// <summary>
  /// Gross profit and total liabilities are filled only when missing, but free cash flow is
  /// overwritten whenever operating cash flow and capex exist. Liabilities and equity of 500 with
  /// equity of 200 gives liabilities of 300.
  /// </summary>
  private static void AddComputed(FinancialPeriodDto period)
  {
    if (period.Get(FinancialItem.GrossProfit) == null &&
        period.Get(FinancialItem.Revenue) is { } revenue &&
        period.Get(FinancialItem.CostOfRevenue) is { } cost)
    {
      SetComputed(period, FinancialItem.GrossProfit, revenue - cost,
        FinancialItem.Revenue, FinancialItem.CostOfRevenue);
    }

    if (period.Get(FinancialItem.OperatingCashFlow) is { } operatingCashFlow &&
        period.Get(FinancialItem.CapitalExpenditure) is { } capitalExpenditure)
    {
      SetComputed(period, FinancialItem.FreeCashFlow,
        operatingCashFlow - capitalExpenditure,
        FinancialItem.OperatingCashFlow, FinancialItem.CapitalExpenditure);
    }

    if (period.Get(FinancialItem.TotalLiabilities) == null &&
        period.Get(FinancialItem.LiabilitiesAndEquity) is { } total &&
        period.Get(FinancialItem.Equity) is { } equity)
    {
      SetComputed(period, FinancialItem.TotalLiabilities, total - equity);
    }
  }

  /// <summary>
  /// The result is marked derived if any input is; total liabilities passes no inputs, so it is
  /// never marked.
  /// </summary>
  private static void SetComputed(
    FinancialPeriodDto period,
    FinancialItem item,
    decimal value,
    params FinancialItem[] inputs
  )
  {
    period.Values[item] = value;
    if (inputs.Any(period.Derived.Contains))
    {
      period.Derived.Add(item);
    }
  }

  /// <summary>
  /// A null denominator fails the lifted comparison; the division runs in decimal before conversion
  /// to double.
  /// </summary>
  private static double? Divide(decimal? numerator, decimal? denominator)
  {
    return numerator != null && denominator > 0
      ? (double)(numerator.Value / denominator.Value)
      : null;
  }

  /// <summary>
  /// First throws if the item has no definition.
  /// </summary>
  private static FinancialItemDefinitionDto GetDefinition(FinancialItem item)
  {
    return FinancialsConstants.Items.First(x => x.Item == item);
  }

  /// <summary>
  /// Inclusive count: Jan 1 to Mar 31 2023 gives 90.
  /// </summary>
  private static int GetDays(DateOnly start, DateOnly end)
  {
    return end.DayNumber - start.DayNumber + 1;
  }

  /// <summary>
  /// Derived is true only for quarters computed as the difference of two cumulative values.
  /// </summary>
  private readonly record struct PeriodValue(
    DateOnly Start,
    decimal Value,
    bool Derived
  );

  private sealed class ConceptValues
  {
    public ConceptValues(IEnumerable<SecFactDto> facts)
    {
      // For repeated start/end pairs, the most recently filed value wins.
      var latest = facts
        .GroupBy(x => new { x.Start, x.End })
        .Select(x => x.OrderByDescending(f => f.Filed).First())
        .ToList();

      foreach (var instant in latest.Where(x => x.Start == null))
      {
        Instants[instant.End] = instant.Value;
      }

      var flows = latest.Where(x => x.Start != null).ToList();
      foreach (var flow in flows)
      {
        var days = GetDays(flow.Start!.Value, flow.End);
        var value = new PeriodValue(flow.Start.Value, flow.Value, false);
        // Spans of 350–380 days are annual and 80–100 are quarters; others, such as six-month
        // totals, serve only the derivation below.
        if (days is >= 350 and <= 380)
        {
          Annual[flow.End] = value;
        }
        else if (days is >= 80 and <= 100)
        {
          Quarters[flow.End] = value;
        }
      }

      // Facts sharing a start form a cumulative year-to-date series. Ends 80–100 days apart give a
      // quarter, for example 480 at nine months minus 300 at six months gives 180 starting Jul 1.
      // Reported quarters keep priority.
      foreach (var group in flows.GroupBy(x => x.Start))
      {
        var sequence = group
          .Where(x => GetDays(x.Start!.Value, x.End) <= 380)
          .OrderBy(x => x.End)
          .ToList();

        for (var index = 1; index < sequence.Count; index++)
        {
          var previous = sequence[index - 1];
          var current = sequence[index];
          var span = current.End.DayNumber - previous.End.DayNumber;

          if (span is >= 80 and <= 100 && !Quarters.ContainsKey(current.End))
          {
            Quarters[current.End] = new PeriodValue(
              previous.End.AddDays(1),
              current.Value - previous.Value,
              true);
          }
        }
      }
    }

    /// <summary>
    /// These maps are keyed by period end date.
    /// </summary>
    public Dictionary<DateOnly, PeriodValue> Annual { get; } = new();
    public Dictionary<DateOnly, PeriodValue> Quarters { get; } = new();
    public Dictionary<DateOnly, decimal> Instants { get; } = new();
  }
}
