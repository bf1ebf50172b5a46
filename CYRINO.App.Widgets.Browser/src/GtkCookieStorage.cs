/*
 * Loads the WebKitGTK library on Linux, keeps the first successful load in _api, and binds three
 * exported functions to delegates. EnableAsync then walks from the web view to its context and
 * cookie manager on the GLib thread and points the manager at the given file. It yields false for
 * a zero handle, a missing library or a zero manager.
 */
using System.Runtime.InteropServices;
using Avalonia.X11.Interop;

namespace CYRINO.App.Widgets.Browser;

/// <summary>
/// Attaches SQLite-backed cookies to the WebKitGTK web view's cookie manager.
/// </summary>
public static class GtkCookieStorage
{
    private const int SqliteStorage = 1;
    /// <summary>
    /// Tried in order, so the 4.1 library wins when both exist.
    /// </summary>
    private static readonly string[] Libraries = ["libwebkit2gtk-4.1.so.0", "libwebkit2gtk-4.0.so.37"];
    private static Api? _api;

    /// <summary>
    /// Enables SQLite-backed cookies. Returns false when the WebKitGTK library is unavailable.
    /// </summary>
    public static Task<bool> EnableAsync(nint webView, string file)
    {
        if (webView == 0 || LoadApi() is not { } api)
        {
            return Task.FromResult(false);
        }
        // The parent folder must exist before WebKit opens the file there.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // The lambda's bool becomes the task's result.
        return GtkInteropHelper.RunOnGlibThread(() =>
        {
            nint context = api.GetContext(webView);
            nint manager = api.GetCookieManager(context);
            if (manager == 0)
            {
                return false;
            }
            api.SetPersistentStorage(manager, file, SqliteStorage);
            return true;
        });
    }

    private static Api? LoadApi()
    {
        // A failed load leaves _api null, so the next call tries the libraries again.
        if (_api is not null || !OperatingSystem.IsLinux())
        {
            return _api;
        }
        foreach (string library in Libraries)
        {
            if (NativeLibrary.TryLoad(library, out nint webKit))
            {
                return _api = new Api(webKit);
            }
        }
        return null;
    }

    /// <summary>
    /// All three exports resolve eagerly here, and GetExport throws if one is missing.
    /// </summary>
    private sealed class Api(nint webKit)
    {
        public GetObject GetContext { get; } = Get<GetObject>(webKit, "webkit_web_view_get_context");
        public GetObject GetCookieManager { get; } =
            Get<GetObject>(webKit, "webkit_web_context_get_cookie_manager");
        public SetPersistentStorage SetPersistentStorage { get; } =
            Get<SetPersistentStorage>(webKit, "webkit_cookie_manager_set_persistent_storage");
        private static T Get<T>(nint library, string name) where T : Delegate =>
            Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint GetObject(nint instance);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetPersistentStorage(
        nint cookieManager,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string filename,
        int storage);
}
