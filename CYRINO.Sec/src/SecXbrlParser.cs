using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using CYRINO.Contracts.Dtos.Fundamentals;

namespace CYRINO.Sec;

/// <summary>Lifts the real share counts out of a filing's cover page: the inline-XBRL <c>EntityCommonStockSharesOutstanding</c> facts.</summary>
public static class SecXbrlParser
{
    private static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";
    private static readonly XNamespace Xbrldi = "http://xbrl.org/2006/xbrldi";

    /// <summary>One fact per resolvable context: the shares as of the period end, tagged with its share-class member (null for the single-class form) and the filing it came from.</summary>
    public static IReadOnlyList<SecFactDto> ParseCoverPageShares(string xml, string form, DateOnly filed)
    {
        // Contexts are keyed by exact id; a repeated id keeps the last one read.
        var contexts = new Dictionary<string, (DateOnly End, string? ShareClass)>(StringComparer.Ordinal);
        var shares = new List<(string ContextRef, decimal Value)>();

        // DTDs are refused outright, and streaming avoids building a tree for the whole filing.
        using var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreComments = true, IgnoreWhitespace = true });
        reader.MoveToContent();
        while (!reader.EOF)
        {
            // Every branch must advance the reader: ReadFrom and ReadElementContentAsString
            // consume the element themselves, the others call Read, otherwise the loop would never
            // end.
            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.Read();
            }
            else if (reader.LocalName == "context" && reader.NamespaceURI == Xbrli.NamespaceName)
            {
                if (XNode.ReadFrom(reader) is XElement element && ReadContext(element) is { } parsed)
                {
                    contexts[parsed.Id] = (parsed.End, parsed.ShareClass);
                }
            }
            else if (reader.LocalName == "EntityCommonStockSharesOutstanding" && reader.NamespaceURI.StartsWith("http://xbrl.sec.gov/dei/", StringComparison.Ordinal))
            {
                var contextRef = reader.GetAttribute("contextRef");
                var text = reader.ReadElementContentAsString();
                // NumberStyles.Number accepts thousands separators, so "1,234,567" parses as
                // 1234567; unparseable counts are dropped.
                if (contextRef is not null && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var count))
                {
                    shares.Add((contextRef, count));
                }
            }
            else
            {
                reader.Read();
            }
        }

        // Facts are joined to contexts only after the full pass, because a fact may appear before
        // the context it references; facts whose context never resolved are dropped.
        return shares
            .Where(x => contexts.ContainsKey(x.ContextRef))
            .Select(x => new SecFactDto
            {
                Concept = "EntityCommonStockSharesOutstanding",
                End = contexts[x.ContextRef].End,
                Filed = filed,
                Value = x.Value,
                Form = form,
                ShareClass = contexts[x.ContextRef].ShareClass,
            })
            .ToList();
    }

    /// <summary>A context's id, period end, and — when it sits on exactly the dei class axis — its share-class member name.</summary>
    private static (string Id, DateOnly End, string? ShareClass)? ReadContext(XElement context)
    {
        var id = (string?)context.Attribute("id");
        var period = context.Element(Xbrli + "period");
        // An instant is preferred, falling back to a duration's end date; a context with neither
        // is unusable.
        if (id is null || !DateOnly.TryParseExact((period?.Element(Xbrli + "instant") ?? period?.Element(Xbrli + "endDate"))?.Value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
        {
            return null;
        }

        var segments = context.Descendants().Where(x => x.Name.Namespace == Xbrldi).ToList();
        // A context with no dimensions is the single-class case and carries a null share class.
        if (segments.Count == 0)
        {
            return (id, end, null);
        }

        // Only a single class member identifies one class; an extra party axis on the same context means the fact is not about any single class.
        if (segments.Count == 1 && segments[0].Name == Xbrldi + "explicitMember"
            && LocalName((string?)segments[0].Attribute("dimension")) == "StatementClassOfStockAxis"
            && LocalName(segments[0].Value) is { Length: > 0 } member)
        {
            return (id, end, member);
        }

        // Any other dimension shape makes the context unresolvable, so its facts are dropped.
        return null;
    }

    private static string? LocalName(string? qualified)
    {
        var name = qualified?.Trim();
        // Strips a namespace prefix, e.g. "us-gaap:CommonClassAMember" becomes
        // "CommonClassAMember"; text without a colon is returned unchanged because IndexOf gives
        // -1.
        return name?[(name.IndexOf(':') + 1)..];
    }
}
