/*
 * Reads the cookies a WebKitGTK web view holds for a URL by calling WebKit, libsoup and GLib
 * functions through delegates bound at runtime. LoadApi tries each library pair in order and
 * caches the first set that binds. ReadAsync posts the cookie request to the GLib thread and
 * passes a GCHandle through the native user-data pointer; it carries the bound functions and a
 * completion source. OnCookies unpacks that handle, collects name and value pairs, frees the
 * native cookies, list and error, and completes the task. Errors raised inside the callback fault
 * the task rather than propagating into native code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.X11.Interop;

namespace CYRINO.App.Widgets.XLogin;

/// <summary>
/// Reads a WebKitGTK view's cookies through the library the app already loads, using libsoup's
/// type library calls and two pointer walks to free what they hand back instead of the GValue
/// marshalling GIR needs.
/// </summary>
public static class GtkCookieReader
{
    /// <summary>
    /// Pairs are tried in order, so the WebKit 4.1 build with libsoup 3 wins over the 4.0 build
    /// with libsoup 2.4 when both are installed.
    /// </summary>
    private static readonly (string WebKit, string Soup)[] Libraries =
    [
        ("libwebkit2gtk-4.1.so.0", "libsoup-3.0.so.0"),
        ("libwebkit2gtk-4.0.so.37", "libsoup-2.4.so.1")
    ];

    /// <summary>
    /// Held in a static field so the delegate stays reachable while native code holds its function
    /// pointer between the request and the callback.
    /// </summary>
    private static readonly ReadyCallback Callback = OnCookies;

    private static Api? _api;

    /// <summary>True when both libraries are present.</summary>
    public static bool IsSupported => OperatingSystem.IsLinux() && LoadApi() != null;

    /// <summary>The view's cookies for the URL, on the GLib thread they arrive on.</summary>
    public static Task<IReadOnlyList<(string Name, string Value)>> ReadAsync(nint webView, string uri)
    {
        // A missing library throws here, synchronously, before any task exists.
        var api = LoadApi() ?? throw new PlatformNotSupportedException("WebKitGTK isn't installed.");
        // Continuations run asynchronously so awaiting code doesn't resume inline on the GLib
        // thread inside the native callback.
        var result = new TaskCompletionSource<IReadOnlyList<(string, string)>>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        return GtkInteropHelper.RunOnGlibThread(() =>
        {
            var context = api.GetContext(webView);
            var manager = api.GetCookieManager(context);
            // The tuple travels through native code as an opaque pointer, and OnCookies frees it.
            var handle = GCHandle.Alloc((api, result));

            api.GetCookies(manager, uri, 0, Callback, GCHandle.ToIntPtr(handle));

            return true;
        }).ContinueWith<Task<IReadOnlyList<(string, string)>>>(started =>
        {
            // Only a failure to start the request is handled here. Otherwise the task completes
            // when OnCookies runs.
            if (started.Exception is { } exception)
            {
                result.TrySetException(exception.InnerExceptions);
            }

            return result.Task;
        }, TaskScheduler.Default).Unwrap();
    }

    private static void OnCookies(nint source, nint asyncResult, nint userData)
    {
        var handle = GCHandle.FromIntPtr(userData);
        var (api, result) = ((Api, TaskCompletionSource<IReadOnlyList<(string, string)>>))handle.Target!;
        // The handle is freed before any native work, so it is released even when the finish call
        // or a read below throws.
        handle.Free();

        try
        {
            var list = api.GetCookiesFinish(source, asyncResult, out var error);

            // A non-zero error pointer means the request failed and the list is not used.
            if (error != 0)
            {
                var message = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(error, 8));
                api.ErrorFree(error);
                result.TrySetException(new InvalidOperationException(message));
                return;
            }

            var cookies = new List<(string, string)>();

            // Each node holds its cookie pointer first and its next-node pointer one pointer width
            // later. A zero list means no cookies, which yields an empty result.
            for (var node = list; node != 0; node = Marshal.ReadIntPtr(node, IntPtr.Size))
            {
                var cookie = Marshal.ReadIntPtr(node);
                var name = Marshal.PtrToStringUTF8(api.CookieName(cookie));
                var value = Marshal.PtrToStringUTF8(api.CookieValue(cookie));

                // Cookies with a null name or value are skipped, but each one is still freed.
                if (name != null && value != null)
                {
                    cookies.Add((name, value));
                }

                api.CookieFree(cookie);
            }

            if (list != 0)
            {
                api.ListFree(list);
            }

            result.TrySetResult(cookies);
        }
        catch (Exception exception)
        {
            result.TrySetException(exception);
        }
    }

    private static Api? LoadApi()
    {
        // A failed load is not cached, so every call on Linux without the libraries tries loading
        // again.
        if (_api != null || !OperatingSystem.IsLinux())
        {
            return _api;
        }

        foreach (var (webKit, soup) in Libraries)
        {
            // All three libraries must load for a pair to be used. The GLib library is the same
            // for both pairs.
            if (NativeLibrary.TryLoad(webKit, out var webKitHandle) &&
                NativeLibrary.TryLoad(soup, out var soupHandle) &&
                NativeLibrary.TryLoad("libglib-2.0.so.0", out var glibHandle))
            {
                return _api = new Api(webKitHandle, soupHandle, glibHandle);
            }
        }

        return null;
    }

    private sealed class Api
    {
        public Api(nint webKit, nint soup, nint glib)
        {
            GetContext = Get<GetObject>(webKit, "webkit_web_view_get_context");
            GetCookieManager = Get<GetObject>(webKit, "webkit_web_context_get_cookie_manager");
            GetCookies = Get<GetCookies>(webKit, "webkit_cookie_manager_get_cookies");
            GetCookiesFinish = Get<GetCookiesFinish>(webKit, "webkit_cookie_manager_get_cookies_finish");
            CookieName = Get<CookieString>(soup, "soup_cookie_get_name");
            CookieValue = Get<CookieString>(soup, "soup_cookie_get_value");
            CookieFree = Get<Free>(soup, "soup_cookie_free");
            ListFree = Get<Free>(glib, "g_list_free");
            ErrorFree = Get<Free>(glib, "g_error_free");
        }

        public GetObject GetContext { get; }
        public GetObject GetCookieManager { get; }
        public GetCookies GetCookies { get; }
        public GetCookiesFinish GetCookiesFinish { get; }
        public CookieString CookieName { get; }
        public CookieString CookieValue { get; }
        public Free CookieFree { get; }
        public Free ListFree { get; }
        public Free ErrorFree { get; }

        /// <summary>
        /// Throws if an export is missing, so a library without one of these symbols fails during
        /// construction.
        /// </summary>
        private static T Get<T>(nint library, string name) where T : Delegate =>
            Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint GetObject(nint instance);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ReadyCallback(nint source, nint result, nint userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GetCookies(
        nint cookieManager,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string uri,
        nint cancellable,
        ReadyCallback callback,
        nint userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint GetCookiesFinish(nint cookieManager, nint result, out nint error);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate nint CookieString(nint cookie);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Free(nint pointer);
}
