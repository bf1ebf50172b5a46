using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Browser;

/// <summary>
/// Applies per-profile native WebView environment options before the native host creates its environment.
/// </summary>
public static class BrowserWebEnvironment
{
    private const string WebKitDmabufVariable = "WEBKIT_DISABLE_DMABUF_RENDERER";

    /// <summary>
    /// Gets the native WebView adapters in the order they should be attempted; null uses Avalonia's
    /// platform default.
    /// </summary>
    public static IReadOnlyList<WebViewAdapterType>? AdapterPreference =>
        OperatingSystem.IsLinux()
            ? [WebViewAdapterType.WebKitGtk, WebViewAdapterType.WpeWebKit]
            : null;

    /// <summary>
    /// Configures backend-specific workarounds before Avalonia starts a native WebView backend.
    /// </summary>
    public static void Prepare()
    {
        // WebKitGTK's GPU/DMA-BUF viewport path is not stable on common X11 GPUs.
        if (OperatingSystem.IsLinux() &&
            Environment.GetEnvironmentVariable(WebKitDmabufVariable) is null)
        {
            // Only fills in the variable when it is unset, so a value already in the environment
            // wins. It must run before the backend starts.
            Environment.SetEnvironmentVariable(WebKitDmabufVariable, "1");
        }
    }

    /// <summary>
    /// Registers a stable private data root for one profile.
    /// </summary>
    public static void Configure(WebViewEnvironmentRequestedEventArgs e, int profile)
    {
        string root = AppPathHelpers.GetBrowserDirectory();
        string directory = BrowserHelpers.GetProfileDirectory(root, profile);
        if (e is WindowsWebView2EnvironmentRequestedEventArgs windows)
        {
            windows.IsInPrivateModeEnabled = false;
            // WebView2 shares one user data folder across all profiles and separates them by
            // profile name. The per-profile directory goes unused here.
            windows.UserDataFolder = Path.Combine(root, "webview2");
            windows.ProfileName = BrowserHelpers.GetProfileName(profile);
        }
        else if (e is AppleWKWebViewEnvironmentRequestedEventArgs apple)
        {
            apple.NonPersistentDataStore = false;
            // WKWebView keeps data by identifier rather than by path, so profiles stay apart only
            // while identifiers differ.
            apple.DataStoreIdentifier = BrowserHelpers.GetDataStoreIdentifier(profile);
        }
        else if (e is GtkWebViewEnvironmentRequestedEventArgs gtk)
        {
            gtk.EphemeralDataManager = false;
            gtk.BaseDataDirectory = directory;
            // The cache sits under the profile directory, so each profile keeps its own cache.
            gtk.BaseCacheDirectory = Path.Combine(directory, "cache");
        }
        else if (e is LinuxWpeWebViewEnvironmentRequestedEventArgs wpe)
        {
            wpe.DataDirectory = directory;
            wpe.CacheDirectory = Path.Combine(directory, "cache");
        }
    }

    /// <summary>
    /// Gets the browser cookie database file for one profile.
    /// </summary>
    public static string GetCookieFile(int profile) =>
        Path.Combine(BrowserHelpers.GetProfileDirectory(AppPathHelpers.GetBrowserDirectory(),
            profile), "cookies.sqlite");
}
