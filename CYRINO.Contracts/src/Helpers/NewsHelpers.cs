/*
 * Static helpers for a news feed: they parse headline metadata, build identity keys, and merge or
 * insert headlines in newest-first order. They also suppress the same story arriving from other
 * providers within a time window, match alerts and searches, and save per-source provider
 * selections. Other helpers resolve broad-tape contracts, turn article bodies into plain text, and
 * extract tickers and resolve them through a shared lookup cache. GetKey drives deduplication in
 * Merge, Insert and MergeStories. IsRepeatedStory and ForgetStory share one story dictionary, so a
 * caller must pass the same instance to both.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static partial class NewsHelpers
{
    /// <summary>
    /// A null size gives 13; any other value is clamped into 10..20, so 25 becomes 20 and 8 becomes
    /// 10.
    /// </summary>
    public static int ClampFontSize(int? fontSize) => fontSize is { } value ? Math.Clamp(value, 10, 20) : 13;

    /// <summary>
    /// Strips the braces and splits on ':', then reads alternating key/value pairs. For example,
    /// "{L:en:K:0.5:C:0.9}" gives the pairs (L,en), (K,0.5) and (C,0.9). A trailing key with no
    /// value is skipped by the loop bound, unknown keys are ignored, and null input yields an empty
    /// DTO.
    /// </summary>
    public static NewsExtraDataDto ParseExtraData(string extraData)
    {
        var result = new NewsExtraDataDto();
        var values = (extraData ?? string.Empty).Trim().Trim('{', '}').Split(':');

        for (var i = 0; i + 1 < values.Length; i += 2)
        {
            var value = values[i + 1].Trim();
            switch (values[i].Trim())
            {
                case "L":
                    // An empty language leaves the DTO's default in place, while unparseable K or
                    // C values become null.
                    if (value.Length > 0)
                        result.Language = value;
                    break;
                case "K":
                    result.Sentiment = ParseNumber(value);
                    break;
                case "C":
                    result.Confidence = ParseNumber(value);
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Identity of one headline across merges; Merge, Insert and MergeStories deduplicate on this
    /// string.
    /// </summary>
    public static string GetKey(this NewsHeadlineDto headline) => $"{headline.SourceId}|{headline.ProviderCode}|{headline.ArticleId}";

    public static string GetProviderKey(NewsProviderDto provider) => GetProviderKey(provider.SourceId, provider.Code);

    /// <summary>
    /// The "source:code" string that is stored in saved provider selections and checked by
    /// IsProviderSelected.
    /// </summary>
    public static string GetProviderKey(string sourceId, string providerCode) => $"{sourceId}:{providerCode}";

    public static void AddToIndex(ISet<string> symbols, ISet<string> providerKeys, NewsHeadlineDto headline)
    {
        providerKeys.Add(GetProviderKey(headline.SourceId, headline.ProviderCode));

        // An empty primary symbol is skipped, but every entry of the symbol list is indexed in
        // feed form.
        if (headline.Symbol.Length > 0)
            symbols.Add(NewsFeedHelpers.ToFeedSymbol(headline.Symbol));

        foreach (var symbol in headline.Symbols)
            symbols.Add(NewsFeedHelpers.ToFeedSymbol(symbol));
    }

    public static WidgetCategory GetSourceCategory(string sourceId) => sourceId == "ibkr" ? WidgetCategory.Ibkr : WidgetCategory.Tools;

    /// <summary>
    /// Any source other than the two listed falls to the last label.
    /// </summary>
    public static string GetSourceTip(string sourceId, string providerCode) => sourceId switch
    {
        "lt" => $"{providerCode} · Limitless Workstation feed",
        "x" => $"{providerCode} · X",
        _ => $"{providerCode} · IB",
    };

    /// <summary>
    /// Codes for one source, in first-seen order with duplicates removed.
    /// </summary>
    public static IReadOnlyList<string> GetProviderCodes(this IEnumerable<NewsProviderDto> providers, string sourceId) => [.. providers.Where(x => x.SourceId == sourceId).Select(x => x.Code).Distinct()];

    public static List<NewsHeadlineDto> Merge(IEnumerable<NewsHeadlineDto> first, IEnumerable<NewsHeadlineDto> second, int max)
    {
        var keys = new HashSet<string>();
        // Deduplication runs before sorting, so when both inputs hold the same key, the copy from
        // the first sequence is kept. The side-effecting Where is enumerated once, by the
        // collection expression.
        return [.. first.Concat(second).Where(x => keys.Add(GetKey(x))).OrderByDescending(x => x.Time).Take(max)];
    }

    /// <summary>
    /// Returns -1 without touching the list when the key is already present, otherwise the index
    /// used. The key set must mirror the list's contents.
    /// </summary>
    public static int Insert(List<NewsHeadlineDto> newestFirst, ISet<string> keys, NewsHeadlineDto headline)
    {
        if (!keys.Add(GetKey(headline)))
            return -1;

        var index = GetInsertIndex(newestFirst, x => x.Time, headline.Time);
        newestFirst.Insert(index, headline);
        return index;
    }

    /// <summary>
    /// Binary search over a list sorted newest first, returning the first index whose time is
    /// strictly older. Equal times therefore land after existing ones. For times [10,8,8,5] and
    /// time 8, mid 2 moves lo to 3, then mid 3 sets hi to 3, and the result is 3.
    /// </summary>
    public static int GetInsertIndex<T>(this IReadOnlyList<T> newestFirst, Func<T, DateTimeOffset> getTime, DateTimeOffset time)
    {
        var lo = 0;
        var hi = newestFirst.Count;
        while (lo < hi)
        {
            var mid = (lo + hi) / 2;
            if (getTime(newestFirst[mid]) >= time)
                lo = mid + 1;
            else
                hi = mid;
        }

        return lo;
    }

    /// <summary>
    /// Lowercases the headline, splits on runs of non-letters and non-digits, and joins with single
    /// spaces. "Apple, Inc. UP 5%!" becomes "apple inc up 5", so headlines that differ only in case
    /// or punctuation share a key.
    /// </summary>
    public static string GetStoryKey(NewsHeadlineDto headline) => string.Join(' ', NonWordRegex().Split(headline.Headline.ToLowerInvariant()).Where(x => x.Length > 0));

    /// <summary>
    /// True when the same story key was already recorded from a different source and provider
    /// within the window, in either direction. A repeat is not recorded. Same-provider copies are
    /// never treated as repeats and are recorded. For example, with a 5 minute window, A at 10:00
    /// is recorded; B at 10:03 returns true; A again at 10:03 returns false.
    /// </summary>
    public static bool IsRepeatedStory(IDictionary<string, List<(DateTimeOffset Time, string Provider)>> stories, NewsHeadlineDto headline, TimeSpan window)
    {
        var key = GetStoryKey(headline);
        // A headline with no letters or digits is neither recorded nor suppressed.
        if (key.Length == 0)
            return false;

        // ForgetStory rebuilds this same "source|code" form to find the entry again.
        var provider = headline.SourceId + "|" + headline.ProviderCode;
        if (!stories.TryGetValue(key, out var occurrences))
            stories[key] = occurrences = [];
        else if (occurrences.Any(x => x.Provider != provider && (x.Time - headline.Time).Duration() <= window))
            return true;

        occurrences.Add((headline.Time, provider));
        return false;
    }

    /// <summary>
    /// Strict comparison; a time later than now counts as recent because the difference is
    /// negative.
    /// </summary>
    public static bool IsRecent(DateTimeOffset time, DateTimeOffset now, TimeSpan window) => now - time < window;

    /// <summary>
    /// Earliest moment at which any currently recent time stops being recent, or null if none are
    /// recent. For now 10:00, a 5 minute window and times 9:57, 9:59 and 9:50, the ends are 10:02
    /// and 10:04, giving 10:02.
    /// </summary>
    public static DateTimeOffset? GetNextRecentEnd(IEnumerable<DateTimeOffset> times, DateTimeOffset now, TimeSpan window)
    {
        DateTimeOffset? result = default;
        foreach (var time in times)
            if (IsRecent(time, now, window) && (result is not { } value || time + window < value))
                result = time + window;
        return result;
    }

    public static void ForgetStory(IDictionary<string, List<(DateTimeOffset Time, string Provider)>> stories, NewsHeadlineDto headline)
    {
        var key = GetStoryKey(headline);
        if (!stories.TryGetValue(key, out var occurrences))
            return;

        // Removes only entries with this exact time and provider. The key is dropped once empty so
        // the dictionary holds no empty lists.
        occurrences.RemoveAll(x => x.Time == headline.Time && x.Provider == headline.SourceId + "|" + headline.ProviderCode);
        if (occurrences.Count == 0)
            stories.Remove(key);
    }

    public static List<NewsHeadlineDto> MergeStories(IEnumerable<NewsHeadlineDto> headlines, int max, TimeSpan window)
    {
        var keys = new HashSet<string>();
        var stories = new Dictionary<string, List<(DateTimeOffset Time, string Provider)>>();
        // Key deduplication keeps the first copy in input order. The ascending sort makes
        // IsRepeatedStory see the earliest copy of each story first, so that copy survives and
        // later cross-provider copies are dropped before re-sorting newest first.
        return [.. headlines.Where(x => keys.Add(GetKey(x))).OrderBy(x => x.Time).Where(x => !IsRepeatedStory(stories, x, window)).OrderByDescending(x => x.Time).Take(max)];
    }

    /// <summary>
    /// Splits on commas, semicolons and newlines, trims, and drops empty entries. Duplicates are
    /// removed case-insensitively, keeping the first spelling: "Fed; fed, ECB" gives ["Fed",
    /// "ECB"].
    /// </summary>
    public static IReadOnlyList<string> ParseKeywords(string keywords)
    {
        if (string.IsNullOrWhiteSpace(keywords))
            return [];

        var values = new List<string>();
        values.AddRange([.. keywords.Split([',', ';', '\n'], StringSplitOptions.TrimEntries).Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)]);
        return values;
    }

    /// <summary>
    /// Symbols are tested only when the set is non-empty and are compared in feed form, so the set
    /// must hold feed-form symbols. The symbol test runs before any keyword.
    /// </summary>
    public static bool MatchesAlert(this NewsHeadlineDto headline, IReadOnlyList<string> keywords, IReadOnlySet<string> symbols)
    {
        if (symbols.Count > 0 && (symbols.Contains(NewsFeedHelpers.ToFeedSymbol(headline.Symbol)) || headline.Symbols.Any(x => symbols.Contains(NewsFeedHelpers.ToFeedSymbol(x)))))
            return true;

        foreach (var keyword in keywords)
        {
            // The keyword is matched literally, bounded by anything that is not a letter or digit.
            // "AI" matches "AI-driven" but not "RAIN" or "AI2"; a null summary is skipped.
            var pattern = @"(?<![\p{L}\p{N}])" + Regex.Escape(keyword) + @"(?![\p{L}\p{N}])";
            if (Regex.IsMatch(headline.Headline, pattern, RegexOptions.IgnoreCase) ||
                headline.Summary != null && Regex.IsMatch(headline.Summary, pattern, RegexOptions.IgnoreCase))
                return true;
        }

        return false;
    }

    public static bool MatchesSearch(this NewsHeadlineDto headline, string query) => SettingsSearchHelpers.Matches(query,
    [
        headline.Headline,
        headline.Summary,
        headline.ProviderCode,
        string.Join(' ', headline.Symbols),
    ]);

    /// <summary>
    /// HasFlag with both flags combined requires History and BySymbol together. The order is the
    /// "ibkr" source first, then ordinal by source and code.
    /// </summary>
    public static List<NewsProviderDto> GetSymbolNewsProviders(this IEnumerable<NewsProviderDto> providers) => [.. providers
        .Where(x => x.SelectedByDefault && x.Capabilities.HasFlag(NewsSourceCapabilities.History | NewsSourceCapabilities.BySymbol))
        .OrderBy(x => x.SourceId == "ibkr" ? 0 : 1)
        .ThenBy(x => x.SourceId, StringComparer.Ordinal)
        .ThenBy(x => x.Code, StringComparer.Ordinal)];

    /// <summary>
    /// Sources appear in first-seen order; "lt" gets its own label and every other source the
    /// second label.
    /// </summary>
    public static string FormatProviders(this IEnumerable<NewsProviderDto> providers) => string.Join(" · ", providers
        .GroupBy(x => x.SourceId)
        .Select(x => (x.Key == "lt" ? "Limitless Workstation" : "IB") + ": " + string.Join(", ", x.Select(p => p.Code).Distinct())));

    /// <summary>
    /// A null set, or a set holding no entry that starts with this source's marker, means the
    /// source was never saved, so the default applies. Because MergeProviderSelection always writes
    /// the marker, a saved source with every provider unchecked reads as all unselected.
    /// </summary>
    public static bool IsProviderSelected(IReadOnlySet<string>? saved, NewsProviderDto provider)
    {
        if (saved == null)
            return provider.SelectedByDefault;

        var marker = NewsConstants.GetSourceMarker(provider.SourceId);
        if (!saved.Any(x => x.StartsWith(marker, StringComparison.Ordinal)))
            return provider.SelectedByDefault;

        return saved.Contains(GetProviderKey(provider));
    }

    public static List<string> MergeProviderSelection(IReadOnlyList<(NewsProviderDto Provider, bool Checked)> shown, IEnumerable<string> saved)
    {
        var sources = shown.Select(x => x.Provider.SourceId).Distinct().ToList();
        var markers = sources.Select(NewsConstants.GetSourceMarker).ToList();
        // Entries for sources not shown are kept unchanged; entries starting with a shown source's
        // marker are replaced below. A null saved list is treated as empty.
        var preserved = saved?.Where(x => !markers.Any(m => x.StartsWith(m, StringComparison.Ordinal))) ?? [];

        var selection = new List<string>();
        selection.AddRange(preserved);
        selection.AddRange(markers);
        selection.AddRange(shown.Where(x => x.Checked).Select(x => GetProviderKey(x.Provider)));
        return selection;
    }

    public static bool Matches(NewsHeadlineDto headline, string filter) => SettingsSearchHelpers.Matches(filter, [headline.Headline, headline.ProviderCode, headline.Symbol]);

    /// <summary>
    /// Prefers a symbol ending in "_ALL" (any case), then the first tape, then null for an empty
    /// list.
    /// </summary>
    public static ContractDto? PickBroadTape(IReadOnlyList<ContractDto> tapes) => tapes.FirstOrDefault(x => x.Symbol.EndsWith("_ALL", StringComparison.OrdinalIgnoreCase)) ?? tapes.FirstOrDefault();

    public static ContractDto? GetSharedBroadTape(string providerCode)
    {
        if (!NewsConstants.SharedBroadTapes.TryGetValue(providerCode, out var tape))
            return null;

        // The contract is built from the constant table with no ConId set.
        return new ContractDto { Symbol = tape.Symbol, SecurityType = "NEWS", Exchange = tape.Exchange };
    }

    public static async Task<ContractDto?> ResolveBroadTapeAsync(IDictionary<string, ContractDto?> cache, string providerCode, Func<string, CancellationToken, Task<IReadOnlyList<ContractDto>>> fetchTapes, CancellationToken cancellationToken)
    {
        if (GetSharedBroadTape(providerCode) is { } shared)
            return shared;

        // A cached null is returned as well, so a provider whose fetch found no tape is not
        // fetched again.
        if (cache.TryGetValue(providerCode, out var cached))
            return cached;

        var tape = PickBroadTape(await fetchTapes(providerCode, cancellationToken));
        cache[providerCode] = tape;
        return tape;
    }

    /// <summary>
    /// Groups providers that share an identical tape (ConId, Symbol and Exchange) in first-seen
    /// order. A group's provider set is returned only if at least one member is in the shared
    /// table, otherwise null.
    /// </summary>
    public static List<(ContractDto Tape, IReadOnlySet<string>? Providers)> GroupBroadTapes(IEnumerable<(string ProviderCode, ContractDto Tape)> tapes)
    {
        var grouped = new List<(ContractDto Tape, HashSet<string> Providers, bool Shared)>();
        foreach (var (providerCode, tape) in tapes)
        {
            var index = grouped.FindIndex(x => x.Tape.ConId == tape.ConId && x.Tape.Symbol == tape.Symbol && x.Tape.Exchange == tape.Exchange);
            var shared = NewsConstants.SharedBroadTapes.ContainsKey(providerCode);
            if (index < 0)
                grouped.Add((tape, [providerCode], shared));
            else
            {
                grouped[index].Providers.Add(providerCode);
                // The tuple in the list is a copy, so the Shared flag must be written back. The
                // provider set is a reference, and the Add above is already visible.
                grouped[index] = (grouped[index].Tape, grouped[index].Providers, grouped[index].Shared || shared);
            }
        }

        return [.. grouped.Select(x => (x.Tape, x.Shared ? (IReadOnlySet<string>)x.Providers : null))];
    }

    /// <summary>
    /// Only the listed tag names count; text holding other angle-bracket tags is classed as plain
    /// text.
    /// </summary>
    public static bool IsHtml(string body) => HtmlTagRegex().IsMatch(body);

    public static NewsArticleKind GetTextKind(string body) => IsHtml(body) ? NewsArticleKind.Html : NewsArticleKind.Text;

    /// <summary>
    /// Text bodies are still entity-decoded; any other kind yields an empty string.
    /// </summary>
    public static string ToPlainText(this NewsArticleDto article) => article.Kind switch
    {
        NewsArticleKind.Text => Tidy(System.Net.WebUtility.HtmlDecode(article.Body)),
        NewsArticleKind.Html => HtmlToPlainText(article.Body),
        _ => string.Empty,
    };

    /// <summary>
    /// Drops script, style and head blocks first. Text outside pre blocks then goes through
    /// FlowToText, while pre contents keep their whitespace and only lose tags and entities. The
    /// pieces are joined in order and tidied.
    /// </summary>
    public static string HtmlToPlainText(string html)
    {
        var withoutScripts = ScriptRegex().Replace(html, string.Empty);
        var result = new System.Text.StringBuilder();
        var cursor = 0;

        foreach (Match pre in PreRegex().Matches(withoutScripts))
        {
            result.Append(FlowToText(withoutScripts[cursor..pre.Index]));
            result.Append('\n').Append(System.Net.WebUtility.HtmlDecode(TagRegex().Replace(pre.Groups[1].Value, string.Empty))).Append('\n');
            cursor = pre.Index + pre.Length;
        }

        result.Append(FlowToText(withoutScripts[cursor..]));
        return Tidy(result.ToString());
    }

    /// <summary>
    /// Whitespace is stripped first so that line-wrapped base64 decodes; invalid input throws.
    /// </summary>
    public static byte[] DecodeBinary(NewsArticleDto article) => Convert.FromBase64String(WhitespaceRegex().Replace(article.Body, string.Empty));

    public static string GetDocumentFileName(NewsHeadlineDto headline, byte[]? content)
    {
        // Sniffs the leading bytes: "%PDF" gives .pdf and "PK" gives .zip; null or anything else
        // gives .bin.
        var extension = content is not null && content.Length >= 4 && content[0] is (byte)'%'
            && content[1] is (byte)'P' && content[2] is (byte)'D' && content[3] is (byte)'F'
            ? ".pdf"
            : content is not null && content.Length >= 2 && content[0] is (byte)'P' && content[1] is (byte)'K'
                ? ".zip"
                : ".bin";
        // Characters outside A-Z, a-z, 0-9, '.', '_' and '-' become '_', so provider "BRFG" and
        // article "A/1" give "news-BRFG-A_1".
        return UnsafeFileCharsRegex().Replace($"news-{headline.ProviderCode}-{headline.ArticleId}", "_") + extension;
    }

    /// <summary>
    /// Collects tickers from three places in priority order: a trailing "&gt; TICKERS" suffix,
    /// NewsFeedHelpers extraction, and parenthesized tickers. Each is normalized by ToIbTicker,
    /// deduplicated, and capped at max.
    /// </summary>
    public static IReadOnlyList<string> ExtractTickers(string text, int max = int.MaxValue)
    {
        var tickers = new List<string>();

        void add(string candidate)
        {
            if (tickers.Count >= max)
                return;

            var ticker = ToIbTicker(candidate);
            if (ticker != null && !tickers.Contains(ticker))
                tickers.Add(ticker);
        }

        if (string.IsNullOrEmpty(text) || max <= 0)
            return tickers;

        // A text ending with "> ACME, BRK.B" yields "ACME" and "BRK B"; tokens must start with an
        // uppercase letter.
        if (TickerSuffixRegex().Match(text) is { Success: true } suffix)
            foreach (var ticker in suffix.Groups["tickers"].Value.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries))
                add(ticker);

        foreach (var ticker in NewsFeedHelpers.ExtractTickers(text))
            add(ticker);

        foreach (Match match in ParenthesizedTickerRegex().Matches(text))
        {
            var ticker = match.Groups["ticker"].Value;
            // Turns "(AAPL +2.5%)" into AAPL, while single letters and entries in NotTickers are
            // skipped.
            if (ticker.Length > 1 && !NewsConstants.NotTickers.Contains(ticker))
                add(ticker);
        }

        return tickers;
    }

    /// <summary>
    /// Trims and uppercases, then accepts a 1–6 letter root with an optional class letter after a
    /// space, '.', '-' or '/'. "brk/b" becomes "BRK B"; null, digits or longer roots give null.
    /// </summary>
    public static string? ToIbTicker(string? ticker)
    {
        var match = IbTickerRegex().Match(ticker?.Trim().ToUpperInvariant() ?? string.Empty);
        if (!match.Success)
            return null;

        var root = match.Groups["root"].Value;
        return match.Groups["class"].Success ? root + " " + match.Groups["class"].Value : root;
    }

    public static IReadOnlyList<string> GetHeadlineTickers(NewsHeadlineDto headline, string? exclude = null)
    {
        var excluded = ToIbTicker(exclude);
        // Order is primary symbol, symbol list, then headline text. The exclusion is compared
        // after normalization, and a null exclude removes nothing.
        return [.. new[] { headline.Symbol }.Concat(headline.Symbols).Concat(ExtractTickers(headline.Headline)).Select(ToIbTicker).OfType<string>().Where(x => x != excluded).Distinct()];
    }

    public static IReadOnlyList<string> GetArticleTickers(NewsHeadlineDto headline, string articleText, int max)
    {
        var values = new List<string>();
        // Headline tickers come first, so with a small max the article body only fills the
        // remaining slots.
        values.AddRange(GetHeadlineTickers(headline).Concat(ExtractTickers(articleText)).Distinct().Take(max));
        return values;
    }

    /// <summary>
    /// Shares one lookup task per ticker across callers. A cached entry that completed and has
    /// expired is replaced. The conditional TryRemove only removes the entry if it still holds this
    /// same task, so a concurrent replacement survives.
    /// </summary>
    public static async Task<ContractDto?> ResolveTickerAsync(System.Collections.Concurrent.ConcurrentDictionary<string, Task<NewsTickerLookupDto>> lookups, string ticker, DateTimeOffset now, Func<string, Task<NewsTickerLookupDto>> lookUp, CancellationToken cancellationToken)
    {
        Task<NewsTickerLookupDto>? started = null;
        var lookup = lookups.GetOrAdd(ticker, x => started = lookUp(x));
        // A reference comparison: only an entry this call did not just start can be stale.
        if (lookup != started && lookup.IsCompletedSuccessfully && lookup.Result.KeepUntil <= now)
        {
            lookups.TryRemove(new KeyValuePair<string, Task<NewsTickerLookupDto>>(ticker, lookup));
            lookup = lookups.GetOrAdd(ticker, lookUp);
        }

        NewsTickerLookupDto result;
        try
        {
            // WaitAsync lets this caller stop waiting without cancelling the shared task.
            result = await lookup.WaitAsync(cancellationToken);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // A failure not caused by cancellation evicts the entry so the next call retries;
            // cancellation propagates.
            lookups.TryRemove(new KeyValuePair<string, Task<NewsTickerLookupDto>>(ticker, lookup));
            return null;
        }

        // A result already expired, such as one with KeepUntil at MinValue, is returned but not
        // kept.
        if (result.KeepUntil <= now)
            lookups.TryRemove(new KeyValuePair<string, Task<NewsTickerLookupDto>>(ticker, lookup));
        return result.Contract;
    }

    public static NewsTickerLookupDto ToTickerLookup(IReadOnlyList<ContractDetailsDto>? found, bool connected, DateTimeOffset now)
    {
        // Only a contract with a positive ConId counts as found.
        var contract = found?.FirstOrDefault(x => x.Contract.ConId > 0)?.Contract;
        return contract == null
            ? new NewsTickerLookupDto { KeepUntil = found != null || connected ? now + NewsConstants.TickerMissTtl : DateTimeOffset.MinValue }
            : new NewsTickerLookupDto { Contract = contract };
    }

    /// <summary>
    /// Invariant culture means "0.5" parses the same under any locale.
    /// </summary>
    private static double? ParseNumber(string value) => double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : null;

    /// <summary>
    /// Whitespace is collapsed first so source newlines vanish. List items run before block tags,
    /// whose pattern also covers li, and entities are decoded last so that decoded "&amp;lt;" is
    /// never stripped as a tag. "&lt;p&gt;a&lt;/p&gt;&lt;ul&gt;&lt;li&gt;b&lt;/li&gt;&lt;/ul&gt;"
    /// becomes "\na\n\n\n• b\n\n", which Tidy turns into "a\n\n• b".
    /// </summary>
    private static string FlowToText(string html)
    {
        var text = WhitespaceRegex().Replace(html, " ");
        text = BreakRegex().Replace(text, "\n");
        text = ListItemRegex().Replace(text, "\n• ");
        text = BlockTagRegex().Replace(text, "\n");
        text = TagRegex().Replace(text, string.Empty);
        return System.Net.WebUtility.HtmlDecode(text);
    }

    /// <summary>
    /// Normalizes line endings and non-breaking spaces, trims the end of each line, keeps at most
    /// one blank line, and trims outer newlines and spaces.
    /// </summary>
    private static string Tidy(string text)
    {
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\u00A0', ' ').Split('\n').Select(x => x.TrimEnd());
        return BlankLinesRegex().Replace(string.Join('\n', lines), "\n\n").Trim('\n', ' ');
    }

    [GeneratedRegex(@"<\s*/?\s*(html|body|head|p|div|pre|br|span|a|b|i|em|strong|table|tr|td|ul|ol|li|h[1-6])\b", RegexOptions.IgnoreCase)]
    private static partial Regex HtmlTagRegex();

    /// <summary>
    /// The backreference makes the closing tag match the opening name, and the lazy body stops at
    /// the first such close.
    /// </summary>
    [GeneratedRegex(@"<\s*(script|style|head)\b[^>]*>.*?<\s*/\s*\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex ScriptRegex();

    [GeneratedRegex(@"<\s*pre\b[^>]*>(.*?)<\s*/\s*pre\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex PreRegex();

    [GeneratedRegex(@"<\s*br\s*/?\s*>", RegexOptions.IgnoreCase)]
    private static partial Regex BreakRegex();

    [GeneratedRegex(@"<\s*li\b[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex ListItemRegex();

    [GeneratedRegex(@"<\s*/?\s*(p|div|tr|table|ul|ol|li|h[1-6]|blockquote|section|article|header|footer)\b[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex BlockTagRegex();

    [GeneratedRegex(@"<[^>]*>")]
    private static partial Regex TagRegex();

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();

    [GeneratedRegex(@"\n{3,}")]
    private static partial Regex BlankLinesRegex();

    [GeneratedRegex(@"[^A-Za-z0-9._-]")]
    private static partial Regex UnsafeFileCharsRegex();

    [GeneratedRegex(@"(?:^|\s)>\s?(?<tickers>[A-Z][A-Z0-9.\-]{0,9}(?:[ ,]+[A-Z][A-Z0-9.\-]{0,9})*)\s*$")]
    private static partial Regex TickerSuffixRegex();

    [GeneratedRegex(@"\((?<ticker>[A-Z]{1,5}(?:[.\-][A-Z])?)(?:\s+[+\-−]?\d+(?:[.,]\d+)?%)?\)")]
    private static partial Regex ParenthesizedTickerRegex();

    [GeneratedRegex(@"^(?<root>[A-Z]{1,6})(?:[ .\-/](?<class>[A-Z]))?$")]
    private static partial Regex IbTickerRegex();

    [GeneratedRegex(@"[^\p{L}\p{N}]+")]
    private static partial Regex NonWordRegex();
}
