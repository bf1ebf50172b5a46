using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Sec;

/// <summary>Reads EDGAR's latest-filings Atom feed: per-entry filer, form, accession number, timestamp, and 8-K item codes.</summary>
public static partial class SecAtomParser
{
    /// <summary>
    /// Atom element names only match in this namespace; an unqualified name would find no entries
    /// at all.
    /// </summary>
    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

    // EDGAR's title reads "8-K - COMPANY NAME (<cik>) (Filer)" — the company name may itself contain parentheses, hence the greedy match up to the trailing CIK.
    [GeneratedRegex(@"^\s*(?<form>\S+)\s+-\s+(?<company>.*)\((?<cik>\d{1,10})\)\s*\((?:Filer|Subject|Filed by)\)\s*$")]
    private static partial Regex TitlePattern();

    /// <summary>
    /// The accession number is taken from the entry id, dashes kept, e.g.
    /// "accession-number=0001234567-24-000012" yields "0001234567-24-000012".
    /// </summary>
    [GeneratedRegex(@"accession-number=(?<number>[\d-]+)")]
    private static partial Regex AccessionPattern();

    /// <summary>
    /// Item codes are pulled from the HTML-decoded summary; each "Item 2.02:" style heading adds
    /// one code, in order, duplicates kept.
    /// </summary>
    [GeneratedRegex(@"Item\s+(?<item>\d+\.\d+)\s*:")]
    private static partial Regex ItemPattern();

    /// <summary>Parses a feed document into its filings; entries without a recognizable title or accession number are skipped.</summary>
    public static IReadOnlyList<SecCurrentFilingDto> ParseCurrentFilings(string xml)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(xml);
        }
        catch (XmlException exception)
        {
            // Callers see one exception type for unreadable feeds, with the XML error kept as the
            // inner exception.
            throw new FormatException("EDGAR's latest filings feed could not be read.", exception);
        }

        if (document.Root?.Name != Atom + "feed")
        {
            throw new FormatException("EDGAR answered something other than its latest filings feed.");
        }

        var items = new List<SecCurrentFilingDto>();
        foreach (var entry in document.Root.Elements(Atom + "entry"))
        {
            var title = TitlePattern().Match((string?)entry.Element(Atom + "title") ?? string.Empty);
            var id = AccessionPattern().Match((string?)entry.Element(Atom + "id") ?? string.Empty);
            // An entry is dropped, not failed, when any of title, accession or timestamp is
            // unreadable, so one bad entry never loses the rest of the feed.
            if (!title.Success || !id.Success
                || !DateTimeOffset.TryParse((string?)entry.Element(Atom + "updated"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var accepted))
            {
                continue;
            }

            var summary = WebUtility.HtmlDecode((string?)entry.Element(Atom + "summary") ?? string.Empty);
            items.Add(new SecCurrentFilingDto
            {
                Cik = int.Parse(title.Groups["cik"].Value, CultureInfo.InvariantCulture),
                Company = WebUtility.HtmlDecode(title.Groups["company"].Value.Trim()),
                Form = title.Groups["form"].Value.Trim(),
                AccessionNumber = id.Groups["number"].Value,
                AcceptedAt = accepted,
                Items = [.. ItemPattern().Matches(summary).Select(x => x.Groups["item"].Value)],
                Url = (string?)entry.Element(Atom + "link")?.Attribute("href") ?? string.Empty,
            });
        }

        return items;
    }
}
