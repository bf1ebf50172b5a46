/*
 * Turns RSS 2.0 and Atom XML into a FeedResponseDto with a list of items. The string overload
 * encodes to UTF-8 and goes through the stream overload, which loads a whole XDocument and passes
 * it to the document overload. That overload picks Atom or RSS by the root element and maps each
 * entry through its own item parser. Entries without a title or an id are returned as null and
 * filtered out. Dates go through ParseDate, which tries an RFC 822 pattern before general parsing,
 * and every text value passes through Text, which trims it and turns blanks into null.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using CYRINO.Contracts.Dtos.Feeds;

namespace CYRINO.Feeds;

/// <summary>
/// Reads RSS 2.0 and Atom feeds into <see cref="FeedResponseDto"/>. Each provider keeps its own feed
/// shape, but the vocabulary underneath is small: a channel/feed with a title and entries, each
/// entry with a title, link, guid, and date. <c>pubDate</c> is RFC 822.
/// </summary>
public static partial class FeedParser
{
    /// <summary>
    /// Atom elements are looked up in this namespace, while RSS core elements such as item and
    /// title are looked up with no namespace.
    /// </summary>
    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
    private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
    private static readonly XNamespace Content = "http://purl.org/rss/1.0/modules/content/";

    /// <summary>
    /// Press feeds list the tickers a release is about as <c>&lt;seekingAlpha:stock&gt;</c>
    /// elements.
    /// </summary>
    private static readonly XNamespace SeekingAlpha = "https://seekingalpha.com/api/1.0";

    /// <summary>
    /// Maps zone abbreviations to whole-hour offsets, ignoring case, so "edt" gives -4; any
    /// abbreviation not listed makes ParseZone return null and the date is rejected.
    /// </summary>
    private static readonly Dictionary<string, int> ZoneHours =
        new(StringComparer.OrdinalIgnoreCase)
        {
            { "UT", 0 }, { "UTC", 0 }, { "GMT", 0 }, { "Z", 0 },
            { "EST", -5 }, { "EDT", -4 }, { "CST", -6 }, { "CDT", -5 },
            { "MST", -7 }, { "MDT", -6 }, { "PST", -8 }, { "PDT", -7 },
        };

    /// <summary>
    /// The zero-based index here is the month minus one, so "sep" sits at 8 and becomes month 9.
    /// </summary>
    private static readonly string[] Months =
    [
        "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec",
    ];

    /// <summary>Parses a feed from stream.</summary>
    public static FeedResponseDto Parse(Stream stream)
    {
        var settings = new XmlReaderSettings
        {
            // Feed XML declares DTDs it never needs; processing them is pure attack surface.
            DtdProcessing = DtdProcessing.Ignore,
            XmlResolver = null,
        };

        using XmlReader reader = XmlReader.Create(stream, settings);
        // The reader is disposed here, but CloseInput keeps its default of false, so the caller
        // still owns and must close the stream.
        return Parse(XDocument.Load(reader));
    }

    /// <summary>Parses a feed from text.</summary>
    public static FeedResponseDto Parse(string xml) =>
        Parse(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

    /// <summary>Parses a loaded feed document.</summary>
    public static FeedResponseDto Parse(XDocument document)
    {
        // Guards a document that was built in code with no root element.
        XElement root = document.Root ?? throw new XmlException("The feed is empty.");

        // Atom is recognized only with its namespace, so a bare feed element falls through to the
        // RSS check below and is rejected.
        if (root.Name == Atom + "feed")
        {
            return new FeedResponseDto
            {
                Title = GetAtomFeedTitle(root),
                Items = [.. root.Elements(Atom + "entry").Select(ParseAtomEntry).OfType<FeedItemDto>()],
            };
        }

        // RSS is matched on the local name only, so an rss root in any namespace is accepted.
        if (root.Name.LocalName != "rss")
        {
            throw new XmlException($"Not an RSS or Atom feed ({root.Name.LocalName}).");
        }

        XElement? channel =
            root.Element("channel") ?? throw new XmlException("The RSS feed has no channel.");
        return new FeedResponseDto
        {
            Title = Text(channel.Element("title")),
            Items = [.. channel.Elements("item").Select(ParseRssItem).OfType<FeedItemDto>()],
        };
    }

    /// <summary>Converts feed publish-date text to a date, or null when the value is not a valid publish date.</summary>
    public static DateTimeOffset? ParseDate(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        string value = text.Trim();
        // The regex accepts an optional weekday, a month name of three to nine letters and an
        // optional numeric or named zone, so "Tue, 5 September" style text with full names also
        // matches.
        Match match = Rfc822Regex().Match(value);
        if (match.Success)
        {
            // Only the first three letters decide the month, so "September" and "Sep" both give
            // index 8; a name that starts with no known prefix yields -1 and the date is rejected.
            int month = Array.IndexOf(
                Months,
                match.Groups["month"].Value[..3].ToLowerInvariant()
            );
            if (month < 0)
            {
                return null;
            }

            int year = int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);
            // Two-digit years are placed in the 2000s, so 99 becomes 2099; three-digit years are
            // left as they are.
            if (year < 100)
            {
                year += 2000;
            }

            TimeSpan? offset = ParseZone(match.Groups["zone"].Value);
            if (offset is null)
            {
                return null;
            }

            // The regex does not check ranges, so a day of 31 in a short month, an hour of 25 or
            // an offset beyond 14 hours throws here and becomes null.
            try
            {
                return new DateTimeOffset(
                    year,
                    month + 1,
                    int.Parse(match.Groups["day"].Value, CultureInfo.InvariantCulture),
                    int.Parse(match.Groups["hour"].Value, CultureInfo.InvariantCulture),
                    int.Parse(match.Groups["minute"].Value, CultureInfo.InvariantCulture),
                    match.Groups["second"].Success
                        ? int.Parse(match.Groups["second"].Value, CultureInfo.InvariantCulture)
                        : 0,
                    offset.Value
                );
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        // Text that is not RFC 822 in shape, such as ISO 8601 values from Atom or dc:date, is
        // parsed here; values without an offset are taken as UTC.
        return DateTimeOffset.TryParse(
            value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal,
            out DateTimeOffset date
        )
            ? date
            : null;
    }

    /// <summary>
    /// Expects what the regex zone group captures: empty, a sign with four digits, or one to five
    /// letters.
    /// </summary>
    private static TimeSpan? ParseZone(string zone)
    {
        if (zone.Length == 0)
        {
            // A missing zone is treated as UTC.
            return TimeSpan.Zero;
        }

        if (zone[0] is '+' or '-')
        {
            // "-0430" gives 4 hours and 30 minutes, which the sign turns into -4:30.
            int hours = int.Parse(zone.AsSpan(1, 2), CultureInfo.InvariantCulture);
            int minutes = int.Parse(zone.AsSpan(3, 2), CultureInfo.InvariantCulture);
            TimeSpan offset = new(hours, minutes, 0);
            return zone[0] == '-' ? -offset : offset;
        }

        return ZoneHours.TryGetValue(zone, out int named) ? TimeSpan.FromHours(named) : null;
    }

    /// <summary>
    /// The guid falls back to the link, and an item lacking either a title or both ids yields null
    /// so Parse drops it.
    /// </summary>
    private static FeedItemDto? ParseRssItem(XElement item)
    {
        string? title = Text(item.Element("title"));
        string? link = Text(item.Element("link"));
        string? guid = Text(item.Element("guid")) ?? link;
        if (guid is null || title is null)
        {
            return null;
        }

        // The description is preferred over content:encoded, and pubDate over dc:date; blank
        // categories are skipped, and repeated symbols across stock elements are kept once,
        // compared case-sensitively.
        return new FeedItemDto
        {
            Id = guid,
            Title = title,
            Url = link,
            Summary = Text(item.Element("description")) ?? Text(item.Element(Content + "encoded")),
            Time = ParseDate(Text(item.Element("pubDate")) ?? Text(item.Element(Dc + "date"))),
            Categories = [.. item.Elements("category").Select(Text).OfType<string>()],
            Symbols =
            [
                .. item.Elements(SeekingAlpha + "stock")
                    .Select(x => Text(x.Element(SeekingAlpha + "symbol")))
                    .OfType<string>()
                    .Distinct(),
            ],
        };
    }

    private static FeedItemDto? ParseAtomEntry(XElement entry)
    {
        string? title = Text(entry.Element(Atom + "title"));
        // Takes the first link whose rel is missing or exactly "alternate"; other rel values such
        // as "self" or "enclosure" are ignored.
        string? link = entry
            .Elements(Atom + "link")
            .ToList()
            .FirstOrDefault(x =>
            {
                string? rel = (string?)x.Attribute("rel");
                return rel is null or "alternate";
            })
            ?.Attribute("href")
            ?.Value;

        // Without an alternate link, EDGAR feeds may still carry the filing URL in
        // <content>/<filing-href>.
        link ??= Text(
            entry.Element(Atom + "content")?.Elements().FirstOrDefault(x => x.Name.LocalName == "filing-href")
        );

        // The link stands in for a missing id; without a title or any id the entry is dropped.
        string? id = Text(entry.Element(Atom + "id")) ?? link;
        if (id is null || title is null)
        {
            return null;
        }

        // Content is used as a summary only when it holds plain text, so structured content with
        // child elements, such as EDGAR filing data, never becomes the summary.
        XElement? content = entry.Element(Atom + "content");
        return new FeedItemDto
        {
            Id = id,
            Title = title,
            Url = link,
            Summary =
                Text(entry.Element(Atom + "summary"))
                ?? (content is { HasElements: false } ? Text(content) : null),
            Time = ParseDate(
                Text(entry.Element(Atom + "published")) ?? Text(entry.Element(Atom + "updated"))
            ),
            Categories =
            [
                .. entry
                    .Elements(Atom + "category")
                    .Select(x => (string?)x.Attribute("term") ?? Text(x))
                    .OfType<string>(),
            ],
        };
    }

    private static string? GetAtomFeedTitle(XElement feed) =>
        // EDGAR Atom feeds name the company in company-info/conformed-name. Use it when present;
        // otherwise fall back to the top-level title.
        Text(feed.Element(Atom + "company-info")?.Element(Atom + "conformed-name"))
        ?? Text(feed.Element(Atom + "title"));

    /// <summary>
    /// Feeds cannot be trusted for leading/trailing whitespace; blank values count as missing.
    /// </summary>
    private static string? Text(XElement? element)
    {
        // Value joins the text of all descendants, so markup inside an element is flattened into
        // one string before trimming.
        string? value = element?.Value.Trim();
        return value is { Length: > 0 } ? value : null;
    }

    /// <summary>
    /// The RFC 822 shape RSS requires: <c>[day, ]dd Mon yyyy hh:mm[:ss] zone</c>.
    /// </summary>
    [GeneratedRegex(
        @"^(?:[A-Za-z]{3,9},?\s+)?(?<day>\d{1,2})\s+(?<month>[A-Za-z]{3,9})\s+(?<year>\d{2,4})"
            + @"\s+(?<hour>\d{1,2}):(?<minute>\d{2})(?::(?<second>\d{2}))?(?:\.\d+)?"
            + @"\s*(?<zone>[+-]\d{4}|[A-Za-z]{1,5})?$"
    )]
    private static partial Regex Rfc822Regex();
}
