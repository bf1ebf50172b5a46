using System.Text.Json;
using CYRINO.Contracts.Dtos.Browser;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Focus masks, their matching and the page's reports — pure, so they are tested
/// without a browser.
/// </summary>
public static class BrowserFocusHelpers
{
    /// <summary>
    /// Whether the desired mask belongs on the page now showing.
    /// </summary>
    /// <param name="focusUrl">The URL the selector was chosen on.</param>
    /// <param name="pageUrl">The page now showing.</param>
    public static bool FocusApplies(string focusUrl, string pageUrl)
    {
        // An unparsable address on either side means no mask, rather than a guess.
        if (!Uri.TryCreate(focusUrl, UriKind.Absolute, out var focus)
            || !Uri.TryCreate(pageUrl, UriKind.Absolute, out var page))
        {
            return false;
        }

        // Query and fragment are ignored, and "/quotes/" matches "/quotes", so a mask survives
        // re-sorting or a trailing slash. The host is compared ignoring case, but the path is
        // compared exactly.
        return focus.Scheme == page.Scheme
            && string.Equals(focus.Host, page.Host, StringComparison.OrdinalIgnoreCase)
            && focus.Port == page.Port
            && string.Equals(focus.AbsolutePath.TrimEnd('/'), page.AbsolutePath.TrimEnd('/'), StringComparison.Ordinal);
    }

    /// <summary>
    /// Ceiling on a selector that comes from the page — it goes into the script.
    /// </summary>
    public static bool IsValidSelector(string selector)
    {
        // A selector of 2,000 characters passes and one of 2,001 is dropped.
        return !string.IsNullOrWhiteSpace(selector) && selector.Length <= 2_000;
    }

    /// <summary>
    /// What to push to the page, if anything, given the desired mask and the page's
    /// own report.
    /// </summary>
    /// <param name="desired">The mask to apply, or null for none.</param>
    /// <param name="status">The page as it stands.</param>
    public static BrowserFocusAction GetAction(string desired, BrowserPageStatusDto status)
    {
        if (desired != null)
        {
            // A mask is reapplied when the page lost its script or holds a different selector.
            return status.Installed && status.Selector == desired
                ? BrowserFocusAction.None
                : BrowserFocusAction.Apply;
        }

        // With no desired mask, Clear is sent only when the page actually has one installed.
        return status.Installed && status.Selector != null
            ? BrowserFocusAction.Clear
            : BrowserFocusAction.None;
    }

    /// <summary>
    /// The page's report of itself, or null when there is nothing to make it out.
    /// </summary>
    /// <param name="json">What the page's query answered with.</param>
    public static BrowserPageStatusDto ParseStatus(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;

            // A JSON array or scalar is treated like no report at all.
            if (root.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            return new BrowserPageStatusDto
            {
                Href = GetString(root, "href"),
                Installed = GetBool(root, "installed"),
                Selector = GetString(root, "selector") is { } selector && IsValidSelector(selector) ? selector : null,
                State = GetString(root, "state") switch
                {
                    "applied" => BrowserFocusState.Applied,
                    "searching" => BrowserFocusState.Searching,
                    "missing" => BrowserFocusState.Missing,
                    _ => BrowserFocusState.None
                },
                Picking = GetBool(root, "picking"),
                Picked = GetString(root, "picked") is { } picked && IsValidSelector(picked) ? picked : null
            };
        }
        catch (JsonException)
        {
            // Malformed JSON from the page yields null instead of throwing into the caller.
            return null;
        }
    }

    private static string GetString(JsonElement root, string name)
    {
        return root.TryGetProperty(name, out var element) && element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : null;
    }

    private static bool GetBool(JsonElement root, string name)
    {
        // Only a literal true counts; a string "true" or the number 1 reads as false.
        return root.TryGetProperty(name, out var element) && element.ValueKind == JsonValueKind.True;
    }
}
