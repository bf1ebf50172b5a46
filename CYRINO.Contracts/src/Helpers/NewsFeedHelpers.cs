/*
 * Turns registered news feeds and their raw items into provider descriptions, request URLs and
 * news headlines. Feed definitions come from FeedNewsConstants.Feeds. ToHeadline is the main path:
 * it cleans the item title, gathers symbols, and for SEC feeds parses the title, drops excluded
 * forms, maps the CIK to tickers from an InvertTickerCiks result and rebuilds the headline through
 * FormatSecHeadline. Symbols are compared and stored in the upper-case hyphenated form from
 * ToFeedSymbol. ParseSecFilingIndex separately scrapes a filing index page into text lines and a
 * main document link.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Feeds;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>URL building, parsing and normalization for news feeds</summary>
public static partial class NewsFeedHelpers
{
	/// <summary>Finds registered feed by code</summary>
	public static NewsFeedDefinitionDto? FindFeed(this string providerCode) =>
		FeedNewsConstants.Feeds.FirstOrDefault(x => x.Code == providerCode);

	/// <summary>Capabilities of feed</summary>
	public static NewsSourceCapabilities GetCapabilities(NewsFeedDefinitionDto feed)
	{
		// Every feed gets live, history and article support; the two checks below only add flags.
		var capabilities = NewsSourceCapabilities.Live | NewsSourceCapabilities.History | NewsSourceCapabilities.Articles;
		if (feed.BroadUrls.Count > 0)
			capabilities |= NewsSourceCapabilities.BroadTape;
		// A feed can serve a symbol either through a per-symbol URL or by tagging symbols found in
		// item text.
		if (feed.SymbolUrl != null || feed.TagsSymbols)
			capabilities |= NewsSourceCapabilities.BySymbol;
		return capabilities;
	}

	/// <summary>Provider DTO for client UI</summary>
	public static NewsProviderDto ToProvider(NewsFeedDefinitionDto feed) => new()
	{
		SourceId = "lt",
		Code = feed.Code,
		Name = feed.Name,
		Capabilities = GetCapabilities(feed),
		SelectedByDefault = feed.SelectedByDefault,
	};

	/// <summary>Feeds for background broad tape loop</summary>
	public static IReadOnlyList<NewsFeedDefinitionDto> GetBackgroundFeeds()
	{
		// Copies into a new list, so callers get their own list rather than a live query; only
		// default-selected feeds with at least one broad URL qualify.
		return new List<NewsFeedDefinitionDto>(FeedNewsConstants.Feeds.Where(x => x.SelectedByDefault && x.BroadUrls.Count > 0));
	}

	/// <summary>Normalizes symbol to feed form (upper case, dots and spaces as hyphens)</summary>
	public static string ToFeedSymbol(this string symbol) => symbol.Trim().ToUpperInvariant().Replace(' ', '-').Replace('.', '-');

	/// <summary>True if two symbols is same symbol</summary>
	public static bool IsSameSymbol(string a, string b) => a.Length > 0 && b.Length > 0 && ToFeedSymbol(a) == ToFeedSymbol(b);

	/// <summary>True if headline is about symbol</summary>
	public static bool IsAbout(this NewsHeadlineDto headline, string symbol) =>
		IsSameSymbol(headline.Symbol, symbol) || headline.Symbols.Any(x => IsSameSymbol(x, symbol));

	/// <summary>Builds instrument url of feed, or null if feed has no instrument feed</summary>
	public static string? BuildSymbolUrl(NewsFeedDefinitionDto feed, string symbol, int? cik, DateTimeOffset? before)
	{
		// Feeds without a per-symbol URL template cannot be queried by symbol.
		if (feed.SymbolUrl == null)
			return null;
		// SEC templates take a zero-padded CIK and an optional date instead of a ticker, so a
		// missing CIK means no URL. For example, CIK 1234 becomes "0000001234", and a null date
		// fills the second placeholder with an empty string.
		if (feed.Kind == NewsFeedKind.Sec)
		{
			if (cik == null)
				return null;
			return string.Format(CultureInfo.InvariantCulture, feed.SymbolUrl, cik.Value.ToString("D10", CultureInfo.InvariantCulture),
				before?.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) ?? string.Empty);
		}
		// Other feeds get the normalized symbol, escaped for the URL: " brk.b " becomes "BRK-B".
		return string.Format(CultureInfo.InvariantCulture, feed.SymbolUrl, Uri.EscapeDataString(ToFeedSymbol(symbol)));
	}

	/// <summary>Inverts tickers to CIK map (one company has many tickers)</summary>
	public static IReadOnlyDictionary<int, IReadOnlyList<string>> InvertTickerCiks(IReadOnlyDictionary<string, int> tickerCiks) => tickerCiks
		.GroupBy(x => x.Value)
		.ToDictionary(x => x.Key, x => (IReadOnlyList<string>)[.. x.Select(y => y.Key).Order(StringComparer.Ordinal)]);

	/// <summary>Finds all exchange tickers in text (1–5 letters, must have exchange prefix)</summary>
	public static IReadOnlyList<string> ExtractTickers(string? text)
	{
		if (string.IsNullOrEmpty(text))
			return Array.Empty<string>();
		var result = new List<string>();
		// Only tickers after an exchange prefix match, so capitalised words in plain prose are not
		// taken as symbols.
		foreach (Match match in ExchangeTickerRegex().Matches(text))
		{
			// Normalizing before the duplicate check makes "NYSE: BRK.B" and "NYSE:BRK-B" count
			// once, as "BRK-B".
			var ticker = ToFeedSymbol(match.Groups["ticker"].Value);
			if (!result.Contains(ticker))
				result.Add(ticker);
		}
		return result;
	}

	/// <summary>Parses SEC title like "{form} - {company} ({cik}) ({filer})" into form, company, CIK and description</summary>
	public static (string Form, string? Company, int? Cik, string? Description) ParseSecTitle(string title)
	{
		// The lazy form group stops at the first hyphen that has whitespace on both sides, so
		// "10-K - Example Corp (0000001234) (Filer)" gives form "10-K" and keeps the hyphen inside
		// the form.
		var match = SecTitleRegex().Match(title);
		if (!match.Success)
			return (title.Trim(), null, null, null);
		var form = match.Groups["form"].Value.Trim();
		var rest = match.Groups["rest"].Value.Trim();
		var companyMatch = SecCompanyRegex().Match(rest);
		// If the remainder has no trailing "(digits)" group, it is kept as a description instead
		// of a company.
		if (!companyMatch.Success)
			return (form, null, null, rest.Length > 0 ? rest : null);
		// For the example above this yields company "Example Corp" and CIK 1234; leading zeros
		// vanish in the parse.
		return (form, companyMatch.Groups["name"].Value.Trim(), int.Parse(companyMatch.Groups["cik"].Value, CultureInfo.InvariantCulture), null);
	}

	/// <summary>True if form is SEC form excluded from feed (or its amendment)</summary>
	public static bool IsExcludedSecForm(string form)
	{
		var value = form.Trim();
		// Amendments are judged by their base form: "10-Q/A" is checked as "10-Q".
		if (value.EndsWith("/A", StringComparison.OrdinalIgnoreCase))
			value = value[..^2];
		return FeedNewsConstants.SecExcludedForms.Contains(value);
	}

	/// <summary>True if cached headline must be excluded (stale cache of excluded SEC form)</summary>
	public static bool IsExcludedSecHeadline(this NewsHeadlineDto headline)
	{
		// Only headlines from this source's SEC feed are checked.
		if (headline.SourceId != "lt" || headline.ProviderCode != "SEC")
			return false;
		// Built headlines have the form "subject form: details", so the form is the last word or
		// two before the first ": ". For "Example Corp SC 13D: …" both "13D" and "SC 13D" are
		// tested, which covers forms that contain a space.
		var separator = headline.Headline.IndexOf(": ", StringComparison.Ordinal);
		var prefix = separator < 0 ? headline.Headline : headline.Headline[..separator];
		var parts = prefix.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		return parts.Length > 0 && (IsExcludedSecForm(parts[^1]) ||
			(parts.Length > 1 && IsExcludedSecForm(parts[^2] + " " + parts[^1])));
	}

	/// <summary>True if time is within retention window</summary>
	public static bool IsWithinRetention(this DateTimeOffset time, DateTimeOffset now, int retentionDays) => retentionDays <= 0 || time >= now.AddDays(-retentionDays);

	/// <summary>8-K items from summary (Item 1.01 Entry into a Material Agreement, ...)</summary>
	public static IReadOnlyList<string> GetSecItems(string? summary)
	{
		if (summary == null)
			return Array.Empty<string>();
		var result = new List<string>();
		// Collects item numbers such as "2.02" in first-seen order, skipping repeats; "Item 2.02 …
		// Item 9.01 … Item 2.02" gives ["2.02", "9.01"].
		foreach (Match match in SecItemRegex().Matches(summary))
		{
			var item = match.Groups[1].Value;
			if (!result.Contains(item))
				result.Add(item);
		}
		return result;
	}

	/// <summary>Formats final headline of SEC filing</summary>
	public static string FormatSecHeadline(string form, string? company, IReadOnlyList<string> tickers, IReadOnlyList<string> items, string? description)
	{
		// With no company, the tickers alone are the subject; otherwise they follow in
		// parentheses, e.g. "Example Corp (ABC, ABCD)".
		var subject = company == null ? string.Join(", ", tickers) : tickers.Count > 0 ? company + " (" + string.Join(", ", tickers) + ")" : company;
		// Item 9.01 is always dropped; other items use their name from SecItemNames when present,
		// else the bare number.
		var names = items.Where(x => x != "9.01").Select(x => FeedNewsConstants.SecItemNames.TryGetValue(x, out var name) ? name : x).ToList();
		// Item names take precedence, and the parsed description is used only when no items
		// remain.
		var tail = names.Count > 0 ? string.Join(", ", names) : description;
		var head = subject.Length > 0 ? subject + " " + form : form;
		// An empty subject gives just the form, and an empty tail gives no ": " suffix.
		return tail == null || tail.Length == 0 ? head : head + ": " + tail;
	}

	/// <summary>Converts feed item to news headline</summary>
	public static NewsHeadlineDto? ToHeadline(NewsFeedDefinitionDto feed, FeedItemDto item, string? symbol, IReadOnlyDictionary<int, IReadOnlyList<string>>? cikTickers, DateTimeOffset now)
	{
		// Falls back to the URL as the identifier; an item with neither, or with a blank title
		// after cleaning, yields null.
		var articleId = item.Id.Length > 0 ? item.Id : (item.Url ?? string.Empty);
		var title = CleanText(item.Title);
		if (articleId.Length == 0 || title.Length == 0)
			return null;
		var symbols = new List<string>();
		// The requested symbol goes in first, so it becomes the headline's primary Symbol.
		if (symbol != null && symbol.Length > 0)
			symbols.Add(ToFeedSymbol(symbol));
		var headline = title;
		if (feed.Kind == NewsFeedKind.Sec)
		{
			var parsed = ParseSecTitle(title);
			// Excluded SEC forms produce no headline at all.
			if (IsExcludedSecForm(parsed.Form))
				return null;
			if (parsed.Cik != null && cikTickers != null && cikTickers.TryGetValue(parsed.Cik.Value, out var tickers))
				symbols.AddRange(tickers);
			// Without a parsed company, only one symbol names the subject: the requested symbol or
			// else the first CIK ticker.
			headline = FormatSecHeadline(parsed.Form, parsed.Company, parsed.Company == null ? symbols.Take(1).ToList() : symbols.Distinct().ToList(),
				GetSecItems(item.Summary), parsed.Description);
		}
		// Item symbols containing ':' are skipped; the rest are normalized.
		symbols.AddRange(item.Symbols.Where(x => !x.Contains(':')).Select(ToFeedSymbol));
		// Tagging feeds also scan the raw title and summary for exchange-prefixed tickers.
		if (feed.TagsSymbols)
			symbols.AddRange(ExtractTickers(item.Title + " " + item.Summary));
		symbols = symbols.Distinct().ToList();
		return new NewsHeadlineDto
		{
			SourceId = "lt",
			ProviderCode = feed.Code,
			ArticleId = articleId,
			Time = (item.Time ?? now).ToUniversalTime(),
			Headline = headline,
			Summary = TrimSummary(item.Summary),
			Url = item.Url,
			Symbol = symbols.FirstOrDefault() ?? string.Empty,
			Symbols = symbols,
		};
	}

	/// <summary>Trims long summary</summary>
	public static string? TrimSummary(string? summary)
	{
		if (string.IsNullOrWhiteSpace(summary))
			return null;
		var value = summary.Trim();
		// Summaries longer than 1500 characters are cut to 1500 plus an ellipsis, giving 1501
		// characters.
		return value.Length <= 1500 ? value : value[..1500] + "…";
	}

	/// <summary>Parses SEC filing index page: structured data of filing and main document url</summary>
	public static (string? Text, string? Document) ParseSecFilingIndex(string html, string pageUrl)
	{
		var lines = new List<string>();
		var form = SecFormNameRegex().Match(html);
		if (form != null && form.Success)
			lines.Add(CleanText(TagRegex().Replace(form.Groups[1].Value, " ")));
		foreach (Match match in SecInfoRegex().Matches(html))
		{
			var head = CleanText(match.Groups["head"].Value);
			// Line breaks become newlines before decoding, so a multi-line value such as an
			// address splits into separate cleaned lines, and blank lines are dropped.
			var values = WebUtility.HtmlDecode(BreakRegex().Replace(match.Groups["value"].Value, "\n")).Split('\n')
				.Select(CleanText)
				.Where(x => x.Length > 0)
				.ToList();
			// One value gives "Head: value"; several give a header line followed by indented
			// values.
			if (values.Count == 1)
				lines.Add(head + ": " + values[0]);
			else if (values.Count > 1)
			{
				lines.Add(head + ":");
				lines.AddRange(values.Select(x => "  " + x));
			}
		}
		string? document = null;
		var documentLines = new List<string>();
		foreach (Match row in TableRowRegex().Matches(html))
		{
			var cells = TableCellRegex().Matches(row.Groups[1].Value).Select(x => x.Groups[1].Value).ToList();
			// Rows need at least four cells: description in cell 1, link in cell 2 and type in
			// cell 3; shorter rows, such as header rows, are skipped.
			if (cells.Count >= 4)
			{
				var description = CleanText(TagRegex().Replace(cells[1], " "));
				var type = CleanText(TagRegex().Replace(cells[3], " "));
				var link = HrefRegex().Match(cells[2]);
				var href = link.Success ? WebUtility.HtmlDecode(link.Groups[1].Value) : null;
				if (type.Length > 0 || description.Length > 0)
				{
					documentLines.Add(description.Length > 0 && description != type ? "  " + type + " — " + description : "  " + type);
					// Only the first row whose type is in SecPressReleaseTypes, ignoring case, and
					// whose link ends in ".htm" sets the document. The "/ix?doc=" prefix is
					// removed so the link points straight at the file, and it is resolved against
					// the page URL.
					if (document == null && href != null && FeedNewsConstants.SecPressReleaseTypes.Contains(type, StringComparer.OrdinalIgnoreCase) &&
						href.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
						document = new Uri(new Uri(pageUrl), href.Replace("/ix?doc=", "")).ToString();
				}
			}
		}
		if (documentLines.Count > 0)
		{
			lines.Add(string.Empty);
			lines.Add("Documents:");
			lines.AddRange(documentLines);
		}
		// Text is an empty string rather than null when nothing matched.
		return (string.Join('\n', lines), document);
	}

	/// <summary>Decodes entities, collapses spaces</summary>
	static string CleanText(string text) => WhitespaceRegex().Replace(WebUtility.HtmlDecode(text), " ").Trim();

	/// <summary>Stock exchange names</summary>
	const string ExchangeNames = @"NYSE American|NYSE Arca|NYSE MKT|NYSE|NASDAQ(?:\s?(?:GS|GM|CM))?|Nasdaq(?:\s?(?:GS|GM|CM))?|AMEX|Cboe BZX|CBOE";

	// Exchange tickers: 1–5 letters with optional class suffix (BRK.A), must have exchange prefix
	[GeneratedRegex(@"\b(?:" + ExchangeNames + @")\s*:\s*(?<ticker>[A-Z]{1,5}(?:[.\-][A-Z]{1,2})?)\b")]
	private static partial Regex ExchangeTickerRegex();

	[GeneratedRegex(@"^(?<form>[^\s].*?)\s+-\s+(?<rest>.*)$")]
	private static partial Regex SecTitleRegex();

	/// <summary>
	/// The name runs lazily up to the first "(digits)" group that is followed only by further
	/// parenthesized groups up to the end.
	/// </summary>
	[GeneratedRegex(@"^(?<name>.+?)\s*\((?<cik>\d{1,10})\)(?:\s*\([^)]*\))*$")]
	private static partial Regex SecCompanyRegex();

	/// <summary>
	/// Only the number is captured, so item titles in the summary are not part of the result.
	/// </summary>
	[GeneratedRegex(@"Item\s+(\d+\.\d+)")]
	private static partial Regex SecItemRegex();

	[GeneratedRegex(@"<div\s+id=""formName"">(.*?)</div>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
	private static partial Regex SecFormNameRegex();

	[GeneratedRegex(@"<div\s+class=""infoHead"">(?<head>.*?)</div>\s*<div\s+class=""info"">(?<value>.*?)</div>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
	private static partial Regex SecInfoRegex();

	[GeneratedRegex(@"<tr[^>]*>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
	private static partial Regex TableRowRegex();

	[GeneratedRegex(@"<td[^>]*>(.*?)</td>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
	private static partial Regex TableCellRegex();

	[GeneratedRegex(@"href=""([^""]+)""", RegexOptions.IgnoreCase)]
	private static partial Regex HrefRegex();

	[GeneratedRegex(@"<\s*br\s*/?\s*>", RegexOptions.IgnoreCase)]
	private static partial Regex BreakRegex();

	/// <summary>
	/// Tags are replaced with spaces instead of removed, so text from adjacent cells stays
	/// separated until CleanText collapses the spaces.
	/// </summary>
	[GeneratedRegex(@"<[^>]*>")]
	private static partial Regex TagRegex();

	[GeneratedRegex(@"\s+")]
	private static partial Regex WhitespaceRegex();
}
