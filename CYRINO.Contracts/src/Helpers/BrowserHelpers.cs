using System.Buffers.Binary;
using System.Text.Json;
using CYRINO.Contracts.Constants;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Address entry and browser paths — pure, so they are tested without a browser.
/// </summary>
public static class BrowserHelpers
{
    /// <summary>
    /// What the address bar turns an entry into: a full URL, or null when nothing was
    /// entered. A bare host is taken as https, except localhost, which is plainly
    /// meant as a dev server.
    /// </summary>
    /// <param name="input">What was typed.</param>
    public static string NormalizeAddress(string input)
    {
        var value = input?.Trim();

        // An entry with inner whitespace is refused as an address rather than encoded.
        if (string.IsNullOrEmpty(value) || value.Any(char.IsWhiteSpace))
        {
            return null;
        }

        if (!value.Contains("://", StringComparison.Ordinal))
        {
            // "localhost:5000/x" yields host "localhost", so the port and path do not stop the
            // dev-server check.
            var host = value.Split('/', ':', '?', '#')[0];

            value = (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host == "127.0.0.1"
                ? "http://"
                : "https://") + value;
        }

        // The added scheme still goes through the same filtering, so a bare entry that does not
        // parse comes back null.
        return ToRememberedUrl(value);
    }

    /// <summary>
    /// What is worth remembering of a finished address, or null when it is not a real
    /// page — a failed load, the profile's own internal pages or a file.
    /// </summary>
    /// <param name="url">The address the browser landed on.</param>
    public static string ToRememberedUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)
            || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            || string.IsNullOrEmpty(uri.Host))
        {
            return null;
        }

        // AbsoluteUri is the normalized form, so the same page typed two ways is remembered once.
        var value = uri.AbsoluteUri;

        // Addresses longer than 4096 characters are not remembered at all, never truncated.
        return value.Length > 4096 ? null : value;
    }

    /// <summary>
    /// A script result read back as the string it encoded, or null when there was none.
    /// The adapter hands results back JSON-encoded, so reading one plainly would hand
    /// the caller an address wearing quote marks.
    /// </summary>
    /// <param name="result">What evaluation answered with.</param>
    public static string ParseScriptString(string result)
    {
        var value = result?.Trim();

        if (string.IsNullOrEmpty(value) || value == "null" || value == "undefined")
        {
            return null;
        }

        // An unquoted result, such as a number or true, is returned as its raw text.
        if (value.Length < 2 || value[0] != '"' || value[^1] != '"')
        {
            return value;
        }

        try
        {
            // Decoding undoes escapes, so "\"a\\/b\"" comes back as a/b.
            return JsonSerializer.Deserialize<string>(value);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The name of the folder a zero-based profile lives in.
    /// </summary>
    /// <param name="profile">The zero-based profile.</param>
    public static string GetProfileName(int profile)
    {
        // Invariant culture keeps the folder name free of locale digits or signs, so a given
        // number always names the same folder.
        return "profile-" + profile.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The folder a zero-based profile lives in under the browser's directory.
    /// </summary>
    /// <param name="browserDirectory">The browser's directory.</param>
    /// <param name="profile">The zero-based profile.</param>
    public static string GetProfileDirectory(string browserDirectory, int profile)
    {
        return Path.Combine(browserDirectory, GetProfileName(profile));
    }

    /// <summary>
    /// A WebView2 profile's identity: a fixed prefix over the little-endian profile
    /// number. Deterministic, so the sign-in a site handed to one number is where the
    /// account lands on the next launch as well.
    /// </summary>
    /// <param name="profile">The zero-based profile.</param>
    public static Guid GetDataStoreIdentifier(int profile)
    {
        ReadOnlySpan<byte> prefix = BrowserConstants.DataStoreIdPrefix;

        Span<byte> bytes = stackalloc byte[16];

        prefix.CopyTo(bytes);

        // The profile number fills bytes 12 to 15; the prefix must therefore hold at least 12
        // bytes, and any bytes past 12 are overwritten.
        BinaryPrimitives.WriteInt32LittleEndian(bytes[12..], profile);

        return new Guid(bytes);
    }
}
