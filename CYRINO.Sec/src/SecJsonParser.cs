/*
 * Turns EDGAR JSON documents into plain values: a ticker-to-CIK map, dated fact lists and the
 * newest matching inline-XBRL filing. Every public method parses the text into a disposable
 * JsonDocument and copies what it needs into lists, dictionaries or records before returning.
 * ReadFacts is the shared core that walks one concept's units node and yields a fact per fully
 * dated value. ReadConcept and ReadShareFacts narrow ReadFacts to the "shares" unit, while
 * ParseCompanyFinancialFacts calls it once per unit. TryGetArray and TryGetDate keep each JSON
 * kind check in one place.
 */
using System.Globalization;
using System.Text.Json;
using CYRINO.Contracts.Dtos.Fundamentals;

namespace CYRINO.Sec;

/// <summary>Reads EDGAR's JSON documents: the company-tickers index and the companyconcept/companyfacts endpoints.</summary>
public static class SecJsonParser
{
    /// <summary>Ticker → CIK from <c>company_tickers.json</c> (an object of numbered entries): first listing wins per ticker, tickers uppercased.</summary>
    public static IReadOnlyDictionary<string, int> ParseCompanyTickers(string json)
    {
        using var document = JsonDocument.Parse(json);
        // The comparer ignores case and keys are also uppercased, so "brk-b" and "BRK-B" land on
        // one key "BRK-B".
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in document.RootElement.EnumerateObject())
        {
            // An entry counts only if it is an object with a string ticker and a cik_str that
            // reads as an Int32.
            if (entry.Value.ValueKind == JsonValueKind.Object
                && entry.Value.TryGetProperty("ticker", out var ticker) && ticker.ValueKind == JsonValueKind.String
                && entry.Value.TryGetProperty("cik_str", out var cik) && cik.TryGetInt32(out var cikValue))
            {
                var symbol = ticker.GetString();
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    // TryAdd keeps the first entry in document order; a later entry with the same
                    // ticker is ignored.
                    result.TryAdd(symbol.Trim().ToUpperInvariant(), cikValue);
                }
            }
        }

        return result;
    }

    /// <summary>One concept from a companyconcept JSON document (share units only — EDGAR's only countable unit).</summary>
    public static IReadOnlyList<SecFactDto> ParseConcept(string json)
    {
        using var document = JsonDocument.Parse(json);
        // A missing or non-string tag leaves the concept name empty rather than failing.
        var name = document.RootElement.TryGetProperty("tag", out var tag) && tag.ValueKind == JsonValueKind.String
            ? tag.GetString() ?? string.Empty
            : string.Empty;
        // ReadShareFacts is lazy over elements of this document, so ToList must run before the
        // using disposes it.
        return ReadShareFacts(document.RootElement, name).ToList();
    }

    /// <summary>Cover-page and weighted-average share counts from a companyfacts JSON document, tagged with their concept.</summary>
    public static IReadOnlyList<SecFactDto> ParseCompanyShareFacts(string json)
    {
        using var document = JsonDocument.Parse(json);
        // A document without a facts node yields an empty list.
        if (!document.RootElement.TryGetProperty("facts", out var facts))
        {
            return [];
        }

        // The spread evaluates each lazy sequence while the document is still alive. Cover-page
        // dei facts come first, then the us-gaap counts, and a concept that is absent adds
        // nothing.
        return
        [
            .. ReadConcept(facts, "dei", "EntityCommonStockSharesOutstanding"),
            .. ReadConcept(facts, "us-gaap", "CommonStockSharesOutstanding"),
            .. ReadConcept(facts, "us-gaap", "WeightedAverageNumberOfSharesOutstandingBasic"),
            .. ReadConcept(facts, "us-gaap", "WeightedAverageNumberOfDilutedSharesOutstanding"),
        ];
    }

    /// <summary>Financial-statement facts for the requested <c>us-gaap</c> concepts in every reported unit, tagged with their concept name.</summary>
    public static SecCompanyFactsDto ParseCompanyFinancialFacts(string json, IReadOnlyCollection<string> concepts)
    {
        using var document = JsonDocument.Parse(json);
        var entityName = document.RootElement.TryGetProperty("entityName", out var name) && name.ValueKind == JsonValueKind.String
            ? name.GetString()
            : null;
        var result = new List<SecFactDto>();
        if (document.RootElement.TryGetProperty("facts", out var facts)
            && facts.TryGetProperty("us-gaap", out var usGaap) && usGaap.ValueKind == JsonValueKind.Object)
        {
            foreach (var concept in usGaap.EnumerateObject())
            {
                // Only requested concepts that have a units object are read. Matching follows the
                // caller's collection.
                if (!concepts.Contains(concept.Name) || !concept.Value.TryGetProperty("units", out var units) || units.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                // US filers tag money in USD; foreign private issuers (files 20-F) report the income statement in the reporting currency.
                foreach (var unit in units.EnumerateObject())
                {
                    // AddRange enumerates at once, so all facts are copied before disposal.
                    result.AddRange(ReadFacts(concept.Value, concept.Name, unit.Name));
                }
            }
        }

        // EntityName stays null when the property is absent or not a string.
        return new SecCompanyFactsDto { EntityName = entityName, Facts = result };
    }

    /// <summary>From a company-submissions JSON document, the newest inline-XBRL filing among <paramref name="forms"/> (the first listed wins ties).</summary>
    public static SecFilingRef? ParseLatestInlineFiling(string json, IReadOnlyList<string> forms)
    {
        using var document = JsonDocument.Parse(json);
        // The recent block holds parallel arrays, and all five must be present or there is no
        // answer.
        if (!document.RootElement.TryGetProperty("filings", out var filings)
            || !filings.TryGetProperty("recent", out var recent)
            || !TryGetArray(recent, "form", out var recentForms)
            || !TryGetArray(recent, "accessionNumber", out var accessions)
            || !TryGetArray(recent, "filingDate", out var dates)
            || !TryGetArray(recent, "primaryDocument", out var documents)
            || !TryGetArray(recent, "isInlineXBRL", out var inlineFlags))
        {
            return null;
        }

        SecFilingRef? latest = null;
        // The shortest array sets the bound, so unequal lengths cannot index past an array's end.
        var count = new[] { recentForms, accessions, dates, documents, inlineFlags }.Min(x => x.GetArrayLength());
        for (var i = 0; i < count; i++)
        {
            var form = recentForms[i].GetString() ?? string.Empty;
            // Index i is skipped unless its form is requested, its inline flag is 1, its date is
            // yyyy-MM-dd, and both its primary .htm document and its accession number are
            // non-empty.
            if (!forms.Contains(form) || !inlineFlags[i].TryGetInt32(out var flag) || flag != 1
                || !DateOnly.TryParseExact(dates[i].GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var filed)
                || documents[i].GetString() is not { Length: > 0 } primary || !primary.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)
                || accessions[i].GetString() is not { Length: > 0 } accession)
            {
                continue;
            }

            // The strict comparison keeps the earlier index when two filings share a filingDate.
            if (latest is null || filed > latest.Filed)
            {
                latest = new SecFilingRef(accession, primary, form, filed);
            }
        }

        return latest;
    }

    private static bool TryGetArray(JsonElement element, string name, out JsonElement array)
        => element.TryGetProperty(name, out array) && array.ValueKind == JsonValueKind.Array;

    /// <summary>
    /// A missing taxonomy or concept gives an empty sequence instead of an error.
    /// </summary>
    private static IEnumerable<SecFactDto> ReadConcept(JsonElement facts, string taxonomy, string concept)
        => facts.TryGetProperty(taxonomy, out var t) && t.TryGetProperty(concept, out var c) ? ReadShareFacts(c, concept) : [];

    private static IEnumerable<SecFactDto> ReadShareFacts(JsonElement concept, string name)
        => ReadFacts(concept, name, "shares");

    /// <summary>Every fully dated fact in one concept's units node, tagged with the concept name.</summary>
    private static IEnumerable<SecFactDto> ReadFacts(JsonElement concept, string name, string unit)
    {
        // A missing units node or unit yields nothing, and so does a unit whose value is not an
        // array.
        if (concept.TryGetProperty("units", out var units) && units.TryGetProperty(unit, out var values))
        {
            if (values.ValueKind != JsonValueKind.Array)
            {
                yield break;
            }

            foreach (var value in values.EnumerateArray())
            {
                // A value needs end, filed and a decimal val. Start is optional, so an instant
                // fact gets a null Start.
                if (TryGetDate(value, "end", out var end) && TryGetDate(value, "filed", out var filed)
                    && value.TryGetProperty("val", out var number) && number.TryGetDecimal(out var count))
                {
                    yield return new SecFactDto
                    {
                        Concept = name,
                        Start = TryGetDate(value, "start", out var start) ? start : null,
                        End = end,
                        Filed = filed,
                        Value = count,
                        Form = value.TryGetProperty("form", out var form) ? form.GetString() ?? string.Empty : string.Empty,
                    };
                }
            }
        }
    }

    private static bool TryGetDate(JsonElement element, string name, out DateOnly date)
    {
        // This sets the out value even when the property is missing, and TryParseExact then resets
        // it on a failed parse.
        date = default;
        return element.TryGetProperty(name, out var raw) && raw.ValueKind == JsonValueKind.String
            && DateOnly.TryParseExact(raw.GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }
}
