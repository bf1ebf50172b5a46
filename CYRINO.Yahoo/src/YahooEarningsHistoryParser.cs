using System.Globalization;
using System.Text.RegularExpressions;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Yahoo
{
    public static partial class YahooEarningsParser
    {
        private static readonly TimeZoneInfo NewYork = TimeZoneInfo.TryFindSystemTimeZoneById("America/New_York", out var zone) ? zone : TimeZoneInfo.Utc;

        /// <summary>
        /// A symbol's earnings page: one report per row, dated on the New York day of its start time
        /// (BMO/AMC give the session). No table means no history; a table without usable rows throws.
        /// </summary>
        public static IReadOnlyList<EarningsReportDto> ParseHistory(string html, string symbol)
        {
            var reports = new List<EarningsReportDto>();
            var rowCount = 0;
            foreach (Match row in RowPattern().Matches(html))
            {
                rowCount++;
                Dictionary<string, string> values = CellPattern().Matches(row.Groups["body"].Value)
                    .ToDictionary(match => match.Groups["name"].Value, match => Clean(match.Groups["body"].Value), StringComparer.OrdinalIgnoreCase);
                if (!DateTimeOffset.TryParse(values.GetValueOrDefault("startdatetime"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset at))
                    continue;

                decimal? eps = ParseNumber(values.GetValueOrDefault("epsactual"));
                reports.Add(new EarningsReportDto
                {
                    Symbol = symbol,
                    Date = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, NewYork).DateTime),
                    Time = CalendarHelpers.ParseTime(values.GetValueOrDefault("startdatetimetype") ?? string.Empty),
                    ReportedAt = at,
                    EpsEstimate = ParseNumber(values.GetValueOrDefault("epsestimate")),
                    EpsActual = eps,
                    EpsSurprisePercent = eps != null ? ParseNumber(values.GetValueOrDefault("epssurprisepct")) : null,
                });
            }

            if (reports.Count == 0 && (rowCount > 0 || html.Contains("<table", StringComparison.Ordinal)))
                throw new YahooServiceException(CalendarValidationCodes.YahooEarningsPageContainsNoUsableRows.GetValidationMessage(CalendarHelpers.GetSnippet(rowCount > 0 ? RowPattern().Match(html).Value : html)), null);
            return reports;
        }
    }
}
