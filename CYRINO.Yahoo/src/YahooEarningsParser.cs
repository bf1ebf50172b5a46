/*
 * Turns one earnings-calendar HTML page into result rows for a given day, plus the paging range
 * the page reports. Parse splits the page into rows with RowPattern and each row into named cells
 * with CellPattern, cleaning the text through Clean before ParseNumber reads figures. Rows lacking
 * a ticker or an actual-EPS cell are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Yahoo
{
    public static partial class YahooEarningsParser
    {
        public static YahooEarningsPageDto Parse(string html, DateOnly day)
        {
            var rows = new List<EarningsResultDto>();
            // Counts every matched row, usable or not, for the empty-page check after the loop.
            var rowCount = 0;

            foreach (Match row in RowPattern().Matches(html))
            {
                rowCount++;

                // Cell names match case-insensitively, and duplicate names in one row make
                // ToDictionary throw.
                Dictionary<string, string> values = CellPattern()
                    .Matches(row.Groups["body"].Value)
                    .ToDictionary(
                        match => match.Groups["name"].Value,
                        match => Clean(match.Groups["body"].Value),
                        StringComparer.OrdinalIgnoreCase);

                if (values.TryGetValue("ticker", out string? symbol)
                    && symbol.Length > 0
                    && values.ContainsKey("epsactual"))
                {
                    // Surprise is read only when EPS parsed, so a row without an actual figure
                    // gets null for both.
                    decimal? eps = ParseNumber(values["epsactual"]);

                    rows.Add(new EarningsResultDto
                    {
                        Symbol = symbol.ToUpperInvariant(),
                        Date = day,
                        EpsActual = eps,
                        EpsSurprisePercent = eps != null ? ParseNumber(values.GetValueOrDefault("epssurprisepct")) : (decimal?)null,
                        Source = "Yahoo Finance",
                    });
                }
            }

            // Having no usable rows is an error unless no row matched and no table tag appears;
            // the message quotes the first row, or else the page.
            if (rows.Count == 0 && (rowCount > 0 || html.Contains("<table", StringComparison.Ordinal)))
                throw new YahooServiceException(CalendarValidationCodes.YahooEarningsPageContainsNoUsableRows.GetValidationMessage(CalendarHelpers.GetSnippet(rowCount > 0 ? RowPattern().Match(html).Value : html)), null);

            // A footer of "1 - 25 of 130" gives First 1 and Total 130; without a match both are 0.
            Match range = RangePattern().Match(html);
            return new YahooEarningsPageDto
            {
                Rows = rows,
                First = range.Success ? int.Parse(range.Groups["first"].Value) : 0,
                Total = range.Success ? int.Parse(range.Groups["total"].Value) : 0,
            };
        }

        /// <summary>
        /// Leading plus signs are removed, so "+12.5" reaches ParseFigure as "12.5".
        /// </summary>
        private static decimal? ParseNumber(string? text) => CalendarHelpers.ParseFigure(text?.Trim().TrimStart('+'));

        /// <summary>
        /// Tags become spaces before entity decoding, so encoded angle brackets stay as text.
        /// </summary>
        private static string Clean(string html) => WebUtility.HtmlDecode(TagPattern().Replace(html, " ")).Replace('\u00A0', ' ').Trim();

        [GeneratedRegex("<tr\\b[^>]*data-testid=\"data-table-v2-row\"[^>]*>(?<body>.*?)</tr>", RegexOptions.Singleline)]
        private static partial Regex RowPattern();

        [GeneratedRegex("<td\\b[^>]*data-testid-cell=\"(?<name>[^\"]+)\"[^>]*>(?<body>.*?)</td>", RegexOptions.Singleline)]
        private static partial Regex CellPattern();

        [GeneratedRegex("<[^>]+>")]
        private static partial Regex TagPattern();

        [GeneratedRegex("class=\"total[^\"]*\">\\s*(?<first>\\d+)\\s*-\\s*(?<last>\\d+)\\s+of\\s+(?<total>\\d+)")]
        private static partial Regex RangePattern();
    }
}
