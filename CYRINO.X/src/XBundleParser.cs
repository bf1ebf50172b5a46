/*
 * Extracts script URLs, chunk URLs and GraphQL query operations from page and bundle text with
 * source-generated regular expressions. The methods share no state; FindOperations maps each query
 * name to its ID and any provided variable names, and IsFollowed filters URLs by file name.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.X;

namespace CYRINO.X;

public static partial class XBundleParser
{
    public static IReadOnlyList<string> FindScriptUrls(string html)
    {
        // Distinct keeps first occurrences; the stable OrderBy moves entry-client scripts first
        // and keeps page order otherwise.
        return [.. ScriptUrlRegex().Matches(html).Select(x => x.Value).Distinct().OrderBy(x => x.Contains("entry-client", StringComparison.Ordinal) ? 0 : 1)];
    }

    public static IReadOnlyList<string> FindChunkUrls(string js, string fileUrl)
    {
        // Resolving "." drops the file name, so .../assets/main.js yields the .../assets/
        // directory.
        var abs = new Uri(new Uri(fileUrl), ".");
        // Bare assets/ paths are resolved against the parent of an assets directory, which avoids
        // .../assets/assets/x.js.
        var adjustedBase = abs.AbsolutePath.EndsWith("/assets/", StringComparison.Ordinal) ? new Uri(abs, "..") : abs;
        var found = new List<string>();
        foreach (Match match in ChunkRegex().Matches(js))
        {
            var raw = match.Groups[1].Value;
            // A leading ./ means the chunk sits beside the current file, so it resolves against
            // abs.
            var resolved = raw.StartsWith("./", StringComparison.Ordinal) ? new Uri(abs, raw[2..]) : new Uri(adjustedBase, raw);
            if (!found.Contains(resolved.AbsoluteUri)) found.Add(resolved.AbsoluteUri);
        }
        return found;
    }

    public static bool IsFollowed(string url)
    {
        // Without a slash LastIndexOf gives -1, so the whole string is matched.
        var name = url[(url.LastIndexOf('/') + 1)..];
        return XConstants.BundleChunkPatterns.Any(x => name.Contains(x, StringComparison.Ordinal));
    }

    public static IReadOnlyDictionary<string, XOperationDto> FindOperations(string js)
    {
        var map = new Dictionary<string, XOperationDto>(StringComparer.Ordinal);
        foreach (Match match in OperationRegex().Matches(js))
        {
            var name = match.Groups["name"].Value;
            var provided = match.Groups["provided"].Success ? ProvidedVariableRegex().Matches(match.Groups["provided"].Value).Select(x => x.Groups[1].Value).Distinct().ToList() : [];
            map[name] = new XOperationDto { Name = name, QueryId = match.Groups["id"].Value, ProvidedVariables = provided };
        }
        return map;
    }

    [GeneratedRegex(@"https://abs\.twimg\.com/[A-Za-z0-9_./-]+?\.js")]
    private static partial Regex ScriptUrlRegex();
    [GeneratedRegex(@"[""'`]((?:assets/|\./(?:assets/)?)[A-Za-z0-9_.-]+\.js)[""'`]")]
    private static partial Regex ChunkRegex();
    [GeneratedRegex(@"params:\{id:[`""'](?<id>[A-Za-z0-9_-]+)[`""'],metadata:\{[^}]*\},name:[`""'](?<name>[A-Za-z0-9_]+)[`""'],operationKind:[`""']query[`""'](?:,text:null)?(?:,providedVariables:\{(?<provided>[^}]*)\})?")]
    private static partial Regex OperationRegex();
    [GeneratedRegex(@"(__relay_internal__pv__[A-Za-z0-9_]+)\s*:")]
    private static partial Regex ProvidedVariableRegex();
}
